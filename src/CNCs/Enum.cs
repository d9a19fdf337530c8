/*
 * Defines the numeric codes used when talking to the CNC: axis numbers, CNC model numbers, alarm
 * kinds, fixed EZNC selectors, PLC access widths, disk info flags and several families of uint
 * error codes. Many error members are built by OR-ing smaller members of the same enum: the
 * 0x80000000 flag, a category in the upper word, a middle byte and a low detail byte. A returned
 * code can therefore be matched against a whole composite or split into its parts with masks. Some
 * values repeat inside one enum or across enums, so compare codes as uint within the family a call
 * returns.
 */
using System.Runtime.ExceptionServices;


namespace ZenviTo.CNCs
{
    /// <summary> 軸名称 </summary>
    public enum AXIS
    {
        /// <summary>
        /// Numbering starts at 1, so default(AXIS), which is 0, is not a named axis.
        /// </summary>
        X = (1),
        Y = (2),
        Z = (3),
        A = (4),
        B = (5),
        C = (6),
        U = (7),
        V = (8),
        W = (9),
    };
    /// <summary> 通信エラーコード </summary>
    public enum COMM : uint
    {
        /// <summary>
        /// Values are uint because most of them set bit 31 (ME_ERR_FLG below); casting one of these
        /// to int gives a negative number.
        /// </summary>
        COMM_CANNOT_OPEN = (0x80B00301),
        COMM_NOTSETUP_PROTOCOL = (0x80B00302),
        COMM_ALREADYOPENED = (0x80B00303),
        COMM_NOTMODULE = (0x80B00304),
        COMM_CREATEPC = (0x80B00305),
        /// <summary>
        /// ERR_DATA_TYPE and ERR_DATA_RANGE hold the same values as EZ_ERR.DATA_TYPE and
        /// EZ_ERR.DATA_RANGE, so a code matches both when compared as uint.
        /// </summary>
        ERR_DATA_TYPE = (0x80A00105),
        ERR_DATA_RANGE = (0x80A00106),
        ME_DATA_ADDR = (0x00000090),
        ME_DEV_NOTOPEN = (0x00000002),
        ME_DEV_SETDATAERR = (0x00000033),
        /// <summary>
        /// Composite of ME_SYSFUNC_IOCTL and ME_DATA_ADDR: 0x80020100 | 0x90 = 0x80020190.
        /// </summary>
        ME_SYSFUNC_IOCTL_ADDR = (0x80020190),
        ME_SYSFUNC_IOCTL = (0x80020100),
        /// <summary>
        /// ME_SYSFUNC_ERR is ME_ERR_FLG 0x80000000 | ME_SYSFUNC 0x00020000.
        /// </summary>
        ME_SYSFUNC_ERR = (0x80020000),
        ME_SYSFUNC = (0x00020000),
        ME_ERR_FLG = (0x80000000),
        /// <summary>
        /// Same value as COMM_NOTSETUP_PROTOCOL; with duplicate values Enum.ToString may return
        /// either name, so compare by value, not by name.
        /// </summary>
        EZNC_COMM_NOTSETUP_PROTOCOL = 0x80B00302,
        /// <summary>
        /// ME_SYSFUNC_IOCTL | ME_DEV_NOTOPEN gives 0x80020100 | 0x02 = 0x80020102; the next line
        /// likewise adds ME_DEV_SETDATAERR 0x33.
        /// </summary>
        ME_SYSFUNC_IOCTL_NOTOPEN = 0x80020102,
        ME_SYSFUNC_IOCTL_DATA = 0x80020133,
        EZNC_ENET_TIMEOUT = 0x82020014,
        EZNC_ENET_NOTCONNECT = 0x8202000a,
    };

    /// <summary> アラーム種別 </summary>
    public enum ALM
    {
        /// <summary>
        /// ALL_ALARM is 0, so default(ALM) selects it.
        /// </summary>
        ALL_ALARM = 0x00,           // 全アラーム番号共通
        NC_ALARM = 0x100,
        STOP_CODE = 0x200,
        PLC_ALARM = 0x300,
        OPE_MSG = 0x400,
        WARNING = 0x500,
    };


    /// <summary> ファイル操作エラーコード </summary>
    public enum FILE : uint
    {
        /// <summary>
        /// ERR is the 0x80000000 flag | FILE (0x00030000); COPY and DIR add 0x400 and 0x100 to it,
        /// and the detail members OR a low byte on top.
        /// </summary>
        ERR = 0x80030000,
        CREATE = 0xa4,
        COPY = 0x80030400,
        COPY_BUSY = 0x80030447,
        /// <summary>
        /// COPY | CREATE gives 0x80030400 | 0xa4 = 0x800304a4; several other COPY_ members pair
        /// with the low-byte members below in the same way, e.g. COPY_NOFILE = COPY | NOFILE 0x42.
        /// </summary>
        COPY_CREATE = 0x800304a4,
        COPY_ENTRYOVER = 0x80030403,
        COPY_FILEEXIST = 0x80030401,
        COPY_FILESYSTEM = 0x80030443,
        COPY_ILLEGALNAME = 0x80030498,
        COPY_MEMORYOVER = 0x80030404,
        COPY_NODIR = 0x80030491,
        COPY_NODRIVE = 0x8003049b,
        COPY_NOFILE = 0x80030442,
        COPY_PLCRUN = 0x80030446,
        COPY_PROTECT = 0x8003044a,
        COPY_READ_NOTREADABLE = 0x80030494,
        COPY_WRITE_NOTWRITABLE = 0x80030495,
        COPY_OPEN_CANNOTOPEN = 0x800304a3,
        DIR = 0x80030100,
        DIR_ALREADYOPENED = 0x80030101,
        DIR_DATASIZE = 0x80030103,
        DIR_NOTOPEN = 0x80030190,
        DIR_READ = 0x80030194,
        DIR_NODRIVE = 0x8003019b,
        /// <summary>
        /// DIR | NODIR gives 0x80030100 | 0x91 = 0x80030191.
        /// </summary>
        DIR_NODIR = 0x80030191,
        /// <summary>
        /// These are low-byte detail codes without flag or category bits; match them against the
        /// low byte of a full code, e.g. 0x80030442 &amp; 0xFF = NOFILE.
        /// </summary>
        FILESYSTEM = 0x43,
        FILE = 0x00030000,
        FILEBUSY = 0x47,
        ILLEGALNAME = 0x98,
        NOTOPEN = 0x90,
        NODIR = 0x91,
        NODRIVE = 0x9b,
        NOFILE = 0x42,
        /// <summary>
        /// Same value as EZ_ERR.NOT_SUPPORT.
        /// </summary>
        NOT_SUPPORT = 0x80a00107,
        PLCRUN = 0x46,
        PROTECT = 0x4a,
        OVERWRITE = 0x03,
        OPEN = 0xa3,
        /// <summary>
        /// OPEN_ codes sit in the 0x80b002xx range and are not built from the OPEN byte 0xa3 above.
        /// </summary>
        OPEN_ALREADYOPENED = 0x80b00204,
        OPEN_FILEEXIST = 0x80b00203,
        OPEN_MODE_INVALID = 0x80b00201,
        OPEN_CANNOTOPEN = 0x80b00202,
        OPEN_CREATE = 0x80b00205,
        OPEN_ILLEGALPATH = 0x80b0020e,
        OPEN_FILENOTEXIST = 0x80b0020c,
        OPEN_OPEN = 0x80b0020d,
        /// <summary>
        /// READ, WRITE and OVERWRITE are 1, 2 and 3 and carry no flag bit.
        /// </summary>
        READ = 0x01,
        READERR = 0x94,
        WRITE = 0x02,
        WRITEERR = 0x95,
    };

    /// <summary>
    /// EZNC制御軸固定値
    /// </summary>
    public enum EZNC
    {
        /// <summary>
        /// The groups below reuse the same small numbers (MAINPRG, MCODE1, M and PRG_MAXNUM are all
        /// 0), so a value has meaning only within its group, and Enum.ToString may show a name from
        /// another group.
        /// </summary>
        PLCAXIS = 0xff,                 // PLC軸

        // プログラム番号固定値定義
        MAINPRG = 0x0,                 // メインプログラムの番号
        SUBPRG = 0x1,                 // サブプログラムの番号

        // 補助機能指令番号定義
        MCODE1 = 0x0,                 // Mコード１番の番号
        /// <summary>
        /// M code numbers step by 10: 0, 10, 20, 30.
        /// </summary>
        MCODE2 = 0xa,                 // Mコード２番の番号
        MCODE3 = 0x14,                 // Mコード３番の番号
        MCODE4 = 0x1e,                 // Mコード４番の番号
        /// <summary>
        /// SCODE1, TCODE1 and BCODE1 equal S, T and B below (1, 2, 3).
        /// </summary>
        SCODE1 = 0x1,                 // Sコード番の番号
        TCODE1 = 0x2,                 // Tコード番の番号
        BCODE1 = 0x3,                 // Bコード番の番号

        // 補助機能処理命令定義
        M = 0x0,                 // Mコード
        S = 0x1,                 // Sコード
        T = 0x2,                 // Tコード
        B = 0x3,                 // Bコード

        // プログラム情報取得種別定義
        PRG_MAXNUM = 0x0,                  // メインプログラム登録可能数
        PRG_CURNUM = 0x1,                  // メインプログラム登録数
        PRG_RESTNUM = 0x2,                  // メインプログラム未登録数
        PRG_CHARNUM = 0x3,                  // メインプログラム最大文字数
        PRG_RESTCHARNUM = 0x4,                  // メインプログラム残存文字数

        // プログラム指定方法定義  プログラム情報取得(FcxPcPrgInfo)で使用
        EZ_T_CHAR = 17, // 1ブロックのEZスクエア文字情報
        EZ_T_SHORT = 2,             // signed short型
        EZ_T_LONG = 3,             // signed int型
        EZ_T_DOUBLE = 5,             // double型
        EZ_T_STR = 8,             // 文字列
        EZ_T_DLONG = 16384,         // __int64型

    }
    /// <summary> CNC種別 </summary>
    public enum EZSYS
    {
        /// <summary>
        /// Model ids run from 0 to 10 without gaps.
        /// </summary>
        MAGICCARD64 = 0, // Ver1無し
        MAGICBOARD64 = 1, // Ver2無し
        MELDAS6X5L = 2,
        MELDAS6X5M = 3,
        MELDASC6C64 = 4,
        MELDAS700L = 5,
        MELDAS700M = 6,
        MELDASC70 = 7,
        MELDAS800L = 8,
        MELDAS800M = 9,
        EZNC_SYS_CNCC80 = 10,
    };


    /// <summary> 補助機能処理値/状態終了コード定義 </summary>
    public enum EZ_ERR : uint
    {
        /// <summary>
        /// Control-level errors share 0x80a001xx and differ only in the low byte, which is listed
        /// out of numeric order.
        /// </summary>
        NOT_OPEN = 0x80a00101,  // コントロールが開いていない
        NOT_ATTACH = 0x80a00102,  // 対象CNCと接続されていない
        NOT_SUPPORT = 0x80a00107, // このCNCではサポートしていない機能
        ATTACH_FAILED = 0x80a00103,  // CNC接続が失敗した
        DOUBLE_OPEN = 0x80a00104,  // コントロールを二重に開いた
        ALREADY_ATTACHED = 0x80a00108,  // すでにCNC接続されている
        CANNOT_OPEN = 0x80a00109,  // 構造体領域確保エラー
        NULLPTR = 0x80a0010a,  // NULLポインタエラー
        OPEN_COMM = 0x80a0010c,  // オープン通信エラー

        /// <summary>
        /// FLG and DATA are building blocks: DATA_ERR = FLG | DATA = 0x80040000, and DATA_READ and
        /// DATA_WRITE add 0x100 and 0x200 to it.
        /// </summary>
        FLG = (0x80000000),  // EZSCコントロールエラー
        DATA = (0x00040000),  // ユーザーデータ領域エラー

        /// <summary>
        /// These are low-byte details; OR one onto DATA_READ or DATA_WRITE to get the composites
        /// below, e.g. DATA_READ 0x80040100 | DATA_AXIS 0xA0 = DATA_READ_INVALID_AXIS 0x800401A0.
        /// </summary>
        DATA_ADDR = (0x90),          // アドレス番号エラー
        DATA_AXIS = (0xA0),          // 制御軸エラー
        DATA_DATATYPE = (0x97),          // データタイプ指定エラー
        DATA_ERR = (0x80040000),  //データエラー⑤
        DATA_LENGTH = 0x80a0010b,  // データ領域長エラー
        DATA_RANGE = 0x80a00106,  // 値の範囲エラー
        DATA_READ = (0x80040100),  // 読取エラー
        DATA_READERR = (0x9D),          // データ取得エラー
        DATA_READONLY = 0x9B,          // 読み取り専用のアドレス番号
        DATA_READ_INVALID_AXIS = (0x800401A0),  // READエラー:不正な軸番号
        DATA_READ_ADDR_INVALID_SYSTEM = (0x80040190),  // READエラー:不正な系統番号
        DATA_READ_SUBSECT_INVALID = (0x80040192),  // READエラー:サブセクションエラー
        DATA_READ_READ_NOT_READABLE = (0x8004019D),  // READエラー:リードプロパティのないアドレスのデータ取得
        DATA_SUBSECTION_INVALID = (0x92),          // サブセクション指定エラー
        DATA_TYPE = 0x80a00105,  // データタイプが一致しない⑦
        DATA_WRITE = (0x80040200),  // 書込エラー
        DATA_WRITEERR = (0x9E),          // データセットエラー
        DATA_WRITE_ADDR_INVALID_SYSTEM = (0x80040290),  // WRITEエラー:不正な系統番号
        DATA_WRITE_AXIS = (0x800402A0),  // WRITEエラー:不正な軸番号
        DATA_WRITE_DATATYPE_INVALID = (0x80040297),  // WRITEエラー:データタイプ指定エラー
        /// <summary>
        /// DATA_WRITE | DATA_READONLY gives 0x80040200 | 0x9B = 0x8004029B.
        /// </summary>
        DATA_WRITE_READONLY = (0x8004029B),  // WRITEエラー:書き込み可能なアドレスではない
        DATA_WRITE_WRITE_NOT_WRITTABLE = (0x8004029E),  // WRITEエラー:ライトプロパティのないアドレスにデータ設定
        DATA_WRITE_SUBSECT_INVALID = (0x80040292),  // WRITEエラー:サブセクションエラー

        /// <summary>
        /// Uses the 0x80B005xx range, apart from the other blocks in this enum.
        /// </summary>
        PARAM_FILENOTEXIST = (0x80B00501),
    };

    ///<summary>EZNCの操作関数のエラーコード</summary>
    public enum OPE_ERR : uint
    {
        /// <summary>
        /// ADDR and DATASIZE are low-byte details and OPE is the category; ERR = 0x80000000 | OPE =
        /// 0x80050000.
        /// </summary>
        ADDR = (0x00000090),
        CURRALM = (0x80050d00),
        /// <summary>
        /// CURRALM | ADDR gives 0x80050d00 | 0x90 = 0x80050d90; CURRALM_DATASIZE_BUFFERERR is
        /// CURRALM | DATASIZE 0x93.
        /// </summary>
        CURRALM_ADDR_INVALID_SYSTEM = (0x80050d90),
        CURRALM_ALMTYPE = (0x80050d02),
        CURRALM_DATAERR_COMERR = (0x80050d03),
        CURRALM_DATASIZE_BUFFERERR = (0x80050d93),
        CURRALM_NOS = (0x80050d01),
        DATASIZE = (0x00000093),
        ERR = (0x80050000),
        /// <summary>
        /// GETPRGBLK | ADDR gives 0x80050c00 | 0x90.
        /// </summary>
        GETPRGBLK_ADDR = (0x80050c90),
        GETPRGBLK = (0x80050c00),
        OPE = (0x00050000),
    };

    /// <summary> ディスク情報取得 </summary>
    public enum DISK
    {
        /// <summary>
        /// Each member is a separate bit, so requests combine with |, e.g. SIZE | DATE | COMMENT =
        /// 0x0007, and DIRTYPE 0x10000 stays clear of them.
        /// </summary>
        DIRTYPE = 0x10000,  /// <summary> ファイルとフォルダの切り分け </summary>
        COMMENT = 0x0004,   /// <summary> ファイルコメント取得 </summary>
        DATE = 0x0002,      /// <summary> ファイル更新日取得 </summary>
        SIZE = 0x0001,      /// <summary> ファルファイルサイズ取得 </summary>
        /// <summary>
        /// MS_DOS, EXR2 and EXR4 are aliases sharing the values of SIZE, DATE and COMMENT.
        /// </summary>
        MS_DOS = SIZE,
        EXR2 = DATE,
        EXR4 = COMMENT,
    }

    /// <summary> プログラムブロック登録状態 </summary>
    public enum PLC
    {
        /// <summary> インライン命令 </summary>
        SHOT = 0x10,            /// <summary> モーダル命令 </summary>
        /// <summary>
        /// MODAL is 0x20, and no named width below combines with it; every width member uses SHOT.
        /// </summary>
        MODAL = 0x20,             /// <summary> BIT単独 </summary>
        BIT_FLG = 0x01,           /// <summary> BYTE単独 </summary>
        BYTE_FLG = 0x02,          /// <summary> WORD単独 </summary>
        WORD_FLG = 0x04,          /// <summary> DWORD単独 </summary>
        DWORD_FLG = 0x08,           /// <summary> BIT </summary>
        /// <summary>
        /// SHOT | BIT_FLG gives 0x10 | 0x01 = 0x11; BYTE, WORD and DWORD give 0x12, 0x14 and 0x18,
        /// so &amp; 0x0F recovers the width flag.
        /// </summary>
        BIT = SHOT | BIT_FLG,           /// <summary> BYTE </summary>
        BYTE = SHOT | BYTE_FLG,
        /// <summary> WORD </summary>
        WORD = SHOT | WORD_FLG,
        /// <summary> DWORD </summary>
        DWORD = SHOT | DWORD_FLG,
    }
}

/*
 * Abstract base for one CNC machine connection. The constructor copies the equipment settings
 * (machine name, ID, model) into the shared CncMachineModel status object and prepares a
 * background thread bound to MainReceive. MainReceive then calls the subclass's DoReceive in an
 * endless loop, logs any exception, and raises reconn once IReadError passes 10. Subclasses
 * implement file transfer, macro variable, cutter and work offset access, and share the protected
 * handles, logger and flags. CncMsgToTxe re-decodes text as GB2312 or Shift-JIS, based on
 * IsGBCode's test of the first two bytes.
 */
using ZenviTo.Models;
using NLog;
using System;
using System.Threading;

namespace ZenviTo.CNCs
{
    /// <summary>
    /// 提供給CncBase建構 連線設定
    /// </summary>
    public abstract class CncBase
    {
        #region Constant

        protected ushort FFlibHndl;
        protected Logger logger;
        protected Thread _ReceiveThread;
        protected Thread _CncBase2;

        #endregion

        #region Members        
        public EquipmentTable EQPSetting { get; set; }
        public int EID { get; set; }
        public int Model { get; set; }        
        public QueueManager QueueMag = new QueueManager();
        public CncMachineModel CNC { get; set; } = new CncMachineModel();
        protected uint MakinoPro6_Handle = 0;
        protected uint MakinoCNC_Handle = 0;
        public Guid CncGuid { get; set; } = Guid.NewGuid();
        public int IReadError = 0;
        protected bool receiving = true;
        protected bool reconn = false;
        protected bool BolInit = false;

        #endregion

        #region 抽象類別

        /// <summary>
        /// 發送Queue至CNC
        /// </summary>
        public abstract void DoReceive();

        /// <summary>
        /// 上傳NC
        /// </summary>
        public abstract void CncFileUpload(string localPath, int IDestType, NcHistory GetObject);

        /// <summary>
        /// 下載NC
        /// </summary>
        public abstract void CncFileDowload(string localPath, string NCName, int IDestType, NcHistory GetObject);

        /// <summary>
        /// 刪除NC
        /// </summary>
        public abstract void CncFileDelete(string NCName, int IDestType);
               

        /// <summary>
        /// 讀取巨集變數
        /// </summary>
        public abstract void ReadMicro(short start, short end);

        /// <summary>
        /// 寫入POSTIO
        /// </summary>
        public abstract void WriteMicro(int no, double val);

        /// <summary>
        /// 取得刀補資訊
        /// </summary>
        public abstract void ReadCutter();


        /// <summary>
        /// 編輯刀具
        /// </summary>
        public abstract void WriteCutter(ToollifeData GetObject);

        /// <summary>
        /// 取得工件座標
        /// </summary>
        public abstract void ReadWorkOffset();
           

        /// <summary>
        /// 編輯工件座標
        /// </summary>
        public abstract void WriteWorkOffset(WorkOffsetData GetData);

        /// <summary>
        /// 下載使用者刀具備份
        /// </summary>
        public abstract void GetUserOperationRecordDowload(string localPath);

        #endregion

        /// <summary>
        /// 建構 連線設定
        /// </summary>
        public CncBase(ref Logger getLog, ref EquipmentTable eqpSetting)
        {
            try
            {
                // Initializers have already run, so CncGuid holds a new Guid and CNC exists.
                // Copying the Guid gives the status object the same identity as this instance.
                CNC.CncGuid = this.CncGuid;
                CNC.MachName = eqpSetting.MachName;
                logger = getLog;
                EQPSetting = eqpSetting;
                // The chained assignment writes EQPSetting.ID into EID and then into CNC.EID, so
                // ID 7 gives 7 in both.
                CNC.EID = this.EID = this.EQPSetting.ID;
                this.Model = this.EQPSetting.Model;
                // The subclass starts the thread at the end of its own constructor, so DoReceive
                // never runs on a half-built object.
                _ReceiveThread = new System.Threading.Thread(this.MainReceive);                
                // A background thread does not keep the process alive, so MainReceive's endless
                // loop cannot block shutdown.
                _ReceiveThread.IsBackground = true;
                CNC.strACTION = "連線中";  
            }
            catch (Exception e)
            {
                logger.Error(string.Format(" {0} 初始化失敗 {1}", GetType().Name, e));
            }
        }

        /// <summary>
        /// 開始通訊
        /// </summary>
        public void MainReceive()
        {
            // The loop has no exit. A DoReceive exception is logged and the next pass starts at
            // once, so one failed read does not stop communication.
            while (true)
            {
                try
                {
                    DoReceive();                    
                }
                catch (Exception eq)
                {
                    logger.Error(string.Format(" {0}  {1}", GetType().Name, eq));
                }
                // This class never lowers IReadError. Once the count reaches 11, every later pass
                // logs Fatal and sets reconn to true again until the count drops.
                if (this.IReadError > 10)
                {
                    logger.Fatal(string.Format(" {0} DoReceive ERROR COUNT {1} ConnMethod 準備重連 ", GetType().Name, this.IReadError));
                    this.reconn = true;
                }                
            }
        }

        /// <summary>
        /// CNC字串轉換
        /// </summary>
        public string CncMsgToTxe(string str)
        {
            // The string goes back to bytes in the system default code page. Those same bytes are
            // then read as GB2312 or Shift-JIS.
            var doString = System.Text.Encoding.Default.GetBytes(str);            
            if (this.IsGBCode(str))
            {
                return System.Text.Encoding.GetEncoding("GB2312").GetString(doString);
            }
            else
            {
                return System.Text.Encoding.GetEncoding("Shift-JIS").GetString(doString);
            }
        }

        /// <summary>
        /// 判斷是否為簡體字
        /// </summary>
        public bool IsGBCode(String str)
        {
            var doString = System.Text.Encoding.Default.GetBytes(str);
            // Empty or one-byte input cannot hold a two-byte character, so CncMsgToTxe takes the
            // Shift-JIS branch.
            if (doString.Length <= 1)
                return false;

            var p = doString[0];
            var e = doString[1];
            // Only the first two bytes are tested against the GB2312 hanzi range. For example,
            // bytes 176,161 pass, while 161,161 fail because the lead byte is below 176.
            if (p >= 176 && p <= 247 && e >= 160 && e <= 254)
                return true;
            return false;
        }
    }
}

/*
 * Holds the state read from a CNC machine as data objects for display: CncMachineModel gathers
 * identity, run status, counters, feed and spindle readings, program names and lists of alarms,
 * files, measurements, tool life and work offsets, while MicroData, ToollifeData and
 * WorkOffsetData describe single entries of those lists. Every class implements
 * INotifyPropertyChanged, but only some properties raise PropertyChanged, and those setters
 * compare with the stored value first, so writing the same value again notifies nobody. The rest
 * are auto-properties whose changes a bound view is not told about. RunInfo turns the numeric Run
 * code into text through a table filled in the constructor.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.Windows;

namespace ZenviTo.Models
{
    /// <summary>
    /// Nothing in this class talks to a machine; every value arrives through public setters, and
    /// CncGuid, EID and MachName identify which machine the snapshot describes.
    /// </summary>
    public class CncMachineModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached, so with no
        /// subscribers it does nothing; the name passed must match the property exactly for WPF
        /// bindings to refresh.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Maps Run status codes to display text for RunInfo; it is private and only the
        /// constructor adds to it, so its contents stay fixed after construction.
        /// </summary>
        Dictionary<int, string> RunDt = new Dictionary<int, string>();


        /// <summary>
        /// Fills RunDt with codes 0 to 8; Add throws on a duplicate key, so each code appears once,
        /// while the text may repeat, as codes 4 and 7 both map to the same word.
        /// </summary>
        public CncMachineModel()
        {
            RunDt.Add(0, "STOP");
            RunDt.Add(1, "HOLD");
            RunDt.Add(2, "STaRT");
            RunDt.Add(3, "MSTR(jog mdi)");
            RunDt.Add(4, "ReSTaRt");
            RunDt.Add(5, "PRSR");
            RunDt.Add(6, "NSRC");
            RunDt.Add(7, "ReSTaRt");
            RunDt.Add(8, "ReSET");
        }

        //各軸量測值
        public List<double> Abs_axisValueList { get; set; } = new List<double>();
        public List<double> Rel_axisValueList { get; set; } = new List<double>();
        public List<double> Mach_axisValueList { get; set; } = new List<double>();
        public List<double> Dist_axisValueList { get; set; } = new List<double>();

        //主軸及馬達負載 
        public List<LoadMeter> SpindleLoadList { get; set; } = new List<LoadMeter>();
        public List<LoadMeter> ServoLoadList { get; set; } = new List<LoadMeter>();

        public DateTime DT { get; set; } //設備現在時間

        public bool BolCncNcDowload { get; set; } //設備NC讀取

        private bool _BolConn;
        /// <summary>
        /// The setter raises PropertyChanged only when the flag actually flips, so setting true
        /// twice in a row notifies once.
        /// </summary>
        public bool BolConn
        {
            get { return _BolConn; }

            set
            {
                if (_BolConn != value)
                {
                    _BolConn = value;
                    OnPropertyChanged("BolConn");
                }
            }
        }

        public Guid CncGuid { get; set; } //設備GUID

        public int EID { get; set; } //設備ID

        public string MachName { get; set; } //設備名稱

        private string _strACTION;
        /// <summary>
        /// Notified on change like BolConn; string comparison is by value, so going from null to an
        /// empty string counts as a change and raises the event.
        /// </summary>
        public string strACTION
        {
            get { return _strACTION; }
            set
            {
                if (_strACTION != value)
                {
                    _strACTION = value;
                    OnPropertyChanged("strACTION");
                }
            }
        }

        /// <summary>
        /// CncType and CncTypeShow, like MtType and MtTypeShow below, are separate strings, so the
        /// shown name can differ from the stored one and nothing here keeps them in step.
        /// </summary>
        public string CncType { get; set; } //資料來自什麼設備 M80/17i

        public string CncTypeShow { get; set; } //資料來自什麼設備 M800/17i

        public string MtType { get; set; } //組合設備之名稱

        public string MtTypeShow { get; set; } //組合設備之名稱

        public string Series { get; set; } //系列

        public string NcVer { get; set; } //軟體之版本

        public string Model { get; set; } //模式

        /// <summary>
        /// Current and next tool numbers with their message texts; these are auto-properties, so a
        /// bound view is not told when they change.
        /// </summary>
        public int NowCutterID { get; set; }

        public string strNowCutterMsg { get; set; }

        public int NextCutterID { get; set; }

        public string strNextCutterMsg { get; set; }

        // *** 系統資訊
        public int Axes { get; set; } //機械控制軸之個數

        /// <summary>
        /// Axes and MaxAxes are independent ints; nothing checks that Axes stays at or below
        /// MaxAxes.
        /// </summary>
        public int MaxAxes { get; set; } //機械控制軸之個數

        public string ProductVersion { get; set; } //生產版本名稱

        public string MachineModel { get; set; } //設備型號

        public string MachineSeries { get; set; } //設備系列

        public string SerialNumber { get; set; } //設備序號

        // *** 狀態資訊区
        public double Pro6FPCT { get; set; }

        public double Pro6QPCT { get; set; }

        public double Pro6SpindleLoad { get; set; }

        public string Pro6Msg { get; set; }

        public double Pro6Speed { get; set; }

        public int InchUnit { get; set; } //設備是否為inch

        public int TnFig { get; set; } //機械主軸名稱

        public double CncToPcNumber { get; set; }

        public double PcToCncNumber { get; set; }

        public int UseMemory { get; set; }

        public int FreeMemory { get; set; }

        /// <summary>
        /// Nothing here keeps PathNo between 1 and MaxPathNo.
        /// </summary>
        public short PathNo { get; set; } //選擇的path號碼

        public short MaxPathNo { get; set; } //path總數。1-1路系統

        public short Aut { get; set; } //1:記憶

        private string _AutMsg;
        /// <summary>
        /// Aut itself raises no event, so a bound view only updates when AutMsg is set as well.
        /// </summary>
        public string AutMsg
        {
            get { return _AutMsg; }
            set
            {
                if (_AutMsg != value)
                {
                    _AutMsg = value;
                    OnPropertyChanged("AutMsg");
                }
            }
        }
        /// <summary>
        /// Run is an auto-property: assigning it raises no event, and RunInfo below is derived from
        /// it on each read.
        /// </summary>
        public short Run { get; set; } //0: STOP, 1: HOLD, 2: STaRT, 3: MSTR(jog, mdi), 4: ReSTaRt, 5: PRSR, 6: NSRC, 8: ReSET

        private string _RunMsg;
        /// <summary>
        /// RunMsg is stored text with change notification, unlike RunInfo, which is looked up from
        /// Run and never announced.
        /// </summary>
        public string RunMsg
        {
            get { return _RunMsg; }
            set
            {
                if (_RunMsg != value)
                {
                    _RunMsg = value;
                    OnPropertyChanged("RunMsg");
                }
            }
        }

        /// <summary>
        /// These flags are stored as short; the comments use 0 and 1, but any short value is
        /// accepted.
        /// </summary>
        public short Edit { get; set; } //0:編輯中, 1:完成

        public short Alarm { get; set; } //0:無, 1:有

        public short Warning { get; set; } //0:無, 1:有

        public short Emergency { get; set; } //0:無, 1:有

        public short Motion { get; set; } //0:無, 1:有

        public short TMmode { get; set; } //0:無, 1:有

        /// <summary>
        /// Looks the Run code up in RunDt on every read, e.g. Run = 2 gives "STaRT" and Run = 8
        /// gives "ReSET"; the short converts implicitly to the int key, and any Run outside 0 to 8,
        /// negatives included, makes the indexer throw KeyNotFoundException.
        /// </summary>
        public string RunInfo
        {
            get
            {
                return RunDt[this.Run];
            }
        }

        public int MeasureRun { get; set; }

        public int AutoRun { get; set; } 
        public int AutoStart { get; set; } //自動運行啟動
        public int AutoPause { get; set; } //自動運行暫停


        public int PartsNumber { get; set; }

        private int _ProductionCount;
        /// <summary>
        /// Notified only on a real change; TotalProductionCount beside it is an auto-property, so
        /// only this counter refreshes a bound view by itself.
        /// </summary>
        public int ProductionCount
        {
            get { 
                return this._ProductionCount; 
            }
            set
            {
                if (_ProductionCount != value)
                {
                    _ProductionCount = value;
                    OnPropertyChanged("ProductionCount");                    
                }
            }
        }

        public int TotalProductionCount { get; set; }

        /// <summary>
        /// Time figures are kept as preformatted strings, so no arithmetic on them happens in this
        /// class.
        /// </summary>
        public string strPowerTime { get; set; }

        public string strOperationHours { get; set; }

        public string strCuttingTime { get; set; }

        public string strCycleTime { get; set; }

        public string strGeneralTime { get; set; }

        public string strActualTime { get; set; }

        public double ActFeed { get; set; }

        public double ActSpeed { get; set; }

        public double FPCT { get; set; }

        public double QPCT { get; set; }

        public double SPCT { get; set; }

        /// <summary>
        /// The F, S, H, D, T, M and B code values are all held as doubles, with no range enforced
        /// here.
        /// </summary>
        public double FCode { get; set; }

        public double SCode { get; set; }

        public double HCode { get; set; }

        public double DCode { get; set; }

        public double TCode { get; set; }

        public double MCode { get; set; }

        public double BCode { get; set; }

        // 使用G55 - G59 select work coordinate pair#1, #3 - #6
        // 使用G54.1 P select external work coordinate pair#7 - #48
        public short OfsType { get; set; }

        /// <summary>
        /// UseNo is stored independently of OfsType, so nothing checks that it falls within the
        /// range the chosen offset type allows.
        /// </summary>
        public short UseNo { get; set; }

        // *** 對應程式用
        public int CNCDecimalPlaces { get; set; }
        /// <summary>
        /// Stored as given with no validation; CNCDecimalPlaces and CNCDecrWriteFig are ints, while
        /// CNCDecrRalFig is a double.
        /// </summary>
        public double CNCDecrRalFig { get; set; }

        public int CNCDecrWriteFig { get; set; }

        public short WorkOffsetNumber { get; set; } //使用辅助零位
        public string DriverName { get; set; }

        public string CurrDirName { get; set; }

        /// <summary>
        /// Notified on change; RunPrg below is an auto-property, so a change of the running program
        /// alone does not refresh a bound view. The backing field is declared after the property,
        /// which C# allows.
        /// </summary>
        public string MainPrg
        {
            get { return _MainPrg; }
            set
            {
                if (_MainPrg != value)
                {
                    _MainPrg = value;
                    OnPropertyChanged("MainPrg");
                }
            }
        }
        private string _MainPrg;
        public string RunPrg { get; set; }

        public int NCSequence { get; set; }

        public int Sequence { get; set; }

        public string PrgContent { get; set; }

        /// <summary>
        /// Nothing here adds NowTotalPower into SumTotalPower, so each figure holds only what the
        /// caller sets.
        /// </summary>
        public double NowTotalPower { get; set; }

        public double NowSpindlePower { get; set; }

        public double NowServoPower { get; set; }

        public double SumTotalPower { get; set; }

        public string AlarmShortMesage { get; set; }

        public string UserOperationRecord { get; set; }

        /// <summary>
        /// These lists start empty rather than null, so callers can enumerate or Add at once;
        /// adding to a List or replacing it raises no PropertyChanged.
        /// </summary>
        public List<CncAlarm> NowAlarm { get; set; } = new List<CncAlarm>();


        public List<CncAlarm> AlarmHistory { get; set; } = new List<CncAlarm>();


        public List<CncFile> FileList { get; set; } = new List<CncFile>();

        public List<MicroData> MicroList { get; set; } = new List<MicroData>();

        public List<ToollifeData> ToollifeList { get; set; } = new List<ToollifeData>();

        public List<string> AxisName { get; set; } = new List<string>();

        public List<WorkOffsetData> WorkOffsetList { get; set; } = new List<WorkOffsetData>();

    }

    //量測數據
    public class MicroData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public Guid CncGuid { get; set; }
        public int Index { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The setter skips notification when the value is unchanged; because NaN never equals
        /// itself, assigning NaN raises PropertyChanged on every assignment.
        /// </summary>
        private double _Value;
        public double Value //單位um
        {
            get
            {
                return _Value;
            }

            set
            {
                if (_Value != value)
                {
                    _Value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

    }


    //刀具壽命數據
    public class ToollifeData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// CncGuid and Index are plain values; nothing here checks that Index is unique within one
        /// machine.
        /// </summary>
        public Guid CncGuid { get; set; }
        public int Index { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The four compensation values notify on change, while GEOM, WEAR and the per-axis GEOM_X
        /// to WEAR_R values below are auto-properties that a bound view only sees when it reads
        /// them again.
        /// </summary>
        private double _LENGTH_GEOM;
        public double LENGTH_GEOM //刀具長幾何補正
        {
            get
            {
                return _LENGTH_GEOM;
            }

            set
            {
                if (_LENGTH_GEOM != value)
                {
                    _LENGTH_GEOM = value;
                    OnPropertyChanged("LENGTH_GEOM");
                }
            }
        }
        private double _LENGTH_WEAR;
        public double LENGTH_WEAR { //刀具長磨耗补正
            get
            {
                return _LENGTH_WEAR;
            }

            set
            {
                if (_LENGTH_WEAR != value)
                {
                    _LENGTH_WEAR = value;
                    OnPropertyChanged("LENGTH_WEAR");
                }
            }
        }
        private double _RADIUS_GEOM;
        public double RADIUS_GEOM//刀具半径幾何补正
        {
            get
            {
                return _RADIUS_GEOM;
            }

            set
            {
                if (_RADIUS_GEOM != value)
                {
                    _RADIUS_GEOM = value;
                    OnPropertyChanged("RADIUS_GEOM");
                }
            }
        }

        private double _RADIUS_WEAR;
        public double RADIUS_WEAR //刀具半径磨耗补正
        {
            get
            {
                return _RADIUS_WEAR;
            }

            set
            {
                if (_RADIUS_WEAR != value)
                {
                    _RADIUS_WEAR = value;
                    OnPropertyChanged("RADIUS_WEAR");
                }
            }
        }

        public double GEOM { get; set; } //刀具長幾何補正

        public double WEAR { get; set; } //刀具長磨耗补正

        private double _SLupperlimit;
        /// <summary>
        /// SLupperlimit and BTS are independent; nothing here stops BTS from exceeding the limit or
        /// raises anything when it does.
        /// </summary>
        public double SLupperlimit //刀具使用壽期上限
        {
            get
            {
                return _SLupperlimit;
            }

            set
            {
                if (_SLupperlimit != value)
                {
                    _SLupperlimit = value;
                    OnPropertyChanged("SLupperlimit");
                }
            }
        }

        private double _BTS;
        public double BTS //刀具使用壽期
        {
            get
            {
                return _BTS;
            }

            set
            {
                if (_BTS != value)
                {
                    _BTS = value;
                    OnPropertyChanged("BTS");
                }
            }
        }

        public double CuttingTime { get; set; } //刀具使用時間

        public double T { get; set; }

        public double X { get; set; } //刀具形狀 X座標

        public double Y { get; set; } //刀具形狀 Y座標

        public double Z { get; set; } //刀具形狀 Z座標

        public double R { get; set; } //刀具形狀 半徑R
        private double _Offset;
        public double Offset //original's number
        {
            get
            {
                return _Offset;
            }

            set
            {
                if (_Offset != value)
                {
                    _Offset = value;
                    OnPropertyChanged("Offset");
                }
            }
        }

        public double GEOM_X { get; set; } //刀具長幾何補正 X座標

        public double GEOM_Y { get; set; } //刀具長幾何補正 Y座標

        public double GEOM_Z { get; set; } //刀具長幾何補正 Z座標

        public double GEOM_R { get; set; } //刀具長幾何補正 半徑R

        public double WEAR_X { get; set; } //刀具長磨耗补正 X座標

        public double WEAR_Y { get; set; } //刀具長磨耗补正 Y座標

        public double WEAR_Z { get; set; } //刀具長磨耗补正 Z座標

        public double WEAR_R { get; set; } //刀具長磨耗补正 半徑R
        private int _CountAlarm;
        /// <summary>
        /// The three counters notify only on a real change; the warning percentage they count
        /// against is not held in this class.
        /// </summary>
        public int CountAlarm //刀具壽期%大於設定上限執行次數
        {
            get
            {
                return _CountAlarm;
            }

            set
            {
                if (_CountAlarm != value)
                {
                    _CountAlarm = value;
                    OnPropertyChanged("CountAlarm");
                }
            }
        }

        private int _CountWarning;
        public int CountWarning //刀具壽期%大於設定警示%執行次數
        {
            get
            {
                return _CountWarning;
            }

            set
            {
                if (_CountWarning != value)
                {
                    _CountWarning = value;
                    OnPropertyChanged("CountWarning");
                }
            }
        }

        private int _CountActual;
        public int CountActual //刀具壽期剩餘%執行次數
        {
            get
            {
                return _CountActual;
            }

            set
            {
                if (_CountActual != value)
                {
                    _CountActual = value;
                    OnPropertyChanged("CountActual");
                }
            }
        }

    }

    //辅助坐标数据
    public class WorkOffsetData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public Guid CncGuid { get; set; }
        public int Index { get; set; } //G54-0, P1-1, P2-2...
        public string Name { get; set; } 
        /// <summary>
        /// Only X, Y, Z, C and A have slots, each notified on change; an axis with another letter
        /// has nowhere to go in this type.
        /// </summary>
        private double _X;
        public double X
        {
            get
            {
                return _X;
            }

            set
            {
                if (_X != value)
                {
                    _X = value;
                    OnPropertyChanged("X");
                }
            }
        }
        private double _Y;
        public double Y
        {
            get
            {
                return _Y;
            }

            set
            {
                if (_Y != value)
                {
                    _Y = value;
                    OnPropertyChanged("Y");
                }
            }
        }
        private double _Z;
        public double Z
        {
            get
            {
                return _Z;
            }

            set
            {
                if (_Z != value)
                {
                    _Z = value;
                    OnPropertyChanged("Z");
                }
            }
        }
        private double _C;
        public double C
        {
            get
            {
                return _C;
            }

            set
            {
                if (_C != value)
                {
                    _C = value;
                    OnPropertyChanged("C");
                }
            }
        }
        private double _A;
        public double A
        {
            get
            {
                return _A;
            }

            set
            {
                if (_A != value)
                {
                    _A = value;
                    OnPropertyChanged("A");
                }
            }
        }


    }

}

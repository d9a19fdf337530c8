/*
 * Keeps the shared CNC snapshot of one machine controller up to date over a COM session, and runs
 * file and data jobs against that controller. DoReceive is the poll step. While disconnected it
 * alternates between closing the old session and reconnecting. While connected it does one-time
 * reads guarded by BolInit, then status, mode and program reads, and at most one job from
 * QueueMag. The public transfer, backup, restore and write methods only queue jobs, so those jobs
 * run later inside a connected poll. Several jobs clear BolInit, so the next poll repeats the
 * one-time reads and rebuilds the file list.
 */
using EZNCAUTLib;
using ZenviTo.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.IO;
using System.Net.NetworkInformation;

namespace ZenviTo.CNCs
{
    public class MelvirixMachine : CncBase
    {
        /// <summary>
        /// Status of the latest controller call, shared by the poll step and every queued job. Zero
        /// is read as success nearly everywhere, but drive information and directory searches are
        /// tested for a positive value instead. One field serves all calls, so any check must read
        /// it right after the call it belongs to, before the next call overwrites it.
        /// </summary>
        private int RetrunCode;
        /// <summary>
        /// The open session, or null after DisConnect. DoReceive reads null as "call Connect next"
        /// and non-null as "close the old session first". Connect replaces it with a new object
        /// only after the ping succeeds.
        /// </summary>
        DispEZNcCommunication oEZNcAutCom = new DispEZNcCommunication();
        /// <summary>
        /// Host name passed to every Open3 attempt, both while probing system types and when the
        /// type is already known.
        /// </summary>
        private string hostName = "EZNC_LOCALHOST";
        private int lMachine = 2;
        /// <summary>
        /// Timeout value handed to Open3. A full probe tries up to six types in a row, so a connect
        /// that fails on every type can wait through up to six of these timeouts inside one poll.
        /// </summary>
        private int lTimeOut = 10;
        /// <summary>
        /// Zero means the system type is not yet known, and Connect then probes types 5 to 10. Once
        /// a configured Model or a successful probe sets it, later reconnects open that type
        /// directly. Its string form in CNC.CncType later picks the file sets for the tool and
        /// backup jobs.
        /// </summary>
        public int SysType = 0;
        private TimeSpan spWorkMin;
        /// <summary>
        /// Set to true when a backup or restore job reaches its end without an exception, even if
        /// single copies inside it failed. Per-file results for backups go to BackActList.
        /// </summary>
        public bool BolBackOk { get; set; } = false;
        /// <summary>
        /// Set by CncBackDowload. It is 1 when files were copied from the manual-backup listing,
        /// and 2 when the fixed per-type file list was used instead.
        /// </summary>
        public int IBackType { get; set; } = 0;
        private Logger Log;
        /// <summary>
        /// Looks up text for a return code by its hex string. The key comes from ToString("X4"), so
        /// 0 becomes "0000" and 255 becomes "00FF". A negative code prints as all eight hex digits.
        /// </summary>
        private MelvirixAlarm MapCode = new MelvirixAlarm();
        /// <summary>
        /// Filled by CncTOOLFileDowload with one entry per attempted copy, whether it succeeded or
        /// not. Entries are only ever appended here.
        /// </summary>
        public List<SimpleFileInfo> BackToolFileList = new List<SimpleFileInfo>();

        /// <summary>
        /// Set to true once a tool download job finishes without an exception, whatever the single
        /// copy results were.
        /// </summary>
        public bool BolBackToolOk { get; set; } = false;
        /// <summary>
        /// Run-state texts picked by index in DoReceive. Entry 0 is the default, and entries 3, 2
        /// and 1 are chosen by the combination of AutoRun, AutoStart and AutoPause.
        /// </summary>
        List<string> runList = new List<string>() { "RESET", "STOP", "HOLD", "START" };

        /// <summary>
        /// Index 0 is empty so that entry i names axis number i, which matches the 1-based axis
        /// loops. With six entries, axis numbers up to 5 have a name.
        /// </summary>
        List<string> CNC_AXName = new List<string>() { "", "X", "Y", "Z", "A", "5" };
        /// <summary>
        /// History of download and upload jobs. Downloads add their record even after a caught
        /// exception; uploads add theirs only when no exception occurred.
        /// </summary>
        public List<NcHistory> NCActList = new List<NcHistory>();
        /// <summary>
        /// History of backup copies, one record per file, written through addBackHistroy.
        /// </summary>
        public List<BackHistroy> BackActList = new List<BackHistroy>();

        /// <summary>
        /// Counts connected polls. DoReceive reruns MemoryNcInfo when this reaches 30 and then
        /// resets it to zero.
        /// </summary>
        private int iPollCount = 0;

        public bool BoolAutoNCUpload { get; set; } = false;

        /// <summary>
        /// Pre-sizes the position, spindle and servo lists so the reading methods can assign by
        /// index without calling Add. Each position list gets eight zero entries, the spindle list
        /// four meters and the servo list eight. Position and servo values are stored at the index
        /// equal to the axis number, starting at 1. The polling thread starts last.
        /// </summary>
        public MelvirixMachine(ref Logger getLog, ref EquipmentTable eqpSetting) : base(ref getLog, ref eqpSetting)
        {
            Log = getLog;
            for (int i = 1; i <= 8; i++)
            {
                CNC.Mach_axisValueList.Add(0);
                CNC.Abs_axisValueList.Add(0);
                CNC.Rel_axisValueList.Add(0);
                CNC.Dist_axisValueList.Add(0);
            }
            // The spindle list gets four meters, but CncRdsp_Load fills only entry 0.
            for (int i = 0; i < 4; i++)
            {
                LoadMeter meter = new LoadMeter();
                CNC.SpindleLoadList.Add(meter);
            }
            for (int i = 0; i < 8; i++)
            {
                LoadMeter meter = new LoadMeter();
                CNC.ServoLoadList.Add(meter);
            }
            _ReceiveThread.Start();
        }

        /// <summary>
        /// Runs on the finalizer thread when the object is collected. It closes the session only if
        /// the connection flag is still set.
        /// </summary>
        ~MelvirixMachine()
        {
            if (CNC.BolConn) DisConnect();
        }


        /// <summary>
        /// Pings the configured IP, builds a new session object, points it at the configured IP and
        /// port, and opens it. With a known SysType, a single Open3 call decides the result. With
        /// SysType 0 it tries types 5 through 10 in order and keeps the first one that opens.
        /// BolConn ends true only when Open3 returns 0.
        /// </summary>
        private void Connect()
        {
            try
            {
                // BolConn is cleared before any attempt, so a ping failure, a failed open or an
                // exception all leave the machine marked disconnected.
                CNC.DT = DateTime.Now;
                CNC.BolConn = false;
                using (Ping ping = new Ping())
                {
                    // Any ping status other than Success skips the whole open step without a log
                    // line. The session field is not replaced in that case, so after a DisConnect
                    // it stays null and the next poll calls Connect again.
                    PingReply pingReply = ping.Send(EQPSetting.IP);
                    if (pingReply.Status == IPStatus.Success)
                    {
                        // A fresh object is made for each attempt, so no state from the closed
                        // session carries over.
                        oEZNcAutCom = new DispEZNcCommunication();
                        // This return value is overwritten by the following Open3 call without
                        // being checked.
                        RetrunCode = oEZNcAutCom.SetTCPIPProtocol(EQPSetting.IP, EQPSetting.Port);
                        // A non-zero configured Model takes priority over probing and is copied
                        // into SysType, CncType and the display name.
                        if (Model != 0)
                        {
                            SysType = Model;
                            CNC.CncType = Model.ToString();
                            // The enum cast only names the value; a number with no EZSYS member
                            // prints as its digits.
                            CNC.CncTypeShow = ((EZSYS)Model).ToString();
                        }
                        if (SysType == 0)
                        {
                            // The probe order is 5, 6, 7, 8, 9, 10. Each value is combined with
                            // bit 65536 before opening; for example, i = 7 gives 7 | 65536 =
                            // 65543. The first type that opens wins, so a controller that would
                            // accept two types ends up with the lower one.
                            for (int i = 5; i < 11; i++)
                            {
                                int SysTypeThis = i | 65536;
                                RetrunCode = oEZNcAutCom.Open3(SysTypeThis, EQPSetting.ID, lTimeOut, hostName);
                                if (RetrunCode == 0)
                                {
                                    CNC.BolConn = true;
                                    CNC.DT = DateTime.Now;
                                    SysType = i;
                                    CNC.CncType = i.ToString();
                                    CNC.CncTypeShow = ((EZSYS)i).ToString();
                                    // On success the probed type is kept in SysType, so later
                                    // reconnects skip the probe loop and go straight to the
                                    // single-open branch.
                                    Log.Trace($" {EQPSetting.MachName}   {GetType().Name} {i} RetrunCode   {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                                    break;
                                }
                                else
                                {
                                    CNC.BolConn = false;
                                    // Each failed type logs its own line, so a probe where nothing
                                    // opens leaves six trace lines behind.
                                    Log.Trace($" {EQPSetting.MachName}   {GetType().Name} {i} RetrunCode   {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                                }
                            }
                        }
                        else
                        {
                            // The same 65536 bit is added to the known type, as in the probe loop.
                            int SysTypeThis = SysType | 65536;
                            RetrunCode = oEZNcAutCom.Open3(SysTypeThis, EQPSetting.ID, lTimeOut, hostName);
                            if (RetrunCode == 0)
                            {
                                CNC.BolConn = true;
                                CNC.DT = DateTime.Now;
                                Log.Trace($" {EQPSetting.MachName}   {GetType().Name}  RetrunCode   {MapCode.RetrunCode[RetrunCode.ToString("X4")]}  ");
                            }
                            else
                            {
                                CNC.BolConn = false;
                                Log.Trace($" {EQPSetting.MachName}   {GetType().Name}  RetrunCode   {MapCode.RetrunCode[RetrunCode.ToString("X4")]}  ");
                            }
                        }
                    }
                    ping.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Exceptions, for example from the ping, end here with BolConn still false and a
                // status text in strACTION. The next poll tries again.
                CNC.strACTION = "無法Ping該ip";
                Log.Error(" Connect Error" + ex);
            }
        }

        /// <summary>
        /// Close2 is called with 1 and its result is kept in RetrunCode. The field is set to null
        /// either way, which tells DoReceive that the next disconnected poll should call Connect.
        /// </summary>
        private void DisConnect()
        {
            if (oEZNcAutCom != null) RetrunCode = oEZNcAutCom.Close2(1);
            oEZNcAutCom = null;
        }

        /// <summary>
        /// One poll step. When disconnected, it closes or connects, then waits five seconds. When
        /// connected, it runs the one-time block if BolInit is false, reads run state, mode bits
        /// and the main program, refreshes the file list every thirty polls, and runs one queued
        /// job.
        /// </summary>
        public override void DoReceive()
        {
            if (!CNC.BolConn)
            {
                // Reconnecting takes two polls when a session object still exists: the first poll
                // closes it and sets it to null, and the next one calls Connect. A failed Connect
                // after a good ping leaves a new object behind, so the close-then-connect cycle
                // repeats, with the five-second wait after each step.
                if (oEZNcAutCom == null)
                {
                    Connect();

                }
                else
                {
                    DisConnect();
                }
            }

            if (!CNC.BolConn)
            {
                // The condition never becomes true, so SpinUntil returns only after its full 5000
                // ms timeout, blocking the calling thread for that whole time.
                SpinWait.SpinUntil(() => false, 5000);
                // The status text is written after the wait, not before it.
                CNC.strACTION = "等5秒後重連";
            }
            else
            {
                CNC.strACTION = "已連線";
                // Runs once per session, and again whenever a queued job clears BolInit. BolInit
                // becomes true only after the last step, so a throw part-way through leaves it
                // false and the block starts over on the next call.
                if (!BolInit)
                {
                    // This first drive-information result is not used. The call is repeated
                    // further down, where its text sets the drive paths.
                    RetrunCode = oEZNcAutCom.File_GetDriveInformation(out string driveInformation);
                    object parameter;
                    // The parameter comes back as an object holding an object array. Element 0
                    // becomes MaxAxes and Axes, which bound every per-axis loop in this class.
                    RetrunCode = oEZNcAutCom.Parameter_GetData3(34, 1002, 1, 1, out parameter);
                    if (RetrunCode == 0)
                    {
                        CNC.MaxAxes = Convert.ToInt16(((object[])parameter)[0]);
                        CNC.Axes = CNC.MaxAxes;
                    }
                    // Reads three name entries. Reading index 2 requires the returned array to
                    // hold at least three items.
                    RetrunCode = oEZNcAutCom.Parameter_GetData3(34, 1026, 3, 1, out parameter);
                    if (RetrunCode == 0)
                    {
                        Log.Trace("AxisName 0 " + ((object[])parameter)[0].ToString());
                        Log.Trace("AxisName 1 " + ((object[])parameter)[1].ToString());
                        Log.Trace("AxisName  2 " + ((object[])parameter)[2].ToString());
                        CNC.AxisName.Clear();
                        // Builds a five-entry AxisName list. For MaxAxes 4 and names X, Y, Z, the
                        // list is X, Y, Z, A, --. For MaxAxes 2 it is --, first name, second name,
                        // --, --. Any MaxAxes outside 2 to 5 leaves AxisName empty after the
                        // Clear.
                        switch (CNC.MaxAxes)
                        {
                            case 2:
                                CNC.AxisName.Add("--");
                                CNC.AxisName.Add(((object[])parameter)[0].ToString());
                                CNC.AxisName.Add(((object[])parameter)[1].ToString());
                                CNC.AxisName.Add("--");
                                CNC.AxisName.Add("--");
                                break;
                            case 3:
                                CNC.AxisName.Add(((object[])parameter)[0].ToString());
                                CNC.AxisName.Add(((object[])parameter)[1].ToString());
                                CNC.AxisName.Add(((object[])parameter)[2].ToString());
                                CNC.AxisName.Add("--");
                                CNC.AxisName.Add("--");
                                break;
                            case 4:
                                CNC.AxisName.Add(((object[])parameter)[0].ToString());
                                CNC.AxisName.Add(((object[])parameter)[1].ToString());
                                CNC.AxisName.Add(((object[])parameter)[2].ToString());
                                CNC.AxisName.Add("A");
                                CNC.AxisName.Add("--");
                                break;
                            case 5:
                                CNC.AxisName.Add(((object[])parameter)[0].ToString());
                                CNC.AxisName.Add(((object[])parameter)[1].ToString());
                                CNC.AxisName.Add(((object[])parameter)[2].ToString());
                                CNC.AxisName.Add("A");
                                CNC.AxisName.Add("5");
                                break;
                        }
                    }
                    // The version string is stored in NcVer. The system information read that
                    // follows is only logged.
                    RetrunCode = oEZNcAutCom.System_GetVersion(1, 0, out string systemVersion);
                    if (RetrunCode == 0)
                    {
                        Log.Trace($"System_GetVersion {systemVersion} ");
                        CNC.NcVer = systemVersion;
                    }
                    RetrunCode = oEZNcAutCom.System_GetSystemInformation(1, out int systemInformation);
                    if (RetrunCode == 0)
                    {
                        Log.Trace($"System_GetSystemInformation {systemInformation} ");
                    }
                    // This serial number is only logged, through the reused systemVersion
                    // variable. The value stored in SerialNumber comes from the second serial call
                    // below.
                    RetrunCode = oEZNcAutCom.System_GetSerialNo(out systemVersion);
                    if (RetrunCode == 0)
                    {
                        Log.Trace($"System_GetSerialNo {systemVersion} ");
                    }
                    // Success is tested as a positive return here. The text has its CR LF pairs
                    // removed, then becomes DriverName and the base of CurrDirName, so every
                    // controller path built later starts with it. If the call does not return a
                    // positive value, both keep their earlier values.
                    RetrunCode = oEZNcAutCom.File_GetDriveInformation(out driveInformation);
                    if (RetrunCode > 0)
                    {
                        driveInformation = driveInformation.Replace("\r\n", "");
                        CNC.CurrDirName = $@"{driveInformation}\PRG\USER\";
                        CNC.DriverName = driveInformation;
                    }

                    RetrunCode = oEZNcAutCom.System_GetSerialNo(out string strSerialNo);
                    if (RetrunCode == 0)
                    {
                        CNC.SerialNumber = strSerialNo;
                    }

                    // Selects path 1 before the tool queries. The later file listing and backup
                    // code also calls SetHead(1) before it runs.
                    RetrunCode = oEZNcAutCom.SetHead(1);
                    if (RetrunCode == 0) CNC.PathNo = 1;
                    // Tool_GetType gives OfsType, which decides how many offset fields ReadCutter
                    // reads and WriteCutter writes. The tool set size gives UseNo, the upper index
                    // for ReadCutter. Neither return code is checked.
                    RetrunCode = oEZNcAutCom.Tool_GetType(out int toolType);
                    CNC.OfsType = toolType.ToShort();
                    RetrunCode = oEZNcAutCom.Tool_GetToolSetSize(out int toolSetSize);
                    CNC.UseNo = toolSetSize.ToShort();
                    // Free space of the program folder, stored only when the call returns 0.
                    RetrunCode = oEZNcAutCom.File_GetDriveSize(CNC.DriverName + @"\PRG\USER\", out int driveSize);
                    if (RetrunCode == 0)
                    {
                        CNC.FreeMemory = driveSize;
                    }
                    // The file list is built before BolInit is set, so a job that clears BolInit
                    // gets a fresh list on the next poll.
                    MemoryNcInfo();
                    BolInit = true;
                }
                int GetRunStatus = 0;
                // Run-status items 0 to 3 fill MeasureRun, AutoRun, AutoStart and AutoPause. A
                // failed read leaves that field with its value from an earlier poll.
                for (int i = 0; i < 4; i++)
                {
                    RetrunCode = oEZNcAutCom.Status_GetRunStatus(i, out GetRunStatus);
                    if (RetrunCode == 0)
                    {
                        switch (i)
                        {
                            case 0:
                                CNC.MeasureRun = GetRunStatus;
                                break;
                            case 1:
                                CNC.AutoRun = GetRunStatus;
                                break;
                            case 2:
                                CNC.AutoStart = GetRunStatus;
                                break;
                            case 3:
                                CNC.AutoPause = GetRunStatus;
                                break;
                        }
                    }
                    else
                    {
                        // ToString("X4") prints a negative int as all eight hex digits, so this
                        // compares against one exact failure code. Clearing BolConn does not end
                        // this poll: the reads below still run, and the next DoReceive sees the
                        // flag and closes the session.
                        if (RetrunCode.ToString("X4") == "8004019D") //CTRACE無法讀取unscsi.exe Status_GetRunStatus
                        {
                            CNC.BolConn = false;
                        }
                    }
                }

                // RESET is the default. With AutoRun 1, AutoStart and AutoPause decide: 1 and 0
                // gives START, 0 and 1 gives HOLD, and 0 and 0 gives STOP. Any other mix,
                // including AutoRun 0 or both flags 1, stays RESET.
                CNC.RunMsg = runList[0];
                if (CNC.AutoRun == 1 && CNC.AutoStart == 1 && CNC.AutoPause == 0) CNC.RunMsg = runList[3];
                if (CNC.AutoRun == 1 && CNC.AutoStart == 0 && CNC.AutoPause == 1) CNC.RunMsg = runList[2];
                if (CNC.AutoRun == 1 && CNC.AutoStart == 0 && CNC.AutoPause == 0) CNC.RunMsg = runList[1];

                // Reads a block from device XC00, with the block length taken from PLC.BIT. The
                // result is cast to an int array, and each element is tested against 1 by its
                // position.
                int DeviceType = 12;
                string sAdr = "XC00";
                int size = Convert.ToInt32(PLC.BIT);
                RetrunCode = oEZNcAutCom.Device_ReadBlock(DeviceType, sAdr, size, out Object data);

                if (RetrunCode == 0)
                {
                    // Every element equal to 1 overwrites Aut and AutMsg, so the highest set
                    // position wins: with positions 0 and 8 both at 1, the result is MEM. If no
                    // element is 1, Aut and AutMsg keep their previous values.
                    int[] resultArr = (int[])data;
                    for (int i = 0; i < resultArr.Length; i++)
                    {
                        if (resultArr[i] == 1)
                        {
                            switch (i)
                            {
                                case 0:
                                    CNC.Aut = 5;
                                    CNC.AutMsg = "JOG";
                                    break;
                                case 1:
                                    CNC.Aut = 4;
                                    CNC.AutMsg = "HANDLE";
                                    break;
                                case 4:
                                    CNC.Aut = 9;
                                    CNC.AutMsg = "REF";
                                    break;
                                case 8:
                                    CNC.Aut = 1;
                                    CNC.AutMsg = "MEM";
                                    break;
                                case 9:
                                    CNC.Aut = 2;
                                    CNC.AutMsg = "****";
                                    break;
                                case 10:
                                    CNC.Aut = 10;
                                    CNC.AutMsg = "REMOTE";
                                    break;
                                case 11:
                                    CNC.Aut = 0;
                                    CNC.AutMsg = "MDI";
                                    break;
                                // Positions 2, 3, 5, 6 and 7, and any above 11, land here with the
                                // same code and text as position 9.
                                default:
                                    CNC.Aut = 2;
                                    CNC.AutMsg = "****";
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    if (RetrunCode.ToString("X4") == "8004019D") //CTRACE無法讀取unscsi.exe Status_GetRunStatus
                    {
                        CNC.BolConn = false;
                    }
                }

                // EZNC.MAINPRG selects which program number to read. The text goes to MainPrg only
                // on a zero return.
                int mainPrg = Convert.ToInt32(EZNC.MAINPRG);
                RetrunCode = oEZNcAutCom.Program_GetProgramNumber2(mainPrg, out string programNumber);
                if (RetrunCode == 0)
                {
                    CNC.MainPrg = programNumber;
                }
                else
                {
                    if (RetrunCode.ToString("X4") == "8004019D") //CTRACE無法讀取unscsi.exe Status_GetRunStatus
                    {
                        CNC.BolConn = false;
                    }
                }
                // The check runs before the increment, so the first refresh comes on the 31st
                // connected poll after a reset, then every 30 polls. This is in addition to the
                // refresh done by the one-time block.
                if (iPollCount >= 30)
                {
                    iPollCount = 0;
                    MemoryNcInfo();
                }
                // At most one queued job runs per connected poll, on the thread that calls
                // DoReceive, so a job does not run at the same time as this poll's own reads. Jobs
                // added while the machine is disconnected wait until a connection is up.
                if (!QueueMag.IsEmpty)
                {
                    Log.Info($" {GetType().Name}  執行QueueMag");
                    Action eventHandler = QueueMag.Pop();
                    // The download, upload, delete, backup, restore, log and tool jobs catch their
                    // own exceptions. The cutter, variable and work-offset write jobs do not, so
                    // an exception from one of those leaves DoReceive before iPollCount is
                    // incremented.
                    eventHandler.Invoke();
                }
                iPollCount++;
            }
        }

        /// <summary>
        /// Fills spindle entry 0 only. Monitor items 3, 2 and 1 become Value, SPEED and Deviation,
        /// and Name and Unit are fixed. Return codes are not checked, and the diagnosis read at the
        /// end is not stored. This method runs on the caller's thread.
        /// </summary>
        public void CncRdsp_Load()
        {

            oEZNcAutCom.Monitor_GetSpindleMonitor(3, 1, out int iValue, out string strValue);
            CNC.SpindleLoadList[0].Name = "S1";
            CNC.SpindleLoadList[0].Value = iValue;
            CNC.SpindleLoadList[0].Unit = "%";
            oEZNcAutCom.Monitor_GetSpindleMonitor(2, 1, out iValue, out strValue);
            CNC.SpindleLoadList[0].SPEED = iValue;
            oEZNcAutCom.Monitor_GetSpindleMonitor(1, 1, out iValue, out strValue);
            CNC.SpindleLoadList[0].Deviation = iValue;
            oEZNcAutCom.Monitor_GetSpindleDiagnosis(1, 0, out iValue, out strValue);
        }

        public void CncSv_Load()
        {
            
            // Axis numbers run from 1 to MaxAxes. They index ServoLoadList, which has eight
            // entries, and CNC_AXName, which names axes 1 to 5 as the init block does.
            for (int i = 1; i <= CNC.MaxAxes; i++)
            {
                
                CNC.ServoLoadList[i].Name = CNC_AXName[i];
                oEZNcAutCom.Monitor_GetServoMonitor(i, 3, out Int32 iValue, out String strValue);
                // Readings of 32768 and above are stored as 0, for load here and for speed below.
                // For example, 40000 becomes 0 while 120 stays 120.
                if (iValue >= 32768)
                {
                    CNC.ServoLoadList[i].Value = 0;
                }
                else
                {
                    CNC.ServoLoadList[i].Value = iValue;
                }
                CNC.ServoLoadList[i].Unit = "%";
                oEZNcAutCom.Monitor_GetServoMonitor(i, 2, out iValue, out strValue);
                if (iValue >= 32768)
                {
                    CNC.ServoLoadList[i].SPEED = 0;
                }
                else
                {
                    CNC.ServoLoadList[i].SPEED = iValue;
                }
                
                // Items 4 and 5 fill MAXCUR1 and MAXCUR2. OverLoad is also read with item 5, and
                // item 101 is read with its result discarded. None of these readings are clamped,
                // and no return code is checked.
                oEZNcAutCom.Monitor_GetServoMonitor(i, 4, out iValue, out strValue);
                CNC.ServoLoadList[i].MAXCUR1 = iValue;
                oEZNcAutCom.Monitor_GetServoMonitor(i, 5, out iValue, out strValue);
                CNC.ServoLoadList[i].MAXCUR2 = iValue;
                
                oEZNcAutCom.Monitor_GetServoMonitor(i, 5, out iValue, out strValue);
                CNC.ServoLoadList[i].OverLoad = iValue;
                oEZNcAutCom.Monitor_GetServoMonitor(i, 101, out iValue, out strValue);
            }
        }

        /// <summary>
        /// Four passes over axes 1 to MaxAxes fill the machine, work, current and distance
        /// positions at the axis-number index. The position lists have eight entries, indices 0 to
        /// 7, so MaxAxes must stay at 7 or below here. Return codes are not checked.
        /// </summary>
        public void CncRdPosition()
        {
            double getData = 0;
            int iReterr = 0;
            for (int i = 1; i <= CNC.MaxAxes; i++)
            {
                // iReterr is passed by value as 0 each time; the reading comes back through
                // getData.
                oEZNcAutCom.Position_GetMachinePosition2(i, out getData, iReterr);
                CNC.Mach_axisValueList[i] = getData;
            }
            for (int i = 1; i <= CNC.MaxAxes; i++)
            {
                oEZNcAutCom.Position_GetWorkPosition2(i, out getData, iReterr);
                CNC.Abs_axisValueList[i] = getData;
            }
            for (int i = 1; i <= CNC.MaxAxes; i++)
            {
                oEZNcAutCom.Position_GetCurrentPosition(i, out getData);
                CNC.Rel_axisValueList[i] = getData;
            }
            for (int i = 1; i <= CNC.MaxAxes; i++)
            {
                oEZNcAutCom.Position_GetDistance2(i, out getData, iReterr);
                CNC.Dist_axisValueList[i] = getData;
            }
            
        }

        /// <summary>
        /// Rebuilds AlarmHistory from scratch on each call, with one entry per line of the alarm
        /// text, all tagged with the same type. A null message leaves the history empty.
        /// </summary>
        private void GetAlarm()
        {
            CNC.AlarmHistory.Clear();
            int iLanguage = 10;
            string bstrMessage = null;
            // ALM.STOP_CODE selects which alarm group is read, and the same number is stored as
            // each entry's AlarmType.
            int iType = Convert.ToInt32(ALM.STOP_CODE);
            RetrunCode = oEZNcAutCom.System_GetAlarm2(iLanguage, iType, out bstrMessage);
            if (bstrMessage != null)
            {
                // StringSplitOptions.None keeps empty pieces, so a text ending in a newline adds a
                // final empty alarm. For example, two lines followed by a newline give three
                // entries.
                string[] arrMessage = bstrMessage.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                foreach (var msg in arrMessage)
                {
                    CncAlarm objAlarm = new CncAlarm();
                    objAlarm.AlarmMsg = msg;
                    objAlarm.AlarmType = iType;
                    CNC.AlarmHistory.Add(objAlarm);
                }
            }
        }

        /// <summary>
        /// Lists the files in the manual-backup folder and then in its PLC subfolder, all tagged
        /// IType 1, in one list. The backup and restore jobs use this list to pick their mode: an
        /// empty list sends them to their fixed per-type file sets.
        /// </summary>
        private List<CncFile> GetNcSCFileList()
        {
            List<CncFile> MillingList = new List<CncFile>();
            oEZNcAutCom.SetHead(1);
            string bstrDirName = CNC.DriverName + @"\IC1\BACKUP_MANUAL\";
            int iType = Convert.ToInt32(DISK.MS_DOS | DISK.EXR2 | DISK.EXR4);
            string bstrInf = "";
            RetrunCode = oEZNcAutCom.File_FindDir2(bstrDirName, iType, out bstrInf);
            // The first entry comes from the find call itself and the rest from FindNextDir2. The
            // loop ends when FindNextDir2 returns 0 or no entry.
            if (RetrunCode > 0)
            {
                if (bstrInf != null && bstrInf != "")
                {
                    // Each entry is tab-separated: field 0 is the name, 1 the size, 2 the date
                    // text and 3 the command text. An entry with fewer than four fields throws
                    // when field 2 or 3 is read.
                    string[] infoFile = bstrInf.Split('\t');
                    CncFile file = new CncFile();
                    file.CncGuid = CncGuid;
                    file.Name = infoFile[0];
                    file.IType = 1;
                    DateTime parsedDate;
                    // A date that parses is reformatted as year-month-day hour:minute. Anything
                    // else gets a fixed fallback text, so the field is never left empty.
                    if (DateTime.TryParse(infoFile[2], out parsedDate))
                    {
                        file.strDatetime = parsedDate.ToString("yyyy-MM-dd HH:mm");
                    }
                    else
                    {
                        file.strDatetime = "1989-07-27 07:27";
                    }
                    file.Command = infoFile[3];
                    // ToInt32OrDefault turns the size text into an int. Every listing in this
                    // class parses sizes the same way.
                    file.Size = infoFile[1].ToInt32OrDefault();
                    MillingList.Add(file);
                }
                do
                {
                    RetrunCode = oEZNcAutCom.File_FindNextDir2(out bstrInf);
                    if (bstrInf == null)
                    {
                        RetrunCode = 0;
                    }
                    if (bstrInf != "" && bstrInf != null)
                    {
                        string[] infoFile = bstrInf.Split('\t');
                        CncFile file = new CncFile();
                        file.CncGuid = CncGuid;
                        file.Name = infoFile[0];
                        DateTime parsedDate;
                        if (DateTime.TryParse(infoFile[2], out parsedDate))
                        {
                            file.strDatetime = parsedDate.ToString("yyyy-MM-dd HH:mm");
                        }
                        else
                        {
                            file.strDatetime = "1989-07-27 07:27";
                        }
                        file.Command = infoFile[3];
                        file.Size = infoFile[1].ToInt32OrDefault();
                        file.IType = 1;
                        MillingList.Add(file);
                    }
                } while (RetrunCode != 0);
            }
            // The PLC subfolder is scanned only when File_ResetDir returns a positive value.
            RetrunCode = oEZNcAutCom.File_ResetDir();
            if (RetrunCode > 0)
            {
                bstrDirName = CNC.DriverName + @"\IC1\BACKUP_MANUAL\PLC\";
                iType = Convert.ToInt32(DISK.MS_DOS | DISK.EXR2 | DISK.EXR4);
                bstrInf = "";
                RetrunCode = oEZNcAutCom.File_FindDir2(bstrDirName, iType, out bstrInf);
                if (bstrInf != null && bstrInf != "")
                {
                    string[] infoFile = bstrInf.Split('\t');
                    CncFile file = new CncFile();
                    file.CncGuid = CncGuid;
                    file.Name = infoFile[0];
                    file.IType = 1;
                    DateTime parsedDate;
                    if (DateTime.TryParse(infoFile[2], out parsedDate))
                    {
                        file.strDatetime = parsedDate.ToString("yyyy-MM-dd HH:mm");
                    }
                    else
                    {
                        file.strDatetime = "1989-07-27 07:27";
                    }
                    file.Command = infoFile[3];
                    file.Size = infoFile[1].ToInt32OrDefault();
                    MillingList.Add(file);
                }
                do
                {
                    RetrunCode = oEZNcAutCom.File_FindNextDir2(out bstrInf);
                    if (bstrInf == null)
                    {
                        RetrunCode = 0;
                    }
                    if (bstrInf != "" && bstrInf != null)
                    {
                        string[] infoFile = bstrInf.Split('\t');
                        CncFile file = new CncFile();
                        file.CncGuid = CncGuid;
                        file.Name = infoFile[0];
                        DateTime parsedDate;
                        if (DateTime.TryParse(infoFile[2], out parsedDate))
                        {
                            file.strDatetime = parsedDate.ToString("yyyy-MM-dd HH:mm");
                        }
                        else
                        {
                            file.strDatetime = "1989-07-27 07:27";
                        }
                        file.Command = infoFile[3];
                        file.Size = infoFile[1].ToInt32OrDefault();
                        file.IType = 1;
                        MillingList.Add(file);
                    }
                } while (RetrunCode != 0);
            }
            // Each listing in this method and in MemoryNcInfo ends with File_ResetDir before
            // another FindDir2 call starts.
            RetrunCode = oEZNcAutCom.File_ResetDir();
            return MillingList;
        }

        /// <summary>
        /// Rebuilds CNC.FileList from three controller folders: the user program folder tagged
        /// IType 0, IC1 tagged IType 1, and FUSB tagged IType 3. These tags match the IDestType
        /// values that the delete, download and upload jobs use to pick a folder: 1 maps to IC1, 3
        /// to FUSB, and other values to CurrDirName. This runs in the one-time block and then every
        /// thirty connected polls.
        /// </summary>
        private void MemoryNcInfo()
        {
            // The list is cleared first, so a folder that cannot be listed simply has no entries
            // until the next refresh.
            CNC.FileList.Clear();
            oEZNcAutCom.SetHead(1);
            string bstrDirName = CNC.DriverName + @"\PRG\USER\";
            int iType = Convert.ToInt32(DISK.MS_DOS | DISK.EXR2 | DISK.EXR4);
            string bstrInf = "";
            RetrunCode = oEZNcAutCom.File_FindDir2(bstrDirName, iType, out bstrInf);
            if (RetrunCode > 0)
            {
                if (bstrInf != null && bstrInf != "")
                {
                    string[] infoFile = bstrInf.Split('\t');
                    CncFile file = new CncFile();
                    file.CncGuid = CncGuid;
                    file.Name = infoFile[0];
                    DateTime parsedDate;
                    if (DateTime.TryParse(infoFile[2], out parsedDate))
                    {
                        file.strDatetime = parsedDate.ToString("yyyy-MM-dd HH:mm");
                    }
                    else
                    {
                        file.strDatetime = "1989-07-27 07:27";
                    }
                    file.IType = 0;
                    file.Command = infoFile[3];
                    file.Size = infoFile[1].ToInt32OrDefault();
                    CNC.FileList.Add(file);
                }
                do
                {
                    RetrunCode = oEZNcAutCom.File_FindNextDir2(out bstrInf);
                    // Here an entry is parsed only when FindNextDir2 returns non-zero. A zero
                    // return or a null entry ends the loop, and an empty entry with a non-zero
                    // return is skipped while the loop continues.
                    if (RetrunCode != 0)
                    {
                        if (bstrInf != "" && bstrInf != null)
                        {
                            string[] infoFile = bstrInf.Split('\t');
                            CncFile file = new CncFile();
                            file.CncGuid = CncGuid;
                            file.Name = infoFile[0];
                            DateTime parsedDate;
                            if (DateTime.TryParse(infoFile[2], out parsedDate))
                            {
                                file.strDatetime = parsedDate.ToString("yyyy-MM-dd HH:mm");
                            }
                            else
                            {
                                file.strDatetime = "1989-07-27 07:27";
                            }
                            file.Command = infoFile[3];
                            file.Size = infoFile[1].ToInt32OrDefault();
                            file.IType = 0;
                            CNC.FileList.Add(file);
                        }
                        if (bstrInf == null)
                        {
                            RetrunCode = 0;
                        }
                    }
                    else
                    {
                        RetrunCode = 0;
                    }
                } while (RetrunCode != 0);
            }
            RetrunCode = oEZNcAutCom.File_ResetDir();

            // The IC1 folder follows the same pattern, with IType 1.
            bstrDirName = CNC.DriverName + @"\IC1\";
            iType = Convert.ToInt32(DISK.MS_DOS | DISK.EXR2 | DISK.EXR4);
            bstrInf = "";
            RetrunCode = oEZNcAutCom.File_FindDir2(bstrDirName, iType, out bstrInf);
            if (RetrunCode > 0)
            {
                if (bstrInf != null && bstrInf != "")
                {
                    string[] infoFile = bstrInf.Split('\t');
                    CncFile file = new CncFile();
                    file.CncGuid = CncGuid;
                    file.Name = infoFile[0];
                    DateTime parsedDate;
                    if (DateTime.TryParse(infoFile[2], out parsedDate))
                    {
                        file.strDatetime = parsedDate.ToString("yyyy-MM-dd HH:mm");
                    }
                    else
                    {
                        file.strDatetime = "1989-07-27 07:27";
                    }
                    file.IType = 1;
                    file.Command = infoFile[3];
                    file.Size = infoFile[1].ToInt32OrDefault();
                    CNC.FileList.Add(file);
                }
                do
                {
                    RetrunCode = oEZNcAutCom.File_FindNextDir2(out bstrInf);
                    if (RetrunCode != 0)
                    {
                        if (bstrInf != "" && bstrInf != null)
                        {
                            string[] infoFile = bstrInf.Split('\t');
                            CncFile file = new CncFile();
                            file.CncGuid = CncGuid;
                            file.Name = infoFile[0];
                            DateTime parsedDate;
                            if (DateTime.TryParse(infoFile[2], out parsedDate))
                            {
                                file.strDatetime = parsedDate.ToString("yyyy-MM-dd HH:mm");
                            }
                            else
                            {
                                file.strDatetime = "1989-07-27 07:27";
                            }
                            file.Command = infoFile[3];
                            file.Size = infoFile[1].ToInt32OrDefault();
                            file.IType = 1;
                            CNC.FileList.Add(file);
                        }
                        if (bstrInf == null)
                        {
                            RetrunCode = 0;
                        }
                    }
                    else
                    {
                        RetrunCode = 0;
                    }
                } while (RetrunCode != 0);
            }
            RetrunCode = oEZNcAutCom.File_ResetDir();

            // The FUSB folder is tagged IType 3, the same value the jobs use to address that
            // folder.
            bstrDirName = CNC.DriverName + @"\FUSB\";
            iType = Convert.ToInt32(DISK.MS_DOS | DISK.EXR2 | DISK.EXR4);
            bstrInf = "";
            RetrunCode = oEZNcAutCom.File_FindDir2(bstrDirName, iType, out bstrInf);
            if (RetrunCode > 0)
            {
                if (bstrInf != null && bstrInf != "")
                {
                    string[] infoFile = bstrInf.Split('\t');
                    CncFile file = new CncFile();
                    file.CncGuid = CncGuid;
                    file.Name = infoFile[0];
                    DateTime parsedDate;
                    if (DateTime.TryParse(infoFile[2], out parsedDate))
                    {
                        file.strDatetime = parsedDate.ToString("yyyy-MM-dd HH:mm");
                    }
                    else
                    {
                        file.strDatetime = "1989-07-27 07:27";
                    }
                    file.IType = 3;
                    file.Command = infoFile[3];
                    file.Size = infoFile[1].ToInt32OrDefault();
                    CNC.FileList.Add(file);
                }
                do
                {
                    RetrunCode = oEZNcAutCom.File_FindNextDir2(out bstrInf);
                    if (RetrunCode != 0)
                    {
                        if (bstrInf != "" && bstrInf != null)
                        {
                            string[] infoFile = bstrInf.Split('\t');
                            CncFile file = new CncFile();
                            file.CncGuid = CncGuid;
                            file.Name = infoFile[0];
                            DateTime parsedDate;
                            if (DateTime.TryParse(infoFile[2], out parsedDate))
                            {
                                file.strDatetime = parsedDate.ToString("yyyy-MM-dd HH:mm");
                            }
                            else
                            {
                                file.strDatetime = "1989-07-27 07:27";
                            }
                            file.Command = infoFile[3];
                            file.Size = infoFile[1].ToInt32OrDefault();
                            file.IType = 3;
                            CNC.FileList.Add(file);
                        }
                        if (bstrInf == null)
                        {
                            RetrunCode = 0;
                        }
                    }
                    else
                    {
                        RetrunCode = 0;
                    }
                } while (RetrunCode != 0);
            }
            RetrunCode = oEZNcAutCom.File_ResetDir();

        }

        /// <summary>
        /// Copies a fixed set of parameter, data, ladder and ASSEMBLY.INF files from the controller
        /// to a fixed local folder, then calls Operation_Search. Only the last return code survives
        /// in RetrunCode, so a single failed copy leaves no trace.
        /// </summary>
        private void AutoBackInfo()
        {
            oEZNcAutCom.SetHead(1);
            string DriveMemory = CNC.DriverName + @"\PRM\ALL.PRM";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\ALL.PRM");

            DriveMemory = CNC.DriverName + @"\DAT\SRAM.BIN";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\SRAM.BIN");
            DriveMemory = CNC.DriverName + @"\LAD\USERPLC.LAD";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\USERPLC.LAD");
            DriveMemory = CNC.DriverName + @"\PRM\SAFEPARA.BIN";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\SAFEPARA.BIN");
            DriveMemory = CNC.DriverName + @"\APLC\APLC.BIN";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\APLC.BIN");
            DriveMemory = CNC.DriverName + @"\DAT\TOOLALL.DAT";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\TOOLALL.DAT");

            // All the ASSEMBLY.INF copies target the same local file, so the file left behind
            // comes from the last copy that succeeded.
            DriveMemory = CNC.DriverName + @"\DAT\ASSEMBLY.INF";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\ASSEMBLY.INF");
            DriveMemory = CNC.DriverName + @"\FNET\ASSEMBLY.INF";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\ASSEMBLY.INF");
            DriveMemory = CNC.DriverName + @"\LAD\ASSEMBLY.INF";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\ASSEMBLY.INF");
            DriveMemory = CNC.DriverName + @"\LOG\ASSEMBLY.INF";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\ASSEMBLY.INF");
            DriveMemory = CNC.DriverName + @"\MSYS\ASSEMBLY.INF";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\ASSEMBLY.INF");
            DriveMemory = CNC.DriverName + @"\PLCMSG\ASSEMBLY.INF";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\ASSEMBLY.INF");
            DriveMemory = CNC.DriverName + @"\PRM\ASSEMBLY.INF";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\ASSEMBLY.INF");
            DriveMemory = CNC.DriverName + @"\PRG\ASSEMBLY.INF";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\ASSEMBLY.INF");

            DriveMemory = CNC.DriverName + @"\DAT\TOOLALL.DAT";
            RetrunCode = oEZNcAutCom.File_Copy2(DriveMemory, @"D:\DNC\TOOLALL.DAT");
            RetrunCode = oEZNcAutCom.Operation_Search("ASSEMBLY.INF", 0, 0);
        }


        /// <summary>
        /// Queued delete. IDestType 1 and 2 delete from IC1 and 3 deletes from FUSB. Any other
        /// value deletes from CurrDirName under the name as listed. BolInit is cleared only when no
        /// exception occurs, so the next poll re-reads the file list.
        /// </summary>
        public override void CncFileDelete(string NCName, int IDestType)
        {
            // The closure captures NCName and IDestType, so the job deletes what was asked for
            // when it was queued, even though it runs at a later connected poll.
            QueueMag.Add(() =>
            {
                Log.Info("Run CncFileDelete");
                try
                {
                    switch (IDestType)
                    {
                        // IDestType 1 and 2 both resolve to the IC1 folder.
                        case 1://CF          
                            Log.Info($"{CNC.MachName}  IDestType {IDestType}");
                            RetrunCode = oEZNcAutCom.File_Delete2(CNC.DriverName + @"\IC1\" + NCName);
                            break;
                        case 2:
                            Log.Info($"{CNC.MachName}  IDestType {IDestType}");
                            RetrunCode = oEZNcAutCom.File_Delete2(CNC.DriverName + @"\IC1\" + NCName);
                            break;
                        case 3://USB
                            Log.Info($"{CNC.MachName}  IDestType {IDestType}");
                            RetrunCode = oEZNcAutCom.File_Delete2(CNC.DriverName + @"\FUSB\" + NCName);
                            break;
                        default:
                            string bstrSrcFileName = CNC.CurrDirName + NCName;
                            // RetrunCode is not inspected, so BolInit is cleared below whether or
                            // not the delete succeeded.
                            RetrunCode = oEZNcAutCom.File_Delete2(bstrSrcFileName);
                            break;
                    }
                    BolInit = false;
                }
                catch (Exception ex)
                {
                    Log.Error($" {GetType().Name}  {ex}  ");
                }
            });
        }

        /// <summary>
        /// 當檔案相同時 命名為 原本檔名 +(編號)    
        /// </summary>
        private string FileInLocal(string localPath)
        {
            string localPathResult = localPath;
            bool BolExists = File.Exists(localPathResult);
            if (BolExists)
            {
                // Tries the suffixes (1) through (20), appended after the whole name with its
                // extension. For a.nc with a.nc and a.nc(1) present, the result is a.nc(2). If all
                // twenty exist, the loop ends on the (20) path, which already exists.
                for (int i = 1; i <= 20; i++)
                {
                    localPathResult = localPath + "(" + i.ToString() + ")";
                    BolExists = File.Exists(localPathResult);
                    if (!BolExists)
                    {
                        Log.Info($" {CNC.MachName}  NCName  不已存在新檔命名為 {localPathResult} ");
                        break;
                    }
                    else
                    {
                        Log.Info($" {CNC.MachName}  NCName  已存在重新命名為 {localPathResult} ");
                    }
                }
            }
            return localPathResult;
        }

        /// <summary>
        /// Queues a copy from the controller to the PC, with the controller folder chosen by
        /// IDestType. The result text and MapCode text go into GetObject, and GetObject is appended
        /// to NCActList after the job, even when an exception was caught.
        /// </summary>
        public override void CncFileDowload(string localPath, string NCName, int IDestType, NcHistory GetObject)
        {
            QueueMag.Add(() =>
            {
                Log.Info($" {CNC.MachName}  NCName : {NCName} IDestType : {IDestType} Run CncFileDowload");
                // localPath is a captured parameter reassigned inside the job, so the free name is
                // picked when the job runs, not when it is queued. If two downloads for the same
                // name are queued, the second one gets a suffix when the first one's file exists
                // by then.
                localPath = FileInLocal(localPath);
                try
                {
                    switch (IDestType)
                    {
                        case 1://CF          
                            Log.Info($"{CNC.MachName} localPath {localPath}  IDestType {IDestType}");
                            // The time is taken just before the copy, and it is the time printed
                            // in the result text.
                            GetObject.DateTime = DateTime.Now;
                            RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\IC1\" + NCName, localPath);
                            // The MapCode text is stored for every outcome. strPath is filled only
                            // on a zero return, so a failure record has no local path.
                            GetObject.strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")];
                            if (RetrunCode == 0)
                            {
                                GetObject.strResult = CNC.MachName + " " + NCName + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  下載成功";
                                GetObject.strPath = localPath;
                                Log.Info($"{CNC.MachName}   {GetObject.FileName}  下載成功   {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            else
                            {
                                GetObject.strResult = CNC.MachName + " " + NCName + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  下載失敗";

                                Log.Error($"{CNC.MachName}   {GetObject.FileName}  下載失敗 {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            break;
                        case 2:
                            Log.Info($"{CNC.MachName} localPath {localPath}  IDestType {IDestType}");
                            GetObject.DateTime = DateTime.Now;
                            RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\IC1\" + NCName, localPath);
                            GetObject.strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")];
                            if (RetrunCode == 0)
                            {
                                GetObject.strResult = CNC.MachName + " " + NCName + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  下載成功";
                                GetObject.strPath = localPath;
                                Log.Info($"{CNC.MachName}   {NCName}  下載成功   {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            else
                            {
                                GetObject.strResult = CNC.MachName + " " + NCName + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  下載失敗";
                                Log.Error($"{CNC.MachName}   {NCName}  下載失敗 {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            break;
                        case 3://USB
                            Log.Info($"{CNC.MachName} localPath {localPath}  IDestType {IDestType}");
                            GetObject.DateTime = DateTime.Now;
                            RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\FUSB\" + NCName, localPath);
                            GetObject.strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")];
                            if (RetrunCode == 0)
                            {
                                GetObject.strResult = CNC.MachName + " " + NCName + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  下載成功";
                                GetObject.strPath = localPath;
                                Log.Info($"{CNC.MachName}   {NCName}  下載成功   {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            else
                            {
                                GetObject.strResult = CNC.MachName + " " + NCName + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  下載失敗";
                                Log.Error($"{CNC.MachName}   {NCName}  下載失敗 {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            break;
                        // The default branch uses NCName as given, as CncFileDelete does.
                        default://SD&ALL
                            string bstrSrcFileName = CNC.CurrDirName + NCName;
                            Log.Info(CNC.MachName + " bstrSrcFileName " + bstrSrcFileName);
                            GetObject.DateTime = DateTime.Now;
                            RetrunCode = oEZNcAutCom.File_Copy2(bstrSrcFileName, localPath);
                            GetObject.strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")];
                            if (RetrunCode == 0)
                            {
                                GetObject.strResult = CNC.MachName + " " + NCName + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  下載成功";
                                GetObject.strPath = localPath;
                                Log.Info($"{CNC.MachName}   {NCName}  下載成功   {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            else
                            {
                                GetObject.strResult = CNC.MachName + "  " + NCName + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  下載失敗";
                                Log.Error($"{CNC.MachName}   {NCName}  下載失敗 {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"{CNC.MachName} CncFileDowload    {ex} ");
                }
                // The record is added after the try, so callers see an entry even when the try
                // block threw.
                NCActList.Add(GetObject);
                Log.Info("Run CncFileDowload");
            });
        }

        /// <summary>
        /// Queues a copy from the PC to the controller. Cases 1 to 3 read the whole file and write
        /// it with one File_WriteFile call. The default case streams the file through the NC file
        /// calls into CurrDirName. On any path without an exception, GetObject joins NCActList and
        /// BolInit is cleared, so the next poll re-lists the controller folders.
        /// </summary>
        public override void CncFileUpload(string localPath, int IDestType, NcHistory GetObject)
        {
            QueueMag.Add(() =>
            {
                Log.Info("Run CncFileUpload");
                try
                {
                    int intpath;
                    string strpath;
                    switch (IDestType)
                    {
                        case 1://CF
                            FileInfo fileNC = new FileInfo(localPath);
                            strpath = CNC.DriverName + @"\IC1\" + fileNC.Name;
                            // The local file is read before the controller file is opened, so a
                            // missing local file throws before anything is left open.
                            byte[] readfile = File.ReadAllBytes(fileNC.FullName);
                            // The open result is overwritten by the write, so success is judged by
                            // File_WriteFile alone. The close runs after the result is recorded.
                            RetrunCode = oEZNcAutCom.File_OpenFile4(strpath, (int)FILE.OVERWRITE);
                            GetObject.DateTime = DateTime.Now;
                            RetrunCode = oEZNcAutCom.File_WriteFile(readfile);
                            GetObject.strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")];
                            GetObject.FileName = fileNC.Name;
                            if (RetrunCode == 0)
                            {
                                GetObject.strResult = CNC.MachName + " " + fileNC.Name + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  上傳成功";
                                GetObject.strPath = strpath;
                                Log.Info($"{CNC.MachName}   {GetObject.FileName}  SD上傳成功   {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            else
                            {
                                GetObject.strResult = CNC.MachName + "  " + fileNC.Name + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  上傳失敗";
                                Log.Error($"{CNC.MachName}   {GetObject.FileName}  SD上傳失敗 {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            RetrunCode = oEZNcAutCom.File_CloseFile3();
                            break;
                      
                        case 2:
                            FileInfo fileNC02 = new FileInfo(localPath);
                            GetObject.DateTime = DateTime.Now;
                            string strpath02 = CNC.DriverName + @"\IC1\" + fileNC02.Name;
                            byte[] readfile02 = File.ReadAllBytes(fileNC02.FullName);
                            RetrunCode = oEZNcAutCom.File_OpenFile4(strpath02, (int)FILE.OVERWRITE);
                            GetObject.DateTime = DateTime.Now;
                            RetrunCode = oEZNcAutCom.File_WriteFile(readfile02);
                            GetObject.strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")];
                            GetObject.FileName = fileNC02.Name;
                            if (RetrunCode == 0)
                            {
                                GetObject.strPath = strpath02;
                                GetObject.strResult = CNC.MachName + " " + fileNC02.Name + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  上傳成功";
                                Log.Info($"{CNC.MachName}   {GetObject.FileName}  上傳成功 {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            else
                            {
                                GetObject.strResult = CNC.MachName + "  " + fileNC02.Name + "   " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  上傳失敗";
                                Log.Error($"{CNC.MachName}   {GetObject.FileName}  CF上傳失敗 {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            RetrunCode = oEZNcAutCom.File_CloseFile3();
                            break;
                        case 3://USB
                            FileInfo fileNC03 = new FileInfo(localPath);
                            // The file name is set before the write here, so the record names the
                            // file even if an exception follows.
                            GetObject.FileName = fileNC03.Name;
                            string strpath03 = CNC.DriverName + @"\FUSB\" + fileNC03.Name;
                            byte[] readfile03 = File.ReadAllBytes(fileNC03.FullName);
                            RetrunCode = oEZNcAutCom.File_OpenFile4(strpath03, (int)FILE.OVERWRITE);
                            GetObject.DateTime = DateTime.Now;
                            RetrunCode = oEZNcAutCom.File_WriteFile(readfile03);
                            GetObject.strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")];
                            if (RetrunCode == 0)
                            {
                                GetObject.strPath = strpath03;
                                GetObject.strResult = CNC.MachName + " " + fileNC03.Name + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  上傳成功";
                                Log.Info($"{CNC.MachName}   {GetObject.FileName}  上傳成功 {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            else
                            {
                                GetObject.strResult = CNC.MachName + " " + fileNC03.Name + "   " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  上傳失敗";
                                Log.Error($"{CNC.MachName}   {GetObject.FileName}  Usb上傳失敗 {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            RetrunCode = oEZNcAutCom.File_CloseFile3();
                            break;
                        default://SD&ALL
                            // The destination name is the text after the last backslash. With no
                            // backslash, LastIndexOf gives -1 and the whole path is used.
                            intpath = localPath.LastIndexOf('\\');

                            string bstrDestFileName = CNC.CurrDirName + localPath.Substring(intpath + 1);

                            int iMode = Convert.ToInt32(FILE.OVERWRITE);
                            GetObject.DateTime = DateTime.Now;

                            using (FileStream fs = new FileStream(localPath, FileMode.Open, FileAccess.Read))
                            {
                                // FileStream opens before the controller file, so a missing local
                                // file throws here before anything is opened on the controller.
                                RetrunCode = oEZNcAutCom.File_OpenNCFile2(bstrDestFileName, iMode);
                                Int64 length = fs.Length;
                                // The buffer matches the whole file length, so one read usually
                                // moves everything.
                                Byte[] buffer = new Byte[fs.Length];
                                Int32 readSize = 0;
                                // Loops until the remaining count reaches zero or a read returns
                                // 0. A short read is copied into an array of exactly readSize
                                // bytes, so no stale bytes are sent: a 1000-byte file read as 600
                                // and then 400 gives writes of 600 and 400 bytes. A zero-length
                                // file skips the loop, and RetrunCode keeps the open result.
                                while (length > 0)
                                {
                                    readSize = fs.Read(buffer, 0, buffer.Length);
                                    if (readSize == 0)
                                    {
                                        break;
                                    }
                                    Object conv_buffer = buffer;
                                    if (readSize < buffer.Length)
                                    {
                                        Byte[] temp = new byte[readSize];
                                        Array.Copy(buffer, temp, readSize);
                                        conv_buffer = temp;
                                    }
                                    RetrunCode = oEZNcAutCom.File_WriteNCFile(conv_buffer);
                                    length -= readSize;
                                }
                            }

                            // Success is judged by the last write, or by the open when nothing was
                            // written.
                            if (RetrunCode == 0)
                            {
                                
                                FileInfo file = new FileInfo(localPath);
                                // FileName is set only on success. A failure record keeps whatever
                                // FileName GetObject already carried.
                                GetObject.FileName = file.Name;
                                file = null;

                                GetObject.strPath = bstrDestFileName;
                                GetObject.strResult = CNC.MachName + " " + GetObject.FileName + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  上傳成功";
                                GetObject.strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")];

                                Log.Info($"{CNC.MachName}   {GetObject.FileName}  上傳成功 {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                            }
                            else
                            {
                                GetObject.strResult = CNC.MachName + " " + GetObject.FileName + "  " + GetObject.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  上傳失敗";
                                Log.Error($"{CNC.MachName}   {GetObject.FileName}  上傳失敗 {MapCode.RetrunCode[RetrunCode.ToString("X4")]} ");
                                GetObject.strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")];
                            }

                            // The NC file is closed after the result is recorded, and its return
                            // value is not kept.
                            oEZNcAutCom.File_CloseNCFile2();

                            break;
                    }
                    // This sits inside the try, so a job that throws adds no record, unlike
                    // downloads.
                    NCActList.Add(GetObject);
                    BolInit = false;
                }
                catch (Exception ex)
                {
                    Log.Error($" {GetType().Name}  {ex}  ");
                }
            });
        }

        /// <summary>
        /// Queues a write of one tool data file into the controller's DAT folder. The name on the
        /// controller drops the part before the first underscore, together with that underscore,
        /// which undoes the timestamp prefix that CncTOOLFileDowload adds.
        /// </summary>
        public void CncTOOLFileUpload(string localPath, string strFileName)
        {
            QueueMag.Add(() =>
            {
                Log.Info("Run CncTOOLFileUpload");
                try
                {
                    string[] splitName = strFileName.Split('_');
                    // localPath and strFileName are joined without a separator, so localPath must
                    // end with one.
                    FileInfo file = new FileInfo(localPath + strFileName);
                    // For STAMP_TOOL.OFS the prefix is STAMP and the target becomes DAT\TOOL.OFS.
                    // Replace removes every occurrence of the prefix plus underscore, not only the
                    // first one.
                    string strpath = CNC.DriverName + @"\DAT\" + file.Name.Replace(splitName[0] + "_", "");
                    byte[] readfile = File.ReadAllBytes(file.FullName);
                    RetrunCode = oEZNcAutCom.File_OpenFile4(strpath, (int)FILE.OVERWRITE);
                    RetrunCode = oEZNcAutCom.File_WriteFile(readfile);
                    RetrunCode = oEZNcAutCom.File_CloseFile3();
                    // Only the close result is logged, since the open and write results are
                    // overwritten. BolInit is cleared even if they failed.
                    Log.Info("Run CncTOOLFileUpload Result " + RetrunCode.ToString("X4"));
                    BolInit = false;
                }
                catch(Exception ex)
                {
                    Log.Error($" {GetType().Name}  {ex}  ");
                }
        });
        }

        /// <summary>
        /// Queues copies of the tool files for the detected system type into localPath, each named
        /// with a yyyyMMddHHmmss timestamp and an underscore. Types 5 and 6 copy three files, type
        /// 7 one file, and types 8 to 10 one combined file. Any other type copies nothing but still
        /// marks the job done. Every attempt adds a BackToolFileList entry whose BoolSuccess comes
        /// from its return code.
        /// </summary>
        public void CncTOOLFileDowload(string localPath)
        {
            QueueMag.Add(() =>
            {
                Log.Info("Run CncTOOLFileDowload");
                Log.Info("CNC.CncType  " + CNC.CncType);
                // One timestamp per job, so all files from one run share the same prefix, which
                // CncTOOLFileUpload strips off again.
                string DateTimeNow = DateTime.Now.ToString("yyyyMMddHHmmss");
                try
                {
                    // CncType is the string form of the system type set by Connect. If it holds
                    // none of these strings, the default branch copies nothing.
                    switch (CNC.CncType)
                    {
                        case "5":
                        case "6":
                            RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TLIFE.TLF", localPath + DateTimeNow + "_TLIFE.TLF");
                            if (RetrunCode == 0) BackToolFileList.Add(new SimpleFileInfo() { MachineName = CNC.MachName, FilePath = localPath + DateTimeNow + "_TLIFE.TLF", FileName = DateTimeNow + "_TLIFE.TLF", BoolSuccess = true, strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")] });
                            else BackToolFileList.Add(new SimpleFileInfo() { MachineName = CNC.MachName, FilePath = localPath + DateTimeNow + "_TLIFE.TLF", FileName = DateTimeNow + "_TLIFE.TLF", BoolSuccess = false, strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")] });

                            RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TOOL.OFS", localPath + DateTimeNow + "_TOOL.OFS");
                            if (RetrunCode == 0) BackToolFileList.Add(new SimpleFileInfo() { MachineName = CNC.MachName, FilePath = localPath + DateTimeNow + "_TOOL.OFS", FileName = DateTimeNow + "_TOOL.OFS", BoolSuccess = true, strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")] });
                            else BackToolFileList.Add(new SimpleFileInfo() { MachineName = CNC.MachName, FilePath = localPath + DateTimeNow + "_TOOL.OFS", FileName = DateTimeNow + "_TOOL.OFS", BoolSuccess = false, strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")] });

                            RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TOOLMNG.DAT", localPath + DateTimeNow + "_TOOLMNG.DAT");
                            if (RetrunCode == 0) BackToolFileList.Add(new SimpleFileInfo() { MachineName = CNC.MachName, FilePath = localPath + DateTimeNow + "_TOOLMNG.DAT", FileName = DateTimeNow + "_TOOLMNG.DAT", BoolSuccess = true, strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")] });
                            else BackToolFileList.Add(new SimpleFileInfo() { MachineName = CNC.MachName, FilePath = localPath + DateTimeNow + "_TOOLMNG.DAT", FileName = DateTimeNow + "_TOOLMNG.DAT", BoolSuccess = false, strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")] });
                            break;
                        case "7":
                            RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TOOL.OFS", localPath + DateTimeNow + "_TOOL.OFS");
                            if (RetrunCode == 0) BackToolFileList.Add(new SimpleFileInfo() { MachineName = CNC.MachName, FilePath = localPath + DateTimeNow + "_TOOL.OFS", FileName = DateTimeNow + "_TOOL.OFS", BoolSuccess = true, strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")] });
                            else BackToolFileList.Add(new SimpleFileInfo() { MachineName = CNC.MachName, FilePath = localPath + DateTimeNow + "_TOOL.OFS", FileName = DateTimeNow + "_TOOL.OFS", BoolSuccess = false, strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")] });
                            break;
                        case "8":
                        case "9":
                        case "10":
                            RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TOOLALL.DAT", localPath + DateTimeNow + "_TOOLALL.DAT");
                            if (RetrunCode == 0) BackToolFileList.Add(new SimpleFileInfo() { MachineName = CNC.MachName, FilePath = localPath + DateTimeNow + "_TOOLALL.DAT", FileName = DateTimeNow + "_TOOLALL.DAT", BoolSuccess = true, strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")] });
                            else BackToolFileList.Add(new SimpleFileInfo() { MachineName = CNC.MachName, FilePath = localPath + DateTimeNow + "_TOOLALL.DAT", FileName = DateTimeNow + "_TOOLALL.DAT", BoolSuccess = false, strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")] });
                            break;
                        default:
                            break;
                    }
                    BolBackToolOk = true;
                    // Only the last copy's code is logged; the per-file codes are in
                    // BackToolFileList.
                    Log.Info("Run CncTOOLFileDowload Result " + RetrunCode.ToString("X4"));
                }
                catch (Exception ex)
                {
                    Log.Error($" {GetType().Name}  {ex}  ");
                }
            });
        }

        /// <summary>
        /// Builds one BackHistroy record. Success and failure differ only in the result text, and
        /// both use Action 1. Inside this method, the RetrunCode parameter hides the field of the
        /// same name.
        /// </summary>
        private void addBackHistroy(int RetrunCode, string FileName, string strPath)
        {
            if (RetrunCode == 0)
            {
                BackHistroy backHis = new BackHistroy();
                backHis.EID = EID;
                backHis.FileName = FileName;
                backHis.strPath = strPath;
                backHis.DateTime = DateTime.Now;
                backHis.Action = 1;

                backHis.strResult = CNC.MachName + " " + FileName + "  " + backHis.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  下載成功";
                backHis.strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")];
                BackActList.Add(backHis);
            }
            else
            {
                BackHistroy backHis = new BackHistroy();
                backHis.EID = EID;
                backHis.FileName = FileName;
                backHis.strPath = strPath;
                backHis.DateTime = DateTime.Now;
                backHis.Action = 1;
                backHis.strResult = CNC.MachName + " " + FileName + "  " + backHis.DateTime.ToString("yyyy/MM/dd HH:mm:ss") + "  下載失敗";
                backHis.strMapCode = MapCode.RetrunCode[RetrunCode.ToString("X4")];
                BackActList.Add(backHis);
            }
        }

        /// <summary>
        /// Queues a backup of the controller into localPath. If the manual-backup listing has
        /// entries, those files are copied and IBackType becomes 1. Otherwise a fixed file set
        /// chosen by CncType is copied and IBackType becomes 2. Each copy yields one BackActList
        /// record, and BolBackOk is set at the end.
        /// </summary>
        public void CncBackDowload(string localPath)
        {
            QueueMag.Add(() =>
            {
                Log.Info("Run CncBackDowload");
                try
                {
                    // The listing is taken when the job runs, so it reflects the controller at
                    // that moment.
                    List<CncFile> backFiles = GetNcSCFileList();
                    if (backFiles.Count() > 0)
                    {
                        foreach (CncFile file in backFiles)
                        {
                            // Local files keep the controller file names, and CncBackReStory looks
                            // them up under the same names.
                            RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\IC1\BACKUP_MANUAL\" + file.Name, localPath + file.Name);
                            addBackHistroy(RetrunCode, file.Name, localPath + file.Name);
                        }
                        IBackType = 1;
                    }
                    else
                    {
                        // IBackType is set before the copies, so it is 2 even when CncType matches
                        // no case and nothing is copied.
                        IBackType = 2;
                        // Types 5 and 6 copy twenty-two files, type 7 eleven, types 8 and 9
                        // twenty-nine, and type 10 seventeen. Every copy is recorded, whether it
                        // succeeded or failed.
                        switch (CNC.CncType)
                        {
                            case "5":
                            case "6":
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRG\MDI\MDI.PRG", localPath + "MDI.PRG");
                                addBackHistroy(RetrunCode, "MDI.PRG", localPath + "MDI.PRG");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\ALL.PRM", localPath + "ALL.PRM");
                                addBackHistroy(RetrunCode, "ALL.PRM", localPath + "ALL.PRM");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\DEVICENT.PRM", localPath + "DEVICENT.PRM");
                                addBackHistroy(RetrunCode, "DEVICENT.PRM", localPath + "DEVICENT.PRM");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\GEOMETRY.PRM", localPath + "GEOMETRY.PRM");
                                addBackHistroy(RetrunCode, "GEOMETRY.PRM", localPath + "GEOMETRY.PRM");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LAD\USERPLC.LAD", localPath + "USERPLC.LAD");
                                addBackHistroy(RetrunCode, "USERPLC.LAD", localPath + "USERPLC.LAD");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\WORK.OFS", localPath + "WORK.OFS");
                                addBackHistroy(RetrunCode, "WORK.OFS", localPath + "WORK.OFS");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TOOL.OFS", localPath + "TOOL.OFS");
                                addBackHistroy(RetrunCode, "TOOL.OFS", localPath + "TOOL.OFS");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\COMMON.VAR", localPath + "COMMON.VAR");
                                addBackHistroy(RetrunCode, "COMMON.VAR", localPath + "COMMON.VAR");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\CUSTOM.VAR", localPath + "CUSTOM.VAR");
                                addBackHistroy(RetrunCode, "CUSTOM.VAR", localPath + "CUSTOM.VAR");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\SRAM.BIN", localPath + "SRAM.BIN");
                                addBackHistroy(RetrunCode, "SRAM.BIN", localPath + "SRAM.BIN");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\SAMPLE.BIN", localPath + "SAMPLE.BIN");
                                addBackHistroy(RetrunCode, "SAMPLE.BIN", localPath + "SAMPLE.BIN");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TLIFE.TLF", localPath + "TLIFE.TLF");
                                addBackHistroy(RetrunCode, "TLIFE.TLF", localPath + "TLIFE.TLF");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TOOLMNG.DAT", localPath + "TOOLMNG.DAT");
                                addBackHistroy(RetrunCode, "TOOLMNG.DAT", localPath + "TOOLMNG.DAT");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\SRAMOPEN.DAT", localPath + "SRAMOPEN.DAT");
                                addBackHistroy(RetrunCode, "SRAMOPEN.DAT", localPath + "SRAMOPEN.DAT");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\DEVOPEN.DAT", localPath + "DEVOPEN.DAT");
                                addBackHistroy(RetrunCode, "DEVOPEN.DAT", localPath + "DEVOPEN.DAT");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\RNAVI.DAT", localPath + "RNAVI.DAT");
                                addBackHistroy(RetrunCode, "RNAVI.DAT", localPath + "RNAVI.DAT");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\ALLLOGLOG", localPath + "ALLLOGLOG");
                                addBackHistroy(RetrunCode, "ALLLOGLOG", localPath + "ALLLOGLOG");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\KEYLOGLOG", localPath + "KEYLOGLOG");
                                addBackHistroy(RetrunCode, "KEYLOGLOG", localPath + "KEYLOGLOG");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\NCSAMP.CSV", localPath + "NCSAMP.CSV");
                                addBackHistroy(RetrunCode, "NCSAMP.CSV", localPath + "NCSAMP.CSV");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\SAFEPARA.BIN", localPath + "SAFEPARA.BIN");
                                addBackHistroy(RetrunCode, "SAFEPARA.BIN", localPath + "SAFEPARA.BIN");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\APLC\APLC.BIN", localPath + "APLC.BIN");
                                addBackHistroy(RetrunCode, "APLC.BIN", localPath + "APLC.BIN");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\AUXAXIS.PRM", localPath + "AUXAXIS.PRM");
                                addBackHistroy(RetrunCode, "AUXAXIS.PRM", localPath + "AUXAXIS.PRM");
                                break;
                            case "7":
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRG\MDI\MDI.PRG", localPath + "MDI.PRG");
                                addBackHistroy(RetrunCode, "MDI.PRG", localPath + "MDI.PRG");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\ALL.PRM", localPath + "ALL.PRM");
                                addBackHistroy(RetrunCode, "ALL.PRM", localPath + "ALL.PRM");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LAD\USERPLC.LAD", localPath + "USERPLC.LAD");
                                addBackHistroy(RetrunCode, "USERPLC.LAD", localPath + "USERPLC.LAD");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\WORK.OFS", localPath + "WORK.OFS");
                                addBackHistroy(RetrunCode, "WORK.OFS", localPath + "WORK.OFS");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\COMMON.VAR", localPath + "COMMON.VAR");
                                addBackHistroy(RetrunCode, "COMMON.VAR", localPath + "COMMON.VAR");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TOOL.OFS", localPath + "TOOL.OFS");
                                addBackHistroy(RetrunCode, "TOOL.OFS", localPath + "TOOL.OFS");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\SRAM.BIN", localPath + "SRAM.BIN");
                                addBackHistroy(RetrunCode, "SRAM.BIN", localPath + "SRAM.BIN");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\NCSAMP.CSV", localPath + "NCSAMP.CSV");
                                addBackHistroy(RetrunCode, "NCSAMP.CSV", localPath + "NCSAMP.CSV");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\TRACE.TRC", localPath + "TRACE.TRC");
                                addBackHistroy(RetrunCode, "TRACE.TRC", localPath + "TRACE.TRC");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\APLC\APLC.BIN", localPath + "APLC.BIN");
                                addBackHistroy(RetrunCode, "APLC.BIN", localPath + "APLC.BIN");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\SAFEPARA.BIN", localPath + "SAFEPARA.BIN");
                                addBackHistroy(RetrunCode, "SAFEPARA.BIN", localPath + "SAFEPARA.BIN");
                                break;
                            case "8":
                            case "9":
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRG\MDI\MDI.PRG", localPath + "MDI.PRG");
                                addBackHistroy(RetrunCode, "MDI.PRG", localPath + "MDI.PRG");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\ALL.PRM", localPath + "ALL.PRM");
                                addBackHistroy(RetrunCode, "ALL.PRM", localPath + "ALL.PRM");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\AUXAXIS.PRM", localPath + "AUXAXIS.PRM");
                                addBackHistroy(RetrunCode, "AUXAXIS.PRM", localPath + "AUXAXIS.PRM");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\DEVICENT.PRM", localPath + "DEVICENT.PRM");
                                addBackHistroy(RetrunCode, "DEVICENT.PRM", localPath + "DEVICENT.PRM");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\GEOMETRY.PRM", localPath + "GEOMETRY.PRM");
                                addBackHistroy(RetrunCode, "GEOMETRY.PRM", localPath + "GEOMETRY.PRM");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\SAFEPARA.BIN", localPath + "SAFEPARA.BIN");
                                addBackHistroy(RetrunCode, "SAFEPARA.BIN", localPath + "SAFEPARA.BIN");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LAD\USERPLC.LAD", localPath + "USERPLC.LAD");
                                addBackHistroy(RetrunCode, "USERPLC.LAD", localPath + "USERPLC.LAD");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LAD\SAFEPLC1.LAD", localPath + "SAFEPLC1.LAD");
                                addBackHistroy(RetrunCode, "SAFEPLC1.LAD", localPath + "SAFEPLC1.LAD");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LAD\SAFEPLC2.LAD", localPath + "SAFEPLC2.LAD");
                                addBackHistroy(RetrunCode, "SAFEPLC2.LAD", localPath + "SAFEPLC2.LAD");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\WORK.OFS", localPath + "WORK.OFS");
                                addBackHistroy(RetrunCode, "WORK.OFS", localPath + "WORK.OFS");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TOOL.OFS", localPath + "TOOL.OFS");
                                addBackHistroy(RetrunCode, "TOOL.OFS", localPath + "TOOL.OFS");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TLIFE.TLF", localPath + "TLIFE.TLF");
                                addBackHistroy(RetrunCode, "TLIFE.TLF", localPath + "TLIFE.TLF");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\COMMON.VAR", localPath + "COMMON.VAR");
                                addBackHistroy(RetrunCode, "COMMON.VAR", localPath + "COMMON.VAR");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\SRAM.BIN", localPath + "SRAM.BIN");
                                addBackHistroy(RetrunCode, "SRAM.BIN", localPath + "SRAM.BIN");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TOOLMNG.DAT", localPath + "TOOLMNG.DAT");
                                addBackHistroy(RetrunCode, "TOOLMNG.DAT", localPath + "TOOLMNG.DAT");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\SRAMOPEN.DAT", localPath + "SRAMOPEN.DAT");
                                addBackHistroy(RetrunCode, "SRAMOPEN.DAT", localPath + "SRAMOPEN.DAT");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\DEVOPEN.DAT", localPath + "DEVOPEN.DAT");
                                addBackHistroy(RetrunCode, "DEVOPEN.DAT", localPath + "DEVOPEN.DAT");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\RNAVI.DAT", localPath + "RNAVI.DAT");
                                addBackHistroy(RetrunCode, "RNAVI.DAT", localPath + "RNAVI.DAT");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TOOLALL.DAT", localPath + "TOOLALL.DAT");
                                addBackHistroy(RetrunCode, "TOOLALL.DAT", localPath + "TOOLALL.DAT");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\MMACRO.VAR", localPath + "MMACRO.VAR");
                                addBackHistroy(RetrunCode, "MMACRO.VAR", localPath + "MMACRO.VAR");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\ALLLOGLOG", localPath + "ALLLOGLOG");
                                addBackHistroy(RetrunCode, "ALLLOGLOG", localPath + "ALLLOGLOG");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\KEYLOGLOG", localPath + "KEYLOGLOG");
                                addBackHistroy(RetrunCode, "KEYLOGLOG", localPath + "KEYLOGLOG");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\TOUCHLOG.LOG", localPath + "TOUCHLOG.LOG");
                                addBackHistroy(RetrunCode, "TOUCHLOG.LOG", localPath + "TOUCHLOG.LOG");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\TRACK.MNT", localPath + "TRACK.MNT");
                                addBackHistroy(RetrunCode, "TRACK.MNT", localPath + "TRACK.MNT");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\NCSAMP.CSV", localPath + "NCSAMP.CSV");
                                addBackHistroy(RetrunCode, "NCSAMP.CSV", localPath + "NCSAMP.CSV");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\NCSAMP.BIN", localPath + "NCSAMP.BIN");
                                addBackHistroy(RetrunCode, "NCSAMP.BIN", localPath + "NCSAMP.BIN");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PLCMSG\PLCMSG_ENG.TXT", localPath + "PLCMSG_ENG.TXT");
                                addBackHistroy(RetrunCode, "PLCMSG_ENG.TXT", localPath + "PLCMSG_ENG.TXT");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\APLC\APLC.BIN", localPath + "APLC.BIN");
                                addBackHistroy(RetrunCode, "APLC.BIN", localPath + "APLC.BIN");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\SYSTEM.PRM", localPath + "SYSTEM.PRM");
                                addBackHistroy(RetrunCode, "SYSTEM.PRM", localPath + "SYSTEM.PRM");
                                break;
                            case "10":
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRG\MDI\MDI.PRG", localPath + "MDI.PRG");
                                addBackHistroy(RetrunCode, "MDI.PRG", localPath + "MDI.PRG");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\ALL.PRM", localPath + "ALL.PRM");
                                addBackHistroy(RetrunCode, "ALL.PRM", localPath + "ALL.PRM");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\PRM\SAFEPARA.BIN", localPath + "SAFEPARA.BIN");
                                addBackHistroy(RetrunCode, "SAFEPARA.BIN", localPath + "SAFEPARA.BIN");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LAD\USERPLC.LAD", localPath + "USERPLC.LAD");
                                addBackHistroy(RetrunCode, "USERPLC.LAD", localPath + "USERPLC.LAD");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LAD\SAFEPLC1.LAD", localPath + "SAFEPLC1.LAD");
                                addBackHistroy(RetrunCode, "SAFEPLC1.LAD", localPath + "SAFEPLC1.LAD");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LAD\SAFEPLC2.LAD", localPath + "SAFEPLC2.LAD");
                                addBackHistroy(RetrunCode, "SAFEPLC2.LAD", localPath + "SAFEPLC2.LAD");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\WORK.OFS", localPath + "WORK.OFS");
                                addBackHistroy(RetrunCode, "WORK.OFS", localPath + "WORK.OFS");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\COMMON.VAR", localPath + "COMMON.VAR");
                                addBackHistroy(RetrunCode, "COMMON.VAR", localPath + "COMMON.VAR");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TOOL.OFS", localPath + "TOOL.OFS");
                                addBackHistroy(RetrunCode, "TOOL.OFS", localPath + "TOOL.OFS");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\SRAM.BIN", localPath + "SRAM.BIN");
                                addBackHistroy(RetrunCode, "SRAM.BIN", localPath + "SRAM.BIN");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\DAT\TOOLALL.DAT", localPath + "TOOLALL.DAT");
                                addBackHistroy(RetrunCode, "TOOLALL.DAT", localPath + "TOOLALL.DAT");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\ALLLOGLOG", localPath + "ALLLOGLOG");
                                addBackHistroy(RetrunCode, "ALLLOGLOG", localPath + "ALLLOGLOG");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\KEYLOGLOG", localPath + "KEYLOGLOG");
                                addBackHistroy(RetrunCode, "KEYLOGLOG", localPath + "KEYLOGLOG");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\TOUCHLOG.LOG", localPath + "TOUCHLOG.LOG");
                                addBackHistroy(RetrunCode, "TOUCHLOG.LOG", localPath + "TOUCHLOG.LOG");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\NCSAMP.CSV", localPath + "NCSAMP.CSV");
                                addBackHistroy(RetrunCode, "NCSAMP.CSV", localPath + "NCSAMP.CSV");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\LOG\NCSAMP.BIN", localPath + "NCSAMP.BIN");
                                addBackHistroy(RetrunCode, "NCSAMP.BIN", localPath + "NCSAMP.BIN");
                                RetrunCode = oEZNcAutCom.File_Copy2(CNC.DriverName + @"\APLC\APLC.BIN", localPath + "APLC.BIN");
                                addBackHistroy(RetrunCode, "APLC.BIN", localPath + "APLC.BIN");
                                break;
                        }
                    }
                    // Set after either branch, even when single copies failed; the per-file
                    // outcome is in BackActList.
                    BolBackOk = true;
                }
                catch (Exception ex)
                {
                    Log.Error($" {GetType().Name}  {ex}  ");
                }
            });
        }

        /// <summary>
        /// Writes one local file over the controller path formed by DriverName plus
        /// strDistPathFulllName. A missing local file is passed over silently, so a restore list
        /// entry with no local copy does nothing. Only the close result reaches the log.
        /// </summary>
        private void PCtoCNC(string strDistPathFulllName, string localPath)
        {
            string strpath = string.Empty;
            if (File.Exists(localPath))
            {
                strpath = CNC.DriverName + strDistPathFulllName;
                byte[] readfile = File.ReadAllBytes(localPath);
                RetrunCode = oEZNcAutCom.File_OpenFile4(strpath, (int)FILE.OVERWRITE);
                RetrunCode = oEZNcAutCom.File_WriteFile(readfile);
                RetrunCode = oEZNcAutCom.File_CloseFile3();
                Log.Info("Run CncBackReStory " + localPath + " Result " + RetrunCode.ToString("X4"));
            }
        }

        public void CncBackReStory(string localPath)
        {
            QueueMag.Add(() =>
            {
                Log.Info("Run CncBackReStory");
                try
                {
                    // The mode is chosen from the controller's manual-backup listing at restore
                    // time, not from what is in localPath. So restoring a fixed-set backup to a
                    // controller that now has manual-backup files takes the other branch.
                    List<CncFile> backFiles = GetNcSCFileList();
                    if (backFiles.Count() > 0)
                    {
                        foreach (CncFile file in backFiles)
                        {
                            // Files from the listing are written back under BACKUP_MANUAL, using
                            // the names the backup copied them under.
                            PCtoCNC(@"\IC1\BACKUP_MANUAL\" + file.Name, localPath + file.Name);
                        }
                    }
                    else
                    {
                        // Each list is the backup list for the same type, minus the files under
                        // LOG and, for types 8 and 9, the PLC message text.
                        switch (CNC.CncType)
                        {
                            case "5":
                            case "6":
                                PCtoCNC(@"\PRG\MDI\MDI.PRG", localPath + "MDI.PRG");
                                PCtoCNC(@"\PRM\ALL.PRM", localPath + "ALL.PRM");
                                PCtoCNC(@"\PRM\DEVICENT.PRM", localPath + "DEVICENT.PRM");
                                PCtoCNC(@"\PRM\GEOMETRY.PRM", localPath + "GEOMETRY.PRM");
                                PCtoCNC(@"\LAD\USERPLC.LAD", localPath + "USERPLC.LAD");
                                PCtoCNC(@"\DAT\WORK.OFS", localPath + "WORK.OFS");
                                PCtoCNC(@"\DAT\TOOL.OFS", localPath + "TOOL.OFS");
                                PCtoCNC(@"\DAT\COMMON.VAR", localPath + "COMMON.VAR");
                                PCtoCNC(@"\DAT\CUSTOM.VAR", localPath + "CUSTOM.VAR");
                                PCtoCNC(@"\DAT\SRAM.BIN", localPath + "SRAM.BIN");
                                PCtoCNC(@"\DAT\SAMPLE.BIN", localPath + "SAMPLE.BIN");
                                PCtoCNC(@"\DAT\TLIFE.TLF", localPath + "TLIFE.TLF");
                                PCtoCNC(@"\DAT\TOOLMNG.DAT", localPath + "TOOLMNG.DAT");
                                PCtoCNC(@"\DAT\SRAMOPEN.DAT", localPath + "SRAMOPEN.DAT");
                                PCtoCNC(@"\DAT\DEVOPEN.DAT", localPath + "DEVOPEN.DAT");
                                PCtoCNC(@"\DAT\RNAVI.DAT", localPath + "RNAVI.DAT");
                                PCtoCNC(@"\PRM\SAFEPARA.BIN", localPath + "SAFEPARA.BIN");
                                PCtoCNC(@"\APLC\APLC.BIN", localPath + "APLC.BIN");
                                PCtoCNC(@"\PRM\AUXAXIS.PRM", localPath + "AUXAXIS.PRM");
                                break;
                            case "7":
                                PCtoCNC(@"\PRG\MDI\MDI.PRG", localPath + "MDI.PRG");
                                PCtoCNC(@"\PRM\ALL.PRM", localPath + "ALL.PRM");
                                PCtoCNC(@"\LAD\USERPLC.LAD", localPath + "USERPLC.LAD");
                                PCtoCNC(@"\DAT\WORK.OFS", localPath + "WORK.OFS");
                                PCtoCNC(@"\DAT\COMMON.VAR", localPath + "COMMON.VAR");
                                PCtoCNC(@"\DAT\SRAM.BIN", localPath + "SRAM.BIN");
                                PCtoCNC(@"\DAT\TOOL.OFS", localPath + "TOOL.OFS");
                                PCtoCNC(@"\PRM\SAFEPARA.BIN", localPath + "SAFEPARA.BIN");
                                PCtoCNC(@"\APLC\APLC.BIN", localPath + "APLC.BIN");
                                break;
                            case "8":
                            case "9":
                                PCtoCNC(@"\PRG\MDI\MDI.PRG", localPath + "MDI.PRG");
                                PCtoCNC(@"\PRM\ALL.PRM", localPath + "ALL.PRM");
                                PCtoCNC(@"\PRM\AUXAXIS.PRM", localPath + "AUXAXIS.PRM");
                                PCtoCNC(@"\PRM\DEVICENT.PRM", localPath + "DEVICENT.PRM");
                                PCtoCNC(@"\PRM\GEOMETRY.PRM", localPath + "GEOMETRY.PRM");
                                PCtoCNC(@"\PRM\SAFEPARA.BIN", localPath + "SAFEPARA.BIN");
                                PCtoCNC(@"\LAD\USERPLC.LAD", localPath + "USERPLC.LAD");
                                PCtoCNC(@"\LAD\SAFEPLC1.LAD", localPath + "SAFEPLC1.LAD");
                                PCtoCNC(@"\LAD\SAFEPLC2.LAD", localPath + "SAFEPLC2.LAD");
                                PCtoCNC(@"\DAT\WORK.OFS", localPath + "WORK.OFS");
                                PCtoCNC(@"\DAT\TOOL.OFS", localPath + "TOOL.OFS");
                                PCtoCNC(@"\DAT\TLIFE.TLF", localPath + "TLIFE.TLF");
                                PCtoCNC(@"\DAT\COMMON.VAR", localPath + "COMMON.VAR");
                                PCtoCNC(@"\DAT\SRAM.BIN", localPath + "SRAM.BIN");
                                PCtoCNC(@"\DAT\TOOLMNG.DAT", localPath + "TOOLMNG.DAT");
                                PCtoCNC(@"\DAT\SRAMOPEN.DAT", localPath + "SRAMOPEN.DAT");
                                PCtoCNC(@"\DAT\DEVOPEN.DAT", localPath + "DEVOPEN.DAT");
                                PCtoCNC(@"\DAT\RNAVI.DAT", localPath + "RNAVI.DAT");
                                PCtoCNC(@"\DAT\TOOLALL.DAT", localPath + "TOOLALL.DAT");
                                PCtoCNC(@"\DAT\MMACRO.VAR", localPath + "MMACRO.VAR");
                                PCtoCNC(@"\APLC\APLC.BIN", localPath + "APLC.BIN");
                                PCtoCNC(@"\PRM\SYSTEM.PRM", localPath + "SYSTEM.PRM");
                                break;
                            case "10":
                                PCtoCNC(@"\PRG\MDI\MDI.PRG", localPath + "MDI.PRG");
                                PCtoCNC(@"\PRM\ALL.PRM", localPath + "ALL.PRM");
                                PCtoCNC(@"\PRM\SAFEPARA.BIN", localPath + "SAFEPARA.BIN");
                                PCtoCNC(@"\LAD\USERPLC.LAD", localPath + "USERPLC.LAD");
                                PCtoCNC(@"\LAD\SAFEPLC1.LAD", localPath + "SAFEPLC1.LAD");
                                PCtoCNC(@"\LAD\SAFEPLC2.LAD", localPath + "SAFEPLC2.LAD");
                                PCtoCNC(@"\DAT\WORK.OFS", localPath + "WORK.OFS");
                                PCtoCNC(@"\DAT\COMMON.VAR", localPath + "COMMON.VAR");
                                PCtoCNC(@"\DAT\TOOL.OFS", localPath + "TOOL.OFS");
                                PCtoCNC(@"\DAT\SRAM.BIN", localPath + "SRAM.BIN");
                                PCtoCNC(@"\DAT\TOOLALL.DAT", localPath + "TOOLALL.DAT");
                                PCtoCNC(@"\APLC\APLC.BIN", localPath + "APLC.BIN");
                                break;
                        }
                    }
                    // BolBackOk does not tell a backup from a restore, because both jobs set it.
                    BolBackOk = true;
                }
                catch (Exception ex)
                {
                    Log.Error($" {GetType().Name}  {ex}  ");
                }
            });
        }

        /// <summary>
        /// Queues a copy of the controller's operation log to localPath. An existing local file is
        /// deleted first, so the copy starts with no target file. The copy result stays only in
        /// RetrunCode.
        /// </summary>
        public override void GetUserOperationRecordDowload(string localPath)
        {
            QueueMag.Add(() =>
            {
                Log.Info("Run GetUserOperationRecordDowload");
                try
                {
                    if (File.Exists(localPath))
                    {
                        File.Delete(localPath);
                    }
                    string strSrcFile= CNC.DriverName + @"\LOG\ALLLOG.LOG";
                    RetrunCode = oEZNcAutCom.File_Copy2(strSrcFile, localPath);
                }
                catch (Exception ex)
                {
                    Log.Error($" {GetType().Name}  {ex}  ");
                }
            });
        }

        /// <summary>
        /// Reads tool offsets 1 to UseNo into ToollifeList, adding an entry for any index not
        /// present. OfsType 1 reads one value, 4 reads four and 6 reads nine. Other types leave the
        /// entries without offset values. This runs on the caller's thread, not through QueueMag.
        /// An exception is logged and ends the read.
        /// </summary>
        public override void ReadCutter()
        {
            int state;
            double value;
            try
            {
                for (int i = 1; i <= CNC.UseNo; i++)
                {
                    // Entries are found by a linear search on Index and updated in place, so
                    // repeated reads keep one entry per tool number. New entries are appended in
                    // index order.
                    ToollifeData item = CNC.ToollifeList.Where(r => r.Index == i).FirstOrDefault();
                    if (item == null)
                    {
                        item = new ToollifeData();
                        item.CncGuid = CncGuid;
                        item.Index = i;
                        CNC.ToollifeList.Add(item);
                    }
                    switch (CNC.OfsType)
                    {
                        case 1:
                            // The state output is read but not used, and return codes are not
                            // checked.
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 0, i, out value, out state);
                            item.Offset = value;
                            break;
                        case 4:
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 0, i, out value, out state);
                            item.LENGTH_GEOM = value;
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 1, i, out value, out state);
                            item.LENGTH_WEAR = value;
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 2, i, out value, out state);
                            item.RADIUS_GEOM = value;
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 3, i, out value, out state);
                            item.RADIUS_WEAR = value;
                            break;
                        case 6:
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 0, i, out value, out state);
                            item.WEAR_X = value;
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 1, i, out value, out state);
                            item.WEAR_Z = value;
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 2, i, out value, out state);
                            item.WEAR = value;
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 3, i, out value, out state);
                            item.GEOM_X = value;
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 4, i, out value, out state);
                            item.GEOM_Z = value;
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 5, i, out value, out state);
                            item.GEOM = value;
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 6, i, out value, out state);
                            item.GEOM_R = value;
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 7, i, out value, out state);
                            item.WEAR_R = value;
                            oEZNcAutCom.Tool_GetOffset2(CNC.OfsType, 8, i, out value, out state);
                            item.T = value;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($" {GetType().Name}  {ex}  ");
            }
        }

        /// <summary>
        /// Reads common variables from start to end inclusive; for example, 100 to 102 reads three.
        /// This runs on the caller's thread, and a start greater than end reads nothing.
        /// </summary>
        public override void ReadMicro(short start, short end)
        {
            double getVal;
            int state;
            for (int i = start; i <= end; i++)
            {
                RetrunCode = oEZNcAutCom.CommonVariable_Read2(i, out getVal, out state);
                // NaN or a state of 0 is stored as 0, so an unset variable and a variable holding
                // zero look the same in MicroList.
                if (double.IsNaN(getVal) || state == 0) getVal = 0;
                // Linear search per index. Existing entries keep their Name, and only Value
                // changes.
                MicroData item = CNC.MicroList.Where(r => r.Index == i).FirstOrDefault();
                if (item == null)
                {
                    item = new MicroData();
                    item.CncGuid = CncGuid;
                    item.Index = i;
                    item.Name = item.Index.ToString();
                    item.Value = getVal;
                    CNC.MicroList.Add(item);
                }
                else
                {
                    item.Value = getVal;
                }
            }
        }

        /// <summary>
        /// Builds entries for indices 54 to 60. 54 to 59 are named G54 to G59 and 60 is named EXT.
        /// Axes 1 to 4 fill X, Y, Z and A, and higher axes are read but not stored. An entry is found
        /// by Index and added only when missing, so WorkOffsetList keeps one entry per index.
        /// </summary>
        public override void ReadWorkOffset()
        {
            double val;
            for (int i = 54; i < 61; i++)
            {
                // WorkOffsetData entries are matched by Index, so repeated calls update the same
                // objects.
                WorkOffsetData item = CNC.WorkOffsetList.Where(r => r.Index == i).FirstOrDefault();
                if (item == null)
                {
                    item = new WorkOffsetData();
                    CNC.WorkOffsetList.Add(item);
                }
                item.CncGuid = CncGuid;
                item.Index = i;
                if (item.Index == 60)
                {
                    item.Name = $"EXT";
                }
                else
                {
                    item.Name = $"G{item.Index}";
                }
                for (int j = 1; j <= CNC.MaxAxes; j++)
                {
                    // Index i is the offset set number, passed straight to the controller.
                    // WriteWorkOffset sends the same number back from GetData.Index.
                    RetrunCode = oEZNcAutCom.Tool_GetToolWorkOffset2(j, i, out val);
                    switch (j)
                    {
                        case 1:
                            item.X = val;
                            break;
                        case 2:
                            item.Y = val;
                            break;
                        case 3:
                            item.Z = val;
                            break;
                        case 4:
                            item.A = val;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Queues a write of every offset field for one tool, using the same OfsType item numbers
        /// that ReadCutter reads. GetObject.Index selects the tool.
        /// </summary>
        public override void WriteCutter(ToollifeData GetObject)
        {
            QueueMag.Add(() =>
            {
                Log.Info("Run WriteCutter");
                int state = 0;
                switch (CNC.OfsType)
                {
                    case 1:
                        // state stays 0 for every write.
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 0, GetObject.Index, GetObject.Offset, state);
                        break;
                    case 4:
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 0, GetObject.Index, GetObject.LENGTH_GEOM, state);
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 1, GetObject.Index, GetObject.LENGTH_WEAR, state);
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 2, GetObject.Index, GetObject.RADIUS_GEOM, state);
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 3, GetObject.Index, GetObject.RADIUS_WEAR, state);
                        break;
                    case 6:
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 0, GetObject.Index, GetObject.WEAR_X, state);
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 1, GetObject.Index, GetObject.WEAR_Z, state);
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 2, GetObject.Index, GetObject.WEAR, state);
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 3, GetObject.Index, GetObject.GEOM_X, state);
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 4, GetObject.Index, GetObject.GEOM_Z, state);
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 5, GetObject.Index, GetObject.GEOM, state);
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 6, GetObject.Index, GetObject.GEOM_R, state);
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 7, GetObject.Index, GetObject.WEAR_R, state);
                        RetrunCode = oEZNcAutCom.Tool_SetOffset(CNC.OfsType, 8, GetObject.Index, GetObject.T, state);
                        break;
                }
                // Only the last write's code decides the re-read, so a failed earlier write
                // followed by a good final one still triggers it. An OfsType other than 1, 4 or 6
                // writes nothing, and the check then sees RetrunCode from whatever call ran
                // before. ReadCutter refreshes every tool from 1 to UseNo, not only this one.
                if (RetrunCode == 0) ReadCutter();
            });
        }

        /// <summary>
        /// Queues a write of one common variable. The fixed third argument 1 is passed as given,
        /// and the result is left in RetrunCode with no log and no re-read.
        /// </summary>
        public override void WriteMicro(int no, double val)
        {
            QueueMag.Add(() =>
            {
                Log.Info("Run WriteMicro");
                RetrunCode = oEZNcAutCom.CommonVariable_Write2(no, val, 1);
            });
        }

        /// <summary>
        /// Queued work-offset write for axes 1 to MaxAxes. GetData.Index chooses the offset set
        /// with the same numbering ReadWorkOffset uses, 54 to 60. Axes past 4 have no field here
        /// and are not written, as ReadWorkOffset does not store them.
        /// </summary>
        public override void WriteWorkOffset(WorkOffsetData GetData)
        {
            QueueMag.Add(() =>
            {
                Log.Info("Run CncWriteWorkOffset");
                // err and val start at 0, and err is passed unchanged to every call.
                int err = 0;
                double val=0;
                for (int i = 1; i <= CNC.MaxAxes; i++)
                {
                    switch (i)
                    {
                        case 1:
                            val = GetData.X;
                            break;
                        case 2:
                            val = GetData.Y;
                            break;
                        case 3:
                            val = GetData.Z;
                            break;
                        case 4:
                            val = GetData.A;
                            break;
                        default:
                            continue;
                    }
                    // Each axis is a separate call, and only the last return code remains. Nothing
                    // re-reads the offsets after writing.
                    RetrunCode = oEZNcAutCom.Tool_SetToolWorkOffset2(i, GetData.Index, val, err);
                }
            });
        }
    }
}

/*
 * Loads the equipment rows from SQLite, builds a machine object for each one and one bound control
 * per machine for the main window, then runs a background loop that polls those machines about
 * once a second. Startup runs in this order: fill the mapping table, run DoConnEqp on a task, copy
 * each machine's CNC model into AMMList, then queue one MelvirixControl per model on the UI
 * dispatcher. DoSendData runs on its own thread and shares _EQPList, CncInfoList and the event
 * lists with the startup tasks and the UI. Each pass reports machine results as history rows and
 * events, zips finished backups and handles at most one cached API request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Net.Sockets;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using NLog;
using ZenviTo.Comm;
using ZenviTo.Models;
using ZenviTo.CNCs;
using System.Web.Http;
using ZenviTo.Controls;
using ZenviTo.SQLLite;
using FastDeepCloner;
using System.Data;

namespace ZenviTo.ViewModels
{
    /// <summary>
    /// Extends Telerik's ViewModelBase so OnPropertyChanged reaches WPF bindings; several of these
    /// notifications are raised from the polling thread or a pool thread rather than the UI thread.
    /// </summary>
    public class MainView : Telerik.Windows.Controls.ViewModelBase, IDisposable
    {
        //2020/10/12 add 
        private System.Threading.Thread _TcomSend;
        /// <summary>
        /// Task that loads the equipment; the constructor chains the AMMList and control-building
        /// steps onto it as continuations.
        /// </summary>
        private Task _TcomConnEqp;
        /// <summary>
        /// Last clock reading taken by UpDate; StrDay and StrTime are both derived from this one
        /// value, so the date and time shown always describe the same instant.
        /// </summary>
        private DateTime Now;
        public Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Icon path chosen inside AddEvent's dispatcher callback; an EventLevel outside the four
        /// handled cases leaves the value the previous event set.
        /// </summary>
        string strImg;
        //2020/12/06 add
        public bool DBConnection { get; set; } = false;

        /// <summary>
        /// SQLite access used from two threads: GetALL on the loading task and InsertObject on the
        /// polling thread.
        /// </summary>
        private SQLiteHelper _DBL = new SQLiteHelper();
        /// <summary>
        /// Maps the Model code stored in an equipment row to the code given to MelvirixMachine;
        /// DoConnEqp replaces any stored code missing from this table with 0.
        /// </summary>
        private Dictionary<int, int> MapCommMethod = new Dictionary<int, int>();

        public MainView()
        {
            // Code 0 maps to itself.
            MapCommMethod.Add(0, 0);

            // Codes 1 to 4 all map to 5, so several stored models share one connection method; a
            // row with Model 3 reaches MelvirixMachine as 5.
            MapCommMethod.Add(1, 5);
            MapCommMethod.Add(2, 5);
            MapCommMethod.Add(3, 5);
            MapCommMethod.Add(4, 5);

            // Codes 5 to 8 map to 6.
            MapCommMethod.Add(5, 6);
            MapCommMethod.Add(6, 6);
            MapCommMethod.Add(7, 6);
            MapCommMethod.Add(8, 6);

            // Single-code groups: 9 becomes 7 here, and 18 becomes 10 further down.
            MapCommMethod.Add(9, 7);

            // Codes 10 to 13 map to 8; Model 12, for instance, becomes 8.
            MapCommMethod.Add(10, 8);
            MapCommMethod.Add(11, 8);
            MapCommMethod.Add(12, 8);
            MapCommMethod.Add(13, 8);

            // Codes 14 to 17 map to 9; any code from 19 upward has no key here and ends up as 0.
            MapCommMethod.Add(14, 9);
            MapCommMethod.Add(15, 9);
            MapCommMethod.Add(16, 9);
            MapCommMethod.Add(17, 9);

            MapCommMethod.Add(18, 10);

            // Fills StrDay and StrTime once, so the clock shows a value before the first polling
            // pass runs.
            UpDate();
            // App_Data under the application base folder is the root for every per-machine folder
            // created later; CreateDirectory is called only when the folder is missing.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            bool exists = System.IO.Directory.Exists(path);
            if (!exists)
            {
                System.IO.Directory.CreateDirectory(path);
            }
            // Created here but started only at the end of the constructor; IsBackground lets the
            // process exit even though the DoSendData loop never returns.
            _TcomSend = new Thread(DoSendData) { IsBackground = true };        
            // Equipment loading runs on a pool thread, so the database read does not hold up
            // construction of the window.
            _TcomConnEqp = Task.Factory.StartNew(() => DoConnEqp());
            // OnlyOnRanToCompletion: this step runs only if DoConnEqp finished without an
            // exception; otherwise it is canceled and _AMMList stays empty.
            var task1 = _TcomConnEqp.ContinueWith(antecedentTask =>
            {
                
                // Copies each machine's CNC object in _EQPList order, so the controls built in the
                // next step line up with the machines.
                foreach(MelvirixMachine itemn in _EQPList)
                {
                    _AMMList.Add(itemn.CNC);
                }

                logger.Info($"EQPList  共 {_EQPList.Count()}");
                // Goes through AddEvent because this continuation runs on a pool thread and the
                // event lists may only be changed on the UI thread.
                AddEvent(EventLevel.info, string.Format(" 有   {0}設備，準備連線",  _EQPList.Count()),true);

            }, TaskContinuationOptions.OnlyOnRanToCompletion);




            // Chained with default options, so it runs once task1 ends in any state; if task1 was
            // canceled, _AMMList is empty, no controls are built, and the EQPList and AMMList
            // notifications are still raised.
            var task2 = task1.ContinueWith(antecedentTask =>
            {
                foreach (var item in _AMMList)
                {
                    // MelvirixControl is a WPF element and must be created on the UI thread, so
                    // each one is queued to the dispatcher at Background priority.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        MelvirixControl mit = new MelvirixControl();
                        // A Binding with a Source and no Path hands the CncMachineModel object
                        // itself to the control's GetObjectProperty.
                        Binding b = new Binding();
                        b.Source = item;
                        mit.SetBinding(MelvirixControl.GetObjectProperty, b);
                        _AMMControl.Add(mit);
                     
                        // Raised once per control, from inside the dispatcher callback, after that
                        // control has been added.
                        this.OnPropertyChanged("AMMControl");

                    }));
                }
                // These fire on the pool thread right after the callbacks are queued, possibly
                // before the dispatcher has run any of them.
                this.OnPropertyChanged("EQPList");
                this.OnPropertyChanged("AMMList");
            });






            // The loop may start before DoConnEqp has added any machine; each pass rechecks
            // _EQPList.Count and skips the machine work while it is zero.
            _TcomSend.Start();

            logger.Info("初始化 ok");
        }



        #region "Form Controls"






        /// <summary>
        /// Plain auto-properties set by UpDate on whichever thread calls it; views see new values
        /// only through the OnPropertyChanged calls in UpDate.
        /// </summary>
        public string StrDay { get; set; }
        public string StrTime { get; set; }

        /// <summary>
        /// Running ID shared by both event lists; it is read and incremented only inside AddEvent's
        /// dispatcher callbacks, which run one at a time on the UI thread.
        /// </summary>
        int IeventID = 1;
        /// <summary>
        /// Filled only when AddEvent gets Addtype 1; DoSendData uses it for upload requests and for
        /// results whose Action is 0.
        /// </summary>
        public ObservableCollection<EventModel> ArtificialEventInfo { get; set; } = new ObservableCollection<EventModel>();
        public ObservableCollection<EventModel> EventInfo { get; set; } = new ObservableCollection<EventModel>();
        /// <summary>
        /// Callable from any thread: all work is queued to the UI dispatcher, so the call returns
        /// at once and the entry appears later. Addtype 1 writes to ArtificialEventInfo and any
        /// other value writes to EventInfo; new entries go in at index 0, giving newest-first
        /// order. Errors inside the callback are logged, not rethrown, because no caller is waiting
        /// on them.
        /// </summary>
        public void AddEvent(EventLevel Lv, string Msg, bool SendLINE, int Addtype = 0)
        {
                #region
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    switch (Lv)
                    {
                        case ZenviTo.Models.EventLevel.info:
                            strImg = @"/Images/info.png";
                            break;
                        case ZenviTo.Models.EventLevel.success:
                            strImg = @"/Images/success.png";
                            break;
                        case ZenviTo.Models.EventLevel.alert:
                            strImg = @"/Images/alert.png";
                            break;
                        case ZenviTo.Models.EventLevel.error:
                            strImg = @"/Images/error.png";
                            break;
                    }
                   
                    switch (Addtype)
                    {
                        case 1:
                            // The cap works by clearing the whole list, not by trimming it: at 101
                            // entries the list is emptied and this insert leaves 1, while at 100
                            // entries the insert makes 101, the most the list ever holds.
                            if (ArtificialEventInfo.Count() > 100) ArtificialEventInfo.Clear();
                            ArtificialEventInfo.Insert(0, new EventModel() { ID = IeventID, EventTime = System.DateTime.Now, Img = strImg, strMessage = Msg });
                            break;
                        default:
                            // Same clear-then-insert cap at 600, so EventInfo holds at most 601
                            // entries; DoSendData usually trims it much earlier, through
                            // CleanEvent, once it passes 100.
                            if (EventInfo.Count() > 600) EventInfo.Clear();
                            EventInfo.Insert(0, new EventModel() { ID= IeventID, EventTime = System.DateTime.Now, Img = strImg, strMessage = Msg });
                            break;
                    }
                   
                    // Incremented after the insert, so the first event gets ID 1 and IDs rise in
                    // insertion order across both lists.
                    IeventID++;
                    // Every event is also written to the NLog log, whatever its level or target
                    // list.
                    logger.Info(Msg);
                }
                catch (Exception e)
                {
                    logger.Error(" " + this.GetType().Name + " AddEvent error " + e.Message);
                }


            }));
                #endregion
        }



        /// <summary>
        /// 清除離開機台資訊
        /// </summary>
        public void CleanEvent()
        {
            #region
            // Runs on the UI thread like AddEvent, so removals and inserts at index 0 never
            // interleave.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {

                try
                {
                    // The count is read when the callback runs, not when CleanEvent is called, so
                    // events added in between are counted too.
                    if (EventInfo.Count() > 30)
                    {
                        // Removes entries from the end, which holds the oldest ones because
                        // AddEvent inserts at 0, and stops at index 31, so indices 0 to 30 remain;
                        // with 40 entries it removes indices 39 down to 31 and keeps the 31
                        // newest.
                        for (int i = EventInfo.Count() - 1; i > 30; i--)
                        {
                            EventInfo.RemoveAt(i);
                        }
                    }


                }
                catch (Exception e)
                {
                    logger.Error(" " + this.GetType().Name + " CleanEvent error " + e.Message);
                }

            }));
                #endregion
        }

        /// <summary>
        /// 顯示主畫面的時間
        /// </summary>
        private void UpDate()
        {
            // Reads the clock once, so StrDay (the current culture's short date format) and
            // StrTime (a 24-hour clock) both describe the same instant.
            Now = DateTime.Now;
            StrDay = Now.ToShortDateString();
            StrTime = Now.ToString("HH:mm:ss");
            // Raised by name because the properties are auto-properties with no notification of
            // their own; DoSendData calls UpDate from its own thread at the start of every pass.
            OnPropertyChanged("StrDay");
            OnPropertyChanged("StrTime");
        }




        private SynchronizedCollection<MelvirixMachine> _WaitEQPList = new SynchronizedCollection<MelvirixMachine>();
        /// <summary>
        /// Machines built by DoConnEqp; SynchronizedCollection locks each single add or read, and
        /// the collection is enumerated both by the polling thread and by the constructor's
        /// continuation.
        /// </summary>
        private SynchronizedCollection<MelvirixMachine> _EQPList = new SynchronizedCollection<MelvirixMachine>();

        /// <summary>
        /// One summary row per equipment row; DoSendData matches rows to machines by MachName and
        /// publishes the whole list to the cache each pass. It is a plain List filled by the
        /// loading task and read by the polling thread.
        /// </summary>
        List<CncInfoModel> CncInfoList = new List<CncInfoModel>();
        /// <summary>
        /// Builds one MelvirixMachine and one CncInfoModel per equipment row, in table order, after
        /// remapping the row's Model through MapCommMethod. An exception from the read or from any
        /// constructor ends the method and faults _TcomConnEqp, which cancels the AMMList step;
        /// machines added before the failure stay in _EQPList.
        /// </summary>
        private void DoConnEqp()
        {
            var EqptList = _DBL.GetALL<EquipmentTable>();
            logger.Info(string.Format("設備 數量:{0}", EqptList.Count()));
            // Set as soon as the read returns, so it also turns true when the table has no rows.
            DBConnection = true;

            int iP = 1;
            foreach (var itemn in EqptList)
            {
                iP++;
                // Works on a deep copy, so remapping Model leaves the row object alone; itemn
                // keeps the stored code, which is why the log lines take the IP from itemn and the
                // mapped code from itemto.
                EquipmentTable itemto = FastDeepCloner.DeepCloner.Clone(itemn);
                if (MapCommMethod.ContainsKey(itemto.Model))
                {
                    // Stored Model 15 is found in the table and becomes 9; stored Model 30 is not
                    // found, so the else branch sets 0.
                    itemto.Model = MapCommMethod[itemto.Model];
                    logger.Info($"map 到連線方法 採用seach 方法  {itemn.IP} 連線方法 {itemto.Model}");
                }
                else
                {
                    logger.Info($"無法map 到連線方法 採用seach 方法  {itemn.IP} 連線方法 {itemto.Model}");
                    itemto.Model = 0;
                }
              

             

                // Both logger and the cloned row are passed by ref, so the constructor is able to
                // replace either variable.
                MelvirixMachine FN = new MelvirixMachine(ref logger, ref itemto);

                // BolConn starts as false; DoSendData overwrites it from the machine's CNC state
                // on every pass.
                CncInfoModel CM = new CncInfoModel() { EID = itemn.ID, MachName = itemn.MachName ,BolConn=false};
                CncInfoList.Add(CM);
                // Added as soon as it is built, so the polling thread can see this machine while
                // later rows are still being processed.
                _EQPList.Add(FN);
                logger.Info($"多機加入 {itemn.IP} 連線 {FN.CNC.BolConn}");
            }
        }



        /// <summary>
        /// The getter returns _EQPList in both branches, so callers get an empty collection rather
        /// than null. The setter stores the value into _WaitEQPList and does not change what the
        /// getter returns.
        /// </summary>
        public SynchronizedCollection<MelvirixMachine> EQPList
        {
            get
            {
                if (_EQPList.Count() > 0)
                {
                    return _EQPList;
                }
                else
                {
                    return _EQPList;
                }

            }
            set
            {
                _WaitEQPList = value;
            }
        }

        SynchronizedCollection<CncMachineModel> _AMMList = new SynchronizedCollection<CncMachineModel>();

        /// <summary>
        /// Returns null rather than an empty collection until the constructor's continuation has
        /// added at least one model, so bindings have no source before then; the setter replaces
        /// the backing collection outright.
        /// </summary>
        public SynchronizedCollection<CncMachineModel> AMMList
        {
            get
            {
                if (_AMMList.Count() > 0)
                {
                    return _AMMList;
                }
                else
                {
                    return null;
                }

            }
            set
            {
                _AMMList = value;
            }
        }



        ObservableCollection<MelvirixControl> _AMMControl = new ObservableCollection<MelvirixControl>();
        /// <summary>
        /// Read-only; the instance never changes, and its items are added only by dispatcher
        /// callbacks that the constructor queues.
        /// </summary>
        public ObservableCollection<MelvirixControl> AMMControl
        {
            get
            {

                return _AMMControl;
            }
        }

        /// <summary>
        /// Body of the background thread: an endless loop that updates the clock, processes each
        /// machine, handles one cached API request, trims the event list and then waits about a
        /// second. An exception anywhere in a pass is logged by the outer catch and the loop moves
        /// on to the next pass, so a failure drops only the remaining work of that pass.
        /// </summary>
        private void DoSendData()
        {
            // Root of the per-machine folders; each machine works under App_Data\<MachName>\ with
            // the subfolders created below.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");

            while (true)
            {
                UpDate();

                try
                {
                    if (_EQPList.Count() > 0)
                    {
                        foreach (var item in _EQPList)
                        {

                            // Matches the summary row by MachName; a machine whose name has no row
                            // skips this copy but is still processed below.
                            var v = CncInfoList.Where(r => r.MachName == item.CNC.MachName).FirstOrDefault();
                            if (v != null)
                            {
                                v.BolConn = item.CNC.BolConn;
                                v.MainPrg = item.CNC.MainPrg;
                                v.AutMsg = item.CNC.AutMsg;
                                v.RunMsg = item.CNC.RunMsg;
                                v.ProductionCount = item.CNC.ProductionCount;
                            }


                            // All file, history and backup work below runs only while the machine
                            // reports a connection; a disconnected machine only has its summary
                            // row refreshed.
                            if (item.CNC.BolConn)
                            {
                                // Publishes the machine's current file list under its EID as a
                                // string, for example key "7" for EID 7, and refreshes it on every
                                // connected pass.
                                CacheExt.CacheAdd<List<CncFile>>(item.EID.ToString(), item.CNC.FileList, false);
                                // One-time folder setup per machine, run on the first connected
                                // pass in which the machine's file list is not empty.
                                if (item.CNC.BolCncNcDowload == false)
                                {
                                    if (item.CNC.FileList.Count() > 0)
                                    {
                                        try
                                        {
                                            logger.Info($"CNC.FileList  {item.CNC.FileList.Count()}");
                                            string path2 = Path.Combine(path, item.CNC.MachName.ToString() + "\\");
                                            logger.Info($"Path  " + path2);
                                            bool exists = System.IO.Directory.Exists(path2);
                                            if (!exists)
                                            {
                                                System.IO.Directory.CreateDirectory(path2);
                                            }
                                            // Deletes only the files directly inside
                                            // App_Data\<MachName>\; Directory.GetFiles does not
                                            // look into subfolders, so those and their contents
                                            // are kept.
                                            string[] files2 = System.IO.Directory.GetFiles(path2);
                                            foreach (string file in files2)
                                            {
                                                File.Delete(file);
                                            }
                                            // Creates the fixed subfolder tree used later:
                                            // RPG\Back and its dated subfolders receive downloads,
                                            // RPG\Upload is scanned for automatic uploads,
                                            // OneTuchBack is the source and BACKUP the target of
                                            // the zip step, and TOOL and TEMP are created
                                            // alongside.
                                            path2 = Path.Combine(path, item.CNC.MachName.ToString() + "\\RPG\\");
                                            exists = System.IO.Directory.Exists(path2);
                                            if (!exists)
                                            {
                                                System.IO.Directory.CreateDirectory(path2);
                                            }
                                            path2 = Path.Combine(path, item.CNC.MachName.ToString() + "\\RPG\\Back\\");
                                            exists = System.IO.Directory.Exists(path2);
                                            if (!exists)
                                            {
                                                System.IO.Directory.CreateDirectory(path2);
                                            }


                                            path2 = Path.Combine(path, item.CNC.MachName.ToString() + "\\RPG\\Upload\\");
                                            exists = System.IO.Directory.Exists(path2);
                                            if (!exists)
                                            {
                                                System.IO.Directory.CreateDirectory(path2);
                                            }


                                            //2022/12/30
                                            path2 = Path.Combine(path, item.CNC.MachName.ToString() + "\\TOOL\\");
                                            exists = System.IO.Directory.Exists(path2);
                                            if (!exists)
                                            {
                                                System.IO.Directory.CreateDirectory(path2);
                                            }
                                            path2 = Path.Combine(path, item.CNC.MachName.ToString() + "\\BACKUP\\");
                                            exists = System.IO.Directory.Exists(path2);
                                            if (!exists)
                                            {
                                                System.IO.Directory.CreateDirectory(path2);
                                            }
                                            path2 = Path.Combine(path, item.CNC.MachName.ToString() + "\\OneTuchBack\\");
                                            exists = System.IO.Directory.Exists(path2);
                                            if (!exists)
                                            {
                                                System.IO.Directory.CreateDirectory(path2);
                                            }
                                            path2 = Path.Combine(path, item.CNC.MachName.ToString() + "\\TEMP\\");
                                            exists = System.IO.Directory.Exists(path2);
                                            if (!exists)
                                            {
                                                System.IO.Directory.CreateDirectory(path2);
                                            }

                                        }
                                        catch (Exception e)
                                        {
                                            logger.Error($" {this.GetType().Name}  {e}  ");
                                        }
                                        // Placed after the catch, so a setup that threw still
                                        // counts as done and is not retried on later passes.
                                        item.CNC.BolCncNcDowload = true;
                                    }
                                }

                                try
                                {

                                    // BoolAutoNCUpload acts as a gate: while it is true no new
                                    // scan of RPG\Upload happens. It returns to false when a
                                    // result with bolDelFile set comes back through NCActList.
                                    if (!item.BoolAutoNCUpload)
                                    {

                                        // If setup has not created this folder yet, GetFiles
                                        // throws, the catch below logs the error, and the scan is
                                        // tried again on the next pass.
                                        string path3 = Path.Combine(path, item.CNC.MachName.ToString() + "\\RPG\\Upload\\");
                                        // This path is a directory
                                        DirectoryInfo dirInfo = new DirectoryInfo(path3);
                                        foreach (FileInfo file in dirInfo.GetFiles())
                                        {
                                            // Each file gets its own record with Action 1 and
                                            // bolDelFile set, carrying its full path, so the
                                            // result handling below can delete the file once the
                                            // result is back.
                                            ZenviTo.Models.NcHistory nch = new ZenviTo.Models.NcHistory();
                                            nch.EID = item.EID;
                                            nch.IDestType = 0;
                                            nch.FileName = file.Name;
                                            nch.strDelFilePath = file.FullName;
                                            nch.DateTime = System.DateTime.Now;
                                            nch.Action = 1;
                                            nch.bolDelFile = true;
                                            item.CncFileUpload(file.FullName, 0, nch);
                                            // Set inside the loop, so every file found in this
                                            // scan is still sent; the flag only blocks later
                                            // scans.
                                            item.BoolAutoNCUpload = true;
                                        }
                                    }

                                }
                                catch (Exception e)
                                {
                                    logger.Error($" {this.GetType().Name}  {e}  ");
                                }







                                // Results the machine has queued are reported, stored and then
                                // cleared as a batch, so each one is handled once.
                                if (item.NCActList.Count() > 0)
                                {
                                    foreach(var k in item.NCActList)
                                    {

                                        try
                                        {
                                            // A null strMapCode, or the literal compared here, is
                                            // logged at info level; any other code raises an
                                            // alert. In both cases results with Action 0, the
                                            // value PostNcUpload sets, are also added to
                                            // ArtificialEventInfo.
                                            if (k.strMapCode != null && k.strMapCode != "成功")
                                            {
                                                
                                                    this.AddEvent(ZenviTo.Models.EventLevel.alert, $"機台ID {item.EID}   {k.strResultID} 執行結果 {k.strResult} {k.strMapCode}", false);
                                                if (k.Action == 0)
                                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID  {item.EID}   {k.strResultID} 執行結果 {k.strResult} {k.strMapCode}  ", true, 1);



                                            }
                                            else
                                            {

                                                this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {item.EID}   {k.strResultID} 執行結果 {k.strResult} {k.strMapCode}", false);
                                                if (k.Action == 0)   
                                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID  {item.EID}   {k.strResultID} 執行結果 {k.strResult} {k.strMapCode}  ", true, 1);



                                            }

                                            // The result object itself is stored as the NcHistory
                                            // row; if the insert fails the error is logged and the
                                            // file cleanup below still runs.
                                            _DBL.InsertObject<ZenviTo.Models.NcHistory>(k);

                                        }
                                        catch (Exception e)
                                        {
                                            logger.Error($" {this.GetType().Name}  {e}  ");

                                        }

                                        // In the code here only automatic uploads from RPG\Upload
                                        // set bolDelFile, so this removes the sent file and
                                        // reopens the folder scan; File.Exists avoids an exception
                                        // when the file is already gone.
                                        if (k.bolDelFile)
                                        {

                                            if (File.Exists(k.strDelFilePath))
                                            {
                                                
                                                File.Delete(k.strDelFilePath);
                                                
                                            }
                                            item.BoolAutoNCUpload = false;
                                        }


                                    }
                                    item.NCActList.Clear();
                                }


                                // Tool backup results become ToolHistroy rows only once
                                // BolBackToolOk is set; the list is then cleared and the flag
                                // reset, so each batch is recorded once.
                                if (item.BolBackToolOk && item.BackToolFileList.Count() > 0)
                                {
                                    foreach(var k in item.BackToolFileList)
                                    {
                                        ZenviTo.Models.ToolHistroy toolHis = new ZenviTo.Models.ToolHistroy();
                                        toolHis.EID = item.EID;
                                        toolHis.FileName = k.FileName;
                                        toolHis.strPath = k.FilePath;
                                        toolHis.DateTime = System.DateTime.Now;
                                        toolHis.Action = 2;
                                        toolHis.strMapCode = k.strMapCode;
                                        if (k.BoolSuccess)
                                        {
                                            // The stored text joins machine name, file name and a
                                            // timestamp in year/month/day hour:minute:second form,
                                            // with a success or failure suffix; failures are
                                            // raised as alerts.
                                            toolHis.strResult = $"{k.MachineName} {k.FileName}  {toolHis.DateTime.ToString("yyyy/MM/dd HH:mm:ss")}  下載成功";
                                            this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {item.EID}  ToolBack 執行結果 {toolHis.strResult} {k.strMapCode}", false);

                                        }
                                        else
                                        {
                                            toolHis.strResult = $"{k.MachineName} {k.FileName}  {toolHis.DateTime.ToString("yyyy/MM/dd HH:mm:ss")}  下載失敗";
                                            this.AddEvent(ZenviTo.Models.EventLevel.alert, $"機台ID {item.EID}  ToolBack 執行結果 {toolHis.strResult} {k.strMapCode}", false);

                                        }
                                        _DBL.InsertObject<ZenviTo.Models.ToolHistroy>(toolHis);

                                    }
                                    item.BackToolFileList.Clear();
                                    item.BolBackToolOk = false;
                                }

                                // Backup results also wait for BolBackOk, but the flag is not
                                // reset here because the zip step below needs it.
                                if (item.BolBackOk && item.BackActList.Count() > 0)
                                {
                                    // Every entry's Action is forced to 2 before it is stored,
                                    // whatever value it arrived with.
                                    foreach(var k in item.BackActList)
                                    {
                                        //2022/11/6  Action 到這裡都是 2 Back

                                        k.Action = 2;
                                        if (k.strMapCode != null && k.strMapCode != "成功")
                                        {
                                            this.AddEvent(ZenviTo.Models.EventLevel.alert, $"機台ID {item.EID}   {k.strResultID} 執行結果 {k.strResult} {k.strMapCode}", false);
                                        }
                                        else
                                        {
                                            this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {item.EID}   {k.strResultID} 執行結果 {k.strResult} {k.strMapCode}", false);
                                        }

                                        _DBL.InsertObject<ZenviTo.Models.BackHistroy>(k);
                                    }
                                    item.BackActList.Clear();
                                }


                                // Runs whenever BolBackOk is true, even if BackActList was empty:
                                // all files in OneTuchBack are packed into one zip under BACKUP
                                // and the originals are then removed.
                                if (item.BolBackOk)
                                {
                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {item.EID}  ，完成備份", false); ;
                                    // This read is outside the inner try; if it throws, the outer
                                    // catch ends the pass with BolBackOk still true, so the zip
                                    // step is tried again on the next pass.
                                    string[] files4 = System.IO.Directory.GetFiles(path + "\\" + item.CNC.MachName.ToString() + "\\OneTuchBack\\");
                                    List<string> fileList = new List<string>();
                                    foreach (string file in files4)
                                    {
                                        fileList.Add(file);
                                    }



                                    try
                                    {
                                        // The file name is the current time as fourteen digits,
                                        // year through second; IBackType 1 adds a BACKUP_MANUAL_
                                        // prefix. An existing file of the same name is deleted
                                        // first because ZipArchiveMode.Create needs a new file.
                                        string fileZip = path + "\\" + item.CNC.MachName.ToString() + "\\BACKUP\\" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
                                        if (item.IBackType == 1) fileZip = path + "\\" + item.CNC.MachName.ToString() + "\\BACKUP\\BACKUP_MANUAL_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
                                        if (File.Exists(fileZip)) File.Delete(fileZip);
                                        using (ZipArchive archive = ZipFile.Open(fileZip, ZipArchiveMode.Create))
                                        {
                                            foreach (string file in fileList)
                                            {

                                                // The entry name is the text after the last
                                                // backslash, so the archive is flat and holds only
                                                // file names.
                                                archive.CreateEntryFromFile(file, file.Substring(file.LastIndexOf("\\") + 1));

                                            }
                                        }
                                        // Source files are deleted only after the archive has been
                                        // closed without error; if zipping fails they stay in
                                        // OneTuchBack for the next backup.
                                        foreach (string file in files4)
                                        {
                                            File.Delete(file);
                                        }

                                        this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {item.EID}  ，完成備份，已壓縮為 {fileZip}", false); ;
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Error($"back Error {e}");
                                        this.AddEvent(ZenviTo.Models.EventLevel.error, $"機台ID {item.EID}  ，back Error {e}", false); ;
                                    }


                                    // Reset whether zipping succeeded or failed, so each completed
                                    // backup is zipped only once.
                                    item.BolBackOk = false;






                                }


                            }
                        }

                        // Raised from the polling thread after every pass over the machines.
                        this.OnPropertyChanged("AMMControl");
                        this.OnPropertyChanged("EQPList");

                    }


                    #region "API"
                    // At most one API request is handled per pass; it is deleted from the cache
                    // before processing, so a request that fails partway is not run again.
                    ActionModel getM = CacheExt.GetCache<ActionModel>("API");
                    if (getM != null)
                    {


                        CacheExt.CacheDel<ActionModel>("API");



                        // With no target list the request is dropped, and continue jumps straight
                        // back to the top of the while loop, skipping the event trim, the
                        // CncInfoList publish and the one-second wait for that pass.
                        if (getM.strTo == null) continue;
                        // strTo is a comma-separated list of EIDs. Where the cases below compare
                        // it as text, "3" matches EID 3 but " 3" with a leading space does not.
                        string[] a_strTo = getM.strTo.Split(',');


                        List<ActionResult> _ar = new List<ActionResult>();
                        logger.Info("strAction " + getM.strAction + "    "); ;
                        // An unknown action name falls into the empty default and is discarded.
                        switch (getM.strAction) //ok
                        {


                            // Downloads one named file from each listed machine into
                            // RPG\Back\yyyy_MM_dd\, creating the dated folder when needed, and
                            // passes an NcHistory with Action 2 that describes the request.
                            case "GetNcDownload":
                                {
                                    //2020/10/09 add API 功能

                                    logger.Info(getM.strFrom + $" GetNcDownload   ");
                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {getM.strTo} Action {getM.strResultID} 機台ID {getM.strTo} {getM.strFrom} GetNcDownload  ", true);
                                    // Loops over machines, not targets: an EID in strTo with no
                                    // matching machine is simply never matched, and every machine
                                    // not in the list writes a Can't Find log line.
                                    foreach (var item in _EQPList)
                                    {
                                        //下載
                                        string a = a_strTo.Where(r => r == item.EID.ToString()).FirstOrDefault();
                                        if (a != null)
                                        {
                                            string path2 = Path.Combine(path, item.CNC.MachName.ToString() + "\\RPG\\Back\\" + System.DateTime.Now.ToString("yyyy_MM_dd") + "\\");
                                            bool exists = System.IO.Directory.Exists(path2);
                                            if (!exists)
                                            {
                                                System.IO.Directory.CreateDirectory(path2);
                                            }

                                            ZenviTo.Models.NcHistory nch = new ZenviTo.Models.NcHistory();

                                            nch.EID = item.EID;
                                            nch.IDestType = getM.IDestType;
                                            nch.FileName = getM.strFileName;
                                            nch.DateTime = System.DateTime.Now; ;
                                            nch.Action = 2;
                                            nch.strResultID = getM.strResultID;

                                            item.CncFileDowload(path2 + getM.strFileName, getM.strFileName, getM.IDestType, nch);
                                        }
                                        else
                                        {

                                            logger.Info($"{getM.strFrom}   {item.EID} Can't Find   ");


                                        }
                                    }
                                    logger.Info(getM.strFrom + $" GetNcDownload   Ok");
                                }
                                break;
                            // Unlike the other cases this loops over the target IDs, so every
                            // target leaves an NcHistory row: Action 0 for a connected or
                            // disconnected machine and Action 1 when no machine has the EID.
                            case "PostNcUpload":  //ok
                                {
                                    logger.Info(getM.strFrom + $" PostNcUpload   ");

                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {getM.strTo} Action {getM.strResultID} {getM.strFrom} PostNcUpload  ", true);
                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {getM.strTo} Action {getM.strResultID} {getM.strFrom} 上傳nc檔  ", true, 1);
                                    // Same split as a_strTo; each ID goes through ToInt32OrDefault
                                    // both for the lookup and for the stored EID.
                                    string[] T_strTo = getM.strTo.Split(',');




                                    foreach (var item in T_strTo)
                                    {
                                        var o = _EQPList.Where(r => r.EID == item.ToInt32OrDefault()).FirstOrDefault();
                                        if (o != null)
                                        {
                                            if (o.CNC.BolConn)
                                            {
                                                if (getM.strFileName != null)
                                                {


                                                    //201/6/07  add 相同檔cp 到 machine
                                                    try
                                                    {
                                                        // Before the upload, a copy of the source file is
                                                        // placed in the machine's root folder, replacing any
                                                        // file of the same name; a failed copy is ignored
                                                        // and the upload still goes ahead.
                                                        string machineFilePath = Path.Combine(path, o.CNC.MachName.ToString()) + "\\" + getM.strFileName;
                                                        logger.Info(getM.strFrom + $" PostNcUpload  dest   " + machineFilePath + "  ");

                                                        System.IO.File.Copy(getM.strFilePath, machineFilePath, true);
                                                    }
                                                    catch (Exception)
                                                    {



                                                    }

                                                    //201/6/06 ADD 檔名
                                                    logger.Info(getM.strFrom + $" PostNcUpload  getM.strFilePath   " + getM.strFilePath + "  ");
                                                    ZenviTo.Models.NcHistory nch = new ZenviTo.Models.NcHistory();

                                                    nch.EID = item.ToInt32OrDefault();
                                                    nch.IDestType = getM.IDestType;
                                                    nch.FileName = getM.strFileName;
                                                    nch.DateTime = System.DateTime.Now; ;
                                                    nch.Action = 0;
                                                    nch.strResultID = getM.strResultID;



                                                    // The upload reads from strFilePath, the original
                                                    // source, not from the copy made above.
                                                    o.CncFileUpload(getM.strFilePath, getM.IDestType, nch);


                                                }
                                                else
                                                {
                                                    //無檔名
                                                    ZenviTo.Models.NcHistory nch = new ZenviTo.Models.NcHistory();

                                                    nch.EID = item.ToInt32OrDefault();
                                                    nch.IDestType = getM.IDestType;
                                                    // With no file name the reason is written into
                                                    // FileName and strResult and the row is stored at
                                                    // once, because no machine call is made that could
                                                    // produce a result.
                                                    nch.FileName = "無檔案，無法上傳nc";
                                                    nch.DateTime = System.DateTime.Now; ;
                                                    nch.Action = 0;
                                                    nch.strResult = "上傳失敗，,無檔案，無法上傳nc";
                                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {getM.strTo} Action {getM.strResultID} 上傳失敗，,無檔案，無法上傳nc", true);
                                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {getM.strTo} Action {getM.strResultID} 上傳失敗，,無檔案，無法上傳nc  ", true, 1);
                                                    nch.strResultID = getM.strResultID;
                                                    _DBL.InsertObject<ZenviTo.Models.NcHistory>(nch);

                                                }

                                            }
                                            else
                                            {
                                                //設備尚未連線
                                                ZenviTo.Models.NcHistory nch = new ZenviTo.Models.NcHistory();

                                                // The machine exists but is not connected, so the
                                                // reason goes into FileName, the row is stored, and
                                                // no upload is attempted.
                                                nch.EID = item.ToInt32OrDefault();
                                                nch.IDestType = getM.IDestType;
                                                nch.FileName = "該設備尚未連線，無法上傳nc";
                                                nch.DateTime = System.DateTime.Now; ;
                                                nch.Action = 0;
                                                nch.strResultID = getM.strResultID;
                                                _DBL.InsertObject<ZenviTo.Models.NcHistory>(nch);

                                            }
                                        }
                                        else
                                        {
                                            //該機台未取得
                                            ZenviTo.Models.NcHistory nch = new ZenviTo.Models.NcHistory();

                                            // No machine has this EID; the row is stored with
                                            // Action 1, unlike the Action 0 rows above.
                                            nch.EID = item.ToInt32OrDefault();
                                            nch.IDestType = getM.IDestType;
                                            nch.FileName = "找不到該機台，無法上傳";
                                            nch.DateTime = System.DateTime.Now; ;
                                            nch.Action = 1;
                                            nch.strResultID = getM.strResultID;
                                            _DBL.InsertObject<ZenviTo.Models.NcHistory>(nch);

                                        }


                                    }


                                    logger.Info(getM.strFrom + $" PostNcUpload   Ok");
                                }
                                break;

                            // Downloads from each listed machine into the dated RPG\Back folder.
                            // The file name * means every file in the machine's FileList whose
                            // IType equals IDestType; any other name downloads that single file.
                            case "PostNCBack":
                                {

                                    //20/10/26  add

                                    logger.Info(getM.strFrom + $" PostNCBack   ");
                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {getM.strTo}  Action {getM.strResultID}  {getM.strFrom} PostNCBack  ", true);

                                    foreach (var item in _EQPList)
                                    {

                                        string a = a_strTo.Where(r => r == item.EID.ToString()).FirstOrDefault();
                                        if (a != null)
                                        {
                                            string path2 = Path.Combine(path, item.CNC.MachName.ToString() + "\\RPG\\Back\\" + System.DateTime.Now.ToString("yyyy_MM_dd") + "\\");
                                            bool exists = System.IO.Directory.Exists(path2);
                                            if (!exists)
                                            {
                                                System.IO.Directory.CreateDirectory(path2);
                                            }
                                            ActionResult actResult = new ActionResult();
                                            if (getM.strFileName == "*")
                                            {
                                                // When the machine has no file list, or none of its
                                                // files match the type, an Action 3 row records why
                                                // nothing was fetched.
                                                if (item.CNC.FileList == null || item.CNC.FileList.Count() == 0)
                                                {

                                                    NcHistory nch = new NcHistory();
                                                    nch.EID = item.EID;
                                                    nch.IDestType = getM.IDestType;
                                                    nch.FileName = "無法全備份 ，該 " + item.CNC.MachName + " NC檔為空";
                                                    nch.DateTime = System.DateTime.Now; ;
                                                    nch.Action = 3;
                                                    nch.strResultID = getM.strResultID;
                                                    _DBL.InsertObject<ZenviTo.Models.NcHistory>(nch);


                                                }
                                                else
                                                {
                                                    // With IDestType 1 and a FileList of three entries,
                                                    // two of them of IType 1, two downloads are issued,
                                                    // each with its own Action 3 record.
                                                    var cklist = item.CNC.FileList.Where(r => r.IType == getM.IDestType).ToList();

                                                    if (cklist.Any())
                                                    {
                                                        foreach (var file in cklist)
                                                        {
                                                            logger.Info(getM.strFrom + $" GetNcDownload  strPath   " + actResult.strPath + $"   FileName   " + getM.strFileName);
                                                            _ar.Add(actResult);

                                                            NcHistory nch = new NcHistory();

                                                            nch.EID = item.EID;
                                                            nch.IDestType = getM.IDestType;
                                                            nch.FileName = file.Name;
                                                            nch.DateTime = System.DateTime.Now; ;
                                                            nch.Action = 3;
                                                            nch.strResultID = getM.strResultID;
                                                            item.CncFileDowload(path2 + file.Name, file.Name, getM.IDestType, nch);
                                                        }

                                                    }
                                                    else
                                                    {
                                                        NcHistory nch = new NcHistory();
                                                        nch.EID = item.EID;
                                                        nch.IDestType = getM.IDestType;
                                                        nch.FileName = $"無法備份 ，該 {item.CNC.MachName}  {getM.IDestType} 上之NC檔為空";
                                                        nch.DateTime = System.DateTime.Now; ;
                                                        nch.Action = 3;
                                                        nch.strResultID = getM.strResultID;
                                                        _DBL.InsertObject<ZenviTo.Models.NcHistory>(nch);

                                                    }
                                                }

                                            }
                                            else
                                            {
                                                // Single-file branch: the record uses Action 2, the
                                                // same as GetNcDownload, while the * branch uses
                                                // Action 3.
                                                actResult.EID = item.EID;
                                                actResult.strFileName = getM.strFileName;
                                                actResult.strPath = path2 + getM.strFileName;
                                                logger.Info(getM.strFrom + $" GetNcDownload  strPath   " + actResult.strPath + $"  ");
                                                actResult.IDestType = getM.IDestType;
                                                _ar.Add(actResult);

                                                NcHistory nch = new NcHistory();

                                                nch.EID = item.EID;
                                                nch.IDestType = getM.IDestType;
                                                nch.FileName = getM.strFileName;
                                                nch.DateTime = System.DateTime.Now; ;
                                                nch.Action = 2;
                                                nch.strResultID = getM.strResultID;
                                                item.CncFileDowload(path2 + getM.strFileName, getM.strFileName, getM.IDestType, nch);

                                            }
                                        }
                                        else
                                        {

                                            logger.Info($"{getM.strFrom}   {item.EID} Can't Find   ");
                                        }

                                    }

                                    logger.Info(getM.strFrom + $" PostNCBack   Ok");
                                }
                                break;
                            // Uploads to each listed machine, passing strFileName as the source
                            // argument with Action 1; a request with no file name produces only
                            // the log lines.
                            case "PutNCRestroe":  //ok
                                {
                                    logger.Info(getM.strFrom + $" PutNCRestroe   ");
                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {getM.strTo}  Action {getM.strResultID} {getM.strFrom} PutNCRestroe  ", true);


                                    foreach (var item in _EQPList)
                                    {

                                        string a = a_strTo.Where(r => r == item.EID.ToString()).FirstOrDefault();
                                        if (a != null)
                                        {
                                            if (getM.strFileName != null)
                                            {
                                                logger.Info(getM.strFrom + $" PutNCRestroe  getM.strFileName   " + getM.strFileName + "  ");

                                                ZenviTo.Models.NcHistory nch = new ZenviTo.Models.NcHistory();

                                                nch.EID = item.EID;
                                                nch.IDestType = getM.IDestType;
                                                nch.FileName = getM.strFileName;
                                                nch.DateTime = System.DateTime.Now; ;
                                                nch.Action = 1;
                                                nch.strResultID = getM.strResultID;
                                                item.CncFileUpload(getM.strFileName, getM.IDestType, nch);
                                                // 2020/10/12 欲上傳到哪一台 上傳到哪一個 目錄 可以路徑
                                            }
                                        }
                                    }
                                    logger.Info(getM.strFrom + $" PutNCRestroe   Ok");
                                }
                                break;

                            // Single target only: any comma in strTo skips the work and only the
                            // log lines are written. The ToolHistroy row is stored as soon as the
                            // upload call returns and carries no result text.
                            case "PATCHToolReStore": //Ok
                                {


                                    logger.Info(getM.strFrom + $" PATCHToolReStore   ");
                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {getM.strTo} Action {getM.strResultID} {getM.strFrom} PATCHToolReStore  ", true);

                                    if (getM.strTo.IndexOf(",") == -1)
                                    {


                                        var item = _EQPList.Where(r => r.EID.ToString() == getM.strTo).FirstOrDefault();
                                        if (item != null)
                                        {

                                            item.CncTOOLFileUpload(getM.strFilePath, getM.strFileName);
                                            ZenviTo.Models.ToolHistroy toolHis = new ZenviTo.Models.ToolHistroy();
                                            toolHis.EID = item.EID;
                                            toolHis.FileName = getM.strFileName;
                                            toolHis.DateTime = System.DateTime.Now;
                                            toolHis.Action = 2;
                                            _DBL.InsertObject<ZenviTo.Models.ToolHistroy>(toolHis);

                                        }
                                    }
                                    logger.Info(getM.strFrom + $" PATCHToolReStore  Ok ");




                                }
                                break;

                            // Single target only; the tool data is fetched to strFilePath, and no
                            // history row is written in this case.
                            case "PUTToolBack":
                                {
                                    logger.Info(getM.strFrom + $" PUTToolBack   ");

                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {getM.strTo} Action {getM.strResultID} {getM.strTo} {getM.strFrom} PUTToolBack  ", true);
                                    if (getM.strTo.IndexOf(",") == -1)
                                    {


                                        var item = _EQPList.Where(r => r.EID.ToString() == getM.strTo).FirstOrDefault();
                                        if (item != null)
                                        {

                                            item.CncTOOLFileDowload(getM.strFilePath);


                                        }
                                    }
                                    logger.Info(getM.strFrom + $" PUTToolBack  Ok ");

                                }
                                break;
                            // Single target only. The zip at strFilePath is unpacked into
                            // App_Data\<EID>\ReStoreTemp\, a folder keyed by EID rather than
                            // MachName, and that folder is then passed to CncBackReStory.
                            case "PATCHBackReStore":
                                {

                                    logger.Info(getM.strFrom + $" PATCHBackReStore   ");
                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {getM.strTo} Action {getM.strResultID} {getM.strFrom} PATCHBackReStore  ", true);
                                    if (getM.strTo.IndexOf(",") == -1)
                                    {


                                        var item = _EQPList.Where(r => r.EID.ToString() == getM.strTo).FirstOrDefault();
                                        if (item != null)
                                        {
                                            // 存入部分

                                            string restorePath = Path.Combine(path, item.EID.ToString()) + "\\" + "ReStoreTemp\\";
                                            // CreateDirectory does nothing when the folder already
                                            // exists; its top-level files are then deleted so
                                            // files from an earlier restore do not mix in.
                                            System.IO.Directory.CreateDirectory(restorePath);
                                            String[] files = System.IO.Directory.GetFiles(restorePath);
                                            foreach (string file in files)
                                            {

                                                File.Delete(file);
                                            }

                                            // Full path of the target folder, used below to check
                                            // that each entry resolves inside it.
                                            string restoreFullPath = System.IO.Path.GetFullPath(restorePath);
                                            using (ZipArchive archive = ZipFile.OpenRead(getM.strFilePath))
                                            {
                                                foreach (ZipArchiveEntry entry in archive.Entries)
                                                {
                                                    try
                                                    {
                                                        // Entries with an empty Name are directory entries;
                                                        // they are created but produce no history row.
                                                        if (entry.Name == "")
                                                        {
                                                            string _dir = System.IO.Path.Combine(restorePath, entry.FullName);
                                                            // An entry whose combined path resolves outside
                                                            // ReStoreTemp, for example one named ..\x.nc, fails
                                                            // this prefix test and is skipped.
                                                            if (!System.IO.Path.GetFullPath(_dir).StartsWith(restoreFullPath, StringComparison.OrdinalIgnoreCase))
                                                            {
                                                                continue;
                                                            }
                                                            if (!System.IO.Directory.Exists(_dir))
                                                            {
                                                                System.IO.Directory.CreateDirectory(_dir);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            string _file = System.IO.Path.Combine(restorePath, entry.FullName);
                                                            if (!System.IO.Path.GetFullPath(_file).StartsWith(restoreFullPath, StringComparison.OrdinalIgnoreCase))
                                                            {
                                                                continue;
                                                            }




                                                            // Overwrites any existing file. Each extracted file
                                                            // gets a BackHistroy row with Action 2 and its
                                                            // extracted path as FileName; an error on one entry
                                                            // is logged and the next entry is still tried.
                                                            entry.ExtractToFile(_file, true);

                                                            ZenviTo.Models.BackHistroy backHis = new ZenviTo.Models.BackHistroy();
                                                            backHis.EID = item.EID;
                                                            backHis.FileName = _file;
                                                            backHis.DateTime = System.DateTime.Now;
                                                            backHis.Action = 2;
                                                            _DBL.InsertObject<ZenviTo.Models.BackHistroy>(backHis);
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        logger.Error($" {this.GetType().Name}  {e}  ");
                                                    }
                                                }
                                            }

                                            // BolBackOk is cleared before the restore starts, so
                                            // the zip step does not run until the flag is set
                                            // again.
                                            item.BolBackOk = false;
                                            item.CncBackReStory(restorePath);

                                        }
                                    }
                                    logger.Info(getM.strFrom + $" PATCHBackReStore  Ok ");


                                }
                                break;
                            // Single target only: BolBackOk is cleared before CncBackDowload
                            // starts, so the zip step above runs only once the flag becomes true
                            // again.
                            case "PUTBack": //Ok
                                {
                                    logger.Info(getM.strFrom + $" PUTBack   ");

                                    this.AddEvent(ZenviTo.Models.EventLevel.info, $"機台ID {getM.strTo} Action {getM.strResultID} {getM.strFrom} PUTBack  ", true);
                                    if (getM.strTo.IndexOf(",") == -1)
                                    {
                                        var item = _EQPList.Where(r => r.EID.ToString() == getM.strTo).FirstOrDefault();
                                        if (item != null)
                                        {
                                            item.BolBackOk = false;
                                            item.CncBackDowload(getM.strFilePath);

                                        }
                                    }
                                    logger.Info(getM.strFrom + $" PUTBack  Ok ");


                                }
                                break;


                            default:
                                {
                                }
                                break;
                        }
                        _ar = null;
                    }

                    #endregion
                    // Trims EventInfo to its 31 newest entries once it holds more than 100, well
                    // before AddEvent's clear at 600.
                    if (EventInfo.Count() > 100)
                        CleanEvent();

                    //基本訊息 EID,機台名稱，連線，執行程序
                    CacheExt.CacheAdd($"CncInfoList", CncInfoList, false);
                }
                catch (Exception e)
                {
                    logger.Error($"DoSendData Error  {e}");
                }
                // SpinUntil with a condition that never turns true just waits out the 1000 ms
                // timeout, giving about one pass per second plus the time the pass itself takes.
                SpinWait.SpinUntil(() => false, 1000);
            }

        }



        #endregion
    }
}

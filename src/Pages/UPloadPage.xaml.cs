/*
 * Lets the user pick a machine and hand off an NC file upload for it, while showing the shared
 * list of manual events. The constructor loads every EquipmentTable row through SQLiteHelper and
 * turns each into a name/ID pair for the selection list. It then binds the page to itself and
 * starts a background thread that adopts the main window's event collection once the counts
 * differ. UPFileCommand builds an ActionModel from the chosen file and machine and passes it to
 * Comm.CacheExt.CacheAdd.
 */
using ZenviTo.Comm;
using ZenviTo.Models;
using ZenviTo.SQLLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace ZenviTo.Pages
{
    /// <summary>
    /// UPloadPage.xaml 的互動邏輯
    /// </summary>
    public partial class UPloadPage : Page, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        Thread _TcomSend;
        public RadObservableCollection<EquipmentTable> AllEQP { get; set; }

        public List<cDDLitemStr> ALLEQPList { get; set; }

        public cDDLitemStr SelectEQP { get; set; }

        SQLiteHelper _DBL = new SQLiteHelper();
        public ObservableCollection<EventModel> ArtificialEventInfo { get; set; } = new ObservableCollection<EventModel>();
        /// <summary>
        /// Captured when the page is built; the as cast yields null if the main window is not a
        /// MainWindow, and DoSendData reads through this field.
        /// </summary>
        MainWindow mainWin = (Application.Current.MainWindow as MainWindow);
        public UPloadPage()
        {
            AllEQP = new RadObservableCollection<EquipmentTable>(_DBL.GetALL<EquipmentTable>());
            ALLEQPList = AllEQP.Select(r => new cDDLitemStr() { Dis = r.MachName, Val = r.ID }).ToList();
            InitializeComponent();
            this.DataContext = this;
            // Started after DataContext is set; IsBackground lets the process exit while the
            // endless loop is still running.
            _TcomSend = new Thread(this.DoSendData);
            _TcomSend.IsBackground = true;
            _TcomSend.Start();
        }

        private void DoSendData()
        {
            while (true)
            {
                // Compares counts only, so an empty shared collection never replaces the local one
                // until it gains an item; once replaced, both names refer to the same collection,
                // and the counts stay equal from then on.
                if (!(mainWin.MV.ArtificialEventInfo.Count() == this.ArtificialEventInfo.Count()))
                {
                    this.ArtificialEventInfo = mainWin.MV.ArtificialEventInfo;
                    this.OnPropertyChanged("ArtificialEventInfo");
                }
                // The condition is never true, so this simply waits about one second per pass.
                SpinWait.SpinUntil(() => false, 1000);
            }
        }


        UCommand _UPFileCommand;
        public UCommand UPFileCommand
        {
            get
            {
                if (_UPFileCommand == null)
                {
                    // Created on first read and reused on every later read.
                    _UPFileCommand = new UCommand((p) =>
                    {
                        if (SelectEQP == null)
                        {
                            MessageBox.Show("設備型號", "必選");
                            return;
                        }
                        RadOpenFileDialog dlg = new RadOpenFileDialog();
                        dlg.ShowDialog();
                        if (dlg.DialogResult == true)
                        {
                            if (dlg.FileName.Length > 0)
                            {
                                // LastIndexOf returns -1 when there is no backslash, so
                                // Substring(0) keeps the whole name; for C:\nc\O1000 it gives
                                // O1000.
                                int i = dlg.FileName.LastIndexOf("\\");
                                string strFileName = dlg.FileName.Substring(i + 1);
                                ActionModel act = new ActionModel();
                                act.strFrom = "PC->CNC";
                                act.strAction = "PostNcUpload";
                                act.strTo = SelectEQP.Val.ToString();
                                act.strFileName = strFileName;
                                act.strFilePath = dlg.FileName;
                                // The action is handed off here rather than sent, and the command
                                // returns right after this call.
                                Comm.CacheExt.CacheAdd("API", act, false);
                            }
                        }
                    });
                }
                return _UPFileCommand;
            }
        }
    }
}

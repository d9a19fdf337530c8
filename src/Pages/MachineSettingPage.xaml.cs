/*
 * Lets the user add, edit and delete equipment records stored in SQLite through commands bound
 * from the page's XAML, with the page itself as DataContext. NowObj holds the record being filled
 * in, SelectIModel the chosen entry from ModelList, and AllEQP an in-memory copy of the saved rows
 * that the duplicate IP and name checks search. Each command validates its input, writes through
 * SQLiteHelper and raises change notifications so bound controls re-read NowObj and the
 * DBADD/DBUPDATE flags that _dbop drives. AddCommand, EditCommand and RowDelCommand also reload
 * AllEQP through ReFlash; RowEditCommand does not.
 */
using ZenviTo.Comm;
using ZenviTo.Models;
using ZenviTo.SQLLite;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace ZenviTo.Pages
{
    /// <summary>
    /// MachineSettingPage.xaml 的互動邏輯
    /// </summary>
    public partial class MachineSettingPage : Page, INotifyPropertyChanged
    {

        /// <summary>
        /// Selects add or update mode; DBADD and DBUPDATE expose it to the UI, and EditCommand and
        /// RowDelCommand set it back to Add when they finish.
        /// </summary>
        private DBop _dbop;

        /// <summary>
        /// Each SQLiteHelper call opens and disposes its own connection, so one instance can serve
        /// the page for its whole lifetime.
        /// </summary>
        private SQLiteHelper _DBL = new SQLiteHelper();
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Bindings re-read a property only when this is raised with its name, because AllEQP,
        /// NowObj and SelectIModel have plain setters that send no notification themselves.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// ReFlash replaces this collection as a whole rather than editing it in place, so the
        /// duplicate checks see rows only as of the last reload.
        /// </summary>
        public Telerik.Windows.Data.RadObservableCollection<EquipmentTable> AllEQP { get; set; }

        public bool DBADD
        {
            get
            {
                return _dbop == DBop.Add;
            }
        }
        public bool DBUPDATE
        {
            get
            {
                return _dbop == DBop.Update;
            }
        }

        /// <summary>
        /// Val is the number stored into EquipmentTable.Model on add: Val 0 is the automatic-lookup
        /// entry, and Val 1 to 18 name specific models.
        /// </summary>
        public List<cDDLitemStr> ModelList { get; set; } = new List<cDDLitemStr>();
        public cDDLitemStr SelectIModel { get; set; }
        public EquipmentTable NowObj { get; set; } = new EquipmentTable();


        public MachineSettingPage()
        {
            // The list is filled before InitializeComponent because a List raises no change
            // events, so anything bound to ModelList must find the full list when the XAML loads.
            ModelList.Add(new cDDLitemStr() { Dis = "自動找型號", Val = 0 });
            ModelList.Add(new cDDLitemStr() { Dis = "M700V L", Val = 1 });
            ModelList.Add(new cDDLitemStr() { Dis = "M70V L", Val = 2 });
            ModelList.Add(new cDDLitemStr() { Dis = "M700 L", Val = 3 });
            ModelList.Add(new cDDLitemStr() { Dis = "M70 L", Val = 4 });
            ModelList.Add(new cDDLitemStr() { Dis = "M700V M", Val = 5 });
            ModelList.Add(new cDDLitemStr() { Dis = "M70V M", Val = 6 });
            ModelList.Add(new cDDLitemStr() { Dis = "M700 M", Val = 7 });
            ModelList.Add(new cDDLitemStr() { Dis = "M70 M", Val = 8 });
            ModelList.Add(new cDDLitemStr() { Dis = "C70", Val = 9 });
            ModelList.Add(new cDDLitemStr() { Dis = "M800V L", Val = 10 });
            ModelList.Add(new cDDLitemStr() { Dis = "M80V L", Val = 11 });
            ModelList.Add(new cDDLitemStr() { Dis = "M800 L", Val = 12 });
            ModelList.Add(new cDDLitemStr() { Dis = "M80 L", Val = 13 });
            ModelList.Add(new cDDLitemStr() { Dis = "M800V M", Val = 14 });
            ModelList.Add(new cDDLitemStr() { Dis = "M80V M", Val = 15 });
            ModelList.Add(new cDDLitemStr() { Dis = "M800 M", Val = 16 });
            ModelList.Add(new cDDLitemStr() { Dis = "M80 M", Val = 17 });
            ModelList.Add(new cDDLitemStr() { Dis = "C80", Val = 18 });
            // A new page starts in add mode with a blank record whose Port defaults to 683;
            // AddCommand reapplies the same default after each insert.
            _dbop = DBop.Add;
            NowObj.Port = 683;


            // Rows are loaded before InitializeComponent and DataContext so the first binding pass
            // already has data.
            AllEQP = new Telerik.Windows.Data.RadObservableCollection<EquipmentTable>(_DBL.GetALL<EquipmentTable>());
            InitializeComponent();
            DataContext = this;
        }
        /// <summary>
        /// Builds a new collection from the database instead of refreshing the old one, so unsaved
        /// in-memory changes to rows are dropped; raising AllEQP is what makes bound views switch
        /// to the new instance.
        /// </summary>
        public void ReFlash()
        {
            AllEQP = new Telerik.Windows.Data.RadObservableCollection<EquipmentTable>(_DBL.GetALL<EquipmentTable>());
            OnPropertyChanged(nameof(AllEQP));
        }
        private UCommand addCommand;
        public UCommand AddCommand
        {
            get
            {
                // The command is built on first access and cached, so every binding receives the
                // same instance; the other commands follow the same pattern.
                if (addCommand == null)
                {
                    addCommand = new UCommand((p) =>
                    {
                        // Only a null IP is rejected; an empty string passes this check.
                        if (NowObj.IP == null)
                        {
                            // The dialog shows Yes/No/Cancel, but its result is ignored, so any
                            // button just closes it before the command returns.
                            MessageBox.Show("IP 必填", "警告", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes);
                            return;
                        }

                        // This is an exact, case-sensitive string comparison against AllEQP as
                        // last loaded.
                        var chkIP = AllEQP.Where(r => r.IP == NowObj.IP).FirstOrDefault();
                        if (chkIP != null)
                        {
                            MessageBox.Show("IP 已存在", "警告", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes);
                            return;
                        }
                        if (SelectIModel == null)
                        {
                            MessageBox.Show("設備型號 必選", "警告", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes);
                            return;
                        }
                        // ToInt32OrDefault turns the selected Val into the stored model number;
                        // for example, choosing the item with Val 5 stores Model = 5.
                        NowObj.Model = SelectIModel.Val.ToInt32OrDefault();
                        _DBL.InsertObject(NowObj);
                        // A fresh object replaces the inserted one so the form clears and the
                        // saved instance is no longer edited through the bindings; NowObj must be
                        // raised for the controls to show the new object.
                        NowObj = new EquipmentTable();
                        NowObj.Port = 683;
                        OnPropertyChanged("NowObj");
                        // Reloading after the insert makes the new row, with its database-assigned
                        // ID, appear in the list and count in the next duplicate IP check.
                        ReFlash();

                        OnPropertyChanged("DBADD");
                        OnPropertyChanged("DBUPDATE");

                    });
                }
                return addCommand;
            }
        }


        private UCommand editCommand;
        public UCommand EditCommand
        {
            get
            {
                if (editCommand == null)
                {
                    editCommand = new UCommand((p) =>
                    {
                        // The pattern accepts only ASCII letters and digits, and it also accepts
                        // an empty name; for example, "CNC01" matches and "CNC-01" fails.
                        Match m = Regex.Match(NowObj.MachName, "^[0-9a-zA-Z]*$");
                        if (!m.Success)//不成功表示有非法字符存在  
                        {
                            MessageBox.Show("機台名稱 只可填英、數之組合", "警告", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes);
                            return;
                        }

                        // Excluding NowObj's own ID lets a record keep its current name, while any
                        // other row with the same name blocks the update.
                        var equip = AllEQP.Where(r => r.MachName == NowObj.MachName && r.ID != NowObj.ID).FirstOrDefault();
                        if (equip != null)
                        {
                            MessageBox.Show("機台名稱 已存在", "警告", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes);
                            return;
                        }
                        _DBL.Update(NowObj);
                        // After saving, the page returns to add mode, but NowObj itself is left
                        // unchanged.
                        _dbop = DBop.Add;
                        OnPropertyChanged("NowObj");
                        ReFlash();

                        OnPropertyChanged("DBADD");
                        OnPropertyChanged("DBUPDATE");
                    });
                }
                return editCommand;
            }
        }

        private UCommand roweditCommand;
        public UCommand RowEditCommand
        {
            get
            {
                if (roweditCommand == null)
                {
                    roweditCommand = new UCommand((p) =>
                    {
                        // p is the row item passed in by the binding; a parameter that is not an
                        // EquipmentTable is ignored.
                        var editItem = p as EquipmentTable;
                        if (editItem != null)
                        {
                            // ID 0 marks a row that has not been stored yet, so it is inserted and
                            // the key from InsertObject is written back; later edits of the same
                            // row then take the update branch.
                            if (editItem.ID == 0)
                            {
                                Match m = Regex.Match(editItem.MachName, "^[0-9a-zA-Z]*$");
                                if (!m.Success)//不成功表示有非法字符存在  
                                {
                                    MessageBox.Show("機台名稱 只可填英、數之組合", "警告", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes);
                                    return;
                                }

                                editItem.ID = _DBL.InsertObject(editItem).ToInt32OrDefault();
                            }
                            else
                            {
                                Match m = Regex.Match(editItem.MachName, "^[0-9a-zA-Z]*$");
                                if (!m.Success)//不成功表示有非法字符存在  
                                {
                                    MessageBox.Show("機台名稱 只可填英、數之組合", "警告", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes);
                                    return;
                                }

                                var equip = AllEQP.Where(r => r.MachName == editItem.MachName && r.ID != editItem.ID).FirstOrDefault();
                                if (equip != null)
                                {
                                    MessageBox.Show("機台名稱 已存在", "警告", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes);
                                    return;
                                }
                                _DBL.Update(editItem);
                            }
                            // No reload happens here because the edited row object already sits in
                            // the bound collection, so only the form and the mode flags are
                            // re-announced.
                            OnPropertyChanged("NowObj");
                            OnPropertyChanged("SelectIModel");

                            OnPropertyChanged("DBADD");
                            OnPropertyChanged("DBUPDATE");
                        }
                    });
                }
                return roweditCommand;
            }
        }
        private UCommand rowDelCommand;

        public UCommand RowDelCommand
        {
            get
            {
                if (rowDelCommand == null)
                {
                    rowDelCommand = new UCommand((p) =>
                    {
                        // Deletes the row passed as the parameter, then ReFlash reloads AllEQP so
                        // the row disappears from it.
                        var delItem = p as EquipmentTable;
                        _DBL.Delete(delItem);
                        _dbop = DBop.Add;
                        ReFlash();
                        OnPropertyChanged("DBADD");
                        OnPropertyChanged("DBUPDATE");
                    });
                }
                return rowDelCommand;
            }
        }
    }
}

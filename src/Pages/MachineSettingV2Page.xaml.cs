/*
 * Edits equipment records directly in a Telerik RadGridView bound to AllEQP and saves each row to
 * SQLite when its edit is committed. The grid's own new-item creation is cancelled and replaced by
 * appending a prefilled EquipmentTable, which stays in memory with ID 0 until its first committed
 * edit inserts it and stores the returned key. Later commits of a row with a nonzero ID update it.
 * Deleting a row from the grid removes it from the database only if it had been saved.
 */
using System.ComponentModel;
using System.Linq;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using ZenviTo.SQLLite;
using System.Windows;
using ZenviTo.Models;
using ZenviTo.Comm;

namespace ZenviTo.Pages
{
    /// <summary>
    /// MachineSettingV2Page.xaml 的互動邏輯
    /// </summary>
    public partial class MachineSettingV2Page : Page, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public Telerik.Windows.Data.RadObservableCollection<EquipmentTable> AllEQP { get; set; }

        private SQLiteHelper _DBL = new SQLiteHelper();
        private DBop _dbop;
        public MachineSettingV2Page()
        {
            AllEQP = new Telerik.Windows.Data.RadObservableCollection<EquipmentTable>(_DBL.GetALL<EquipmentTable>());
            InitializeComponent();
            DataContext = this;
            // The handlers are attached after InitializeComponent because MainGridView exists only
            // once the XAML has loaded.
            MainGridView.RowEditEnded += radGridView_RowEditEnded;
            MainGridView.Deleted += radGridView_Deleted;
        }

        private void MainGridView_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            // Cancelling stops the grid from creating its own item; the row added to the
            // observable AllEQP appears in the grid instead, with Port 683 and Model 0.
            e.Cancel = true;
            var newData = new EquipmentTable();
            newData.Port = 683;
            newData.Model = 0;
            AllEQP.Add(newData);          
        }
        private void radGridView_RowEditEnded(object sender, Telerik.Windows.Controls.GridViewRowEditEndedEventArgs e)
        {
            // A cancelled edit saves nothing.
            if (e.EditAction == GridViewEditAction.Cancel)
                return;

            EquipmentTable edit = e.NewData as EquipmentTable;

            // A null row or null name is tested as an empty string, which the pattern accepts.
            Match m = Regex.Match(edit?.MachName ?? "", "^[0-9a-zA-Z]*$");
            if (!m.Success)//不成功表示有非法字符存在  
            {
                MessageBox.Show("機台名稱 只可填英、數之組合", "警告");
                return;
            }
            
            if (edit != null)
            {
                if (edit.ID != 0)
                {
                    var equip = AllEQP.Where(r => r.MachName == edit.MachName && r.ID != edit.ID).FirstOrDefault();
                    if (equip != null)
                    {
                        MessageBox.Show("機台名稱 已存在", "警告");
                        return;
                    }
                    _DBL.Update(edit);
                }
                else
                {
                    // For an unsaved row only stored rows (ID not 0) are compared, so several new
                    // rows can share a name until one of them is inserted; on a clash the name is
                    // blanked and nothing is saved.
                    var chkequip = AllEQP.Where(r => r.MachName == edit.MachName && r.ID != 0).FirstOrDefault();
                    if (chkequip != null )
                    {
                        MessageBox.Show("機台名稱 已存在", "警告");
                        edit.MachName = "";
                        return;
                    }
                    edit.ID = _DBL.InsertObject(edit).ToInt32OrDefault();
                }
            }

        }
        private void radGridView_Deleted(object sender, Telerik.Windows.Controls.GridViewDeletedEventArgs e)
        {
            // Only the first deleted item is handled; rows with ID 0 were never inserted and exist
            // only in AllEQP.
            var delItem = e.Items.First() as EquipmentTable;
            if (delItem != null && delItem.ID > 0)
                _DBL.Delete(delItem);
        }
    }
}

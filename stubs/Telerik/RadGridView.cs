// Stand-in for Telerik UI for WPF (not served here): RadGridView on WPF's DataGrid, raising
// AddingNewDataItem, RowEditEnded and Deleted from the DataGrid's own add, edit and delete.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Telerik.Windows.Controls.GridView;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls.GridView
{
    public enum GridViewEditAction
    {
        Commit,
        Cancel
    }

    public class GridViewAddingNewEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public object NewObject { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    public class GridViewRowEditEndedEventArgs : EventArgs
    {
        public GridViewEditAction EditAction { get; set; }
        public object NewData { get; set; }
    }

    public class GridViewDeletedEventArgs : EventArgs
    {
        public IEnumerable<object> Items { get; set; }
    }

    public class RadGridView : DataGrid
    {
        public event EventHandler<GridViewAddingNewEventArgs> AddingNewDataItem;
        public event EventHandler<GridViewRowEditEndedEventArgs> RowEditEnded;
        public event EventHandler<GridViewDeletedEventArgs> Deleted;

        protected override void OnAddingNewItem(AddingNewItemEventArgs e)
        {
            var args = new GridViewAddingNewEventArgs();
            AddingNewDataItem?.Invoke(this, args);
            if (!args.Cancel)
            {
                e.NewItem = args.NewObject;
                base.OnAddingNewItem(e);
            }
        }

        protected override void OnRowEditEnding(DataGridRowEditEndingEventArgs e)
        {
            base.OnRowEditEnding(e);
            // This event is raised from OnRowEditEnding, so handlers run before the DataGrid
            // commits or cancels the row. In Telerik's own grid, RowEditEnded comes after the edit
            // has ended.
            RowEditEnded?.Invoke(this, new GridViewRowEditEndedEventArgs()
            {
                EditAction = e.EditAction == DataGridEditAction.Cancel ? GridViewEditAction.Cancel : GridViewEditAction.Commit,
                NewData = e.Row.Item
            });
        }

        protected override void OnExecutedDelete(ExecutedRoutedEventArgs e)
        {
            var items = SelectedItems.Cast<object>().ToList();
            base.OnExecutedDelete(e);
            Deleted?.Invoke(this, new GridViewDeletedEventArgs() { Items = items });
        }
    }
}

// Stand-in for Telerik UI for WPF (not served here): the observable collection the pages bind.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Telerik.Windows.Data
{
    public class RadObservableCollection<T> : ObservableCollection<T>
    {
        public RadObservableCollection()
        {
        }

        public RadObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }
    }
}

// Stand-in for Telerik UI for WPF (not served here): the manager the grid asks for its texts.
// It holds no texts of its own, so the base answer for any key is null.
namespace Telerik.Windows.Controls
{
    public class LocalizationManager
    {
        public static LocalizationManager Manager { get; set; } = new LocalizationManager();

        public string GetString(string key)
        {
            return GetStringOverride(key);
        }

        public virtual string GetStringOverride(string key)
        {
            return null;
        }
    }
}

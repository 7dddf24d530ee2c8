/*
 * Menu entry holding a label, an icon (numeric or named), a command and a highlight flag; an entry
 * with no icon and no command counts as a header.
 */
using System.Windows.Input;
using TELVERIX.MVVM;

namespace TELVERIX.Models
{
    public class MenuItem
    {
        public MenuItem()
        {
        }

        public MenuItem(string displayName, int icon, System.Action action = null)
        {
            DisplayName = displayName;
            Icon = icon;
            Command = new RelayCommand(action);
        }


        public MenuItem(string displayName)
        {
            DisplayName = displayName;
        }

        public MenuItem(string displayName, string iconName, System.Action action = null)
        {
            DisplayName = displayName;
            IconName = iconName;
            Command = new RelayCommand(action);
        }

        /// <summary>
        /// The icon constructors always create a RelayCommand, even for a null action. So only the
        /// parameterless and label-only constructors can produce headers.
        /// </summary>
        public bool IsHeader => Icon <= 0 && string.IsNullOrEmpty(IconName) && Command == null;

        public int Icon { get; set; }
        public string IconName { get; set; }
        public string DisplayName { get; set; }

        public ICommand Command { get; }

        public bool HilightItem { get; set; }
    }
}

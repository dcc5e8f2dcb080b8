using System.Collections.Generic;
using System.Linq;

namespace SMFramework.ViewModels
{
    /// <summary>
    /// The side menu's view model: its entries and the user's name.
    /// </summary>
    public class BaseMenuViewModel : BaseViewModel
    {
        /// <summary>
        /// The entry that shows the notifications badge.
        /// </summary>
        public static MenuOptionItem NotificationsMenuOption { get; private set; }

        internal List<MenuOptionItem> Options { get; }

        public BaseMenuViewModel(List<MenuOptionItem> options)
        {
            Options = options;
            NotificationsMenuOption = options.FirstOrDefault(o => o.HasNotifications);
        }

        private string _user;
        public string User
        {
            get { return _user; }
            set { SetProperty(ref _user, value); }
        }
    }
}

using System;
using SMFramework.Interfaces;
using Xamarin.Forms;

namespace SMFramework.ViewModels
{
    /// <summary>
    /// An entry of the side menu: the view model it opens, its title and icon.
    /// </summary>
    public class MenuOptionItem : BaseViewModel, ISelectable
    {
        public static MenuOptionItem Init<TViewModel>(string title, ImageSource icon = null) where TViewModel : BaseViewModel
        {
            return new MenuOptionItem { TargetTipe = typeof(TViewModel), Title = title, Image = icon };
        }

        public Type TargetTipe { get; private set; }

        public ImageSource Image { get; private set; }

        /// <summary>
        /// Whether this entry opened the page shown in the detail.
        /// </summary>
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        /// <summary>
        /// Whether this entry is shown first when the main page is created.
        /// </summary>
        public bool IsDefaultOption { get; set; }

        /// <summary>
        /// The badge of the entry; only an entry whose count was ever set shows one.
        /// </summary>
        private int? _numberOfNotifications;
        public int NumberOfNotifications
        {
            get { return _numberOfNotifications ?? 0; }
            set { SetProperty(ref _numberOfNotifications, value); }
        }

        internal bool HasNotifications => _numberOfNotifications.HasValue;
    }
}

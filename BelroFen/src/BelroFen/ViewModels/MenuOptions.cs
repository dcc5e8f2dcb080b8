/*
 * Builds a static, type-keyed table of side-menu entries, one per view model, each with a label
 * and an icon. The static constructor fills it once, the first time the class is touched.
 * SetDefaultVM then marks one entry as the default. It clears the flag on every entry, then sets
 * it on the requested type, or on the first entry the dictionary enumerates when that type has no
 * entry.
 */
using SMFramework.ViewModels;
using System;
using BelroFen.Services.Settings;
using Xamarin.Forms;
using System.Collections.Generic;

namespace BelroFen.ViewModels
{
    public static class MenuOptions
    {
        /// <summary>
        /// Keyed by view-model type, so adding the same type twice in the static constructor would
        /// throw ArgumentException and fail type initialization. The field is public and mutable,
        /// so other code can add or remove entries after startup.
        /// </summary>
        public static Dictionary<Type, MenuOptionItem> OPTIONS = new Dictionary<Type, MenuOptionItem>();

        static MenuOptions()
        {
            OPTIONS.Add(typeof(ReportsVM), MenuOptionItem.Init<ReportsVM>("permalinkReports", ImageSource.FromFile("lupa_color")));
            OPTIONS.Add(typeof(DocumentVM), MenuOptionItem.Init<DocumentVM>("permalinkDocumentos", ImageSource.FromFile("lupa_color")));
            OPTIONS.Add(typeof(ErrorVM), MenuOptionItem.Init<ErrorVM>("paginaErrorPermalinks", ImageSource.FromFile("lupa_color")));
            OPTIONS.Add(typeof(DashboardVM), MenuOptionItem.Init<DashboardVM>("dash", ImageSource.FromFile("ic_usuario_red_24dp")));
            OPTIONS.Add(typeof(SearchVM), MenuOptionItem.Init<SearchVM>(BelroFen.Resources.AppResources.MenuSearch, ImageSource.FromFile("lupa_color")));
            OPTIONS.Add(typeof(HierarchyVM), MenuOptionItem.Init<HierarchyVM>(BelroFen.Resources.AppResources.MenuHierarchy, ImageSource.FromFile("ic_explorar_red_24dp")));

            // The pending notification count is read here and again by each new MenuVM.
            var option = MenuOptionItem.Init<NotificationsVM>(BelroFen.Resources.AppResources.MenuNotifications, ImageSource.FromFile("ic_notificacion_red_24dp"));
            // Taken from a fresh AppSettings instance at type initialization, so the badge value
            // is the count stored at the moment the class is first used.
            option.NumberOfNotifications = new AppSettings().NumberOfPendingNotifs;
            OPTIONS.Add(typeof(NotificationsVM), option);

            OPTIONS.Add(typeof(SignalsVM), MenuOptionItem.Init<SignalsVM>(BelroFen.Resources.AppResources.Favorites, ImageSource.FromFile("favoritos")));
            // Alarms uses a different icon file on iOS than on every other platform, chosen by
            // comparing the runtime platform string.
            OPTIONS.Add(typeof(AlarmsVM), MenuOptionItem.Init<AlarmsVM>(BelroFen.Resources.AppResources.Alarms, ImageSource.FromFile(Device.RuntimePlatform == "iOS" ? "F_575_menu" : "F_575")));
            OPTIONS.Add(typeof(ScanVM), MenuOptionItem.Init<ScanVM>(BelroFen.Resources.AppResources.Scan, ImageSource.FromFile("bidi")));
            OPTIONS.Add(typeof(ExternalSettingsVM), MenuOptionItem.Init<ExternalSettingsVM>(BelroFen.Resources.AppResources.MenuSettings, ImageSource.FromFile("ic_ajustes_red_24dp")));
        }

        public static void SetDefaultVM<TViewModel>() where TViewModel : BaseViewModel
        {
            var defaultType = typeof(TViewModel);

            // Clearing every flag first means at most one entry is the default, even when this is
            // called repeatedly with different types.
            foreach (var item in OPTIONS)
            {
                item.Value.IsDefaultOption = false;
            }

            if (System.Linq.Enumerable.Contains(OPTIONS.Keys, defaultType))
            {
                OPTIONS[defaultType].IsDefaultOption = true;
            }
            else
            {
                // Fallback for a type with no menu entry. First would throw
                // InvalidOperationException only if the table were empty.
                var option = System.Linq.Enumerable.First(OPTIONS.Values);
                option.IsDefaultOption = true;
            }
        }
    }
}

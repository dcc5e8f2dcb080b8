/*
 * Wraps platform features for Siri shortcuts and search suggestions. DonateOpenDocumentInteraction
 * first records the id in the recent-documents XML. It donates the open-document interaction only
 * when that save succeeds and the device runs iOS. The two async methods pass their arguments,
 * plus localized phrases and a readable document-type label, straight to the platform service on
 * any platform. ToolBarItemAddToSiri builds an icon-only toolbar item whose command comes from the
 * page's binding context.
 */
using System;
using System.Threading.Tasks;
using BelroFen.Models;
using BelroFen.Platform;
using BelroFen.Resources;
using SellaNor.Enums;
using Xamarin.Forms;

namespace BelroFen.Helpers
{
    public class SiriHelper
    {
        public static void DonateOpenDocumentInteraction(string id, string title, NodeType documentType)
        {
            if (XMLHelper.SaveElementDocumentsRecentsXML(new Recent { searchText = id }))
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    DependencyService.Get<IPlatformFeatures>().DonateOpenDocumentInteraction(id, title, PermalinkHelper.ConvertTipoAgrupacionEnumToReadableText(documentType), AppResources.Open);
                }
            }
        }

        public static async Task AddToSiriSearchInteractionAsync(string searchText)
        {
            await DependencyService.Get<IPlatformFeatures>().AddToSiriSearchInteraction(
                searchText,
                AppResources.SellaNorSearchSuggestionPhrase);
        }

        public static async Task AddToSiriDocumentInteractionAsync(string id, string title, NodeType documentType)
        {
            await DependencyService.Get<IPlatformFeatures>().AddToSiriDocumentInteraction
                (
                    id,
                    title,
                    PermalinkHelper.ConvertTipoAgrupacionEnumToReadableText(documentType),
                    AppResources.Open
                );
        }

        public static ToolbarItem ToolBarItemAddToSiri()
        {
            var _menuItemAddToSiri = new ToolbarItem()
            {
                Text = "",
                Icon = "ic_siri"
            };
            // The binding is by name, so the command resolves only if the binding context exposes
            // an AddToSiriCommand property; otherwise the item has no command.
            _menuItemAddToSiri.SetBinding(MenuItem.CommandProperty, "AddToSiriCommand");
            return _menuItemAddToSiri;
        }
    }
}

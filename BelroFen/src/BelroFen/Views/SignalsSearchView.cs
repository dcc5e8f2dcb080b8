/*
 * Hosts the search layout built by SignalsSearchSubview as the page content and adds an OK toolbar
 * item that forwards to the view model. RecentsDataTemplateSelector chooses the cell for each
 * entry in the recents list.
 */
#region Imports

using BelroFen.Services.Settings;
using BelroFen.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using BelroFen.Controls;
using BelroFen.Resources;

#endregion Imports

namespace BelroFen.Views
{
	public class SignalsSearchView : SellaNorBaseContentPage
	{
		private SignalsSearchSubview _signalsSearchSubView;



		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		#region Construction

		public SignalsSearchView()
			: base()
		{
			Title = AppResources.SearchSignals;
			// The subview must exist before BuildLayout asks it for the layout.
			_signalsSearchSubView = new SignalsSearchSubview();
			BuildLayout();
			ToolbarItems.Add(new ToolbarItem(AppResources.OK, "", AcceptButton));
		}



		#endregion

		protected override void OnBindingContextChanged()
		{
			// Hands the new binding context to the subview so its handlers use the same view
			// model; the cast throws if the context is not a SearchVM.
			_signalsSearchSubView.setViewModel((SearchVM)BindingContext);
			base.OnBindingContextChanged();
		}

		/// <summary>
		/// Requires the binding context to be a SignalsSearchVM; otherwise the cast throws.
		/// </summary>
		private void AcceptButton()
		{
			((SignalsSearchVM)BindingContext).AcceptButtonAsync();
		}

		private void BuildLayout()
		{
			Content = _signalsSearchSubView.GetSignalsSearchLayout(networkStatusWrapper);
		}
	}

	class RecentsDataTemplateSelector : DataTemplateSelector
	{
		readonly DataTemplate recentsDataTemplate;

		readonly DataTemplate recentsLastItemDataTemplate;

		public RecentsDataTemplateSelector()
		{
			// Both templates are created once here and reused for every item.
			recentsDataTemplate = new DataTemplate(typeof(BelroFen.Controls.RecentsViewCell));
			recentsLastItemDataTemplate = new DataTemplate(typeof(RecentsViewLastItemCell));
		}

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			var data = item as Models.Recent;
			// Items that aren't a Recent get no template. The remove-recents item gets the
			// last-item cell, and any other Recent gets the standard recents cell.
			if (data == null) return null;

			if (!data.isRemoveRecentsItem)
			{
				return recentsDataTemplate;
			}
			else
			{
				return recentsLastItemDataTemplate;
			}
		}
	}
}

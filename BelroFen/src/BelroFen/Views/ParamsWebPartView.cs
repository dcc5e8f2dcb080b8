/*
 * Builds a form page that lists web part parameters in a Tags section and a Literals section, with
 * one ParamWebPartCell bound to each parameter. The list passed to the constructor is the one the
 * layout reads and the one handed back. The OK toolbar item raises AcceptClicked with that same
 * list in ParamsWebPartEventArgs, then pops the page. Each parameter's IDWithIsRequired is filled
 * in while its section is built.
 */
using SMFramework.Views;
using System;
using Xamarin.Forms;
using BelroFen.Resources;
using BelroFen.ViewModels;
using BelroFen.Models;
using BelroFen.Helpers;
using System.Collections.Generic;
using BelroFen.Controls;
using BelroFen.Services.Settings;
using BelroFen.Managers;
using Xamarin.Forms.Xaml;



namespace BelroFen.Views
{
    public class ParamsWebPartView : BaseContentPage
    {
        public event EventHandler AcceptClicked;

        public List<ParameterWebPart> Parameters { get; set; }

        public ParamsWebPartView(List<ParameterWebPart> parameters)
        {
            Title = AppResources.IntroduceParameters;
            BindingContext = new ParamsWebPartVM();

            this.ToolbarItems.Add(new ToolbarItem(AppResources.OK, "", () => AcceptButton()));

            // Must be assigned before GetLayout runs, because AddSection filters this list.
            this.Parameters = parameters;
            Content = GetLayout();
        }

        /// <summary>
        /// Handler-shaped overload that only forwards to the parameterless AcceptButton.
        /// </summary>
        void AcceptButton(object sender, EventArgs e)
        {
            AcceptButton();
        }

        async void AcceptButton()
        {
            ParamsWebPartEventArgs args = new ParamsWebPartEventArgs();
            args.parameters = Parameters;
            // The sender passed is null, so listeners get the parameters only through args; the
            // cells were bound to these same objects.
            AcceptClicked(null, args);
            await Navigation.PopAsync();
        }

        #region Layout
        View GetLayout()
        {

            var tableView = new TableView
            {
                BackgroundColor = Color.White,
                Intent = TableIntent.Form,
                Root = new TableRoot(""),
                HasUnevenRows = true
            };
            // Tag parameters are added first, so their section appears above the literals.
            AddSection(tableView, Models.ParameterType.Tag);
            AddSection(tableView, Models.ParameterType.Literal);

            return tableView;
        }

        void AddSection(TableView _tableView, ParameterType type)
        {
            var tableSection = new TableSection(type == ParameterType.Tag ? AppResources.Tags : AppResources.Literals);

            // FindAll returns an empty list rather than null when nothing matches, so a type with
            // no parameters adds no section at all.
            var _parameters = Parameters.FindAll(s => s.Type == type);
            if (_parameters != null && _parameters.Count > 0)
            {
                for (int i = 0; i < _parameters.Count; i++)
                {
                    _parameters[i].IDWithIsRequired = FormatIDLabel(_parameters[i].ID, _parameters[i].isRequired);
                    var _paramcell = new ParamWebPartCell();
                    _paramcell.BindingContext = _parameters[i];
                    tableSection.Add(_paramcell);
                }

                _tableView.Root.Add(tableSection);
            }
        }

        /// <summary>
        /// Builds the cell label: the ID at medium size, then, for optional parameters only, a
        /// small suffix; e.g. ID "zone" with isRequired false gives two spans, "zone" and " (" +
        /// Optional + ")".
        /// </summary>
        FormattedString FormatIDLabel(string id, bool isRequired)
        {
          
            var descFormattedString = new FormattedString();
           
            descFormattedString.Spans.Add(new Span
            {
                Text = id, 
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            });

            if (!isRequired)
            {
                descFormattedString.Spans.Add(new Span
                {
                    Text = " ("+ AppResources.Optional + ")",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                });
            }

            return descFormattedString;
        }

        #endregion

    }
}

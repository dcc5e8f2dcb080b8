/*
 * Bindable parameter whose ID, Description, Type, Value and isRequired are data members. Because
 * the class has DataContract, data-contract serializers and Json.NET write only these members and
 * skip IDWithIsRequired. Value can be changed in two ways: from a text prompt, or from the first
 * signal picked on a signal search page. Either way it goes through SetProperty, which notifies
 * bindings.
 */
using SellaNor.WebAPI.Basic.Enums;
using Newtonsoft.Json;
using SMFramework.ViewModels;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Xamarin.Forms;
using BelroFen.Helpers;
using BelroFen.ViewModels;
using BelroFen.Resources;
using Acr.UserDialogs;

namespace BelroFen.Models
{
    [DataContract]
    public class ParameterWebPart : BaseViewModel
    {
        #region variables privadas

        private string _value;
        private FormattedString _iDWithIsRequired;
        #endregion

        #region propiedades
        [DataMember]
        public string ID { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public ParameterType Type { get; set; }
        [DataMember]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                SetProperty(ref _value, value);
            }
        }
        [DataMember]
        public bool isRequired { get; set; }

        public FormattedString IDWithIsRequired
        {
            get { return _iDWithIsRequired; }
            set { SetProperty(ref _iDWithIsRequired, value); }
        }
        #endregion
        public async Task ChangeValueLiteralAsync()
        {
            // Cancelling leaves Value unchanged; confirming an empty entry sets Value to an empty
            // string.
            PromptResult result = await MessageHelper.ShowPromtMessageAsync(AppResources.TitleChangeValuePrompt, AppResources.DescrChangeValuePrompt, defaultValue: "");

            if (result.Ok)
            {
                Value = result.Value;
            }
        }
        public async Task ChangeValueTagAsync()
        {
            SignalsSearchVM vm = await Navigator.PushAsync<SignalsSearchVM>();
            // The handler is attached after the page is pushed, and each call subscribes on the
            // newly returned view model.
            vm.AcceptClicked += Vm_AcceptClicked;
        }

        private void Vm_AcceptClicked(object sender, EventArgs e)
        {
            // A direct cast, so event args of any other type throw InvalidCastException.
            var Event = (SignalEventArgs)e;
            // A null or empty selection leaves Value unchanged; when several signals are chosen,
            // only the first one's PID is used.
            if (Event.signals != null && Event.signals.Count > 0)
            {
                Value = Event.signals[0].PID;
            }
        }
    }
}

/*
 * Shows a report as a PDF loaded from a server URL. The page opens either with an IDAndName passed
 * to ReceiveParam, or from a stored permalink ID that the constructor resolves in the background
 * to a hierarchy node and then passes to ReceiveParam. ReceiveParam checks connectivity on a
 * background task and, when online, builds DocumentUrl from the report id and web token and
 * donates a Siri interaction, while lookup errors switch to the PDF error state. AddToSiriCommand
 * adds a shortcut for the last received report.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using SMFramework.ViewModels;
using BelroFen.Resources;
using BelroFen.Services.Settings;
using BelroFen.Services;
using BelroFen.Platform;
using BelroFen.Services.Rest;
using Refit;
using BelroFen.Helpers;
using BelroFen.Models;
using SellaNor.Enums;
using BelroFen.Managers;
using System.Windows.Input;

namespace BelroFen.ViewModels
{
    public class ReportsVM: SellaNorBaseViewModel
    {
        #region init

        private string _urlDocumento;
        private IAppSettings appSettings;
        private bool _isVisibleErrorPdf;
        private bool _isVisibleHeader;
        /// <summary>
        /// This is the last value given to ReceiveParam; AddToSiriButton reads its Id and Name.
        /// </summary>
        private IDAndName param = null;
        public ICommand AddToSiriCommand { get; private set; }
        private bool _isRunningActivity;
        public bool _isRoot = false;
        public int? id;

        public string DocumentUrl
        {
            get{return _urlDocumento;}
            set{SetProperty(ref _urlDocumento, value);}
        }

        public bool IsVisibleErrorPdf
        {
            get { return _isVisibleErrorPdf; }
            set 
            {
                SetProperty(ref _isVisibleErrorPdf, value);
            }
        }

        public bool IsVisibleHeader
        {
            get { return _isVisibleHeader; }
            set
            {
                SetProperty(ref _isVisibleHeader, value);
            }
        }

        public bool IsRunningActivity
        {
            get { return _isRunningActivity; }
            set { SetProperty(ref _isRunningActivity, value); }
        }

        public ReportsVM(IAppSettings appSettings) : base()
        {
            // Within this class the busy flag is cleared only on the error paths of
            // LoadPermalinkPage.
            IsRunningActivity = true;
            this.appSettings = appSettings;
            DocumentUrl = "";
            IsVisibleErrorPdf = false;
            IsVisibleHeader = false;
            AddToSiriCommand = new Command(AddToSiriButton);
            _isRoot = appSettings.IsRoot;

            string permalinkID = appSettings.PermalinkParameterID;
            if (!string.IsNullOrEmpty(permalinkID))
            {
                try
                {
                    // The task is started without awaiting. LoadPermalinkPage logs its own
                    // failures and sets the error state, so this catch only sees failures raised
                    // while starting the task.
                    Task.Run(async () =>
                    {
                        await LoadPermalinkPage(permalinkID);
                    });
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                }
            }
        }
        private async Task LoadPermalinkPage(string permalinkID)
        {
            // Whatever the outcome, the finally clause clears the stored permalink ID, so it is
            // acted on only once.
            try
            {
                // InitPageVM sets ChargeDashboardInitPage when the dashboard is the start page,
                // and then the permalink flag is left untouched.
                if (!appSettings.ChargeDashboardInitPage) { DocumentVM.isPermalink = true; } 

                string permalink_id = permalinkID;
                if (!String.IsNullOrEmpty(permalink_id))
                {
                    HierarchyManager manager = new HierarchyManager();

                    string id = permalink_id;
                    Hierarchy document = await manager.GetHierarchyDetails(id, false);

                    appSettings.IsRoot = false;
                    if (document != null)
                    {

                        // Convert.ToInt32 throws if the node Id cannot be converted, and the catch
                        // below then shows the PDF error.
                        await ReceiveParam(new IDAndName() {Id=System.Convert.ToInt32(document.Id), Name=document.Nombre });
                    }
                    else
                    {
                        IsVisibleErrorPdf = true;
                        IsVisibleHeader = false;
                        this.IsRunningActivity = false;
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex, CustomLogPriority.Error);
                IsVisibleErrorPdf = true;
                IsVisibleHeader = false;
                this.IsRunningActivity = false;
            }
            finally { appSettings.PermalinkParameterID = string.Empty; }
        }

        public override Task ReceiveParam(object obj)
        {
            param = (IDAndName)obj;
            Title = param.Name;
            
            // This task runs in the background and is not awaited, and base.ReceiveParam is
            // returned at once, so DocumentUrl and id are set some time after this method returns.
            // When offline, DocumentUrl stays empty.
            Task.Run(async () =>
            {
                bool offlineMode = await ConnectionManager.OffLineModeAsync();
                base.NetworkStatusOffline = offlineMode;
                if (!offlineMode)
                {
                    ConnectionManager.WebInfo = ConnectionManager.GetWebInfo(appSettings.Server, appSettings.Port, appSettings.ApiPath);
                    // The time parameter takes DateTime.Now.Millisecond, from 0 to 999, so the URL
                    // differs between most loads of the same report.
                    DocumentUrl = WebPartHelper.GetUrlServer(appSettings.Server, ConnectionManager.WebInfo) + "/Reports/Report/Index?Id=" + param.Id + "&Type=pdf&st=" + appSettings.TokenWeb + "&IsApp=1&IsExternal=1&time=" + DateTime.Now.Millisecond;

                    SiriHelper.DonateOpenDocumentInteraction(param.Id.ToString(), param.Name, NodeType.Reporting);
                }
                // id is set in offline mode too.
                id = param.Id;
            });

            return base.ReceiveParam(obj);
        }

        private async void AddToSiriButton()
        {
            // Devices without Siri Shortcuts support only get a message shown for 2000 ms.
            if (!DependencyService.Get<IPlatformFeatures>().IsCompatibleWithSiriShortcuts())
            {
                MessageHelper.ShowInformationMessage(AppResources.iOS12UpdateRequired, 2000);
            }
            else
            {
                await SiriHelper.AddToSiriDocumentInteractionAsync(param.Id.ToString(), param.Name, NodeType.Reporting);
            }
        }

        #endregion
    }
}

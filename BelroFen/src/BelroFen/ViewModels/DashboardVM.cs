using System;
using System.Threading.Tasks;
using System.Windows.Input;
using SMFramework.Views;
using Xamarin.Forms;
using BelroFen.Models;
using BelroFen.Resources;
using SMFramework.Styles;
using BelroFen.Managers;
using BelroFen.Views;
using Refit;
using BelroFen.Platform;
using System.Net;
using System.Collections.Generic;
using Xamarin.Auth;
using BelroFen.Services.Settings;
using FFImageLoading.Forms;
using BelroFen.Helpers;
using BelroFen.Controls;
using SellaNor.Enums.Dashboards;
using System.Threading;
using Timer = BelroFen.Helpers.Timer;
using TimerCallback = BelroFen.Helpers.TimerCallback;
using System.Linq;


namespace BelroFen.ViewModels
{
	/// <summary>
	/// View model for one dashboard screen. Up to two element lists are bound at once: Elements
	/// shows even transitions and Elements2 shows odd ones, while the hidden list is refilled with
	/// the next transition.
	/// </summary>
	public class DashboardVM : SellaNorBaseViewModel
	{
		/// <summary>
		/// Dashboard manager. Used if the version of the server is below 2.7
		/// </summary>
		DashboardManager _dashboardManager;

        /// <summary>
        /// Version 2.7 of dashboard management.
        /// </summary>
        DashboardManager27 _dashboardManager27;

		/// <summary>
		/// The Application Settings
		/// </summary>
		IAppSettings _appSettings;

        /// <summary>
        /// All Dashboard elements used if server version is below 2.7
        /// </summary>
        List<ElementoDashboard> _elements;

        /// <summary>
        /// All Dashboard elements 2nd dashboard in case of Version 2.7 or higher
        /// </summary>
        List<ElementoDashboard> _elements2;

        /// <summary>
        /// Selected Element
        /// </summary>
        ElementoDashboard _selectedElement;

        /// <summary>
        /// ID of the Dashboard
        /// </summary>
        int _id_dashboard;

        /// <summary>
        /// Shows or not the label with the message "No elements to show on this page."
        /// </summary>
        bool _isVisibleLabelEmpty;

        /// <summary>
        /// Visibility of the Elements Stacklayout
        /// </summary>
        bool _isVisibleElements;

        /// <summary>
        /// Visibility of the Elements2 Stacklayout. New in version 2.7
        /// </summary>
        bool _isVisibleElements2;

        /// <summary>
        /// Should be Visible the ActivityIndicator?
        /// </summary>
        bool _isRunningActivity;

		/// <summary>
		/// Is the PullToRefresh enabled?
		/// </summary>
		bool _isEnabledPullToRefresh;

		/// <summary>
		/// Only charge one time the initpage page
		/// </summary>
		private bool chargeInitPage;

		/// <summary>
		/// Auxiliar timer used in the Dashboard transitions
		/// </summary>
		private Timer timer;

		/// <summary>
		/// Static, so every dashboard instance and every static reader share the offline flag from
		/// the most recent load.
		/// </summary>
		public static bool OfflineMode;

        // in onappearing refreshes alarms if dashboard has not been recreated
        bool shouldMakeAppearing;

        /// <summary>
        /// IsRoot value of the application settings when the view model was created.
        /// </summary>
        public bool _isRoot;


        /// <summary>
        /// Transitions from a 2.7+ server, each with its own elements and TransitionTime. It stays
        /// null for older servers, so animated paths must not run there.
        /// </summary>
        public List<DTODashboardTransition> Dashboards { get; set; }

        /// <summary>
        /// Index of the transition whose timer is running. SetIndexActualTransition moves it
        /// forward and wraps it to 0 after the last transition.
        /// </summary>
        public int IndexActualTransition { get; set; }
        /// <summary>
        /// All Dashboard elements
        /// </summary>
        public List<ElementoDashboard> Elements
        {
            get { return _elements; }
            set { SetProperty(ref _elements, value); }
        }

        /// <summary>
        /// Dashboard elements 2nd transition
        /// </summary>
        public List<ElementoDashboard> Elements2
        {
            get { return _elements2; }
            set { SetProperty(ref _elements2, value); }
        }

        /// <summary>
        /// Selected Element
        /// </summary>
        public ElementoDashboard ElementSelected
        {
            get { return _selectedElement; }
            set { SetProperty(ref _selectedElement, value); }
        }

        /// <summary>
        /// ID of the Dashboard
        /// </summary>
        public int ID_Dashboard
        {
            get { return _id_dashboard; }
            set { SetProperty(ref _id_dashboard, value); }
        }

        /// <summary>
        /// Shows or not the label with the message "No elements to show on this page."
        /// </summary>
        public bool IsVisibleLabelEmpty
        {
            get { return _isVisibleLabelEmpty; }
            set { SetProperty(ref _isVisibleLabelEmpty, value); }
        }

        /// <summary>
        /// Visibility of the Elements Stacklayout
        /// </summary>
        public bool IsVisibleElements
        {
            get { return _isVisibleElements; }
            set { SetProperty(ref _isVisibleElements, value); }
        }

        /// <summary>
        /// Visibility of the Elements2 Stacklayout. New in version 2.7
        /// </summary>
        public bool IsVisibleElements2
        {
            get { return _isVisibleElements2; }
            set { SetProperty(ref _isVisibleElements2, value); }
        }

        /// <summary>
        /// Should be Visible the ActivityIndicator?
        /// </summary>
        public bool IsRunningActivity
        {
            get { return _isRunningActivity; }
            set { SetProperty(ref _isRunningActivity, value); }
        }

		/// <summary>
		/// Is the PullToRefresh enabled?
		/// </summary>
		public bool IsEnabledPullToRefresh
		{
			get { return _isEnabledPullToRefresh; }
			set { SetProperty(ref _isEnabledPullToRefresh, value); }
		}


        /// <summary>
        /// Is the actual dashboard 1 or 2 of 2? used in multi transition dashboards.
        /// </summary>
        public bool EvenTransition { get; set; }

        /// <summary>
        /// Has dashboard 1 finished loading elements and graphs from the server? used in multi transition dashboards
        /// </summary>
        public bool Dash1FinishedLoading { get; internal set; }

        /// <summary>
        /// Has dashboard 2 finished loading elements and graphs from the server? used in multi transition dashboards
        /// </summary>
        public bool Dash2FinishedLoading { get; internal set; }

		
		/// <summary>
		/// Do we have to continue checking for transitions?
		/// Sometimes with OnAppearing, navigating to an element, we must not continue the transition
		/// </summary>
		public bool ShouldContinueTransitions { get; set; } = true;

		/// <summary>
		/// Bound to pull-to-refresh. It reloads the current ID_Dashboard and passes chargeInitPage,
		/// so an init-page screen reloads as an init page.
		/// </summary>
		public ICommand RefreshCommand { get; private set; }
        public ICommand AddToSiriCommand { get; private set; }
		/// <summary>
		/// Copies IsRoot and ChargeDashboardInitPage when the view model is built, so later changes
		/// to those settings do not affect this instance.
		/// </summary>
		public DashboardVM(IAppSettings appSettings)
        {
            _appSettings = appSettings;
			_isRoot = appSettings.IsRoot;
            // First time shows PullToRefresh, the second depending of the case.
            IsEnabledPullToRefresh = true;

			RefreshCommand = new Command(GetDashboardRefresh);
            AddToSiriCommand = new Command(AddToSiriButton);
			this.chargeInitPage = _appSettings.ChargeDashboardInitPage;
			_dashboardManager = new DashboardManager();
			_dashboardManager27 = new DashboardManager27();

        }

		/// <summary>
		/// Raised only when the animate argument is true. PreAnimate runs before the visibilities
		/// swap and Animate runs after. Both are called without a null check, so the view must
		/// subscribe before the first timed transition.
		/// </summary>
		public delegate Task AnimationEventHandler(bool evenTransition, DTODashboardTransition transition);
		public event AnimationEventHandler PreAnimate;
		public event AnimationEventHandler Animate;

		/// <summary>
		/// Called in OnStart()
		/// </summary>
		protected override void OnStart()
		{
			// Si el appsetting del permalink tiene algo se está abriendo el permalink, en lugar de llamar al LoadDashboardOrInitPage de ReceiveParam, llamo a uno sin popup para que no haya bug con popups y el modalpage de permalinks
			string parId = _appSettings.PermalinkParameterID;

			// A pending permalink only applies when the init page is not requested. The init page
			// always takes precedence over a permalink.
			if (!_appSettings.ChargeDashboardInitPage && !string.IsNullOrEmpty(parId))
			{
				// Cleared once read, as the other pages do, so the next page's OnStart does not take it.
				_appSettings.PermalinkParameterID = string.Empty;
				IsRunningActivity = true;
				try
				{
					// Convert.ToInt32 can throw on a non-numeric ID, and this catch handles that.
					// Exceptions inside the Task.Run body are not caught here, because the task is
					// never awaited.
					ID_Dashboard = Convert.ToInt32(parId);
					Task.Run(async () =>
					{
						var hierarchyDetails = await new HierarchyManager().GetHierarchyDetails(ID_Dashboard.ToString(), false);
						Title = hierarchyDetails != null ? hierarchyDetails.Nombre : "";
						SiriHelper.DonateOpenDocumentInteraction(ID_Dashboard.ToString(), Title, SellaNor.Enums.NodeType.Dashboard);
						await LoadDashboardOrInitPage(ID_Dashboard);
					});
				}
				catch (Exception ex) 
				{
					IsRunningActivity = false;
					DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
				}
				
			}
			else if (_appSettings.ChargeDashboardInitPage)
			{
				// Si el appsettings de "ChargeDashboardInitPage" está como true y no es el permalink, es que tengo que llamar al init page al inicio de la aplicación, y lo hago en hilo secundario
				IsRunningActivity = true;
				Title = AppResources.MenuMain;
				// -99 is the ID passed for the init page. GetDashboard in LoadDashboardOrInitPage
				// receives the same value.
				Task.Run(() => LoadDashboardOrInitPage(-99, true));
			}
			
			base.OnStart();
		}

        /// <summary>
        /// Checks whether the elements of every transition have their children in the local database and, in offline mode, lightens the title background of those that don't.
        /// </summary>
        /// <returns>Empty task</returns>
        private async Task ChangeFontElements()
        {
            if (Dashboards != null && Dashboards.Count > 0)
            {
                for (int i = 0; i < Dashboards.Count; i++)
                {
                    if (Dashboards[i].DashboardElements != null && Dashboards[i].DashboardElements.Count > 0)
                    {
                        for (int j = 0; j < Dashboards[i].DashboardElements.Count; j++)
                        {
                            var el = Dashboards[i].DashboardElements[j];
                            // Text widgets take the child state from the local database. Element
                            // widgets always count as having children. Other widget types keep the
                            // value they already have.
                            if (el.TipoDocumentoEnum == WidgetType.Texto)
                            {
                                var localElement = await _dashboardManager.GetElementFromDatabaseAsync(el.Id_Elemento_Jerarquia, el.Id_Padre);
                                el.ChildsOnLocalDB = localElement != null && localElement.ChildsOnLocalDB;
                            }
                            else if (el.TipoDocumentoEnum == WidgetType.Elemento)
                            {
                                el.ChildsOnLocalDB = true;
                            }
                            el.Color = el.Color;
                            if (!el.ChildsOnLocalDB && OfflineMode)
                            {
                                // Runs once per call to this method, so calling it again lightens
                                // the colour again. The lightened colour also becomes the initial
                                // colour that later resets use.
                                el.TitleBackgroundColor = Colors.LighterColorHierarchy(el.TitleBackgroundColor);
                                el._titleBackgroundColorInitial = el.TitleBackgroundColor;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// async void, so failures are only logged inside this method and never reach the command.
        /// </summary>
        public async void GetDashboardRefresh()
        {
            try
            {
				IsBusy = true;
                await LoadDashboardOrInitPage(ID_Dashboard, chargeInitPage);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

		public override Task ReceiveParam(object id)
		{
			// Clears the permalink so that later reloads go through the normal path, not the
			// permalink path in OnStart.
			_appSettings.PermalinkParameterID = string.Empty; // si esta rellenada y llego aqui es que estoy recargando el dashboard e ignoro ya el appsetting de permalink (si viene informado)
            ID_Dashboard = ((IDAndName)id).Id;
            Title = ((IDAndName)id).Name;
			IsRunningActivity = true;
            SiriHelper.DonateOpenDocumentInteraction(ID_Dashboard.ToString(), Title, SellaNor.Enums.NodeType.Dashboard);
			Task.Run(() => LoadDashboardOrInitPage(ID_Dashboard));

			return base.ReceiveParam(id);
		}

		/// <summary>
		/// Loads the Dashboard from the _dashboardManager or _dashboardManager27 classes (depending of server version)
		/// </summary>
		/// <returns>Nothing, empty task.</returns>
		/// <param name="id">Dashboard ID.</param>
		/// <param name="loadInitPage">If true, this is the first time loading of the Application.</param>
		private async Task LoadDashboardOrInitPage(int id, bool loadInitPage = false)
		{
			try
			{
				IsRunningActivity = true;
				// Rellenar de nuevo, en el init page se me deshabilitó
				IsEnabledPullToRefresh = true;
				// Connectivity is checked again on every load. WebInfo is rebuilt only when
				// online, so offline loads keep the last server info.
				OfflineMode = await ConnectionManager.OffLineModeAsync();

                NetworkStatusOffline = OfflineMode;
                if (!OfflineMode)
                {
                    ConnectionManager.WebInfo = ConnectionManager.GetWebInfo(_appSettings.Server, _appSettings.Port, _appSettings.ApiPath);
                }

                // Servers at 2.1, 2.3 or 2.5 return a single list with no transitions. All other
                // versions use the 2.7 manager with a list of transitions.
                if (await VersionManager.IsVersion25() || await VersionManager.IsVersion23() || await VersionManager.IsVersion21())
                {
                    var dash = await _dashboardManager.GetDashboard(loadInitPage ? -99 : id, loadInitPage);
                    
                    if (InitialDashLoad(loadInitPage, dash)) return;

                    EvenTransition = true;
                    await UpdateVisibilitesAndAnimateAsync(false);
				} else {

					// 2.7+ now has dynamic dashboards
					var dashboard = await _dashboardManager27.GetDashboard(loadInitPage ? -99 : id, loadInitPage);
                    if(dashboard != null && dashboard.Count > 0)
                    {
                        Dashboards = dashboard;
                        var dash = dashboard[0].DashboardElements;


                        Dash1FinishedLoading = false;
						/*No transiciones si:
						 * 1 Es el initPage
						 * 2 Si vas a ir al último ( es decir, ahora vas a la transicion 1 y tiene 2)
						 *  Ya que clickas en un botón el dashboard se refresca siempre y cuando solo haya 2 
						 */
						var loadInitPageForInit = loadInitPage;
						// With more than one transition, the init-page shortcut to a single
						// element is disabled, so the transitions still cycle.
						if (dashboard.Count > 1)
						{
							loadInitPageForInit = false;
						}
						if (InitialDashLoad(loadInitPageForInit, dash)) return;

                        EvenTransition = true;

						
						if (dashboard.Count > 1)
						{
                            // prepreparing images of the opposite dashboard so onanimatestart doesnt show images jumping
                            for (int i = 1; i < dashboard.Count; i++)
							{
                                // Loads icons ahead for every later transition. Passing
                                // isTransition as true also turns pull-to-refresh off, because
                                // refresh cannot follow the moving pages.
                                LoadIconsAndCheckPullToRefresh(dashboard[i].DashboardElements, true);
                            }

                            Dash2FinishedLoading = false;
                            Elements2 = dashboard[1].DashboardElements;

                            // espera a que se haya cargado el otro dashboard entero, ya que fuera ya se ha empezado a cargar este. 
                            while (!Dash1FinishedLoading)
                            {
                                await Task.Delay(500);
                            }
                            // Ocultar ActivityIndicator y preparar animación de entrada.
                            IsRunningActivity = false;
                            await UpdateVisibilitesAndAnimateAsync(false);

                            // The timer starts only for multi-transition dashboards. With one
                            // transition the page stays static.
                            SetNextTransitionTimer();
                        } else
                            await UpdateVisibilitesAndAnimateAsync(false);
					}
					else
					{
						Elements = null;
						IsRunningActivity = false;
						await UpdateVisibilitesAndAnimateAsync(false);
                    }
				}

				// Only set after a load finishes without throwing, so OnAppearing does nothing for
				// a screen that failed to load.
				shouldMakeAppearing = true;
			}
			catch (WebException ex)
			{
				Elements = null;
				DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
				MessageHelper.ShowErrorMessage(AppResources.ConnectionError, 1000);
				IsRunningActivity = false;
                await UpdateVisibilitesAndAnimateAsync(false);
            }
			catch (ApiException ex)
			{
				Elements = null;
				DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
				MessageHelper.ShowErrorMessage(AppResources.GenericError, 1000);
                IsRunningActivity = false;
                await UpdateVisibilitesAndAnimateAsync(false);
            }
            catch (Exception ex) 
			{
				Elements = null;
                IsRunningActivity = false;
				DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
				await UpdateVisibilitesAndAnimateAsync(false);
			}
		}


		private async Task UpdateVisibilitesAndAnimateAsync(bool animate)
		{
			// Dashboards[IndexActualTransition] is only valid for 2.7+ dashboards, so callers pass
			// animate as true only from the timed transition path.
			if (animate) await PreAnimate(EvenTransition, Dashboards[IndexActualTransition]);
			if (EvenTransition)
			{
				bool aux = Elements != null && Elements.Count != 0;
				IsVisibleLabelEmpty = !aux;
				IsVisibleElements = aux;
				IsVisibleElements2 = false;
			}
			else
			{
				bool aux2 = Elements2 != null && Elements2.Count != 0;
				IsVisibleLabelEmpty = !aux2;
				IsVisibleElements2 = aux2;
				IsVisibleElements = false;
			}
			if (animate) await Animate(EvenTransition, Dashboards[IndexActualTransition]);
		}

		/// <summary>
		/// Used the first time the dashboard is being loaded, coded here because the code gets repetitive inside the LoadDashboardOrInitPage.
        /// Makes the appropiate changes in the Elements property to configure how it will be displayed.
		/// </summary>
		/// <param name="loadInitPage">If set to <c>true</c> load init page.</param>
		/// <param name="dash">Dash.</param>
		private bool InitialDashLoad(bool loadInitPage, List<ElementoDashboard> dash)
		{
			if (dash != null && dash.Count > 0)
			{
				// Delete this Id_Elemento because it cannot be used to go anywhere
				dash.RemoveAll(a => a.Id_Elemento_Jerarquia == null);

				// Sorting makes a new list. RemoveAll above changed the caller's list, but the
				// sort order only reaches Elements through the assignment at the end.
				dash = dash.OrderBy(a => a.Fila).ThenBy(a => a.Columna).ToList();

				// An init page whose only widget is a single element opens that element straight
				// away as root. Returning true tells the caller to stop loading the dashboard.
				if (loadInitPage && dash.Count == 1 && dash[0].TipoDocumentoEnum == WidgetType.Elemento)
				{
					_appSettings.PermalinkParameterID = dash[0].Id_Elemento_Jerarquia;
					_appSettings.PermalinkParameterIsGraph = false;
					_appSettings.IsRoot = true;
					IsRunningActivity = false;
					// Navigates only if the dashboard is still the visible page, so a user who has
					// already moved away is not pulled back.
					if (BaseMasterDetailPage<MenuVM, MenuView>.actualPage is DashboardView)
					{
						// FILA 1 COLUMNA 1 UN ELEMENTO:
						Device.BeginInvokeOnMainThread(async () =>
						{
                            bool isReport = await WebPartHelper.CanViewAndIsReportAsync(dash[0].IdTipoJeraquiaEnum);
                            if (isReport)
                            {
                                SellaNorApp.GoToReportsPage();
                            }
                            else
                            {
                                SellaNorApp.GoToDocumentsPage();
                            }
                        });
					} 
					
					return true;
				} 
				LoadIconsAndCheckPullToRefresh(dash);
				
			}
			else
			{
				// A null or empty result becomes an empty list, so the empty label shows instead
				// of a null binding.
				dash = new List<ElementoDashboard>();
			}
			Elements = dash;
			return false;
		}

        /// <summary>
        /// Checks if the ElementoDashboard list comes with a Graph, checking PullToRefresh depending on that.
        /// </summary>
        /// <param name="dash">Dash.</param>
        private void LoadIconsAndCheckPullToRefresh(List<ElementoDashboard> dash, bool isTransition = false)
        {
			// Enable pulltorefresh?
			bool loadedGraph = false;
			// Assign correct icon to Elements
			foreach (var elDash in dash)
			{
				if (elDash.IdTipoJeraquiaEnum == SellaNor.Enums.NodeType.Graph && elDash.TipoDocumentoEnum == WidgetType.Elemento && elDash.EsHoja)
				{
					loadedGraph = true;
				}
				// Id_Tipo_Jerarquia is converted to int here. A value that cannot be converted
				// throws, and the exception reaches the load's catch blocks.
				elDash.IconElement = "B_" + HierarchyManager.GetIconHierarchy(new Hierarchy { IdTipoAgrupacion = Convert.ToInt32(elDash.Id_Tipo_Jerarquia), Leaf = elDash.EsHoja });
			}

            // On iOS any transition page turns refresh off. On Android a leaf graph element does
            // the same, even without transitions.
            if (Device.RuntimePlatform == "iOS" & isTransition)
            {
                IsEnabledPullToRefresh = false;
                DeleteSfPullToRefresh();
            }
			else if (Device.RuntimePlatform == "Android" && (isTransition || loadedGraph))
			{
                IsEnabledPullToRefresh = false;
                DeleteSfPullToRefresh();
            }
        }


        /// <summary>
		/// Sets the Timer that will continue the dashboard transitions.
		/// </summary>
		private void SetNextTransitionTimer()
        {
            if (ShouldContinueTransitions)
            {
				// The delay uses the transition that is on screen now. The index then moves to the
				// next one. Example: TransitionTime 5 gives 200 + 5000 = 5200 ms.
				int aux = SetIndexActualTransition();

				var timerCallback = new TimerCallback(NextTransitionAsync);
				// Peta por hilo cuando porque el sigiuente timer termina antes, lo quitamos.
				if (timer != null) timer.Dispose();
				timer = new Timer(timerCallback, null, 200 + ((Dashboards[aux].TransitionTime) * 1000), 0);
			}
			else
			{
				// One skipped schedule uses up the stop request, so the next call schedules again.
				ShouldContinueTransitions = true;
			}
        }

		/// <summary>
		/// Sets the actual transition.
		/// </summary>
		/// <returns>The actual transition (previous setting it to next).</returns>
		int SetIndexActualTransition()
		{
			// Example with 3 transitions: index 2 returns 2 and wraps to 0.
			int aux = IndexActualTransition;
            IndexActualTransition++;
			if (IndexActualTransition >= Dashboards.Count)
			{
				IndexActualTransition = 0;
			}
			return aux;
		}

        /// <summary>
        /// Relates to SetNextTransitionTimer, this funcion is called to reload the next element and to change the visible grid.
        /// </summary>
        /// <param name="state">Necessary for the Timer.</param>
        private void NextTransitionAsync(object state)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
                try
                {
                    // Se refleja en IndexActualTransition qué transición sería la próxima a cargar.
                    int indexNextTransition = IndexActualTransition + 1;
                    // The transition after the one that will now show. Its elements are loaded
                    // into the grid that is about to be hidden.
                    if (indexNextTransition >= Dashboards.Count)
                    {
                        indexNextTransition = 0;
                    }

                    // Indicar si en vez de mostrar Grid o Grid2, mostrar el evenTransitionGrid o el otro. Todo esto antes de la función UpdateVisibilities(), que pinta en pantalla a partir de los dos campos.
                    EvenTransition = !EvenTransition;

                    if (EvenTransition)
                    {
                        // Esperar hasta que el Dashboard 1 termine de recargar.
                        while (!Dash1FinishedLoading)
                        {
                            await Task.Delay(500);
                        }
                    }
                    else
                    {
                        // Esperar hasta que el Dashboard 2 termine de recargar.
                        while (!Dash2FinishedLoading)
                        {
                            await Task.Delay(500);
                        }
                    }

                    // Se cambia para que ahora se vea la transición nueva y oculte el indicador de carga, y muestra la transición con animación
                    await UpdateVisibilitesAndAnimateAsync(true);

                    // Cambiar la lista de elementos mostrada por la pantalla siguiente, se hace aquí porque no se hace mediante el binding. 
                    if (EvenTransition)
                    {
                        // Si se mostraba el grid 1 y ya estoy en transición de 3 en adelante, indico que el grid 2 puede seguir recargando donde se quedó o desde el principio
                        if (Dashboards.Count > 2)
                        {
                            Dash2FinishedLoading = false;
                        }
                        Elements2 = Dashboards[indexNextTransition].DashboardElements;
                        // The hidden grid is refreshed only after it is out of sight, so the
                        // reload cannot be seen.
                        RechargeURls(Elements2);
                    }
                    else
                    {
                        // Si se mostraba el grid 2 y ya estoy en transición de 3 en adelante, indico que el grid 1 puede seguir recargando donde se quedó o desde el principio
                        if (Dashboards.Count > 2)
                        {
                            Dash1FinishedLoading = false;
                        }
                        Elements = Dashboards[indexNextTransition].DashboardElements;
                        RechargeURls(Elements);
                    }
                    // TIMER POR SI HAY QUE MOSTRAR MÁS TRANSICIONES
                    if (Dashboards.Count > 0)
                    {
                        SetNextTransitionTimer();
                    }
                } catch (Exception ex)
                {
                    DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
                }
                
			});
		}

		/// <summary>
		/// Recharges the responds of Images, Graphs and Web controls to adapt to the proper Screen size.
		/// Example of usage: When changing orientation.
		/// </summary>
		private void RechargeURls(List<ElementoDashboard> el)
		{
            try
            {
                if(el != null)
                {
                    if (!OfflineMode)
                    {
                        // Recalcular tamaños de URL online solo si estoy online.
                        for (int i = 0; i < el.Count; i++)
                        {
                            if (el[i].TipoDocumentoEnum != WidgetType.Texto)
                            {
                                el[i].finishedLoading = false;
                                el[i].UpdateURLOnline();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IPlatformFeatures>().WriteLogException(ex);
            }
		}

		/// <summary>
		/// In OnAppearing, if shouldMakeAppearing, refreshes the network status and the alarms and continues the dashboard transitions.
		/// </summary>
		/// <returns>Empty task</returns>
		public override Task OnAppearing()
		{
			// Skipped until the first load has finished, so the first appearance does not
			// duplicate the load.
			if (shouldMakeAppearing)
			{
				// refreshing alarms
				Task.Run(async () => {

                    NetworkStatusOffline = await ConnectionManager.OffLineModeAsync();

                    if ((Elements != null && Elements.Count > 0) || (Elements2 != null && Elements2.Count > 0))
                    {
                        // The alarm widgets update while the screen shows, so they restart unless
                        // something updates them already. rechargingModeOnWhenEntersScreen is the
                        // alarms page's own, which an alarms page opened meanwhile sets false.
                        if (!AlarmsVM.rechargingModeOn)
                        {
                            AlarmsVM.rechargingModeOn = true;

                            if (Elements != null && Elements.Count > 0)
                            {
                                for (int i = 0; i < Elements.Count; i++)
                                {
                                    if(Elements[i].ViewModelAlarms != null)
                                        await Elements[i].ViewModelAlarms.RechargeAlarms();
                                }
                            }
                            if (Elements2 != null && Elements2.Count > 0)
                            {
                                for (int i = 0; i < Elements2.Count; i++)
                                {
                                    if (Elements2[i].ViewModelAlarms != null)
                                        await Elements2[i].ViewModelAlarms.RechargeAlarms();
                                }
                            }
                        }
                    }
				});

				// The Dashboard transition should keep
				if (ShouldContinueTransitions)
				{
					// Advances the index and switches straight away, instead of waiting for the
					// timer to run out.
					SetIndexActualTransition();
					NextTransitionAsync(null);
				}
				else
				{
					ShouldContinueTransitions = true;
				}
            }
			
			return base.OnAppearing();
		}

		/// <summary>
		/// On Menu.Detail disappearing changed to NavigationPage (ventana no se cierra e igual se rearma la hierarchyview sin el evento onapeating) o away, don't continue
		/// </summary>
		/// <returns>Empty Task</returns>
		public override Task OnDisappearing()
		{
			// Stops the next timer tick from scheduling another one. It also turns the alarm
			// widgets' recharging off while the screen is hidden.
			ShouldContinueTransitions = false;
			AlarmsVM.rechargingModeOn = false;
			return base.OnDisappearing();
		}

		
		/// <summary>
		/// Delete SfPullToRefresh for iOS or if the porperty Graph is set.
		/// </summary>
		public void DeleteSfPullToRefresh()
		{
			// Both are null until the view calls SetWrapperRefreshAndScrollView. Until then the
			// refresh layout stays in place.
			if(wrapperRefresh != null && scrollView != null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// Replaces the pull-to-refresh wrapper's children with only the scroll view,
					// which removes the refresh control. The scroll view holds this view model
					// itself, so the move does not clear and restore its inherited context, which
					// would set the grids' ItemsSource again while they still add their tiles.
					scrollView.BindingContext = this;
					wrapperRefresh.Children.Clear();
					wrapperRefresh.Children.Add(scrollView);
				});
			}
		}

		StackLayout wrapperRefresh;
		ScrollView scrollView;
        ExtendedGridDashboards _extendedGrid1, _extendedGrid2;

        /// <summary>
        /// Set the _wrapperRefresh and _scrollView from the View (instance the SfPullToRefresh and the ScrollView).
        /// </summary>
        /// <param name="_wrapperRefresh">The SfPullToRefresh used to have the PullToRefreshLayout.</param>
        /// <param name="_scrollView">The ScrollView used to have ViewCell.</param>
        internal void SetWrapperRefreshAndScrollView(StackLayout _wrapperRefresh, ScrollView _scrollView,
            ExtendedGridDashboards _extendedGrid1, ExtendedGridDashboards _extendedGrid2)
        {
            wrapperRefresh = _wrapperRefresh;
            scrollView = _scrollView;
            this._extendedGrid1 = _extendedGrid1;
            this._extendedGrid2 = _extendedGrid2;
        }

        private async void AddToSiriButton()
        {
            // Shortcuts need platform support. Without it the user gets a message and nothing is
            // added.
            if (!DependencyService.Get<IPlatformFeatures>().IsCompatibleWithSiriShortcuts())
            {
                MessageHelper.ShowInformationMessage(AppResources.iOS12UpdateRequired, 2000);
            }
            else
            {
                await SiriHelper.AddToSiriDocumentInteractionAsync(ID_Dashboard.ToString(), Title, SellaNor.Enums.NodeType.Dashboard);
            }
        }
    }
}

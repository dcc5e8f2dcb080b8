using System;
using System.Threading.Tasks;
using SellaNor.Enums;
using BelroFen.Managers;
using BelroFen.Models;
using BelroFen.Resources;
using BelroFen.Services.Rest;
using BelroFen.Services.Settings;
using BelroFen.Views;
using Refit;

namespace BelroFen.Helpers
{
    public static class PermalinkHelper
    {
        public enum PageType
        {
            DOCUMENT, DASHBOARD, ERROR, REPORT, ALARMS, SIGNALS
        }

        /// <summary>
        /// Selecciona el tipo de página a mostrar
        /// </summary>
        /// <param name="dataString"></param>
        /// <returns></returns>
        public static PageType SelectPermalinkPage(string dataString, IAppSettings _appSettings)
        {
            var permalink = PageType.ERROR;

            try
            {
                var index = dataString.IndexOf("://") + 3;
                var parts = dataString.Substring(index, dataString.Length - index).Split('?');

                var server = parts [0];
                // A missing '?' or fewer than two '&'-separated pairs throws, which ends in ERROR;
                // any fragment after '#' is dropped.
                var paramenter = parts[1].Split('#')[0];

				var subParameters = paramenter.Split ('&');
				// Pairs are read by position, not by name: the first value is taken as the id and
				// the second as the type key.
				var id = subParameters [0].Split ('=')[1];
                var tipoAgrupacion = subParameters [1].Split('=')[1];

                // The id is saved even when it is empty or the type turns out to be unknown.
                _appSettings.PermalinkParameterID = id;
				if (String.IsNullOrEmpty(id))
				{
					permalink = PageType.ERROR;
				}
				else
				{
                    switch (tipoAgrupacion)
                    {
                        case "trends":
                        case "trendchart":
                        case "predictionchart":
                        case "groupedchart":
                        case "dispersionchart":
                        case "correlationchart":
                        case "personalizedtrend":
                        case "personalizedgrouped":
                        case "comparisionchart":
                            _appSettings.PermalinkParameterIsGraph = true;
                            permalink = PageType.DOCUMENT;
                            break;
                        case "alarms":
                            _appSettings.ChargeAlarmsFromMenu = false;
                            permalink = PageType.ALARMS;
                            break;
                        case "pointsgroup":
                            _appSettings.ChargeFavorites = false;
                            permalink = PageType.SIGNALS;
                            break;
                        case "reports":
						    //Check if user can see report list to see informes
						    if(WebPartHelper.CanViewAndIsReport(NodeType.Informe))
						    {
							    permalink = PageType.REPORT;
						    }
						    else
						    {
							    _appSettings.PermalinkParameterIsGraph = false;
							    _appSettings.IsRoot = true;
							    permalink = PageType.DOCUMENT;
						    }
                            break;
                        case "process":
                        case "synopthic":
                        case "maps":
                            _appSettings.PermalinkParameterIsGraph = false;
                            _appSettings.IsRoot = true;
                            permalink = PageType.DOCUMENT;
                            break;
                        case "dashboards":
                            permalink = PageType.DASHBOARD;
                            _appSettings.ChargeDashboardInitPage = false;
                            break;
                        // Unknown keys, and keys that differ in case, give ERROR.
                        default:
                            permalink = PageType.ERROR;
                            break;
                    }
				}
            }
            catch (Exception ex)
            {
                // ignored
                permalink = PageType.ERROR;
            }

            return permalink;
        }

		/// <summary>
		/// Convierte el permalink en la URL del web part correspondiente
		/// </summary>
		/// <param name="result"></param>
		/// <param name="appSettings"></param>
		/// <returns></returns>
		public static async Task<string> PermalinkToURLWebPart(string result, IAppSettings appSettings)
		{
			// Stays null unless a matching document permalink loads a hierarchy.
			Hierarchy hierarchy = null;
			// Permalink state and the server used for the host check come from this new
			// AppSettings, while the server and web token of the final URL come from the
			// appSettings argument.
			var _appSettings = new AppSettings ();
			try
			{
				//Check the URL form with the current server
				if (Uri.IsWellFormedUriString(result, UriKind.Absolute))
				{
					var uri = new Uri(result);
					// Remove(0, 1) drops the leading '?'; an empty query throws and ends in the
					// outer catch.
					var querys = uri.Query.Remove(0, 1).Split('&');

					var server = _appSettings.Server;
					// Only the host is compared, so the scheme and port of the scanned URL may
					// differ.
					var serverQR = new Uri(server).Host;

					if (uri.Host == serverQR)
					{
						var pageNumbers = querys [0].Split ('=') [1];
						var textID = querys [1].Split ('=') [0];
						// The first query value is used as the type key; the second query's value
						// is decoded by ScanView.Base64ToString and cut at the first '|' to give
						// the id.
						var id = ScanView.Base64ToString (querys [1].Split ('=') [1]).Split ('|')[0];
                    	// Rebuilds a permalink in the form SelectPermalinkPage parses, which also
                    	// stores the id and the graph flag in settings.
                    	var permalink = PermalinkHelper.SelectPermalinkPage("sellanor://elements?id=" + id + "&page=" + pageNumbers, _appSettings);
						if (permalink == PermalinkHelper.PageType.DOCUMENT)
						{
							var idElement = _appSettings.PermalinkParameterID;
							bool isGraph = _appSettings.PermalinkParameterIsGraph;
							try
							{
								if (!String.IsNullOrEmpty(idElement))
								{
									HierarchyManager _hierarchyManager = new HierarchyManager ();
									hierarchy = await _hierarchyManager.GetHierarchyDetails (idElement, isGraph);
								}
							}
							catch (Exception ex)
							{
								
							}
							finally{
								// The stored id is cleared whether or not the lookup succeeds, and
								// lookup errors are swallowed.
								_appSettings.PermalinkParameterID = String.Empty;
							}
						}
					}
					else
					{
						MessageHelper.ShowErrorMessage(AppResources.QRIncorrectURLWithServer, 3000);
					}
				}

				
				// Also reached for strings that are not absolute URIs or whose host differs. Any
				// exception here leaves result as it was passed in. The time parameter carries
				// only the millisecond part of local now, from 0 to 999.
				result = WebPartHelper.GetUrlDocument (Helpers.WebPartHelper.GetUrlServer (appSettings.Server, ConnectionManager.WebInfo), hierarchy.IdTipoAgrupacionEnum, _appSettings.PermalinkParameterIsGraph) + hierarchy.Id +
					"&st=" + appSettings.TokenWeb + "&IsApp=1&IsExternal=1&time=" + DateTime.Now.Millisecond;
			}
			catch (Exception ex)
			{

			}

			return result;
		}

		/// <summary>
		/// Convierte el int de menu a un texto leíble
		/// </summary>
		/// <param name="idTipoAgrupacionEnum"></param>
		/// <returns></returns>
		public static string ConvertTipoAgrupacionEnumToReadableText(NodeType idTipoAgrupacionEnum)
		{
			var result = "";

			// Node types without a case return an empty string.
			switch (idTipoAgrupacionEnum)
			{
				case NodeType.PuntosAgrupados:	result = AppResources.strAgrupacionPuntos;	break;
                case NodeType.VisualizacionAlarmas:     result = AppResources.strAlarmasYEventos; break;
				case NodeType.Dashboard:	result = AppResources.strDashboards;		break;
				case NodeType.Diagrama:	result = AppResources.strDiagramas;	break;
				case NodeType.GraficaAgrupados: result = AppResources.strGraficasAgrupados; break;
				case NodeType.GraficaComparacion: result = AppResources.strGraficasComparacion; break;
				case NodeType.GraficaCorrelacion: result = AppResources.strGraficasCorrelacion; break;
				case NodeType.GraficaPrediccion: result = AppResources.strGraficasPrediccion; break;
				case NodeType.GraficaPuntos: result = AppResources.strGraficasXY; break;
				case NodeType.GraficaTendencia: result = AppResources.strGraficasTendencia; break;
				case NodeType.Informe: result = AppResources.strInformes; break;
				case NodeType.Mapa: result = AppResources.strMapas; break;
                case NodeType.Sinoptico:     result = AppResources.strSinopticos; break;
			}

			return result;
		}

		/// <summary>
		/// Convierte el texto leíble en su correspondiente string para el QR permalink
		/// </summary>
		/// <param name="readableText"></param>
		/// <returns></returns>
		public static string ConvertFromReadableTextToTipoAgrupacionString(string readableText)
		{
            var result = "";

            // Matches Spanish or English labels exactly, including accents and case, and unmatched
            // text returns an empty string. Every key returned is one that SelectPermalinkPage
            // handles.
            switch (readableText)
			{
                case "Agrupación de puntos":
                case "Point group":
                    result = "pointsgroup"; break;
                case "Alarmas":
                case "Alarms":
					result = "alarms"; break;
				case "Dashboard":
					result = "dashboards"; break;
                case "Diagrama":
                case "Diagram":
				    result = "process"; break;
				case "Gráfica de agrupados":
				case "Grouped graph":
				    result = "groupedchart"; break;
				case "Gráfica de comparación":
				case "Comparison graph":
				    result = "comparisionchart"; break;
				case "Gráfica de correlación":
				case "Correlation graph":
				    result = "correlationchart"; break;
				case "Gráfica de predicción":
				case "Prediction graph":
				    result = "predictionchart"; break;
				case "Gráfica de dispersión":
				case "Scatter plot":
				    result = "dispersionchart"; break;
				case "Gráfica de tendencia":
				case "Trend graph":
				    result = "trendchart"; break;
				case "Informe":
				case "Report":
				    result = "reports"; break;
                case "Mapa":
                case "Map":
                    result = "maps"; break;
                case "Sinóptico":
                case "Synopthic":
                    result = "synopthic"; break;
			}

			return result;
		}
    }
}

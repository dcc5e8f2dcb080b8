/*
 * Turns raw graph points into chart items, each with a local-time X, a Y and second Y, an anomaly
 * flag and tooltip text. FormatLineData walks the points in order, converting each timestamp with
 * ObtenerFechaAsync and skipping any after EndDate. Its tooltip depends on the statistic and point
 * type; for Final or Inicial points it looks up labels in a map that DigitalFormat builds from the
 * signal. The static isVersion23 flag, shared by every call, decides whether a status line is
 * appended.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using SellaNor.WebAPI.Basic.DTOs.Graphs;
using SellaNor.Enums;
using System.Linq;
using BelroFen.Resources;
using Humanizer;
using BelroFen.Helpers;
using BelroFen.Models;
using System.Threading.Tasks;
using BelroFen.Managers;
using BelroFen.Controls;

namespace BelroFen.ViewModels
{
    public class FormattedLineData
	{
		/// <summary>
		/// Static, so setting it changes the tooltips of every later call; when false, each tooltip
		/// gets a status line from SignalManager.
		/// </summary>
		public static bool isVersion23 = false;

		public DateTime XValue { get; set; }
		public double YValue { get; set; }
		public double Y2Value { get; set; }
		public string ToolTip { get; set; }
		public bool IsAnomaly { get; set; }

		public static async Task<CustomObservableCollection<FormattedLineData>> FormatLineDataObsCollection(DTOGraphData graphData, StatisticFields statistic, TipoPunto pointType, Signal signal, DateTime? EndDate)
		{
			return new CustomObservableCollection<FormattedLineData>(await FormatLineData(graphData,statistic,pointType,signal, EndDate));
		}

		public static async Task<List<FormattedLineData>> FormatLineData(DTOGraphData graphData, StatisticFields statistic, TipoPunto pointType, Signal signal, DateTime? EndDate)
		{
			SignalManager signalManager = new SignalManager();
			List<FormattedLineData> res = new List<FormattedLineData>();
			if (graphData != null && graphData.Datos != null && graphData.Datos.Count > 0)
			{
				// Built once before the loop. It is null when no labels apply, and the lookup
				// below then falls into its catch.
				Dictionary<int, string> dFormat = DigitalFormat(statistic, pointType, signal);
				for (int i = 0; i < graphData.Datos.Count; i++)
				{
					DateTime xV = await ObtenerFechaAsync(graphData.Datos[i].x);
					// A null EndDate keeps every point.
					if (EndDate != null && xV > EndDate)
						continue;
					double yV = graphData.Datos[i].y;
					var y2V = yV;
					bool anomaly = graphData.Datos[i].isAnomal;
					try
					{
						// Only Max and Min carry a second value in y2; otherwise Y2Value mirrors
						// Y. If the read throws, y2V keeps yV.
						y2V = statistic == StatisticFields.Max || statistic == StatisticFields.Min ? graphData.Datos[i].y2 : yV;
					}
					catch (Exception)
					{
					}
					string toolTip = "";
					// A point type other than Real, Final or Inicial leaves the tooltip empty
					// apart from any status line.
					if (pointType == TipoPunto.Real)
					{
						if (statistic == StatisticFields.Max || statistic == StatisticFields.Min)
						{
							toolTip = "max:" + yV.ToString("N2") + " " + graphData.Unidades + " - min:" + y2V.ToString("N2") + " " + graphData.Unidades + "\n" + xV.ToString("dd/MM/yyyy HH:mm:ss");
						}
						else
						{
							toolTip = (statistic == StatisticFields.Count ? yV.ToString("N0") : yV.ToString("N2") + " " + graphData.Unidades) + "\n" + xV.ToString("dd/MM/yyyy HH:mm:ss");
						}
					}
					else if (pointType == TipoPunto.Final || pointType == TipoPunto.Inicial)
					{
						try
						{
							// yV is rounded to an int key, so 1.0 finds the label stored under 1.
							// A null map or a missing key throws, and the catch shows the number
							// instead.
							toolTip = (statistic == StatisticFields.Count ? yV.ToString("N0") : (dFormat)[Convert.ToInt32(yV)]) + "\n" + xV.ToString("dd/MM/yyyy HH:mm:ss");
						}
						catch (Exception)
						{
							toolTip = yV.ToString("N0") + "\n" + xV.ToString("dd/MM/yyyy HH:mm:ss");
						}
					}

					if(!isVersion23)
					{
						string stateDescription = signalManager.GetPriorityStateInfo(graphData.Datos[i].e).Descripcion;
						toolTip += string.Format("\n{0}: {1}", AppResources.Status, stateDescription);
					}
					var f = new FormattedLineData
					{
						XValue = xV,
						YValue = yV,
						Y2Value = y2V,
						ToolTip = toolTip,
						IsAnomaly = anomaly
					};
					res.Add(f);
				}
			}
			return res;
		}

		public static Dictionary<int,string> DigitalFormat(StatisticFields statistic, TipoPunto pointType, Signal signal)
		{
			Dictionary<int, string> dFormat = null;
			if (signal != null)
			{
				if (pointType == TipoPunto.Final || pointType == TipoPunto.Inicial)
				{
					if (statistic != StatisticFields.Count)
					{
						try
						{
							// Pairs are "key:label" split by '|', so "0:Off|1:On" gives 0 to Off
							// and 1 to On. A bad key, a missing colon or a duplicate key discards
							// the whole map.
							string[] pairs = signal.ExtendedConfig.Split('|');
							dFormat = new Dictionary<int, string>(pairs.Length);
							for (int i = 0; i < pairs.Length; i++)
							{
								string[] sPair = pairs[i].Split(':');
								int iKey = Convert.ToInt32(sPair[0]);
								string sValue = sPair[1];
								dFormat.Add(iKey, sValue);
							}
						}
						catch (Exception)
						{
							dFormat = null;
						}
					}
				}
			}
			return dFormat;
		}

		public static async Task<DateTime> ObtenerFechaAsync(double x)
		{ 
			// Timestamp is milliseconds past epoch
			DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// For example, x = 86400000 gives 1970-01-02 00:00 UTC before local conversion.
			return await DatesHelper.ConvertToLocalTimeAsync(dateTime.AddMilliseconds(x));
		}
    }
}

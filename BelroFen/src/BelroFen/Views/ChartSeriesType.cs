/*
 * Names the three series styles a chart can be drawn with: a fast line, a filled range area or a
 * stepped line.
 */
using BelroFen.Models;
using BelroFen.Resources;
using BelroFen.Services;
using BelroFen.Services.Rest;
using Newtonsoft.Json;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Humanizer;
using Plugin.Connectivity;
using Syncfusion.SfCalendar.XForms;
using SellaNor.Enums;
using SellaNor.WebAPI.Basic.DTOs.Graphs;
using Newtonsoft.Json.Serialization;

namespace BelroFen.Views
{
    #region enums
    /// <summary>
    /// Without explicit values, the members number 0, 1 and 2 in order, so reordering them changes
    /// any stored number.
    /// </summary>
    public enum ChartSeriesType
    {
        FastLine,
        RangeArea,
        StepLine
    }
    #endregion
}

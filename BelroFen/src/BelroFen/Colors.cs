/*
 * Holds one shared palette of five colors for Syncfusion charts; the field is public, static and
 * assignable, so replacing it affects every later reader.
 */
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;

namespace BelroFen
{
    public static class StylesSellaNor
    {
        public static class Colors
        {
            #region Colors Graph
            public static ChartColorCollection colorModel = new ChartColorCollection() { Color.FromHex("#7cb5ec"), Color.FromHex("#90ed7d"), Color.FromHex("#f7a35c"), Color.FromHex("#8085e9"), Color.FromHex("#f15c80")};                
            #endregion
        }


    }
}

/*
 * Swaps in a TableView renderer whose list is driven by CustomTableViewModelRenderer, which passes
 * its arguments unchanged to the base model renderer.
 */
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Context = Android.Content.Context;


[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TableView), typeof(BelroFen.Droid.Renderers.CustomTableViewRenderer))]

namespace BelroFen.Droid.Renderers
{
    public class CustomTableViewRenderer : TableViewRenderer
    {
        protected override TableViewModelRenderer GetModelRenderer(Android.Widget.ListView listView, TableView view)
        {
            // Context here is the renderer's own Context property.
            return new CustomTableViewModelRenderer(Context, listView, view);
        }
    }

    public class CustomTableViewModelRenderer : TableViewModelRenderer
    {
        public CustomTableViewModelRenderer(Context Context, Android.Widget.ListView ListView, TableView View) : base(Context, ListView, View)
        {


        }



    }

}

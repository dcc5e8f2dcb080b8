/*
 * Subclasses WebView without adding any behavior; its constructor only calls the base.
 */
using Xamarin.Forms;

namespace BelroFen.Controls
{
	public class BaseUrlWebView : WebView
	{
		public BaseUrlWebView() : base()
		{
		}
	}
}

/*
 * Attaches a tap gesture to a view that runs the given action after tapCount taps; each call adds
 * another recognizer.
 */
using System;
using Xamarin.Forms;

namespace BelroFen.Helpers
{
	public static class EventExtensions
	{
		public static void AttachTapHandler(this Xamarin.Forms.View view, int tapCount, Action<Object, EventArgs> action)
		{
			var tapGestureRecognizer = new TapGestureRecognizer ();
			tapGestureRecognizer.Tapped += (sender, e) => {
				action (sender, e);
			};
			tapGestureRecognizer.NumberOfTapsRequired = tapCount;
			view.GestureRecognizers.Add(tapGestureRecognizer);
		}
	}
}

/*
 * Paints Gradient_Stack backgrounds on Android with a top-to-bottom linear gradient between two
 * colours captured when the element is first attached.
 */
using Android.Content;
using Android.Graphics;
using BelroFen.Controls;
using BelroFen.Platform;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BelroFen.Controls.Gradient_Stack), typeof(BelroFen.Droid.Renderers.Gradient_Stack_Renderer))]

namespace BelroFen.Droid.Renderers
{
	public class Gradient_Stack_Renderer : VisualElementRenderer<StackLayout>
	{
		private Xamarin.Forms.Color StartColor { get; set; }
		private Xamarin.Forms.Color EndColor { get; set; }

		protected override void DispatchDraw(Canvas canvas)
		{

			// Vertical gradient from the top to the bottom of the view.
			LinearGradient _gradient = new LinearGradient((float)0, (float)0, (float)0, (float)Height, StartColor.ToAndroid(), EndColor.ToAndroid(), Android.Graphics.Shader.TileMode.Clamp);

			Paint p = new Paint { Dither = true };
			p.SetShader(_gradient);

			// The gradient fills the whole canvas before base.DispatchDraw draws the children, so
			// child views render on top of it.
			canvas.DrawPaint(p);

			base.DispatchDraw(canvas);
		}

		protected override void OnElementChanged(ElementChangedEventArgs<StackLayout> e)
		{
			base.OnElementChanged(e);

			// Colours are read only on the first attachment; when the element is swapped
			// (OldElement set) or detached, the previously captured colours stay in use.
			if (e.OldElement != null || this.Element == null)
			{
				return;
			}

			try
			{
				var stack = e.NewElement as Gradient_Stack;
				StartColor = stack.StartColor;
				EndColor = stack.EndColor;
			}
			catch (Exception ex)
			{
				Droid.Platform.AndroidFeatures.WriteLogExceptionStatic(ex, CustomLogPriority.Error);
			}
		}


	}
}

/*
 * Displays a placeholder page: a vertically centred stack, with padding and spacing of 20, that
 * holds one empty centred label and has no other behaviour.
 */
using SMFramework.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelroFen.ViewModels;



namespace BelroFen.Views
{
	public class InitPageView : BaseContentPage
	{
		public InitPageView()
		{
           
            Content = new StackLayout() { Padding = 20, Spacing = 20, VerticalOptions = LayoutOptions.Center, Children =
                {
                    new Label() { HorizontalTextAlignment = TextAlignment.Center, Text = "" },
                }
            };

            
		}
	}
}

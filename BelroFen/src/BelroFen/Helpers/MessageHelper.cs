/*
 * Shows user dialogs through Acr.UserDialogs: timed toasts with an error, success or information
 * icon, a confirmation dialog and a text prompt.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Splat;

namespace BelroFen.Helpers
{
	public class MessageHelper
	{

		public static void ShowErrorMessage(string message, int timeoutMilis = 2000)
		{
			// Waits on .Result until the embedded icon has loaded; the timeout is in milliseconds
			// and defaults to 2000.
			UserDialogs.Instance.ShowImage(BitmapLoader.Current.LoadFromResource("icon_error.png", null, null).Result, message, timeoutMilis);
		}

		public static void ShowSuccessMessage(string message, int timeoutMilis = 2000)
		{
			UserDialogs.Instance.ShowImage(BitmapLoader.Current.LoadFromResource("icon_success.png", null, null).Result, message, timeoutMilis);
		}

		public static void ShowInformationMessage (string message, int timeoutMilis = 2000)
		{
			UserDialogs.Instance.ShowImage (BitmapLoader.Current.LoadFromResource ("icon_information.png", null, null).Result, message, timeoutMilis);
		}

		public async static Task<bool> ShowConfirmMessageAsync(string title, string message)
		{
            // Resolves to true when the user confirms and false otherwise.
            return await UserDialogs.Instance.ConfirmAsync(message, title, null, null);
		}

		public async static Task<PromptResult> ShowPromtMessageAsync(string title, string message, InputType inputType = InputType.Default, string defaultValue = "")
		{
			PromptConfig promtConfig = new PromptConfig {
				InputType = inputType,
				Message = message,
				Title = title,
				Text = defaultValue ?? ""
			};
			return await UserDialogs.Instance.PromptAsync (promtConfig);
		}
	}
}

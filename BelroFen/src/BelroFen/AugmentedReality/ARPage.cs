/*
 * Page with no content set, titled from worldId with underscores turned into spaces.
 */
using Xamarin.Forms;

namespace BelroFen.AugmentedReality
{
	public class ARPage: ContentPage
	{
		public string worldId;

		public ARPage ()
		{
			worldId = "Realidad aumentada";
			Title = worldId.Replace ("_", " ");
		}
	}
}

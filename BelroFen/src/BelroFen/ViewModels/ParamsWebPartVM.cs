using Xamarin.Forms;
using SMFramework.ViewModels;
using BelroFen.Resources;

namespace BelroFen.ViewModels
{
    /// <summary>
    /// Has no members of its own; it only provides the base view model for its page.
    /// </summary>
    public class ParamsWebPartVM : BaseViewModel
    {
    }
}

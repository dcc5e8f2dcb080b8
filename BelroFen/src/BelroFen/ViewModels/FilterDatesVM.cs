/*
 * Empty view model that adds nothing to its base class.
 */
namespace BelroFen.ViewModels
{
    public class FilterDatesVM : SMFramework.ViewModels.BaseViewModel
    {
        public FilterDatesVM()
        {
        }
    }
}

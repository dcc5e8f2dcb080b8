using SMFramework.Interfaces;
using Xamarin.Forms;

namespace SMFramework.Droid
{
    /// <summary>
    /// The Android side of the framework; called once Forms is set up.
    /// </summary>
    public static class SMF
    {
        public static void Init()
        {
            DependencyService.Register<IPicture, Picture>();
        }
    }
}

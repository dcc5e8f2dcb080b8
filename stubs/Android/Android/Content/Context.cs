// Stand-in for Android.Content.Context.
namespace Android.Content
{
    public partial class Context
    {
    }
}

// Stand-in for Android.OS.Bundle.
namespace Android.OS
{
    public sealed partial class Bundle
    {
    }
}

// Stand-in for XLabs.Platform.Device.IDevice / IDisplay and XLabs.Enums.Orientation (XLabs.Platform
// 2.x), as the app reads them; the Android part (AndroidDevice) implements them.
namespace XLabs.Enums
{
    public enum Orientation
    {
        None,
        Portrait,
        Landscape
    }
}

namespace XLabs.Platform.Device
{
    public interface IDisplay
    {
        /// <summary>In pixels.</summary>
        int Height { get; }

        /// <summary>In pixels.</summary>
        int Width { get; }

        /// <summary>Pixels per device-independent unit.</summary>
        double Scale { get; }
    }

    public interface IDevice
    {
        IDisplay Display { get; }

        XLabs.Enums.Orientation Orientation { get; }
    }
}

// Stand-in for Microsoft.WindowsCE.Forms (the device's forms library): the screen orientation.
namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// Screen rotation.
    /// </summary>
    internal enum ScreenOrientation
    {
        Angle0 = 0,
        Angle90 = 1,
        Angle180 = 2,
        Angle270 = 3,
    }

    /// <summary>
    /// Device settings.
    /// </summary>
    internal static class SystemSettings
    {
        /// <summary>
        /// This machine's screen is not rotated.
        /// </summary>
        public static ScreenOrientation ScreenOrientation
        {
            get { return ScreenOrientation.Angle0; }
        }
    }
}

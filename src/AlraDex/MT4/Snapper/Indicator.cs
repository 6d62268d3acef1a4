using System;

namespace AlraDex.MT4.Snapper
{
    /// <summary>
    /// The calls that the terminal's indicator makes into this library, each for one chart frame.
    /// </summary>
    public static class Indicator
    {
        public static void Init(IntPtr hostFrameHandle, string symbolName, int periodMinutes, string screenshotsFilesPath, int corner)
        {
            Global.AddIndicatorInstance(hostFrameHandle, new IndicatorInstance(hostFrameHandle, symbolName, periodMinutes, screenshotsFilesPath, corner));
        }

        public static void TakeScreenshot(IntPtr hostFrameHandle)
        {
            Global.GetIndicatorInstance(hostFrameHandle)?.TakeScreenshot();
        }

        public static void DeInit(IntPtr hostFrameHandle)
        {
            Global.RemoveIndicatorInstance(hostFrameHandle);
        }
    }
}

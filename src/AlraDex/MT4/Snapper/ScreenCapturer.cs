using System;
using System.Drawing;
using AlraDex.MT4.Common;

namespace AlraDex.MT4.Snapper
{
    public static class ScreenCapturer
    {
        /// <summary>
        /// Copies the window's area of the screen, so whatever shows over it is captured too.
        /// </summary>
        public static Bitmap Capture(IntPtr windowHandle)
        {
            RECT rect;
            WindowsApiService.GetWindowRect(windowHandle, out rect);
            var bmp = new Bitmap(rect.Width, rect.Height);
            using (var graphics = Graphics.FromImage(bmp))
            {
                graphics.CopyFromScreen(rect.Left, rect.Top, 0, 0, new Size(rect.Width, rect.Height));
            }
            return bmp;
        }
    }
}

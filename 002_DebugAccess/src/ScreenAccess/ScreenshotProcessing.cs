/*
 * Captures the primary screen into a 32-bit top-down device-independent bitmap and returns its raw
 * pixel bytes. The constructor fills a BITMAPINFO from the screen bounds, and CaptureScreen reuses
 * that header on each call. If the screen size changes, InitializeScreenSize has to run again
 * before capturing, or the copy uses stale dimensions. DisplayProperties supplies the bounds and
 * the current orientation as a number.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace ScreenAccess
{
	/// <summary>
	/// Class to capture the current Pocket PC Screen as a 32 bit per pixel byte array
	/// </summary>
    public class ScreenCapturer
    {
        private const int SRCCOPY = 0x00CC0020;
        private BITMAPINFO BitmapInfo;
        private Rectangle _ScreenSize;
        public Rectangle ScreenSize {
            get{return _ScreenSize;}
            set{_ScreenSize = value;}
        }

        public ScreenCapturer() {
            InitializeScreenSize();
        }
        /// <summary>
        /// Initializes the Dimensions of the Screen
        /// </summary>
        public void InitializeScreenSize() {
            ScreenSize = DisplayProperties.PrimaryScreenBounds();
            BitmapInfo = new BITMAPINFO();
            BitmapInfo.bmiHeader = new BITMAPINFOHEADER();
            BitmapInfo.bmiColors = new RGBQUAD();
            BitmapInfo.bmiHeader.biPlanes= 1;
            BitmapInfo.bmiHeader.biSize = 0;
            BitmapInfo.bmiHeader.biBitCount = 32;
            BitmapInfo.bmiHeader.biCompression = 0;
            // A negative height makes the bitmap top-down, so the first bytes of the array hold
            // the top row of the screen.
            BitmapInfo.bmiHeader.biHeight = -ScreenSize.Height;
            BitmapInfo.bmiHeader.biWidth = ScreenSize.Width;
            // Four bytes per pixel and no row padding at 32 bits: a 240 by 320 screen gives
            // 240*320*32/8 = 307200 bytes.
            BitmapInfo.bmiHeader.biSizeImage =(uint) ((ScreenSize.Width * ScreenSize.Height) * BitmapInfo.bmiHeader.biBitCount)/8;
            BitmapInfo.bmiHeader.biXPelsPerMeter = 2834;
            BitmapInfo.bmiHeader.biYPelsPerMeter = 2834;
            BitmapInfo.bmiHeader.biClrUsed = 0;
            BitmapInfo.bmiHeader.biClrImportant = 0;
            BitmapInfo.bmiColors.rgbRed = 0;
            BitmapInfo.bmiColors.rgbGreen = 0;
            BitmapInfo.bmiColors.rgbBlue = 0;
            BitmapInfo.bmiColors.rgbReserved = 0;
            // biSize is set last, to the marshalled size of the header struct.
            BitmapInfo.bmiHeader.biSize = (uint)Marshal.SizeOf(BitmapInfo.bmiHeader);
        }
        /// <summary>
        /// Captures the current device screen and returns the 32 bit per pixel byte array
        /// </summary>
        public byte[] CaptureScreen() {
            byte[] Pixels = null;
            IntPtr hdc = NativeMethods.GetDC(System.IntPtr.Zero);
            IntPtr hmemDC = NativeMethods.CreateCompatibleDC(hdc);
            IntPtr pixPtr;
            // pixPtr receives the address of the section's pixel memory, which Marshal.Copy reads
            // after the blit.
            IntPtr hBmp = NativeMethods.CreateDIBSection(System.IntPtr.Zero, ref BitmapInfo, 0, out pixPtr, System.IntPtr.Zero, 0);
            NativeMethods.SelectObject(hmemDC, hBmp);

            // Copies the whole screen from the display context into the bitmap selected into the
            // memory context.
            NativeMethods.BitBlt(hmemDC, 0, 0, ScreenSize.Width, ScreenSize.Height, hdc, 0, 0, SRCCOPY);

            try
                {
                Pixels =new byte[BitmapInfo.bmiHeader.biSizeImage];
                Marshal.Copy(pixPtr, Pixels, 0, (int)BitmapInfo.bmiHeader.biSizeImage);
                }
            catch {
                Pixels = null;
                Pixels = new byte[0];
                }


            // The memory context is deleted before the bitmap, so hBmp is no longer selected into
            // a context when DeleteObject runs.
            NativeMethods.DeleteDC(hmemDC);//never need these bitmaps after processing, so delete them
            NativeMethods.ReleaseDC(IntPtr.Zero, hdc);//release the display device context
            NativeMethods.DeleteObject(hBmp);
            return Pixels;
        }

    }


    public static class DisplayProperties {

        /// <summary>
        /// Returns the dimensions of the Screen 
        /// </summary>
        public static Rectangle PrimaryScreenBounds() {
            return Screen.PrimaryScreen.Bounds;
        }

        public static ushort GetScreenOrientation() {
            // Converts the orientation enum to its numeric value.
            return (ushort)SystemSettings.ScreenOrientation;
        }


    }

}

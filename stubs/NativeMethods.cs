// Stand-in for the device's system calls (Windows CE coredll, aygshell and GDI), shared by
// EvneRio.exe and RPMServices.exe: each call does its plain work on this machine.
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Device system calls.
/// </summary>
internal static class NativeMethods
{
    private const int SW_MINIMIZE = 6;
    private const int ERROR_ALREADY_EXISTS = 183;
    private static readonly IntPtr ScreenDC = new IntPtr(1);

    // DIB sections by handle (the handle is the pixel memory) and the bitmap selected into each DC.
    private static Hashtable dibSizes_ = new Hashtable();
    private static Hashtable selected_ = new Hashtable();
    private static int nextHandle_ = 16;

    [DllImport("MonoPosixHelper", EntryPoint = "Mono_Posix_Stdlib_SetLastError", SetLastError = true)]
    private static extern void SetLastError(int error);

    #region coredll / aygshell

    /// <summary>
    /// Shows the window behind the handle; SW_MINIMIZE minimizes its form.
    /// </summary>
    public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
    {
        Form form = Control.FromHandle(hWnd) as Form;
        if (form != null && nCmdShow == SW_MINIMIZE)
        {
            form.WindowState = FormWindowState.Minimized;
        }
        return form != null;
    }

    /// <summary>
    /// Writes a Windows CE shortcut ("length#target") and creates its folder.
    /// </summary>
    public static bool SHCreateShortcut(string shortcut, string target)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(shortcut.Replace('\\', Path.DirectorySeparatorChar)));
        File.WriteAllText(shortcut, target.Length + "#" + target);
        return true;
    }

    public static IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name)
    {
        return new IntPtr(nextHandle_++);
    }

    public static bool EventModify(IntPtr handle, int action)
    {
        return true;
    }

    public static bool CloseHandle(IntPtr handle)
    {
        return true;
    }

    /// <summary>
    /// A named mutex held across processes for the life of the process: a lock file in the temp
    /// folder holds the owner's process id. A second process gets a handle and ERROR_ALREADY_EXISTS.
    /// </summary>
    public static IntPtr CreateMutex(IntPtr mutexAttributes, bool initialOwner, string name)
    {
        string lockFile = Path.Combine(Path.GetTempPath(), name + ".lock");
        int error = 0;
        try
        {
            Process owner = Process.GetProcessById(int.Parse(File.ReadAllText(lockFile)));
            if (!owner.HasExited && owner.Id != Process.GetCurrentProcess().Id)
            {
                error = ERROR_ALREADY_EXISTS;
            }
        }
        catch
        {
            // No lock file, or its owner is gone.
        }
        if (error == 0)
        {
            File.WriteAllText(lockFile, Process.GetCurrentProcess().Id.ToString());
        }
        SetLastError(error);
        return new IntPtr(nextHandle_++);
    }

    #endregion

    #region GDI

    public static IntPtr GetDC(IntPtr hWnd)
    {
        return ScreenDC;
    }

    public static IntPtr CreateCompatibleDC(IntPtr hdc)
    {
        return new IntPtr(nextHandle_++);
    }

    /// <summary>
    /// Gives memory of biSizeImage bytes for a 32-bit top-down DIB.
    /// </summary>
    public static IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO bitmapInfo, uint usage, out IntPtr bits, IntPtr section, uint offset)
    {
        bits = Marshal.AllocHGlobal((int)bitmapInfo.bmiHeader.biSizeImage);
        dibSizes_[bits] = new Size(bitmapInfo.bmiHeader.biWidth, Math.Abs(bitmapInfo.bmiHeader.biHeight));
        return bits;
    }

    public static IntPtr SelectObject(IntPtr hdc, IntPtr hObject)
    {
        selected_[hdc] = hObject;
        return IntPtr.Zero;
    }

    /// <summary>
    /// Copies the X display into the DIB selected into the destination DC, as 32-bit top-down rows.
    /// </summary>
    public static bool BitBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, int rop)
    {
        object dib = selected_[hdcDest];
        if (hdcSrc != ScreenDC || dib == null)
        {
            return false;
        }
        Size size = (Size)dibSizes_[dib];
        using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(xSrc, ySrc, 0, 0, new Size(width, height));
            }
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            byte[] row = new byte[width * 4];
            for (int line = 0; line < height && y + line < size.Height; line++)
            {
                Marshal.Copy(data.Scan0 + line * data.Stride, row, 0, row.Length);
                Marshal.Copy(row, 0, (IntPtr)dib + ((y + line) * size.Width + x) * 4, Math.Min(width, size.Width - x) * 4);
            }
            bitmap.UnlockBits(data);
        }
        return true;
    }

    public static bool DeleteObject(IntPtr hObject)
    {
        if (dibSizes_.Contains(hObject))
        {
            dibSizes_.Remove(hObject);
            Marshal.FreeHGlobal(hObject);
        }
        return true;
    }

    public static bool DeleteDC(IntPtr hdc)
    {
        selected_.Remove(hdc);
        return true;
    }

    public static int ReleaseDC(IntPtr hWnd, IntPtr hdc)
    {
        return 1;
    }

    #endregion
}

/// <summary>
/// Win32 BITMAPINFOHEADER.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct BITMAPINFOHEADER
{
    public uint biSize;
    public int biWidth;
    public int biHeight;
    public ushort biPlanes;
    public ushort biBitCount;
    public uint biCompression;
    public uint biSizeImage;
    public int biXPelsPerMeter;
    public int biYPelsPerMeter;
    public uint biClrUsed;
    public uint biClrImportant;
}

/// <summary>
/// Win32 RGBQUAD.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct RGBQUAD
{
    public byte rgbBlue;
    public byte rgbGreen;
    public byte rgbRed;
    public byte rgbReserved;
}

/// <summary>
/// Win32 BITMAPINFO with one color entry.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct BITMAPINFO
{
    public BITMAPINFOHEADER bmiHeader;
    public RGBQUAD bmiColors;
}

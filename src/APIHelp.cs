/*
 * Declares the Win32 structures, constants and user32/gdi32 entry points that the layered windows
 * use to show a 32bpp ARGB bitmap with per-pixel alpha. A window first sets WS_EX_LAYERED in its
 * CreateParams. Its SelectBitmap then takes a screen DC and creates a compatible memory DC,
 * selects an HBITMAP of the bitmap into it and calls UpdateLayeredWindow with a BLENDFUNCTION.
 * Afterwards it restores the old bitmap and frees each handle.
 */
using System;
using System.Runtime.InteropServices;

namespace DiggUpdate
{
	/// <summary>
	/// Win32 calls for the layered windows of mode 1 (Windows 2000/XP only). SelectBitmap in each
	/// window pushes its bitmap through UpdateLayeredWindow.
	/// </summary>
	public class APIHelp
	{
		public const byte AC_SRC_OVER = 0x00;
		public const byte AC_SRC_ALPHA = 0x01;
		public const int ULW_ALPHA = 0x00000002;
		public const int WS_EX_LAYERED = 0x00080000;

		/// <summary>
		/// Sequential layout keeps cx then cy as two ints, the order the native SIZE expects when
		/// passed by ref.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Size
		{
			public int cx;
			public int cy;

			public Size(int x, int y)
			{
				cx = x;
				cy = y;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct Point
		{
			public int x;
			public int y;

			public Point(int x, int y)
			{
				this.x = x;
				this.y = y;
			}
		}

		/// <summary>
		/// Pack=1 keeps the four bytes adjacent in this exact order, which is how the native
		/// BLENDFUNCTION is laid out.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		public struct BLENDFUNCTION
		{
			public byte BlendOp;
			public byte BlendFlags;
			public byte SourceConstantAlpha;
			public byte AlphaFormat;
		}

		/// <summary>
		/// SetLastError lets a caller read the error through Marshal.GetLastWin32Error when this
		/// returns false.
		/// </summary>
		[DllImport("user32.dll", ExactSpelling=true, SetLastError=true)]
		public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref Size psize, IntPtr hdcSrc, ref Point pprSrc, int crKey, ref BLENDFUNCTION pblend, int dwFlags);

		[DllImport("user32.dll", ExactSpelling=true, SetLastError=true)]
		public static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll", ExactSpelling=true)]
		public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("gdi32.dll", ExactSpelling=true, SetLastError=true)]
		public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

		[DllImport("gdi32.dll", ExactSpelling=true, SetLastError=true)]
		public static extern bool DeleteDC(IntPtr hdc);

		[DllImport("gdi32.dll", ExactSpelling=true)]
		public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

		[DllImport("gdi32.dll", ExactSpelling=true, SetLastError=true)]
		public static extern bool DeleteObject(IntPtr hObject);
	}

	/// <summary>
	/// Window messages handled in WndProc.
	/// </summary>
	public class Msg
	{
		public const int NCHITTEST = 0x0084;
	}

	/// <summary>
	/// Hit-test results answered to NCHITTEST.
	/// </summary>
	public class Constants
	{
		public const int HT_CAPTION = 0x0002;
	}
}

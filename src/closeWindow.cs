using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DiggUpdate
{
	/// <summary>
	/// The last slim bar. It looks like a story bar with "Close all" for a title, slides in after
	/// the stories and closes every bar of the array when clicked.
	/// </summary>
	public class closeWindow : System.Windows.Forms.Form 
	{
		private Bitmap mainWindowBitmap;
		private int winpos;
		private int windelay;
		private int winh;
		private int pospos = 0;
		private int windowMode;
		private int deltax = 0, deltay = 0;
		private slimWindow [] sWin;
		private duConfiguration progConf;
		public System.Windows.Forms.Timer timer1;
		public System.Windows.Forms.Timer timer2;
		private System.ComponentModel.IContainer components;

		[DllImport("user32.dll")]
		static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		[DllImport("user32.dll")]
		protected static extern bool SetWindowPos(
			IntPtr hWnd,
			Int32 hWndInsertAfter,
			Int32 X,
			Int32 Y,
			Int32 cx,
			Int32 cy,
			UInt32 uFlags);

		public closeWindow(int wmode, int hy, int delay, ref slimWindow [] swins, duConfiguration confa)
		{
			InitializeComponent();
			windowMode = wmode;
			// Mode 0 uses the background without shadow, moved as in slimWindow.
			if (wmode == 0)
			{
				deltax = -28;
				deltay = -15;
				mainWindowBitmap = (Bitmap)Image.FromFile("images/slimWindowns.png");
			}
			else
				mainWindowBitmap = (Bitmap)Image.FromFile("images/slimWindow.png");

			Graphics gr = System.Drawing.Graphics.FromImage(mainWindowBitmap);
			Font ff = new Font("Arial", 15);
			SolidBrush bk = new SolidBrush(Color.FromArgb(255, 0,0,0));
			gr.DrawString("Close all", ff, bk, 118 + deltax, 21 + deltay);
			bk.Dispose();
			ff.Dispose();
			gr.Dispose();

			sWin = swins;
			windelay = delay;
			winh = hy;
			progConf = confa;
			// Starts past the right edge of the primary screen, like the story bars.
			winpos = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width + 20;
			if (wmode == 0)
			{
				this.TopMost = true;
				this.Location = new Point(100, 300);
				this.Show();
				this.BackgroundImage = mainWindowBitmap;
				this.Refresh();
			}
			else
			{
				this.ShowInTaskbar = false;
				this.Size = mainWindowBitmap.Size;
				this.Location = new Point(0, -100);
				SelectBitmap(mainWindowBitmap, 255);
				// Shown without activation, topmost and off-screen until timer1 moves it in.
				ShowWindow(this.Handle, 4);
				SetWindowPos(this.Handle, -1, 0, -200, this.Width, this.Height, 0x10);
			}

			timer1.Start();
		}

		/// <summary>
		/// Selects a bitmap into the screen
		/// </summary>
		/// <param name="inAlpha">Alpha value 0-255</param>
		/// <param name="bitmap"></param>
		public void SelectBitmap(Bitmap bitmap, int inAlpha)
		{
			if (bitmap.PixelFormat != PixelFormat.Format32bppArgb)
			{
				throw new System.ApplicationException("The bitmap must be 32bpp with alpha-channel.");
			}

			IntPtr screenDc = APIHelp.GetDC(IntPtr.Zero);
			IntPtr memDc = APIHelp.CreateCompatibleDC(screenDc);
			IntPtr hBitmap = IntPtr.Zero;
			IntPtr oldBitmap = IntPtr.Zero;

			try
			{
				hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
				oldBitmap = APIHelp.SelectObject(memDc, hBitmap);

				APIHelp.Size size = new APIHelp.Size(bitmap.Width, bitmap.Height);
				APIHelp.Point pointSource = new APIHelp.Point(0, 0);
				APIHelp.Point topPos = new APIHelp.Point(this.Left, this.Top);
				APIHelp.BLENDFUNCTION blend = new APIHelp.BLENDFUNCTION();
				blend.BlendOp = APIHelp.AC_SRC_OVER;
				blend.BlendFlags = 0;
				blend.SourceConstantAlpha = (byte)inAlpha;
				blend.AlphaFormat = APIHelp.AC_SRC_ALPHA;

				APIHelp.UpdateLayeredWindow(Handle, screenDc, ref topPos, ref size, memDc, ref pointSource, 0, ref blend, APIHelp.ULW_ALPHA);
			}
			finally
			{
				APIHelp.ReleaseDC(IntPtr.Zero, screenDc);
				if (hBitmap != IntPtr.Zero)
				{
					APIHelp.SelectObject(memDc, oldBitmap);
					APIHelp.DeleteObject(hBitmap);
				}
				APIHelp.DeleteDC(memDc);
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				if (windowMode == 1)
					cp.ExStyle |= APIHelp.WS_EX_LAYERED;
				return cp;
			}
		}

		#region Designer generated code
		private int winalpha = 255;
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.timer2 = new System.Windows.Forms.Timer(this.components);
			// 
			// timer1
			// 
			this.timer1.Interval = 10;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// timer2
			// 
			this.timer2.Interval = 10;
			this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
			// 
			// closeWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(545, 29);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "closeWindow";
			this.ShowInTaskbar = false;
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.closeWindow_MouseDown);

		}
		#endregion

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			pospos++;
			// The same slide as a story bar: windelay ticks of wait, then 6 pixels a tick.
			if (pospos > windelay)
			{
				this.Location = new System.Drawing.Point(winpos, winh);
				winpos = winpos - 6;
			}
			if (pospos > 400 || winpos < (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - 580))
			{
				timer1.Stop();
				if (progConf.duFadeSlimWindows == true)
				{
					timer2.Start();
				}
			}
		}

		private void closeWindow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Bars closed one by one, or faded out, are already disposed and are passed over.
			for (int i = 0; i < sWin.Length; i++)
			{
				if (sWin[i] != null && !sWin[i].IsDisposed)
				{
					sWin[i].timer1.Stop();
					sWin[i].timer2.Stop();
					sWin[i].Hide();
					sWin[i].Dispose();
				}
			}
			timer1.Stop();
			timer2.Stop();
			this.Hide();
			this.Dispose();
		}

		int timer2pos = 0;
		private void timer2_Tick(object sender, System.EventArgs e)
		{
			timer2pos++;
			// Waits duFadeSpeed*100 ticks, then fades by 8 a tick, as the story bars do.
			if (timer2pos > (int)(progConf.duFadeSpeed * 100))
			{
				winalpha = winalpha - 8;
				if (winalpha <= 0)
				{
					timer2.Stop();
					this.Hide();
					this.Dispose();
					return;
				}
				if (windowMode == 0)
					return;
				SelectBitmap(mainWindowBitmap, winalpha);
			}
		}
	}
}

/*
 * Shows one story as a borderless, always-on-top bar that slides in from the right edge of the
 * primary screen. It can fade out afterwards, and it reacts to hover and clicks. Each frame is
 * built by copying a clean background bitmap and drawing the icon, title, count, nick thumbnail
 * and close highlight onto it. Mode 0 shows the frame as an ordinary BackgroundImage. Mode 1
 * pushes it to a layered window through UpdateLayeredWindow. The constructor draws the first frame
 * and starts timer1, which slides the bar and then may start timer2 to fade it and dispose the
 * form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

namespace DiggUpdate
{
	public class slimWindow : System.Windows.Forms.Form 
	{
		/// <summary>
		/// Untouched background; every redraw clones it, so earlier highlights never accumulate.
		/// </summary>
		private Bitmap mainWindowBitmapBackup;
		private Bitmap mainWindowBitmap;
		private Bitmap duggNormal;
		private Bitmap duggByFriend;
		private Bitmap winClose;
		/// <summary>
		/// Next x position for the slide, starting 20 pixels past the right screen edge and falling
		/// 6 per move.
		/// </summary>
		private int winpos;
		private int windelay;
		private int winh;
        private int pospos = 0;
		private rssElement rsel;
		private bool storyByFriend = false;
		/// <summary>
		/// 1 makes the window layered (see CreateParams); 0 uses a plain topmost form with a
		/// different background image.
		/// </summary>
		private int windowMode;
		/// <summary>
		/// Offsets every drawing coordinate and hit box in mode 0, e.g. the title is drawn at x =
		/// 118 - 28 = 90.
		/// </summary>
		private int deltax = 0, deltay = 0;
        private Bitmap bmNickImage = null;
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

		/// <summary>
		/// hy is the fixed y position of the bar, and delay is the number of timer1 ticks to wait
		/// before sliding starts.
		/// </summary>
		public slimWindow(int wmode, int hy, int delay, rssElement rsse, bool byfriend, Bitmap nickImg, duConfiguration confa)
		{
			InitializeComponent();
			windowMode = wmode;
			if (wmode == 0)
			{
				deltax = -28;
				deltay = -15;
			}

			if (wmode == 0)
				mainWindowBitmap = (Bitmap)Image.FromFile("images/slimWindowns.png");
			else
				mainWindowBitmap = (Bitmap)Image.FromFile("images/slimWindow.png");
			mainWindowBitmapBackup = (Bitmap)mainWindowBitmap.Clone();
            if (nickImg != null)
            {
                // The nick image is shrunk to 18x18 so it fits the bar next to the title.
                bmNickImage = (Bitmap)nickImg.GetThumbnailImage(18, 18, null, IntPtr.Zero);
            }

			duggNormal = (Bitmap)Image.FromFile("images/smallDiggIcon.png");
			duggByFriend = (Bitmap)Image.FromFile("images/smallDiggFriendIcon.png");
			winClose = (Bitmap)Image.FromFile("images/slimClose.png");

			windelay = delay;
			winh = hy;
			progConf = confa;
			int x = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
			winpos = x + 20;
			rsel = rsse;
			storyByFriend = byfriend;
			if (wmode == 0)
			{
				this.TopMost = true;
				this.Location = new Point(100, 300);
				this.drawStory(rsse.title, Convert.ToInt32(rsse.diggCount), byfriend, false, false);
				this.Show();
				this.BackgroundImage = mainWindowBitmap;
				this.Refresh();
			}
			else
			{
				this.ShowInTaskbar = false;
				this.Size = mainWindowBitmap.Size;
				// The layered window gets a fully transparent frame first, then the drawn story at
				// alpha 255. The window is parked above the screen, topmost and not activated
				// (SW_SHOWNOACTIVATE, HWND_TOPMOST, SWP_NOACTIVATE), until timer1 moves it.
				SelectBitmap(mainWindowBitmap, 0);
				this.Location = new Point(0, -100);
				this.drawStory(rsse.title, Convert.ToInt32(rsse.diggCount), byfriend, false, false);
				SelectBitmap(mainWindowBitmap, 255);
				ShowWindow(this.Handle, 4);
				SetWindowPos(this.Handle, -1, 0, -200, this.Width, this.Height, 0x10);
			}

			timer1.Start();
		}

		/// <summary>
		/// Copies bm pixel by pixel into the current frame at (px, py), forcing alpha to 255. bm
		/// must fit inside the frame there, or SetPixel throws.
		/// </summary>
		private void putBitmap(Bitmap bm, int px, int py)
		{
			for (int y = 0;y < bm.Size.Height; y++)
				for (int x = 0; x < bm.Size.Width;  x++)
				{
					Color c = bm.GetPixel(x, y);
					mainWindowBitmap.SetPixel(x + px, y + py, Color.FromArgb(255, c.R, c.G, c.B));
				}
		}

		public void drawStory(string title, int diggcount, bool byfriend, bool underlineTitle, bool closeHigh)
		{
			// Every redraw starts from a fresh clone of the untouched background, so an underline
			// or close highlight from the previous mouse move never stays on screen. The last frame
			// is let go; callers show the new one.
			mainWindowBitmap.Dispose();
			mainWindowBitmap = (Bitmap)mainWindowBitmapBackup.Clone();
			// Long titles are cut to 59 characters plus "...", 62 in all.
			if (title.Length > 59)
				title = title.Substring(0, 59) + "...";

			if (byfriend)
			{
				putBitmap(duggByFriend, 29 + deltax, 16 + deltay);
			}
			else
			{
				putBitmap(duggNormal, 29 + deltax, 16 + deltay);
			}
		
			Graphics gr = System.Drawing.Graphics.FromImage(mainWindowBitmap);
			Font ff, e1;
			if(underlineTitle)
				ff = new Font("Arial", 15, FontStyle.Underline);
			else
				ff = new Font("Arial", 15);
			e1 = new Font("Arial", 14, FontStyle.Bold);
			SolidBrush drawBrush2 = new SolidBrush(Color.FromArgb(255,0, 102, 204));
			SolidBrush bk = new SolidBrush(Color.FromArgb(255, 0,0,0));
			// The digg count is centred horizontally in this 56x29 box.
			RectangleF rd = new RectangleF(33 + deltax, 23 + deltay, 56, 29);
			StringFormat str = new StringFormat();
			str.Alignment = StringAlignment.Center;
			gr.DrawString(title, ff, bk, 118 + deltax, 21 + deltay);
			gr.DrawString("+" + diggcount.ToString(), e1, bk, rd, str);
            if (bmNickImage != null)
            {
                putBitmap(bmNickImage, 97 + deltax, 21 + deltay);
            }
			if (closeHigh)
			{
				putBitmap(winClose, 552 + deltax, 21 + deltay);
			}
			drawBrush2.Dispose();
			bk.Dispose();
			gr.Dispose();
			ff.Dispose();
			e1.Dispose();
			str.Dispose();
		}

		/// <summary>
		/// Selects a bitmap into the screen
		/// </summary>
		/// <param name="inAlpha">Alpha value 0-255</param>
		/// <param name="bitmap"></param>
		public void SelectBitmap(Bitmap bitmap, int inAlpha)
		{
			// UpdateLayeredWindow with AC_SRC_ALPHA blends per pixel, so the bitmap has to carry
			// an alpha channel.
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
				// inAlpha scales the whole window on top of per-pixel alpha. The fade passes 255,
				// 247, ... down to 7.
				blend.SourceConstantAlpha = (byte)inAlpha;
				blend.AlphaFormat = APIHelp.AC_SRC_ALPHA;

				APIHelp.UpdateLayeredWindow(Handle, screenDc, ref topPos, ref size, memDc, ref pointSource, 0, ref blend, APIHelp.ULW_ALPHA);
			}
			finally
			{
				// The original bitmap is selected back into memDc before hBitmap is deleted,
				// because GDI does not delete an object that is still selected into a DC.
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
				// UpdateLayeredWindow only works on windows created with WS_EX_LAYERED, so this
				// style is needed in mode 1.
				if (windowMode == 1)
					cp.ExStyle |= APIHelp.WS_EX_LAYERED; // Turn on the layered window.
				return cp;
			}
		}

		#region Designer generated code
		/// <summary>
		/// Current fade alpha. A value below 255 while timer2 runs marks an active fade, during
		/// which the mouse handlers do nothing.
		/// </summary>
		private int winalpha = 255;
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.timer2 = new System.Windows.Forms.Timer(this.components);
			// 
			// timer1
			// 
			this.timer1.Interval = 10;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick_1);
			// 
			// timer2
			// 
			this.timer2.Interval = 10;
			this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
			// 
			// slimWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(545, 29);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "slimWindow";
			this.ShowInTaskbar = false;
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.slimWindow_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.slimWindow_MouseMove_1);
			this.MouseLeave += new System.EventHandler(this.slimWindow_MouseLeave_1);

		}
		#endregion

		/// <summary>
		/// Each 10 ms tick counts up, and after windelay ticks moves the bar 6 pixels left.
		/// Example: on a 1920-wide screen, moves go 1940, 1934, ... until winpos drops below 1340,
		/// so the last position set is x = 1340. The slide also stops after 400 ticks regardless.
		/// </summary>
		private void timer1_Tick_1(object sender, System.EventArgs e)
		{
			pospos++;
			if (pospos > windelay)
			{
				this.Location = new System.Drawing.Point(winpos, winh);
				winpos = winpos - 6;
			}
			if (pospos > 400 || winpos < (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - 580))
			{
				timer1.Stop();
				// Without the fade setting, the bar stays on screen until its close button is
				// clicked.
				if (progConf.duFadeSlimWindows == true)
				{
					timer2.Start();
				}
			}
		}

		private void slimWindow_MouseLeave_1(object sender, System.EventArgs e)
		{
			// Hover redraws are skipped while the bar slides or fades.
			if ((timer1.Enabled == true) || (timer2.Enabled == true && winalpha < 255))
				return;
			this.drawStory(rsel.title, Convert.ToInt32(rsel.diggCount), storyByFriend, false, false);
			if (windowMode == 0)
			{
				this.BackgroundImage = mainWindowBitmap;
				this.Refresh();
			}
			else
				SelectBitmap(mainWindowBitmap, 255);
		}

		private void slimWindow_MouseMove_1(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if ((timer1.Enabled == true) || (timer2.Enabled == true && winalpha < 255))
				return;
			bool underlineTitle = false;
			bool closeHigh = false;
			
			// The title hot zone is x 118 to 534 and y 22 to 35, before the mode offsets. The
			// close button zone is x 552 to 567.
			if (e.X >= (118 + deltax) && e.X < (535 + deltax) && e.Y > (21 + deltay) && e.Y < (36 + deltay))
			{
				underlineTitle = true;
			}

			if (e.X >= (552 + deltax) && e.X < (568 + deltax) && e.Y > (21 + deltay) && e.Y < (36 + deltay))
				closeHigh = true;

			this.drawStory(rsel.title, Convert.ToInt32(rsel.diggCount), storyByFriend, underlineTitle, closeHigh);
			if (windowMode == 0)
			{
				this.BackgroundImage = mainWindowBitmap;
				this.Refresh();
			}
			else
				SelectBitmap(mainWindowBitmap, 255);
		}

		private void slimWindow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{

			// A title click opens the link only if it is an absolute http or https URI; any other
			// link is ignored, and the click is consumed either way.
			if (e.X >= (118 + deltax) && e.X < (535 + deltax) && e.Y > (21 + deltay) && e.Y < (36 + deltay))
			{
				Uri linkUri;
				if (Uri.TryCreate(rsel.link, UriKind.Absolute, out linkUri) &&
					(linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
					System.Diagnostics.Process.Start(linkUri.AbsoluteUri);
				return;
			}
			if (e.X >= (552 + deltax) && e.X < (568 + deltax) && e.Y > (21 + deltay) && e.Y < (36+deltay))
			{
				// Both timers are stopped first so no tick runs against the disposed form.
				timer1.Stop();
				timer2.Stop();
				this.Hide();
				this.Dispose();
				return;
			}

		}
		/// <summary>
		/// Counts timer2 ticks; alpha starts dropping only after duFadeSpeed * 100 ticks, e.g. 1.5
		/// gives 150 ticks.
		/// </summary>
		int timer2pos = 0;
		private void timer2_Tick(object sender, System.EventArgs e)
		{
			timer2pos++;
			int fspd = (int)(progConf.duFadeSpeed * 100);
			if (timer2pos > fspd)
			{
				// 255 minus 8 reaches -1 on the 32nd step, which hides and disposes the window.
				winalpha = winalpha - 8;
				if (winalpha <= 0)
				{
					timer2.Stop();
					this.Hide();
					this.Dispose();
					return;
				}
				// In mode 0 the opacity never changes; the countdown only decides when the bar
				// closes.
				if (windowMode == 0)
					return;
				SelectBitmap(mainWindowBitmap, winalpha);
			}
		}

	}
}

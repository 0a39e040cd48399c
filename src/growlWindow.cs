/*
 * Shows a borderless, topmost notification for one rssElement, drawing its shortened title, digg
 * count and description onto background art. Mode 0 shows the rendered bitmap as the form's
 * BackgroundImage. Mode 1 makes the form a layered window and pushes the bitmap with a changing
 * alpha through SelectBitmap. A 20 ms timer slides the window down from above the screen while
 * fading in, then waits about 100 ticks, then slides it right off the screen and disposes it.
 * Hovering during the wait holds it there and switches to the highlighted art.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;


namespace DiggUpdate
{
	/// <summary>
	/// Summary description for growlWindow.
	/// </summary>
	public class growlWindow : System.Windows.Forms.Form
	{
		/// <summary>
		/// True while the mouse is over the window; render then uses the highlighted art, and the
		/// tick handler holds the countdown.
		/// </summary>
		bool blocked = false;
        Bitmap mainWindowBitmap;

		/// <summary>
		/// Clean copy of the background, so each render starts from fresh art instead of drawing
		/// text over older text.
		/// </summary>
		Bitmap mainWindowBitmapBackup;

		Bitmap growlHigh;
        int windowMode;

        System.Windows.Forms.Timer timer1;

        /// <summary>
        /// 0 while sliding down and fading in, 1 for the wait and the slide out.
        /// </summary>
        int phase = 0;
		/// <summary>
		/// Ticks counted in phase 1; the slide out starts on the tick where it passes 100.
		/// </summary>
		int ph2counter = 0;

		System.ComponentModel.IContainer components;
		rssElement theRssel;

		/// <summary>
		/// Text offset into the art; the shadow images keep 14 and 10, and classic mode sets both
		/// to 0.
		/// </summary>
		int deltax = 14;
		int deltay = 10;
        

        public growlWindow(int winmode, rssElement rssel)
		{
			InitializeComponent();

            windowMode = winmode;
			theRssel = rssel;
			// Start fully transparent and 128 pixels above the top edge, so the first ticks bring
			// the window down into view.
			daalpha = 0;
			daypos = -128;

			if (windowMode == 0)
			{
				deltax = 0;
				deltay = 0;
				mainWindowBitmap = (Bitmap)Bitmap.FromFile("images/growl.png");
				growlHigh = (Bitmap)Bitmap.FromFile("images/growlHigh.png");
			}
			else
			{
				mainWindowBitmap= (Bitmap)Bitmap.FromFile("images/growlShadow.png");
				growlHigh = (Bitmap)Bitmap.FromFile("images/growlShadowHigh.png");
			}
			// Cloned after the choice of art, so render can restore whichever background this mode
			// uses.
			mainWindowBitmapBackup = (Bitmap)mainWindowBitmap.Clone();

            // The window stays 300 pixels left of the primary screen's right edge until the slide
            // out.
            daxpos = Screen.PrimaryScreen.Bounds.Width - 300;

            if (windowMode == 0)
            //classic mode
            {
                this.TopMost = true;
                this.ShowInTaskbar = false;

                this.Size = mainWindowBitmap.Size;

                render();
			
                this.BackgroundImage = mainWindowBitmap;

                this.Show();
                this.Location = new Point(daxpos, daypos);

            }
            else
            //alpha mode
            {
				this.TopMost = true;
				this.ShowInTaskbar = false;
			
                this.Size = mainWindowBitmap.Size;

				// Set before SelectBitmap, which places the layered window at the form's current
				// Left and Top.
				this.Location = new Point(daxpos, daypos);

				render();

                // Alpha 0 keeps the layered window invisible at first; each tick then pushes the
                // bitmap with the rising daalpha.
                SelectBitmap(mainWindowBitmap,0);
				
				this.Show();
			}

            timer1.Start();

        }

		void render()
        //Render the notification to mainWindowBitmap
		{

			// Replaces mainWindowBitmap with a fresh clone of the highlighted or plain art, then
			// draws the title at (42, 6) and the message in a 200 by 64 box at (42, 24), both
			// shifted by deltax and deltay.
			if (blocked)
			{
				mainWindowBitmap = (Bitmap)growlHigh.Clone();
			}
			else
			{
				mainWindowBitmap = (Bitmap)mainWindowBitmapBackup.Clone();
			}

			Graphics g1 = Graphics.FromImage(mainWindowBitmap);
			Font fnt = new Font("Arial", 14, FontStyle.Bold);
			Font fnt2 = new Font("Arial", 11, FontStyle.Regular);
			SolidBrush br = new SolidBrush(Color.FromArgb(255, 0, 0, 0));
            
			RectangleF descripRect = new RectangleF(42+deltax, 24+deltay, 200, 64);

			string title = theRssel.title;
			// Example: a 30-character title becomes its first 24 characters plus "...", 27 in all.
			if (title.Length>24)
			{
				title = title.Substring(0,24)+"...";
			}
			
			string message = theRssel.diggCount+" Diggs: "+theRssel.description;

			g1.DrawString(title,fnt,br,42+deltax,6+deltay);
			// The rectangle overload wraps the message inside descripRect and clips whatever does
			// not fit.
			g1.DrawString(message,fnt2,br,descripRect);
			g1.Dispose();
			fnt.Dispose(); fnt2.Dispose(); br.Dispose();

		}
		
		#region functii preluate de pe mdsn
		public void SelectBitmap(Bitmap bitmap,int inAlpha)
		{
			// UpdateLayeredWindow is called below with per-pixel alpha (AC_SRC_ALPHA), so other
			// formats are rejected before any GDI resource is taken.
			if (bitmap.PixelFormat != PixelFormat.Format32bppArgb)
				throw new ApplicationException("The bitmap must be 32bpp with alpha-channel.");

			// The ideia of this is very simple,
			// 1. Convert the bitmap into a 32bpp HBITMAP (GDI)
			// 2. Call UpdateLayeredWindow.

			// GDI Resources to clean up
			IntPtr screenDc = IntPtr.Zero;
			IntPtr memDc = IntPtr.Zero;
			IntPtr hBitmap = IntPtr.Zero;
			IntPtr oldBitmap = IntPtr.Zero;
			try 
			{
				// Get handle to the desktop DC
				screenDc = APIHelp.GetDC(IntPtr.Zero);

				// Create a memory DC (compatible to screen)
				memDc = APIHelp.CreateCompatibleDC(screenDc);


				// Get handle to our 32bpp HBITMAP (GDI) 
				hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));

				// Select the bitmap into the (memory) DC
				oldBitmap = APIHelp.SelectObject(memDc, hBitmap);

				// Build info for the API call
				APIHelp.Size newSize = new APIHelp.Size(bitmap.Width, bitmap.Height);
				APIHelp.Point sourceLocation = new APIHelp.Point(0, 0);

				APIHelp.Point newLocation = new APIHelp.Point(this.Left,this.Top);
				APIHelp.BLENDFUNCTION blend = new APIHelp.BLENDFUNCTION();
				blend.BlendOp = APIHelp.AC_SRC_OVER;
				blend.BlendFlags = 0;
				// Applied on top of each pixel's own alpha; the byte cast keeps only the low 8
				// bits, so callers keep it in 0..255, as timer1_Tick does by clamping.
				blend.SourceConstantAlpha = (byte)inAlpha;
				blend.AlphaFormat = APIHelp.AC_SRC_ALPHA;

				
				// Takes effect only on a window with WS_EX_LAYERED, which CreateParams adds in
				// mode 1.
				APIHelp.UpdateLayeredWindow(Handle, screenDc, ref newLocation, ref newSize, memDc, ref sourceLocation, 0, ref blend, APIHelp.ULW_ALPHA);

			}
			finally
			{
				APIHelp.ReleaseDC(IntPtr.Zero, screenDc);
				if (hBitmap != IntPtr.Zero) 
				{
					// The old bitmap is selected back before hBitmap is deleted, because GDI does
					// not delete an object still selected into a DC.
					APIHelp.SelectObject(memDc, oldBitmap);
					APIHelp.DeleteObject(hBitmap);
				}
				APIHelp.DeleteDC(memDc);
			}
		}
		#endregion


		/// <summary>
		/// Read when the window handle is created; mode 1 adds WS_EX_LAYERED so SelectBitmap can
		/// paint the window.
		/// </summary>
		protected override CreateParams CreateParams 
        //modif creates for general window 
		{
			get 
			{
				CreateParams cp = base.CreateParams;
                if (windowMode == 1)
                {
                    cp.ExStyle |= APIHelp.WS_EX_LAYERED;
                }
				return cp;
			}

		}

		/// <summary>
		/// Copies bm onto mainWindowBitmap with its top-left corner at (px, py), forcing every
		/// pixel opaque; bm must fit inside mainWindowBitmap at that offset or SetPixel throws.
		/// </summary>
		private void putBitmap(Bitmap bm, int px, int py)
		{
			for (int i=0;i<bm.Size.Height;i++)
			{
				for (int j=0;j<bm.Size.Width;j++)
				{
					Color pixel = bm.GetPixel(j,i);

					mainWindowBitmap.SetPixel(j+px,i+py,Color.FromArgb(255,pixel.R,pixel.G,pixel.B));
				}
			}
		}

		#region negru
        /// <summary>
        /// The 20 ms timer drives every animation step in timer1_Tick; MouseEnter and MouseLeave
        /// toggle blocked.
        /// </summary>
        void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            timer1 = new System.Windows.Forms.Timer(components);
            this.timer1.Interval = 20;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "growlWindow";
            this.MouseEnter += new EventHandler(growlWindow_MouseEnter);
            this.MouseLeave += new EventHandler(growlWindow_MouseLeave);
        }
		#endregion
		
		/// <summary>
		/// daalpha is the constant alpha used in mode 1 (0..255); daxpos and daypos are the screen
		/// position set on each tick.
		/// </summary>
		int daalpha = 0;
		int daxpos;
		int daypos = -128;

		private void timer1_Tick(object sender, EventArgs e)
		{
			// Example: daypos starts at -128 and gains 4 per tick, so on tick 33 it reaches 4,
			// passes 1, and phase 1 begins; daalpha reaches 255 by tick 32 and is clamped there.
			if (phase == 0)
			{
				daalpha = daalpha + 8;
				if (daalpha > 255)
				{
					daalpha = 255;
				}

				daypos = daypos + 4;
                this.Location = new Point(daxpos, daypos);
                if (daypos > 1)
                {
                    phase = 1;
                }
			}
			else
			{
				// Hovering holds the counter only below 100; once it reaches 100, hovering no
				// longer stops the slide out.
				if (!blocked || ph2counter >= 100)
				{
					ph2counter++;
					if (ph2counter > 100)
					{
						// Each tick moves 8 pixels right and fades by 6; starting 300 pixels from
						// the right edge, the window passes it after 38 ticks, with daalpha then
						// at 27.
						daxpos = daxpos + 8;
						daalpha = daalpha - 6;
						if (daalpha < 0)
						{
							daalpha = 0;
						}
                        this.Location = new Point(daxpos, daypos);
                        if (daxpos > Screen.PrimaryScreen.Bounds.Width)
						{
							// Off the screen: the window is done and goes with its images.
							timer1.Stop();
							this.Hide();
							this.Dispose();
							return;
						}
					}
				}
			}
			
            
            // Every tick repaints: mode 0 reassigns BackgroundImage so a bitmap rebuilt by a hover
            // shows up, and mode 1 pushes the bitmap with the current daalpha.
            if (windowMode==0)
            {
                this.BackgroundImage = mainWindowBitmap;
                this.Refresh();
            }
            else
            {
                SelectBitmap(mainWindowBitmap, daalpha);
            }
		}

		/// <summary>
		/// render swaps in a new bitmap, which reaches the screen on the next tick's repaint.
		/// </summary>
		private void growlWindow_MouseEnter(object sender, EventArgs e)
		{
			blocked = true;
			render();
		}

		private void growlWindow_MouseLeave(object sender, EventArgs e)
		{
			blocked = false;
			render();
		}
	}
}

/*
 * Builds the About box from a PNG, with the controller's programName drawn onto it, and shows it
 * modeless at once. Mode 0 uses a plain form background. Mode 1 uses a shadowed image on a layered
 * window, painted through SelectBitmap. A press in the top-left corner paints the close button
 * into the same bitmap and repaints. The release in that corner then clears the controller's
 * aboutOpen and disposes the window.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DiggUpdate {
	/// <summary>
	/// About window, opened from the tray menu. It shows the program's name and version and closes
	/// through the same top-left button as Preferences.
	/// </summary>
	public class aboutWindow : System.Windows.Forms.Form {
		private Bitmap mainWindowBitmap;
		private Bitmap xbutton;

		/// <summary>
		/// Offsets of the content inside the shadowed image; mode 0 zeroes them, so the name lands
		/// at (40,60) there and at (50,64) in mode 1.
		/// </summary>
		private int deltax = 10;
		private int deltay = 4;

		private int winMode;
		private bool closePressed=false;
		private Form parForm;

		/// <summary>
		/// Shown modeless. parentForm must be the controllerWindow: its programName is drawn, and
		/// closing clears its aboutOpen.
		/// </summary>
		public aboutWindow(int mode,Form parentForm) {
			InitializeComponent();
			winMode = mode;
			parForm = parentForm;

			if(mode == 0) {
				deltax = 0;
				deltay = 0;
				mainWindowBitmap = (Bitmap) Image.FromFile("images/about.png");
			} else {
				mainWindowBitmap = (Bitmap) Image.FromFile("images/aboutShadow.png");
			}
			xbutton = (Bitmap) Image.FromFile("images/xbutton.png");

			Graphics g = Graphics.FromImage(mainWindowBitmap);
			SolidBrush br = new SolidBrush(Color.FromArgb(255,0,0,0));
			Font fnt = new Font("Arial",14,FontStyle.Bold);
			// The cast throws InvalidCastException if parForm is not a controllerWindow.
			g.DrawString(((controllerWindow) parForm).programName,fnt,br,40+deltax,60+deltay);
			fnt.Dispose();
			br.Dispose();
			g.Dispose();

			this.ShowInTaskbar = false;
			// A layered window shows the bitmap at its own size, so the form is sized to match it.
			this.Size = mainWindowBitmap.Size;
			if(mode == 0) {
				this.BackgroundImage = mainWindowBitmap;
			} else {
				SelectBitmap(mainWindowBitmap,255);
			}
			this.Show();
		}

		/// <summary>
		/// Copies bm pixel by pixel onto mainWindowBitmap at (px,py) with alpha forced to 255. bm
		/// must fit inside it, or SetPixel throws.
		/// </summary>
		private void putBitmap(Bitmap bm,int px,int py) {
			int i=0,j;
			Color pix;
			for(;i<bm.Size.Height;i++) {
				for(j=0;j<bm.Size.Width;j++) {
					pix = bm.GetPixel(j,i);
					mainWindowBitmap.SetPixel(j+px,i+py,Color.FromArgb(255,pix.R,pix.G,pix.B));
				}
			}
		}

		/// <summary>
		/// Callable only once winMode is 1, since UpdateLayeredWindow needs the layered style.
		/// inAlpha is cast to byte unchecked, so 256 would wrap to 0.
		/// </summary>
		public void SelectBitmap(Bitmap bitmap,int inAlpha) {
			if(bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
				throw new ApplicationException("The bitmap must be 32bpp with alpha-channel.");

			IntPtr screenDc = APIHelp.GetDC(IntPtr.Zero);
			IntPtr memDc = APIHelp.CreateCompatibleDC(screenDc);
			IntPtr hBitmap = IntPtr.Zero;
			IntPtr oldBitmap = IntPtr.Zero;

			try {
				hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
				oldBitmap = APIHelp.SelectObject(memDc,hBitmap);
				
				APIHelp.Size size = new APIHelp.Size(bitmap.Width,bitmap.Height);
				APIHelp.Point pointSource = new APIHelp.Point(0,0);
				// Passing the current Left/Top keeps the window where it is while its image is
				// replaced.
				APIHelp.Point topPos = new APIHelp.Point(this.Left,this.Top);
				APIHelp.BLENDFUNCTION blend = new APIHelp.BLENDFUNCTION();
				blend.BlendOp = APIHelp.AC_SRC_OVER;
				blend.BlendFlags = 0;
				blend.SourceConstantAlpha = (byte) inAlpha;
				blend.AlphaFormat = APIHelp.AC_SRC_ALPHA;
				APIHelp.UpdateLayeredWindow(Handle,screenDc,ref topPos,ref size,memDc,ref pointSource,0,ref blend,APIHelp.ULW_ALPHA);
			} finally {
				// The finally block frees the DCs and HBITMAP even if painting throws. The old
				// bitmap is selected back before DeleteObject, so the deleted bitmap is never left
				// selected.
				APIHelp.ReleaseDC(IntPtr.Zero,screenDc);
				if(hBitmap != IntPtr.Zero) {
					APIHelp.SelectObject(memDc,oldBitmap);
					APIHelp.DeleteObject(hBitmap);
				}
				APIHelp.DeleteDC(memDc);
			}
		}

		/// <summary>
		/// Read when the handle is created. winMode is set in the constructor before SelectBitmap
		/// or Show first touches Handle, so the style is in place.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				if(winMode == 1)
					createParams.ExStyle |= APIHelp.WS_EX_LAYERED;
				return createParams;
			}
		}
		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(300, 150);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "aboutWindow";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.aboutWindow_MouseDown);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.aboutWindow_MouseUp);
		}
		#endregion

		private void aboutWindow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			// The press draws the close button; closing waits for mouse up, as in Preferences.
			if(e.X < 20+deltax && e.Y < 30+deltay) {
				closePressed=true;
				putBitmap(xbutton,8+deltax,6+deltay);
				if(winMode == 1) {
					SelectBitmap(mainWindowBitmap,255);
				} else {
					this.BackgroundImage = mainWindowBitmap;
					this.Refresh();
				}
			}
		}

		/// <summary>
		/// Closes only when the press was in the corner too. The corner is X&lt;20, Y&lt;30 in mode
		/// 0 and X&lt;30, Y&lt;34 in mode 1.
		/// </summary>
		private void aboutWindow_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			if(e.X < 20+deltax && e.Y < 30+deltay && closePressed) {
				((controllerWindow) parForm).aboutOpen = false;
				this.Hide();
				this.Dispose();
			}
		}
	}
}

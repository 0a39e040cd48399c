/*
 * Shows a modal first-run window where the user picks one of four story-window types, with a
 * preview of the choice. The constructor loads the background (shadowed and layered outside mode
 * 0), the four preview images and a button image, creates one guiOption seeded from duWintype,
 * renders and calls ShowDialog, so it blocks until the window goes away. Each render repaints the
 * option, clears the preview area to white and pastes the preview for the selected value. A press
 * on the choose button draws its pressed image; the next release writes the selection to both
 * duWintype and shadowWintype and disposes the window.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DiggUpdate {
	public class introWindow : System.Windows.Forms.Form {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Bitmap mainWindowBitmapBackup;
		private Bitmap mainWindowBitmap;
		
		private Bitmap nodiggwindow;
		private Bitmap classicdiggwindow;
		private Bitmap slimdiggwindow;
		private Bitmap growldiggwindow;

		private Bitmap chooseButton;

		private int deltax = 10;
		private int deltay = 5;
		private int winMode;
		private guiComponent[] gcArray;
		private duConfiguration progConf;
		/// <summary>
		/// This is set only by a press inside the choose button and is never cleared, so any later
		/// release closes the window.
		/// </summary>
		private bool choosePressed = false;

		public introWindow(int mode,ref duConfiguration duconf) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			progConf = duconf;
			winMode = mode;
			if(mode == 0) {
				deltax = 0;
				deltay = 0;
				mainWindowBitmap = (Bitmap) Image.FromFile("images/introns.png");
			} else {
				mainWindowBitmap = (Bitmap) Image.FromFile("images/intro.png");				
			}
			mainWindowBitmapBackup = (Bitmap) mainWindowBitmap.Clone();

			nodiggwindow = (Bitmap) Image.FromFile("images/NoDiggWindow.png");
			classicdiggwindow = (Bitmap) Image.FromFile("images/DiggClassicPreview.png");
			slimdiggwindow = (Bitmap) Image.FromFile("images/DiggSlimPreview.png");
			growldiggwindow = (Bitmap) Image.FromFile("images/GrowlExample.png");

			chooseButton = (Bitmap) Image.FromFile("images/chooseButton.png");

			/* GUI Components */
			gcArray = new guiComponent[1];
			// The four choices sit on one row at y 176, spaced roughly 161 pixels apart.
			gcArray[0] = new guiOption(15+deltax,176+deltay,176+deltax,176+deltay,338+deltax,176+deltay,500+deltax,176+deltay,mainWindowBitmap,progConf.duWintype);

			if(mode == 0) {
				
				this.TopMost = true;
				this.ShowInTaskbar = false;
				this.Size = mainWindowBitmap.Size;
				render();
				this.BackgroundImage = mainWindowBitmap;
  
                // Here we call ShowDialog, which starts the form modally.  
                this.ShowDialog(); 
				return;
			}
			this.TopMost = true;
			this.ShowInTaskbar = false;
			this.Size = mainWindowBitmap.Size;
			render();
			SelectBitmap(mainWindowBitmap,0);
 
            // Here we call ShowDialog, which starts the form modally.  
            this.ShowDialog();
		}

		/// <summary>
		/// Every message is forwarded unchanged, so this window defines no caption hit area of its
		/// own.
		/// </summary>
		protected override void WndProc (ref Message message)
		{
			base.WndProc (ref message);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
			// The images are let go with the window, which frees their files too.
			if(disposing) {
				mainWindowBitmap.Dispose(); mainWindowBitmapBackup.Dispose(); chooseButton.Dispose();
				nodiggwindow.Dispose(); classicdiggwindow.Dispose(); slimdiggwindow.Dispose(); growldiggwindow.Dispose();
			}
		}

		
		private void render() {
			int a;
			for(a=0;a<gcArray.Length;a++) {
				gcArray[a].redraw(mainWindowBitmap);
			}

			// The preview area is filled white on every render so that a smaller preview does not
			// leave parts of a larger one behind.
			Graphics g = Graphics.FromImage(mainWindowBitmap);
			// The selection is parsed as base 10: 0 shows the no-window image, 1 the classic
			// preview, 2 the slim preview, and any other value the growl example.
			int dwinmode = Convert.ToInt32(gcArray[0].getValue(),10);
			SolidBrush whiteBrush = new SolidBrush(Color.FromArgb(255,255,255,255));
			Rectangle rect = new Rectangle(20+deltax,200+deltay,550,156);
			g.FillRectangle(whiteBrush,rect);
			
			if(dwinmode==0) {
				putBitmap(nodiggwindow,206+deltax,255+deltay);
			} else if(dwinmode==1) {
				putBitmap(classicdiggwindow,36+deltax,205+deltay);
			} else if(dwinmode==2) {
				putBitmap(slimdiggwindow,20+deltax,205+deltay);
			} else {
				putBitmap(growldiggwindow,160+deltax,215+deltay);
			}

			g.Dispose();
			whiteBrush.Dispose();
			if(winMode == 1) {
				SelectBitmap(mainWindowBitmap,255);
			} else {
				this.BackgroundImage = mainWindowBitmap;
				this.Refresh();
			}
		}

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

		public void SelectBitmap(Bitmap bitmap,int inAlpha) {
			if(bitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
				throw new ApplicationException("The bitmap must be 32bpp with alpha-channel.");

			IntPtr screenDc = APIHelp.GetDC(IntPtr.Zero);
			IntPtr memDc = APIHelp.CreateCompatibleDC(screenDc);
			IntPtr hBitmap = IntPtr.Zero;
			IntPtr oldBitmap = IntPtr.Zero;

			try {
				hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));  // grab a GDI handle from this GDI+ bitmap
				oldBitmap = APIHelp.SelectObject(memDc,hBitmap);
				
				APIHelp.Size size = new APIHelp.Size(bitmap.Width,bitmap.Height);
				APIHelp.Point pointSource = new APIHelp.Point(0,0);
				APIHelp.Point topPos = new APIHelp.Point(this.Left,this.Top);
				APIHelp.BLENDFUNCTION blend = new APIHelp.BLENDFUNCTION();
				blend.BlendOp = APIHelp.AC_SRC_OVER;
				blend.BlendFlags = 0;
				blend.SourceConstantAlpha = 255;
				blend.AlphaFormat = APIHelp.AC_SRC_ALPHA;
				APIHelp.UpdateLayeredWindow(Handle,screenDc,ref topPos,ref size,memDc,ref pointSource,0,ref blend,APIHelp.ULW_ALPHA);
			} finally {
				APIHelp.ReleaseDC(IntPtr.Zero,screenDc);
				if(hBitmap != IntPtr.Zero) {
					APIHelp.SelectObject(memDc,oldBitmap);
					APIHelp.DeleteObject(hBitmap);
				}
				APIHelp.DeleteDC(memDc);
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				// Add the layered extended style (WS_EX_LAYERED) to this window.
				CreateParams createParams = base.CreateParams;
				if(winMode == 1)
					createParams.ExStyle |= APIHelp.WS_EX_LAYERED;
				return createParams;
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "introWindow";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.introWindow_MouseDown);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.introWindow_MouseUp);
		}
		#endregion

		
		private void introWindow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			// The bounds are exclusive, so in mode 0 the button spans x 262 to 337 and y 360 to
			// 381. No return follows, so the click also reaches the option component.
			if(e.X > 261+deltax && e.X < 338+deltax && e.Y > 359+deltay && e.Y < 382+deltay) {
				choosePressed = true;
				putBitmap(chooseButton,261+deltax,358+deltay);
				if(winMode == 1) {
					SelectBitmap(mainWindowBitmap,255);
				} else {
					this.BackgroundImage = mainWindowBitmap;
					this.Refresh();
				}
			}

			int a;
			eveent emptye;
			for(a=0;a<gcArray.Length;a++) {
				emptye = new eveent();
				emptye.typee = eveent.msgtypeMouseClick;
				emptye.mouseev = e;
				gcArray[a].pumpMessage(emptye);
				if(gcArray[a].hasFocus) {
					int b;
					for(b=0;b<gcArray.Length;b++) {
						if(b!=a) {
							gcArray[b].hasFocus = false;
							gcArray[b].mustRedraw = true;
						}
					}
				}
			}
			bool flagr=false;
			for(int i=0;i<gcArray.Length;i++) {
				if(gcArray[i].mustRedraw) {
					flagr=true;
				}
			}
			if(flagr) { render(); }
		}

		private void introWindow_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			if(choosePressed) {
				// The chained assignment stores the same choice in both the live and the shadow
				// setting, and the dialog is then disposed.
				progConf.duWintype = progConf.shadowWintype = Convert.ToInt32(gcArray[0].getValue(),10);
				this.Hide();
				this.Dispose();
			}
		}
	}
}

/*
 * Shows a borderless preferences window that is drawn entirely onto one bitmap. The constructor
 * loads a plain or shadowed background according to the mode, builds eleven GUI components from
 * the configuration's shadow values, draws them and shows the form without blocking. Each mouse or
 * key event is wrapped in an eveent and pumped to every component; if any component then reports
 * mustRedraw, render repaints all of them and pushes the bitmap to the screen. Pressing and
 * releasing the top-left close box saves the fields through setConfiguration, clears the parent
 * window's prefOpen flag and disposes the form; closing the form also saves.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DiggUpdate {
	public class Preferences : System.Windows.Forms.Form {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Bitmap mainWindowBitmapBackup;
		private Bitmap mainWindowBitmap;
		private Bitmap xbutton;

		/// <summary>
		/// These offsets are added to every component position and hit area so that they line up
		/// with the shadowed image. The constructor sets them to zero in mode 0, where the plain
		/// image has no shadow margin.
		/// </summary>
		private int deltax = 10;
		private int deltay = 4;

		/// <summary>
		/// A value of 1 selects a layered window that is painted with UpdateLayeredWindow. Any
		/// other value paints through BackgroundImage.
		/// </summary>
		private int winMode;
		private guiComponent[] gcArray;
		private duConfiguration progConf;
		/// <summary>
		/// This is set only by a press inside the close box. MouseUp closes the window only while
		/// it is set.
		/// </summary>
		private bool closePressed=false;
		private Form parForm;



		/// <summary>
		/// parentForm is later cast to controllerWindow when the window closes, so it must be one.
		/// winMode is assigned before Show creates the window handle, so CreateParams sees the
		/// right mode.
		/// </summary>
		public Preferences(int mode,ref duConfiguration duconf,Form parentForm) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			progConf = duconf;
			winMode = mode;
			parForm = parentForm;

			if(mode == 0) {
				deltax = 0;
				deltay = 0;
				mainWindowBitmap = (Bitmap) Image.FromFile("images/preferences.png");
			} else {
				mainWindowBitmap = (Bitmap) Image.FromFile("images/preferencesShadow.png");				
			}
			mainWindowBitmapBackup = (Bitmap) mainWindowBitmap.Clone();


			xbutton = (Bitmap) Image.FromFile("images/xbutton.png");
			
			gcArray = new guiComponent[11];
			gcArray[0] = new guiCheckbox(64+deltax,439+deltay,progConf.shadowDisplayhpstories,mainWindowBitmap);
			gcArray[1] = new guiCheckbox(64+deltax,463+deltay,progConf.shadowDisplayfrienddiggs,mainWindowBitmap);
			gcArray[2] = new guiOption(155+deltax,246+deltay,155+deltax,266+deltay,155+deltax,286+deltay,155+deltax,306+deltay,mainWindowBitmap,progConf.shadowWintype);
			gcArray[3] = new guiSlider(156+deltax,335+deltay,progConf.shadowOpeningspeed,mainWindowBitmap);
			gcArray[4] = new guiSlider(156+deltax,388+deltay,progConf.shadowTransparency,mainWindowBitmap);
			gcArray[5] = new guiEditbox(300+deltax,52+deltay,progConf.shadowNumfpstories.ToString(),false,2,mainWindowBitmap,0);
			gcArray[6] = new guiEditbox(300+deltax,82+deltay,progConf.shadowNumFriendstories.ToString(),false,2,mainWindowBitmap,0);
			gcArray[7] = new guiEditbox(300+deltax,112+deltay,progConf.shadowRefreshtime.ToString(),false,3,mainWindowBitmap,0);
			gcArray[8] = new guiEditbox(134+deltax,487+deltay,progConf.shadowUsername,true,32,mainWindowBitmap,2);
			gcArray[9] = new guiCheckbox(139+deltax,156+deltay,progConf.shadowFadeSlimWindows,mainWindowBitmap);
			

			// The fade speed is a decimal and may be formatted with a comma in some cultures. The
			// comma is turned into a dot here, and saveConf does the same before parsing
			// invariantly. For example, "1,5" becomes "1.5".
			string db = (progConf.shadowFadeSpeed.ToString());
			db = db.Replace(',','.');

			gcArray[10] = new guiEditbox(245+deltax,179+deltay,db,false,4,mainWindowBitmap,1);
			
			if(mode == 0) {
				this.ShowInTaskbar = false;
				this.Size = mainWindowBitmap.Size;
				render();
				this.BackgroundImage = mainWindowBitmap;
  
                // Show does not block, so the constructor returns while the window stays open.
                this.Show(); 
				return;
			}
			this.ShowInTaskbar = false;
			this.Size = mainWindowBitmap.Size;
			render();
			SelectBitmap(mainWindowBitmap,0);
 
            this.Show();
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
			if(disposing) { mainWindowBitmap.Dispose(); mainWindowBitmapBackup.Dispose(); xbutton.Dispose(); }
		}

		/// <summary>
		/// Every component draws itself onto the shared bitmap in array order, and then the whole
		/// bitmap is pushed to the screen. In non-layered mode, reassigning BackgroundImage and
		/// calling Refresh forces the repaint.
		/// </summary>
		private void render() {
			int a;
			for(a=0;a<gcArray.Length;a++) {
				gcArray[a].redraw(mainWindowBitmap);
			}
			
			if(winMode == 1) {
				SelectBitmap(mainWindowBitmap,255);
			} else {
				this.BackgroundImage = mainWindowBitmap;
				this.Refresh();
			}
		}

		/// <summary>
		/// Copies the image pixel by pixel with alpha forced to 255, so the pasted image is opaque.
		/// There is no clipping: bm placed at px,py must fit inside mainWindowBitmap, or SetPixel
		/// throws.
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
		/// UpdateLayeredWindow is called with AC_SRC_ALPHA, so it uses each pixel's own alpha. That
		/// is why the bitmap must be 32bpp ARGB.
		/// </summary>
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
				// Passing the current position keeps the window where it is while its image is
				// replaced.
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
					// The original bitmap is selected back into the memory DC before hBitmap is
					// deleted, because a GDI object should not be deleted while it is selected
					// into a DC.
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
				// Only mode 1 gets the layered style, and UpdateLayeredWindow in SelectBitmap
				// needs it.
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
			this.ClientSize = new System.Drawing.Size(382, 471);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Location = new System.Drawing.Point(100, 60);
			this.Name = "Preferences";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Preferences";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Preferences_MouseDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Preferences_Closing);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Preferences_KeyPress);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Preferences_MouseUp);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Preferences_MouseMove);
			this.MouseLeave += new System.EventHandler(this.Preferences_MouseLeave);
		}
		#endregion

		/// <summary>
		/// Every component receives the move and decides for itself whether the event concerns it.
		/// A single render runs afterwards if any component asked for one.
		/// </summary>
		private void Preferences_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			int a;
			eveent emptye;
			for(a=0;a<gcArray.Length;a++) {
				emptye = new eveent();
				emptye.typee = eveent.msgtypeMouseMove;
				emptye.mouseev = e;
				gcArray[a].pumpMessage(emptye);
			}
			bool flagr=false;
			for(int i=0;i<gcArray.Length;i++) {
				if(gcArray[i].mustRedraw) {
					flagr=true;
				}
			}

			if(flagr) { render(); }
		}

		private void Preferences_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			// This is the close-box hit area; in mode 1 it covers x below 30 and y below 34. The
			// pressed button image is drawn, and the click is not passed on to the components.
			if(e.X < 20+deltax && e.Y < 30+deltay) {
				closePressed=true;
				putBitmap(xbutton,8+deltax,6+deltay);
				if(winMode == 1) {
					SelectBitmap(mainWindowBitmap,255);
				} else {
					this.BackgroundImage = mainWindowBitmap;
					this.Refresh();
				}
				return;
			}

			int a;
			eveent emptye;
			for(a=0;a<gcArray.Length;a++) {
				emptye = new eveent();
				emptye.typee = eveent.msgtypeMouseClick;
				emptye.mouseev = e;
				gcArray[a].pumpMessage(emptye);
				// When a component takes focus, all the others lose it and are marked for redraw.
				// A later component that takes focus in this same loop clears the earlier one.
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

		protected override void WndProc (ref Message message) {
			// A hit in the top strip right of the close box reports HT_CAPTION, so dragging there
			// moves the borderless window. The close-box corner gets normal handling, so its
			// clicks reach MouseDown.
			if(message.Msg==Msg.NCHITTEST) {
				// LParam holds screen x in the low word and y in the high word. A point at 100,50
				// gives 50*65536+100. Coordinates left of or above the primary screen are negative
				// and do not split cleanly this way.
				int screenY = (int) message.LParam / 65536;
				int screenX = (int) message.LParam & 65535;
				int xx = this.Location.X;
				int yy = this.Location.Y;
				int dy=screenY-yy;
				int dx=screenX-xx;
				if((dy < 30+deltay)&&(dx > 30+deltax)) {
					message.Result = (IntPtr)Constants.HT_CAPTION;
				} else {
					base.WndProc (ref message);					
				}
			} else {
				base.WndProc (ref message);
			}
		}

		private void Preferences_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {			
			int a;
			eveent emptye;
			for(a=0;a<gcArray.Length;a++) {
				emptye = new eveent();
				emptye.typee = eveent.msgtypeKeypress;
				emptye.keyeev = e;
				gcArray[a].pumpMessage(emptye);
			}
			bool flagr=false;
			for(int i=0;i<gcArray.Length;i++) {
				if(gcArray[i].mustRedraw) {
					flagr=true;
				}
			}

			if(flagr) { render(); }
		}

		private void Preferences_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {

			// Closing needs both a press and a release inside the close box. The configuration is
			// saved and the parent's flag is cleared before the form is disposed.
			if(e.X < 20+deltax && e.Y < 30+deltay && closePressed) {
				saveConf();
				((controllerWindow) parForm).prefOpen = false;
				this.Hide();
				this.Dispose();
				return;
			}
			// A press on the button that was released elsewhere does not carry over to a later
			// release.
			closePressed=false;
			
			int a;
			eveent emptye;
			for(a=0;a<gcArray.Length;a++) {
				emptye = new eveent();
				emptye.typee = eveent.msgtypeMouseUp;
				emptye.mouseev = e;
				gcArray[a].pumpMessage(emptye);
			}
			bool flagr=false;
			for(int i=0;i<gcArray.Length;i++) {
				if(gcArray[i].mustRedraw) {
					flagr=true;
				}
			}

			if(flagr) { render(); }
		}

		private void Preferences_MouseLeave(object sender, System.EventArgs e) {
		}

		/// <summary>
		/// An emptied number field reads as 0, which the clamps below raise where a value is
		/// needed; a fade speed that is not a number reads as 0 too.
		/// </summary>
		private void saveConf() {
			int numfpstories,numfriendstories,refreshtime;
			// When parsing fails, TryParse leaves the value at 0.
			int.TryParse(gcArray[5].getValue(),out numfpstories);
			int.TryParse(gcArray[6].getValue(),out numfriendstories);
			int.TryParse(gcArray[7].getValue(),out refreshtime);

			// Convert.ToInt32 throws unless these components return numeric strings.
			int wintype = Convert.ToInt32(gcArray[2].getValue());
			int openingspeed = Convert.ToInt32(gcArray[3].getValue());
			int transparency = Convert.ToInt32(gcArray[4].getValue());

			// Checkbox state arrives as a string, and only the exact text "true" counts as
			// checked.
			bool displayhpstories = ((gcArray[0].getValue()=="true")?true:false);
			bool displayfrienddiggs = ((gcArray[1].getValue()=="true")?true:false);

			string username = gcArray[8].getValue();

			bool fadeSlimWindows = ((gcArray[9].getValue()=="true")?true:false);

			string dbl = gcArray[10].getValue();
			dbl = dbl.Replace(',','.');
			double fpsd;
			double.TryParse(dbl,System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out fpsd);
			float fps = (float) fpsd;
			
			// A story count is raised to at least 1 only when its list is displayed; a hidden list
			// may keep 0. The refresh time is always raised to at least 1.
			if(displayhpstories && numfpstories<1) { numfpstories=1; }
			if(displayfrienddiggs && numfriendstories<1) { numfriendstories=1; }
			if(refreshtime<1) { refreshtime=1; }

			progConf.setConfiguration(numfpstories,numfriendstories,refreshtime,wintype,openingspeed,transparency,displayhpstories,displayfrienddiggs,username,fadeSlimWindows,fps);
		}

		/// <summary>
		/// Closing the window by any route also stores the current field values.
		/// </summary>
		private void Preferences_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			saveConf();
		}
	}
}

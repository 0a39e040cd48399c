/*
 * Draws and runs a borderless pop-up menu listing stories from two feeds, a pause/restart row, and
 * Preferences, About and Quit entries. The constructor builds one background bitmap by stacking a
 * header, a repeated 4-pixel body strip and a trailer. It keeps a clean clone of that bitmap,
 * loads the icons and places the form near the bottom-right of the primary screen. Each mouse move
 * turns the pointer's Y into a shared itemsel code, and render repaints from the clean clone with
 * that row highlighted. A click acts on the same code through the parent controllerWindow's flags.
 * In mode 1 the form is a layered window fed through UpdateLayeredWindow; otherwise the frame
 * becomes the form's background image.
 */
using System;
using System.Drawing;

using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace DiggUpdate
{
	public class duMenu : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		private Bitmap mainWindowBitmapBackup;
		private Bitmap mainWindowBitmap;
		
		private Bitmap sidePause;
		private Bitmap sidePlay;
		
		private Bitmap sideIconYellow;
		private Bitmap sideIconYellowOff;
		private Bitmap sideIconFrYellow;
		private Bitmap sideIconFrYellowOff;
		private Bitmap sideMenuAbout;
		private Bitmap sideMenuPref;
		private Bitmap sideMenuQuit;
		private Bitmap sideMenuQuit2;
		
		/// <summary>
		/// The code tests for 0 and 1. The constructor treats every non-zero value like 1, while
		/// render and CreateParams test for exactly 1.
		/// </summary>
		private int winMode;
		/// <summary>
		/// Count of 4-pixel body strips. It also fixes where the bottom menu starts, both in render
		/// and in duMenu_MouseMove, so all three places must agree.
		/// </summary>
		private int totalrows;
		private int screenx, screeny;
		/// <summary>
		/// deltax and deltay shift all drawing right and down, and rmargin and dmargin trim the
		/// frame on the right and bottom. The constructor zeroes all four in mode 0.
		/// </summary>
		private int deltax=10, rmargin=5, deltay=4, dmargin=10;
		
		private duConfiguration progConf;
		
		private rssFeed fpFeed;
		private rssFeed frFeed;
		
		 /// <summary>
		 /// -1 means no highlight. 0 up to the story count minus one are story rows, front-page
		 /// first and then friends. 96 is Preferences, 97 About, 98 Quit and 99 the pause/restart
		 /// row.
		 /// </summary>
		 private int itemsel=-1;
		 /// <summary>
		 /// Must be a controllerWindow, because render and duMenu_Click cast it without checking.
		 /// </summary>
		 private System.Windows.Forms.Form parForm;
		 
		 private string thePrgName;
		
		public duMenu(int mode,rssFeed myf, rssFeed myfriendsfeed,System.Windows.Forms.Form pForm,ref duConfiguration duconf,string programName)
		{
			InitializeComponent();
			
			thePrgName = programName;
			
			winMode=mode;
			parForm=pForm;
			
			progConf=duconf;
			
			fpFeed=myf;
			frFeed=myfriendsfeed;
			
			screenx = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
			screeny = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

			if (mode==0)
			{
				deltax=0;
				deltay=0;
				rmargin=0;
				dmargin=0;
			}
			
			// buildMenuBg reads progConf, so the configuration has to be stored before this call.
			buildMenuBg();
			
			// This clone is the clean frame that render restarts from. It is taken before any text
			// or icons are drawn on the bitmap.
			mainWindowBitmapBackup=(Bitmap) mainWindowBitmap.Clone();
			
			// Paths are relative to the current working directory, and Bitmap.FromFile throws if a
			// file is missing.
			sideIconYellow=(Bitmap) Bitmap.FromFile("images/sideIconOn.png");
			sideIconYellowOff=(Bitmap) Bitmap.FromFile("images/sideIconOff.png");
			sideIconFrYellow=(Bitmap) Bitmap.FromFile("images/sideIconFriendOn.png");
			sideIconFrYellowOff=(Bitmap) Bitmap.FromFile("images/sideIconFriendOff.png");
			sideMenuAbout=(Bitmap) Bitmap.FromFile("images/menu_about.png");
			sideMenuPref=(Bitmap) Bitmap.FromFile("images/menu_pref.png");
			sideMenuQuit=(Bitmap) Bitmap.FromFile("images/menu_quit.png");
			sideMenuQuit2=(Bitmap) Bitmap.FromFile("images/menu_quit2.png");
			sidePause=(Bitmap) Bitmap.FromFile("images/menu_Pause.png");
			sidePlay=(Bitmap) Bitmap.FromFile("images/menu_Play.png");
			
			if (mode==0)
			{
				TopMost=true;
				// The form is sized and its first frame drawn while it sits off-screen at y=-600.
				// Only afterwards is it moved into place.
				this.Location=new System.Drawing.Point(0,-600);
				ShowInTaskbar=false;
				this.Size=this.mainWindowBitmap.Size;
				this.render();
				this.Location=new System.Drawing.Point(-500,-500);
				// Example in mode 0 (margins zeroed), on a 1920x1080 screen with a 300-px bitmap:
				// x = 1920-510 = 1410 and y = 1080-300-30 = 750.
				this.Location=new Point(screenx-510-deltax,screeny-this.mainWindowBitmap.Height-deltay-30);
			}
			else
			{
				TopMost=true;
				this.Location=new System.Drawing.Point(0,-600);
				this.ShowInTaskbar=false;
				this.Size=this.mainWindowBitmap.Size;
				
				// Constant alpha 0 gives the layered window its size and content while it stays
				// fully invisible. render then pushes the frame again at 255.
				this.SelectBitmap(mainWindowBitmap,0);
				this.render();
				
				// Example in mode 1 with deltax 10 and deltay 4, on a 1920x1080 screen with a
				// 300-px bitmap: x = 1920-510-10 = 1400 and y = 1080-300-4-20 = 756.
				this.Location=new Point(screenx-510-deltax,screeny-this.mainWindowBitmap.Height-deltay-20);
			}
		}
		/// <summary>
		/// Each story gets 8 strips of 4 px (32 px), plus 8 strips for the fixed rows. Friend
		/// stories count only when a user name is set, the same test render and duMenu_MouseMove
		/// use. Example: 5 front-page and 3 friend stories give 8+40+24 = 72 strips, or 288 px
		/// between header and trailer.
		/// </summary>
		private void buildMenuBg()
		{
			Bitmap mh, mb, mt;
			
			int tr=0;
			int tr2=0;
			
			if (this.progConf.duDisplayhpstories) 
				tr=this.progConf.duNumfpstories;
			if (this.progConf.duDisplayfrienddiggs && this.progConf.duUsername.Length>0)
				tr2=this.progConf.duNumFriendstories;
			
			this.totalrows=8+(tr*8)+(tr2*8);
			
			if (winMode==0)
			{
				mh=(Bitmap) Bitmap.FromFile("images/menuHeader.png");
				mb=(Bitmap) Bitmap.FromFile("images/menuBody.png");
				mt=(Bitmap) Bitmap.FromFile("images/menuTrailer.png");
			}
			else
			{
				mh=(Bitmap) Bitmap.FromFile("images/menuHeaderShadow.png");
				mb=(Bitmap) Bitmap.FromFile("images/menuBodyShadow.png");
				mt=(Bitmap) Bitmap.FromFile("images/menuTrailerShadow.png");
			}
			
			// Width comes from the header alone. The body and trailer images must be no wider, or
			// SetPixel in putBitmap throws outside the target.
			this.mainWindowBitmap = new Bitmap(mh.Width,mh.Height+mt.Height+this.totalrows*4,PixelFormat.Format32bppArgb);
			
			this.putBitmap(mh,0,0,this.mainWindowBitmap);
			
			for (int i=0;i<this.totalrows;i++)
			{
				this.putBitmap(mb,0,mh.Height+(4*i),this.mainWindowBitmap);
			}
			this.putBitmap(mt,0,mh.Height+(4*this.totalrows),this.mainWindowBitmap);
			// The pixels have been copied into mainWindowBitmap, so the source images can be
			// released.
			mh.Dispose(); mb.Dispose(); mt.Dispose();
		}
		
		/// <summary>
		/// Copies every pixel including alpha, so transparent source pixels replace what was
		/// underneath. The whole source must fit inside destb at (px, py).
		/// </summary>
		private void putBitmap(Bitmap bm,int px,int py,Bitmap destb)
		{
			
			int i = 0,j = 0;
            Color pixelColor;
            
            while (i < bm.Size.Height)
            {                
               j = 0;
                
                while (j < bm.Size.Width)
                {
                    pixelColor = bm.GetPixel(j, i);
                    destb.SetPixel(j+px,i+py,Color.FromArgb(pixelColor.A, pixelColor.R, pixelColor.G, pixelColor.B));
                   j++;
                }
                i++;
            }
		}
		/// <summary>
		/// Skips fully transparent pixels and writes every other pixel with alpha 255. Partly
		/// transparent edges therefore become solid colour instead of blending.
		/// </summary>
		private void putBitmapAlpha(Bitmap bm,int px,int py,Bitmap destb)
		{
			
			int i = 0,j = 0;
            Color pixelColor;
            
            while (i < bm.Size.Height)
            {                
               j = 0;
                
                while (j < bm.Size.Width)
                {
                    pixelColor = bm.GetPixel(j, i);
                    if (pixelColor.A!=0)
                    {
                    	destb.SetPixel(j+px,i+py,Color.FromArgb(255, pixelColor.R, pixelColor.G, pixelColor.B));
                    }
                   j++;
                }
                i++;
            }
		}
		
		/// <summary>
		/// Repaints the whole frame for the current itemsel and pause state, then hands it to the
		/// window. Every hover change and mouse-leave calls it.
		/// </summary>
		public void render()
		{
			// Start again from the clean background every time. Without this, earlier highlights
			// would stay visible. The last frame is let go; the new one replaces it below.
			this.mainWindowBitmap.Dispose();
			this.mainWindowBitmap=(Bitmap) mainWindowBitmapBackup.Clone();
			
			// Icons are pasted at 17+deltax and their labels start at 32+deltax. Descriptions are
			// indented 6 px further.
			int textColumn=16+deltax;
			int sideIconTextColumn=32+deltax;
			
			Graphics g = Graphics.FromImage(mainWindowBitmap);	
			
			SolidBrush drawBrush = new SolidBrush(Color.FromArgb(255, 40, 40, 40));
			
			SolidBrush drawBrush_gray = new SolidBrush(Color.FromArgb(255, 140, 140, 140));
			SolidBrush drawBrush_lightgray = new SolidBrush(Color.FromArgb(255, 180, 180, 180));
			
			// Grey outline inset by the margins, so in mode 1 it sits inside the bitmap's outer
			// border.
			Rectangle rect = new Rectangle(deltax,deltay,this.mainWindowBitmap.Size.Width-1-deltax-rmargin, this.mainWindowBitmap.Size.Height-deltay-dmargin);
			g.DrawRectangle(new Pen(drawBrush_gray), rect );
			
			string fontName = "Arial";
			Font drawFont = new Font(fontName, 12, FontStyle.Bold, GraphicsUnit.Pixel);
			Font drawFont_small = new Font(fontName, 12, FontStyle.Bold, GraphicsUnit.Pixel);
			
			g.DrawString(thePrgName, drawFont_small, drawBrush_lightgray, textColumn ,5+deltay);	
			
			
			// First separator pair: a darker line, then a lighter line one pixel lower. The same
			// pair is drawn between every block below.
			int offset=23+deltay;
			
			rect = new Rectangle(2+deltax,offset,this.mainWindowBitmap.Size.Width-6-deltax-rmargin, 1);
			SolidBrush drawBrush_sep_1=new SolidBrush(Color.FromArgb(255, 206, 209, 211));
			g.DrawRectangle(new Pen(drawBrush_sep_1), rect );
			
			rect = new Rectangle(2+deltax,offset+1,this.mainWindowBitmap.Size.Width-6-deltax-rmargin, 1);
			SolidBrush drawBrush_sep_2=new SolidBrush(Color.FromArgb(255, 239, 241, 242));
			g.DrawRectangle(new Pen(drawBrush_sep_2), rect );
			
			SolidBrush drawUpdateColor;
			
			if (itemsel==99)
			{
				drawUpdateColor = new SolidBrush(Color.FromArgb(255, 255, 255, 255));
			}
			else
			{
				drawUpdateColor = new SolidBrush(Color.FromArgb(255, 0, 0, 0));
			}
			
			// The blue bar is filled before the label is drawn, so the white text lands on top.
			// Its 14-px height matches the 30..44+deltay band tested in duMenu_MouseMove.
			if (itemsel==99)
			{
				Rectangle hiRect = new Rectangle(1+deltax,30+deltay,this.mainWindowBitmap.Size.Width-2-deltax-rmargin,14);
				SolidBrush drawHighlight_1=new SolidBrush(Color.FromArgb(255, 70, 137, 215));
				g.FillRectangle(drawHighlight_1, hiRect );
			}
			
			// The label names the action a click takes: Pause while updates run, Restart while
			// they are paused.
			if (((controllerWindow)this.parForm).updatePaused==false)
			{
				this.putBitmapAlpha(sidePause,17+deltax,31+deltay,this.mainWindowBitmap);
				g.DrawString("Pause Updating", drawFont, drawUpdateColor,sideIconTextColumn, 29+deltay);
			}
			else
			{
				this.putBitmapAlpha(sidePlay,17+deltax,31+deltay,this.mainWindowBitmap);
				g.DrawString("Restart Updating", drawFont, drawUpdateColor,sideIconTextColumn, 29+deltay);
			}
			offset=49+deltay;
			
			rect = new Rectangle(2+deltax,offset,this.mainWindowBitmap.Size.Width-6-deltax-rmargin, 1);
			drawBrush_sep_1=new SolidBrush(Color.FromArgb(255, 206, 209, 211));
			g.DrawRectangle(new Pen(drawBrush_sep_1), rect );
			
			rect = new Rectangle(2+deltax,offset+1,this.mainWindowBitmap.Size.Width-6-deltax-rmargin, 1);
			drawBrush_sep_2=new SolidBrush(Color.FromArgb(255, 239, 241, 242));
			g.DrawRectangle(new Pen(drawBrush_sep_2), rect );
			
			SolidBrush drawStoryColor;
			// Story rows start at 56+deltay and are 30 px apart, within the 32 px per story
			// reserved in buildMenuBg.
			int startstories=56+deltay;
			
			int stepstories=30;
			
			if (progConf.duDisplayhpstories)
			{
				for (int i=0;i<this.progConf.duNumfpstories;i++)
				{
					if (itemsel==i)
					{
						drawStoryColor = new SolidBrush(Color.FromArgb(255, 255, 255, 255));
						Rectangle hiRect = new Rectangle(1+deltax,startstories+i*stepstories,this.mainWindowBitmap.Size.Width-2-deltax-rmargin,14);
						SolidBrush drawHighlight_1=new SolidBrush(Color.FromArgb(255, 70, 137, 215));
						g.FillRectangle(drawHighlight_1, hiRect );
					}
					else
					{
						drawStoryColor = new SolidBrush(Color.FromArgb(255, 0, 0, 0));
					}
						
					// fpFeed.rsselList must hold at least duNumfpstories entries. A 75-character
					// title becomes its first 60 characters plus "... ", and then " (N diggs)" is
					// appended.
					string theTitle=this.fpFeed.rsselList[i].title;
					if (theTitle.Length>60) theTitle=theTitle.Substring(0,60)+"... ";
					
					string theStoryLine=theTitle+" ("+this.fpFeed.rsselList[i].diggCount+" diggs)";
					
					string theDesc=this.fpFeed.rsselList[i].description;
					if (theDesc.Length>60) theDesc=theDesc.Substring(0,60)+" ...";
					
					g.DrawString(theStoryLine, drawFont, drawStoryColor, sideIconTextColumn,startstories+i*stepstories);
					g.DrawString(theDesc, drawFont_small,drawBrush_lightgray, sideIconTextColumn+6,startstories+i*stepstories+14);
					
					// isNew picks the lit or the unlit side icon for the row.
					if (this.fpFeed.rsselList[i].isNew==true)
						this.putBitmapAlpha(sideIconYellow,17+deltax,1+startstories+i*stepstories,this.mainWindowBitmap);
					else
						this.putBitmapAlpha(sideIconYellowOff,17+deltax,1+startstories+i*stepstories,this.mainWindowBitmap);
				}
			}
			int tr=0;
			int addstart=0;
			if (progConf.duDisplayhpstories)
			{
				tr=this.progConf.duNumfpstories;
				// addstart pushes the friend block below all front-page rows plus an 8-px gap. For
				// example, 3 front-page stories give 3*30+8 = 98.
				addstart=((this.progConf.duNumfpstories)*stepstories)+8;
			}
			
			if (progConf.duDisplayfrienddiggs && progConf.duUsername.Length>0)
			{
				// The separator is drawn only when a front-page block sits above the friend block.
				if (progConf.duDisplayhpstories)
				{
					rect = new Rectangle(2+deltax,addstart+startstories-4,this.mainWindowBitmap.Size.Width-6-deltax-rmargin, 1);
					drawBrush_sep_1=new SolidBrush(Color.FromArgb(255, 206, 209, 211));
					g.DrawRectangle(new Pen(drawBrush_sep_1), rect );
					
					rect = new Rectangle(2+deltax,addstart+startstories-3,this.mainWindowBitmap.Size.Width-6-deltax-rmargin, 1);
					drawBrush_sep_2=new SolidBrush(Color.FromArgb(255, 239, 241, 242));
					g.DrawRectangle(new Pen(drawBrush_sep_2), rect );
				}
				for (int i=0;i<this.progConf.duNumFriendstories;i++)
				{
					// Friend rows take the itemsel codes that follow the front-page ones. With 3
					// front-page stories, friend 0 is code 3.
					if (itemsel==i+tr)
					{
						drawStoryColor = new SolidBrush(Color.FromArgb(255, 255, 255, 255));
						Rectangle hiRect = new Rectangle(1+deltax,addstart+startstories+i*stepstories,this.mainWindowBitmap.Size.Width-2-deltax-rmargin,14);
						SolidBrush drawHighlight_1=new SolidBrush(Color.FromArgb(255, 70, 137, 215));
						g.FillRectangle(drawHighlight_1, hiRect );
					}
					else
					{
						drawStoryColor = new SolidBrush(Color.FromArgb(255, 0, 0, 0));
					}
					
					string theTitle=this.frFeed.rsselList[i].title;
					if (theTitle.Length>60) theTitle=theTitle.Substring(0,60)+"... ";
					
					string theStoryLine=theTitle+" ("+this.frFeed.rsselList[i].diggCount+" diggs)";
					
					string theDesc=this.frFeed.rsselList[i].description;
					if (theDesc.Length>60) theDesc=theDesc.Substring(0,60)+" ...";
					
					g.DrawString(theStoryLine, drawFont, drawStoryColor, sideIconTextColumn,addstart+startstories+i*stepstories);
					g.DrawString(theDesc, drawFont_small,drawBrush_lightgray, sideIconTextColumn+6,addstart+startstories+i*stepstories+14);
					
					if (this.frFeed.rsselList[i].isNew==true)
						this.putBitmapAlpha(sideIconFrYellow,17+deltax,addstart+1+startstories+i*stepstories,this.mainWindowBitmap);
					else
						this.putBitmapAlpha(sideIconFrYellowOff,17+deltax,addstart+1+startstories+i*stepstories,this.mainWindowBitmap);
				}
			}
			
			// The bottom block is placed from totalrows, not from the rows just drawn. With 72
			// strips and deltay 4, the separator lands at y=312 and the menu starts at 318.
			offset=this.totalrows*4+20+deltay;
			
			rect = new Rectangle(2+deltax,offset,this.mainWindowBitmap.Size.Width-6-deltax-rmargin, 1);
			// Reuses drawBrush_sep_1 and drawBrush_sep_2 as last assigned above.
			g.DrawRectangle(new Pen(drawBrush_sep_1), rect );
			
			rect = new Rectangle(2+deltax,offset+1,this.mainWindowBitmap.Size.Width-6-deltax-rmargin, 1);
			g.DrawRectangle(new Pen(drawBrush_sep_2), rect );
				
			SolidBrush drawMenuColor_on = new SolidBrush(Color.FromArgb(255, 255, 255, 255));
			SolidBrush drawMenuColor_off = new SolidBrush(Color.FromArgb(255, 0, 0, 0));
			
			int startmenu=offset+2+deltay;
			int stepmenu=16;
			
			// Codes 96 to 98 map to rows (itemsel-96)*16 px below startmenu.
			if (itemsel>=96 && itemsel<=98)
			{
				Rectangle hiRect = new Rectangle(1+deltax,startmenu+(itemsel-96)*stepmenu,this.mainWindowBitmap.Size.Width-2-deltax-rmargin,14);
				SolidBrush drawHighlight_1=new SolidBrush(Color.FromArgb(255, 70, 137, 215));
				g.FillRectangle(drawHighlight_1, hiRect );
			}
			
			if (itemsel==96)
			{
				g.DrawString("Preferences...", drawFont, drawMenuColor_on, sideIconTextColumn,startmenu);
			}
			else
			{
				g.DrawString("Preferences...", drawFont, drawMenuColor_off, sideIconTextColumn,startmenu);
			}
			
			if (itemsel==97)
			{
				g.DrawString("About DiggUpdate for Windows", drawFont, drawMenuColor_on, sideIconTextColumn,startmenu+stepmenu);
			}
			else
			{
				g.DrawString("About DiggUpdate for Windows", drawFont, drawMenuColor_off, sideIconTextColumn,startmenu+stepmenu);
			}
			
			if (itemsel==98)
			{
				g.DrawString("Quit", drawFont, drawMenuColor_on, sideIconTextColumn,startmenu+stepmenu+stepmenu);
			}
			else
			{
				g.DrawString("Quit", drawFont, drawMenuColor_off, sideIconTextColumn,startmenu+stepmenu+stepmenu);
			}
			
			this.putBitmapAlpha(sideMenuPref,17+deltax,1+startmenu,this.mainWindowBitmap);
			this.putBitmapAlpha(sideMenuAbout,17+deltax,1+startmenu+stepmenu,this.mainWindowBitmap);
			// Quit switches to its second icon while hovered.
			if (itemsel==98)
				this.putBitmapAlpha(sideMenuQuit2,17+deltax,1+startmenu+stepmenu+stepmenu,this.mainWindowBitmap);
			else
				this.putBitmapAlpha(sideMenuQuit,17+deltax,1+startmenu+stepmenu+stepmenu,this.mainWindowBitmap);
			
			drawBrush.Dispose(); drawBrush_gray.Dispose(); drawBrush_lightgray.Dispose(); drawFont.Dispose(); drawFont_small.Dispose();
			g.Dispose();
			
			// Mode 1 pushes the pixels straight to the layered window; mode 0 shows them as the
			// background image.
			if (winMode==1)
			{
				this.SelectBitmap(mainWindowBitmap,255);
			}
			else
			{
				this.BackgroundImage=mainWindowBitmap;
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(500, 230);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "duMenu";
			this.Text = "duMenu";
			this.Click += new System.EventHandler(this.duMenu_Click);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.duMenu_MouseMove);
			this.MouseLeave += new System.EventHandler(this.duMenu_MouseLeave);

		}
		#endregion
		/// <summary>
		/// Converts the bitmap to a GDI bitmap, selects it into a memory DC compatible with the
		/// screen, and calls UpdateLayeredWindow at the form's current Left/Top. Per-pixel alpha is
		/// scaled by inAlpha, where 0 is invisible and 255 is full. The window needs the
		/// WS_EX_LAYERED style from CreateParams.
		/// </summary>
		public void SelectBitmap(Bitmap bitmap, int inAlpha)
		{
			if ((bitmap.PixelFormat & PixelFormat.Indexed) > 0)
				throw new ApplicationException("The bitmap must be 32bpp with alpha-channel.");
			
			IntPtr screenDc = APIHelp.GetDC(IntPtr.Zero);
			IntPtr memDc = APIHelp.CreateCompatibleDC(screenDc);
			IntPtr hBitmap = IntPtr.Zero, oldBitmap = IntPtr.Zero;
			try
			{
				hBitmap = bitmap.GetHbitmap(Color.FromArgb(0x00));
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
				// Runs even when a call above throws. The old selection is restored before the GDI
				// bitmap is deleted, because a bitmap still selected into a DC should not be
				// deleted.
				APIHelp.ReleaseDC(IntPtr.Zero, screenDc);
				if (hBitmap != IntPtr.Zero)
				{
					APIHelp.SelectObject(memDc, oldBitmap);
					APIHelp.DeleteObject(hBitmap);
				}
				APIHelp.DeleteDC(memDc);
			}
		}

		/// <summary>
		/// Converts pointer Y to an itemsel code using render's geometry, testing the fixed rows
		/// first. A Y on a separator or description line matches nothing, so the previous highlight
		/// stays.
		/// </summary>
		private void duMenu_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int my=e.Y;
			
			int startstories=56+deltay;
			
			int stepstories=30;
			
			// Equals render's startmenu: totalrows*4+20+deltay, plus 2+deltay. With 72 strips and
			// deltay 4, Preferences covers 318..333, About 334..349 and Quit 350..365.
			int startmenu=this.totalrows*4+22+deltay*2;
			int stepmenu=16;
			
			int tr=0;
			int tr2=0;
			
			if (progConf.duDisplayhpstories) tr=this.progConf.duNumfpstories;
			if (progConf.duDisplayfrienddiggs && progConf.duUsername.Length>0) tr2=this.progConf.duNumFriendstories;
			
			// Total story codes, the same counts buildMenuBg used for the height.
			int tstories=tr+tr2;
			
			if (my>=30+deltay && my<44+deltay)
			{
				this.itemsel=99;
				this.render();
				return;
			}
			if (my>=startmenu && my<startmenu+stepmenu)
			{
				this.itemsel=96;
				this.render();
				return;
			}
			if (my>=startmenu+stepmenu && my<startmenu+stepmenu*2)
			{
				this.itemsel=97;
				this.render();
				return;
			}
			if (my>=startmenu+stepmenu*2 && my<startmenu+stepmenu*3)
			{
				this.itemsel=98;
				this.render();
				return;
			}
			for (int i=0;i<tstories;i++)
			{
				// Only the 12-px title line of a story responds to hover. Its description line
				// does not. Friend stories sit 8 px lower, below the front-page block's gap.
				int gap=(progConf.duDisplayhpstories && i>=tr)?8:0;
				if (my>=startstories+stepstories*i+gap && my<startstories+stepstories*i+gap+12)
				{
					this.itemsel=i;
					this.render();
					return;
				}
			}
		}

		private void duMenu_MouseLeave(object sender, System.EventArgs e)
		{
			// Leaving the form clears the highlight, so a later click does nothing until the
			// pointer moves over a row again.
			this.itemsel=-1;
			this.render();
		}

		/// <summary>
		/// Acts on the row that duMenu_MouseMove last set, then hides the menu and clears
		/// controller.menuOpen for every handled case except Quit.
		/// </summary>
		private void duMenu_Click(object sender, System.EventArgs e)
		{
			controllerWindow controller=(controllerWindow)this.parForm;
			if (itemsel<96)
			{
				if (itemsel<0)
					return;
				// Front-page codes index fpFeed directly.
				if (progConf.duDisplayhpstories && itemsel<this.progConf.duNumfpstories)
				{
					openLink(fpFeed.rsselList[itemsel].link);
					controller.menuOpen=false;
					this.Hide();
				}
				else
				{
					if (progConf.duDisplayfrienddiggs)
					{
						if (progConf.duDisplayhpstories)
						{
							// Friend codes are offset by the front-page count. With 3 front-page
							// stories, code 5 opens friend entry 2.
							if (itemsel>=this.progConf.duNumfpstories)
							{	
								openLink(frFeed.rsselList[itemsel-this.progConf.duNumfpstories].link);
								controller.menuOpen=false;
								this.Hide();
							}
						}
						else
						{
							openLink(frFeed.rsselList[itemsel].link);
							controller.menuOpen=false;
							this.Hide();
						}
					}
				}
			}
			else
			{
				if (itemsel==96)
				{
					// prefOpen stops a second Preferences window from being created; the menu
					// hides either way.
					if (controller.prefOpen==false)
					{
						controller.prefOpen=true;
						controller.prefWindow=new Preferences(winMode,ref progConf,this.parForm);
					}
					controller.menuOpen=false;
					this.Hide();
				}
				else
				{
					if (itemsel==97)
					{
						// aboutOpen guards the About window the same way.
						if (controller.aboutOpen==false)
						{
							controller.aboutOpen=true;
							controller.abWindow=new aboutWindow(winMode,this.parForm);
						}
						controller.menuOpen=false;
						this.Hide();
					
					}
					else
					{
						if (itemsel==98)
						{
							// Saves the configuration and disposes the tray icon before the
							// application exits.
							controller.programConfiguration.saveConfiguration();
							controller.notifyIcon1.Dispose();
							this.Hide();
							Application.Exit();
						}
						else
						{
							if (itemsel==99)
							{
								// Flips the flag that render reads, so the next repaint shows the
								// opposite label.
								controller.updatePaused=!controller.updatePaused;
								controller.menuOpen=false;
								this.Hide();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Opens only absolute http or https links through the shell. Null, malformed or
		/// other-scheme text is ignored without error.
		/// </summary>
		private static void openLink(string link)
		{
			Uri uri;
			if (Uri.TryCreate(link, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
				System.Diagnostics.Process.Start(uri.AbsoluteUri);
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				// CreateParams is read when the window handle is created, so winMode must already
				// hold 1 by then for the window to be layered.
				if (this.winMode==1)
					cp.ExStyle |= APIHelp.WS_EX_LAYERED;
				return cp;
			}
		}
	}
}

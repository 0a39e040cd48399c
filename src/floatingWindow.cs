/*
 * Shows feed stories one at a time in a borderless bubble that drops in from above the screen with
 * a bounce and slides back up when closed. The constructor loads the artwork and starts timer1;
 * loadFeed renders the first story; the mouse handlers redraw the frame for hover highlights, step
 * through stories, open links, or start timer2, which hides and disposes the form. Each render
 * copies a clean background, draws text, overlays icons pixel by pixel, then shows the frame as
 * BackgroundImage in mode 0 or as a per-pixel-alpha layered window in mode 1. Drawing and
 * hit-testing use the same fixed coordinates shifted by deltax/deltay.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;

namespace DiggUpdate
{
	public class floatingWindow : System.Windows.Forms.Form
	{
		/// <summary>
		/// Untouched copy of the background image; drawDiggStory clones it for every frame, so
		/// mainWindowBitmap always holds only the most recent render.
		/// </summary>
		private Bitmap mainWindowBitmapBackup;
		// images for bubble
		private Bitmap mainWindowBitmap;
		/// <summary>
		/// The three go-left images are not loaded; the constructor mirrors the go-right ones
		/// horizontally.
		/// </summary>
		private Bitmap gorightOff,gorightOn,gorightHigh,goleftOff,goleftOn,goleftHigh,close,closeHigh,diggitHigh;
		private Bitmap greenBox;
		private rssFeed diggFeed;
		private System.Windows.Forms.Timer timer1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer timer2;
		/// <summary>
		/// ypoz and vertvel are the drop-in position and speed advanced by timer1; grav grows after
		/// each bounce, and sincounter caps the total animation time.
		/// </summary>
		private float sincounter=0.0f,vertvel=0.0f,ypoz=-150.0f,grav=0.5f;
		/// <summary>
		/// wypos is the resting y that timer2 starts sliding up from; winx is the fixed x used by
		/// both animations.
		/// </summary>
		private int wypos=-13,winx=120;
		private int winMode; // 0 means regular window, 1 means transparent
		private bool isClosing=false;
		/// <summary>
		/// Stays -1 until loadFeed runs; the mouse handlers check it before reading diggFeed.
		/// </summary>
		private int currStory=-1;
		/// <summary>
		/// Zero in mode 1; mode 0 sets -35/-17, which shifts every draw position and hit rectangle
		/// 35 px left and 17 px up.
		/// </summary>
		private int deltax=0,deltay=0;
		private duConfiguration theConf;
		/// <summary>
		/// 18x18 thumbnails indexed by story position, so story id n uses entry n-1; null entries
		/// are skipped when drawing.
		/// </summary>
		private Bitmap[] nickImages=null;
		public bool isOpen=false;
		
		[DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
		[DllImport("user32.dll")]
		protected static extern bool SetWindowPos(IntPtr hWnd,int hWndInsertAfter,int X,int Y,int cx,int cy,uint uFlags);

		/// <summary>
		/// winMode is assigned before the window handle is first created through Show or
		/// this.Handle, because CreateParams reads it at that moment to add the layered style.
		/// </summary>
		public floatingWindow(int mode,Bitmap[] imgarr,ref duConfiguration duconf)
		{
			InitializeComponent();
			winMode=mode;
			theConf=duconf;
			isOpen=false;
			// Both modes start the form off-screen above the top edge, so timer1 can bring it down
			// into view.
			if(mode==0){
				deltax=-35;
				deltay=-17;
				mainWindowBitmap=(Bitmap)Image.FromFile("images/diggwindowTns.png");
			}else{
				mainWindowBitmap=(Bitmap)Image.FromFile("images/diggwindowT.png");
			}
			mainWindowBitmapBackup=(Bitmap)mainWindowBitmap.Clone();
			gorightOff=(Bitmap)Image.FromFile("images/go-next-off.png");
			gorightOn=(Bitmap)Image.FromFile("images/go-next.png");
			gorightHigh=(Bitmap)Image.FromFile("images/go-next-high.png");
			goleftOff=(Bitmap)gorightOff.Clone();goleftOff.RotateFlip(RotateFlipType.RotateNoneFlipX);
			goleftOn=(Bitmap)gorightOn.Clone();goleftOn.RotateFlip(RotateFlipType.RotateNoneFlipX);
			goleftHigh=(Bitmap)gorightHigh.Clone();goleftHigh.RotateFlip(RotateFlipType.RotateNoneFlipX);
			close=(Bitmap)Image.FromFile("images/close.png");
			closeHigh=(Bitmap)Image.FromFile("images/close-high.png");
			diggitHigh=(Bitmap)Image.FromFile("images/diggit.png");
			greenBox=(Bitmap)Image.FromFile("images/DiggBoxGreen.png");
			if(imgarr!=null){
				nickImages=new Bitmap[imgarr.Length];
				for(int i=0;i<nickImages.Length;i++){
					if(imgarr[i]!=null){
						// Thumbnails are made once here so every redraw can copy them without
						// scaling again.
						nickImages[i]=(Bitmap)imgarr[i].GetThumbnailImage(18,18,null,IntPtr.Zero);
					}
				}
			}
			if(mode==0){
				this.BackgroundImage=mainWindowBitmap;
				this.Location=new Point(0,-400);
				this.Show();
			}else{
				this.ShowInTaskbar=false;
				this.Size=mainWindowBitmap.Size;
				this.Location=new Point(0,-200);
				// Pushed at alpha 0 first, so the layered window is fully transparent until
				// setNextArrow redraws it at the configured transparency.
				SelectBitmap(mainWindowBitmap,0);
				// Win32 SW_SHOWNOACTIVATE shows the window without taking focus.
				ShowWindow(this.Handle,4);
				// hWndInsertAfter -1 is HWND_TOPMOST and 0x0010 is SWP_NOACTIVATE, so the bubble
				// stays above other windows and does not steal focus.
				SetWindowPos(this.Handle,-1,0,-200,this.Width,this.Height,0x0010);
				setNextArrow();
			}
			timer1.Start();
		}
		/// <summary>
		/// Expects rsselList to have at least one entry, since element 0 is read directly; setting
		/// currStory to 0 turns on hover and click handling.
		/// </summary>
		public void loadFeed(rssFeed fd){
			diggFeed=fd;
			currStory=0;
			drawDiggStory(currStory+1,diggFeed.rsselList.Length,diggFeed.rsselList[0].title,
			              diggFeed.rsselList[0].submitterNick,
			              diggFeed.rsselList[0].pubDate,
			              diggFeed.rsselList[0].description,
			              Convert.ToInt32(diggFeed.rsselList[0].commentCount),
			              diggFeed.rsselList[0].category,
			              Convert.ToInt32(diggFeed.rsselList[0].diggCount),
			              255,false,false,false,false,diggFeed.rsselList[0].isByFriend);
			if(winMode==0){
				this.BackgroundImage=mainWindowBitmap;
			}else{
				// Transparency is a percentage scaled to a byte with integer math, for example 80
				// gives 80*255/100 = 204, and 100 gives 255.
				SelectBitmap(mainWindowBitmap,((theConf.duTransparency*255)/100));
			}
			isOpen=true;
		}
		public void drawDiggStory(int id,int of,string title,
		                          string bywho,string submittedwhen,
		                          string text,int comments,string category,
		                          int diggCount,int alpha,
		                          bool underlineTitle,bool underlineComments,
		                          bool underlineEmail,bool underlineCategory,
		                          bool byfriend){
			// A 60-character title becomes its first 46 characters plus "...", so no more than 49
			// characters are drawn.
			if(title.Length>46){
				title=title.Substring(0,46)+"...";
			}
			// Each redraw starts from the clean backup, so earlier hover underlines and arrow
			// images do not build up. The last frame is let go; callers show the new one.
			mainWindowBitmap.Dispose();
			mainWindowBitmap=(Bitmap)mainWindowBitmapBackup.Clone();
			
			Graphics g=Graphics.FromImage(mainWindowBitmap);
			if(byfriend){
				// The green box is copied into the frame before any text is drawn, so the text
				// appears on top of it.
				putBitmap(greenBox,42+deltax,56+deltay);
			}
			Font f;
			if(underlineTitle){
				f=new Font("Arial",18,FontStyle.Underline);
			}else{
				f=new Font("Arial",18,FontStyle.Regular);
			}
			
			Font fa=new Font("Arial",11,FontStyle.Bold);
			
			Font f2=new Font("Arial",13);
			Font f4;
			if (underlineComments){
				f4=new Font("Arial",11,FontStyle.Bold|FontStyle.Underline);
			}else{
				f4=new Font("Arial",11,FontStyle.Bold);
			}
			Font f3;
			if(underlineEmail){
				f3=new Font("Arial",11,FontStyle.Bold|FontStyle.Underline);
			}else{
				f3=new Font("Arial",11,FontStyle.Bold);
			}
			Font f4b;
			if(underlineCategory){
				f4b=new Font("Arial",11,FontStyle.Bold|FontStyle.Underline);
			}else{
				f4b=new Font("Arial",11,FontStyle.Bold);
			}
			Font bsdum=new Font("Arial",19,FontStyle.Regular);
			Font fdz=new Font("Arial",12,FontStyle.Bold);
			SolidBrush s=new SolidBrush(Color.FromArgb(255,0,102,204));
			SolidBrush s2=new SolidBrush(Color.FromArgb(255,100,100,100));
			SolidBrush s3=new SolidBrush(Color.FromArgb(255,0,0,0));
			// The description wraps inside this 400x46 box; text that does not fit is cut off.
			RectangleF rf=new RectangleF(102+deltax,85+deltay,400,46);
			RectangleF rf2=new RectangleF(37+deltax,64+deltay,59,20);
			
			StringFormat sf=new StringFormat();
			sf.Alignment=StringAlignment.Center; //horizontal
			
			g.DrawString("Displaying "+id.ToString()+" of "+of.ToString(),
			             fdz,s2,50+deltax,20+deltay);
			g.DrawString(title,f,s,102+deltax,40+deltay);
			g.DrawString("Submitted by "+bywho+" on "+submittedwhen,fa,s2,127+deltax,66+deltay);
			g.DrawString(text,f2,s3,rf);
			// A one-digit count gets two leading spaces so it lines up with wider counts; longer
			// counts are drawn unchanged.
			if(comments.ToString().Length==1){
				g.DrawString("  "+comments.ToString()+" comments",
				             f4,s,123+deltax,135+deltay);
			}else 
			if(comments.ToString().Length>2){
				g.DrawString(comments.ToString()+" comments",f4,s,123+deltax,135+deltay);
			}else{
				g.DrawString(comments.ToString()+" comments",f4,s,123+deltax,135+deltay);
			}
			g.DrawString("email this",f3,s,210+deltax,135+deltay);
			g.DrawString(category,f4b,s,330+deltax,135+deltay);
			Font fds=new Font("Arial",11,FontStyle.Bold);
			// The bars and the "category:" label fall between the "email this" and category links
			// drawn at the same baseline.
			g.DrawString("|                    | category:",fds,s2,203+deltax,135+deltay);
			
			// The digg count is centred horizontally in the 59x20 box rf2.
			g.DrawString(diggCount.ToString(),bsdum,s2,rf2,sf);
			s.Dispose();s2.Dispose();s3.Dispose();g.Dispose();
			f.Dispose();fa.Dispose();f2.Dispose();f4.Dispose();f3.Dispose();f4b.Dispose();bsdum.Dispose();fdz.Dispose();fds.Dispose();sf.Dispose();
			// The avatar is copied after the Graphics object is disposed, so it sits on top of any
			// text underneath it.
			if((nickImages!=null) && (nickImages[id-1]!=null)){
				putBitmap(nickImages[id-1],102+deltax,60+deltay);
			}
		}
		/// <summary>
		/// Draws a fixed sample story and sends it to the layered window; the constructor calls it
		/// only in mode 1, before any feed exists.
		/// </summary>
		public void setNextArrow(){
			drawDiggStory(1,10,"How much do you \"Google\" in one year?",
			              "joeschmidt",
			              "Sun, 02 Apr 2006 15:11:45 GMT"
			              ,"Google's personalized home page keeps a search history of every query you've performed. I analyzed mine and found the results to be a little shocking. Check out why...",38,"links",187,255
			              ,false,false,false,false,false);
			SelectBitmap(mainWindowBitmap, ((this.theConf.duTransparency*255)/100));
		}
		/// <summary>
		/// Copies bm into the current frame one pixel at a time with alpha forced to 255, so
		/// transparent pixels in bm become opaque; the target rectangle must lie inside
		/// mainWindowBitmap, or SetPixel throws.
		/// </summary>
		private void putBitmap(Bitmap bm,int px,int py){
			int x,y;
			Color c;
	        for(y=0;y<bm.Size.Height;y++){
	        	for(x=0;x<bm.Size.Width;x++){
	        		c=bm.GetPixel(x,y);
	        		mainWindowBitmap.SetPixel(x+px,y+py,Color.FromArgb(255,c.R,c.G,c.B));
	        	}
	        }
		}
		/// <summary>
		/// Mode-1 output path: sends the bitmap to the layered window with its own per-pixel alpha,
		/// scaled by inAlpha (0 to 255) as a constant opacity.
		/// </summary>
		public void SelectBitmap(Bitmap bitmap, Int32 inAlpha) { 
			// A bitmap without an alpha channel is rejected here, before any GDI handle is
			// created, so the finally block never has to release one.
			if ((bitmap.PixelFormat&PixelFormat.Alpha)==PixelFormat.Undefined){
				throw new ApplicationException("The bitmap must be 32bpp with alpha-channel.");
			}
			IntPtr hdcBits = APIHelp.GetDC(IntPtr.Zero);							// Make a DC
			IntPtr hMemBits = APIHelp.CreateCompatibleDC(hdcBits);					// Make a DC
			IntPtr hBlendBits = IntPtr.Zero;
			IntPtr hOldBits = IntPtr.Zero;
			try{
				hBlendBits = bitmap.GetHbitmap(Color.FromArgb(0));					// Get GDI resource-handle for Bitmap
				hOldBits = APIHelp.SelectObject(hMemBits, hBlendBits);				// Select into bits DC
				APIHelp.Size sizeB = new APIHelp.Size(bitmap.Width, bitmap.Height);		// context size = bitmap size
				APIHelp.Point zeroPointBits = new APIHelp.Point(0, 0);					// always source top-left
				APIHelp.Point point=new APIHelp.Point(this.Left,this.Top);				// destination top-left
				APIHelp.BLENDFUNCTION blend = new APIHelp.BLENDFUNCTION();			// Feed in alpha:
				blend.BlendOp = APIHelp.AC_SRC_OVER;
				blend.BlendFlags = 0;
				blend.SourceConstantAlpha = (byte)inAlpha;
				blend.AlphaFormat=APIHelp.AC_SRC_ALPHA;
				// The window takes its size and position from the bitmap and the Left/Top passed
				// here, not from the Form.
				APIHelp.UpdateLayeredWindow(Handle,hdcBits,ref point,
				                                       ref sizeB, hMemBits,ref zeroPointBits, 
				                                       0,ref blend, APIHelp.ULW_ALPHA);
			}finally{
				APIHelp.ReleaseDC(IntPtr.Zero, hdcBits);
				// The old object is selected back into the memory DC before the bitmap is deleted,
				// because GDI will not delete a bitmap still selected into a DC.
				if (hBlendBits != IntPtr.Zero){ 
					APIHelp.SelectObject(hMemBits, hOldBits);
					APIHelp.DeleteObject(hBlendBits);
				}
				APIHelp.DeleteDC(hMemBits);
			}
		}
		protected override CreateParams CreateParams {
		  get { 
		    CreateParams cp = base.CreateParams;
		    if(winMode==1){
		    	// UpdateLayeredWindow in SelectBitmap only works on a window with this style, so
		    	// mode 1 needs it set at creation.
		    	cp.ExStyle |= APIHelp.WS_EX_LAYERED;
		    }
		    return cp;
		  }
		}
		private void floatingWindow_Load(object sender, EventArgs e)
		{
		}
		
		void floatingWindow_MouseDown(object sender, MouseEventArgs e)
		{
		}
		
		void floatingWindow_MouseMove(object sender, MouseEventArgs e)
		{
		}
		
		/// <summary>
		/// Both timers tick every 10 ms: timer1 runs the drop-in and timer2 the slide-out. The
		/// mouse events are wired to the handlers whose names end in _1.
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
			this.timer2.Tick += new System.EventHandler(this.timer2_Tick_1);
			// 
			// floatingWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(500, 139);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "floatingWindow";
			this.ShowInTaskbar = false;
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.floatingWindow_MouseDown_1);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.floatingWindow_MouseMove_1);
		}
		
		void timer1_Tick_1(object sender, EventArgs e)
		{
			// With duOpeningspeed at 100, each bounce adds 0.21 to gravity, and the time cap is
			// 1.9*(100*1.53/100) = 2.907, reached after about 291 ticks at 0.01 per tick.
			float dampedVelocity=0.21f*theConf.duOpeningspeed/100.0f;
			float timeToMove=1.9f*((200-theConf.duOpeningspeed)*1.53f/100.0f);
			int desty;
			if(winMode==0){
				desty=2;
			}else{
				desty=-13;
			}
			// Example in mode 1: starting from ypoz -150 with grav 0.5, tick 23 reaches speed 11.5
			// and ypoz -12, which passes -13, so ypoz is clamped and the window bounces up.
			vertvel+=grav;
			ypoz+=vertvel;
			if(ypoz>desty){
				ypoz=desty;
				// The window settles once it lands slower than 1.5 px per tick; otherwise the
				// speed is reversed and gravity is raised, so each bounce is shorter than the
				// last.
				if(vertvel<1.5f){
					wypos=desty;this.Location=new Point(winx,desty);
					timer1.Stop();
				}else{
					vertvel=-vertvel;
					grav+=dampedVelocity;
				}
			}
			sincounter+=0.01f;this.Location=new Point(winx,(int)ypoz);
			// Stops the animation at the time cap even if the bounces have not settled, and snaps
			// the window to its resting y.
			if(sincounter>timeToMove){
				wypos=desty;this.Location=new Point(winx,desty);
				timer1.Stop();
			}
		}
		
		void timer2_Tick_1(object sender, EventArgs e)
		{
			// The position is set before the step up, so the first tick still shows the resting y;
			// from -13 it takes 40 ticks of 4 px to reach -170.
			this.Location=new Point(winx,wypos);
			wypos-=4;
			if(wypos<=-170){
				wypos=-170;
				this.Location=new Point(winx,-170);
				timer2.Stop();
				isOpen=false;
				// Hiding and disposing end the form's life, so isOpen is false from here on and
				// the form cannot be shown again.
				this.Hide();
				this.Dispose();
			}
		}
		void floatingWindow_MouseMove_1(object sender, MouseEventArgs e)
		{
			// Hover effects are ignored while either animation runs, so the window is not redrawn
			// mid-move, and before a feed is loaded, since the arrows read it.
			if(timer1.Enabled||timer2.Enabled||currStory<0){
				return;
			}
			bool underlineTitle=false,underlineComments=false,underlineEmail=false,underlineCategory=false;
			// These four rectangles are the same ones floatingWindow_MouseDown_1 uses, so the link
			// that is underlined is the one that opens on click.
			if((e.X>=100+deltax)&&(e.X<534+deltax)&&
			   (e.Y>=40+deltay)&&(e.Y<60+deltay)){
				//Title
				underlineTitle=true;
			}
			if((e.X>=121+deltax)&&(e.X<206+deltax)&&
			   (e.Y>=134+deltay)&&(e.Y<148+deltay)){
				//comments
				underlineComments=true;
			}
			if((e.X>=210+deltax)&&(e.X<270+deltax)&&
			   (e.Y>=134+deltay)&&(e.Y<148+deltay)){
				//email
				underlineEmail=true;
			}
			if((e.X>=330+deltax)&&(e.X<416+deltax)&&
			   (e.Y>=134+deltay)&&(e.Y<148+deltay)){
				//category
				underlineCategory=true;
			}
			// The story is redrawn first, so the arrow, close and diggit images below are copied
			// on top of the fresh frame.
			drawDiggStory(currStory+1,diggFeed.rsselList.Length,
			              diggFeed.rsselList[currStory].title,
			              diggFeed.rsselList[currStory].submitterNick,
			              diggFeed.rsselList[currStory].pubDate,
			              diggFeed.rsselList[currStory].description,
			              Convert.ToInt32(diggFeed.rsselList[currStory].commentCount),
			              diggFeed.rsselList[currStory].category,
			              Convert.ToInt32(diggFeed.rsselList[currStory].diggCount),
			              255,underlineTitle,underlineComments,underlineEmail,underlineCategory,diggFeed.rsselList[currStory].isByFriend);
			if((e.X>=192+deltax)&&(e.X<207+deltax)&&
			   (e.Y>=2+deltay)&&(e.Y<34+deltay)){
				//go right
				if(currStory<diggFeed.rsselList.Length-1){
					putBitmap(gorightHigh,193+deltax,20+deltay);
				}else{
					putBitmap(gorightOff,193+deltax,20+deltay);
				}
			}else{
				if(currStory<diggFeed.rsselList.Length-1){
					putBitmap(gorightOn,193+deltax,20+deltay);
				}else{
					putBitmap(gorightOff,193+deltax,20+deltay);
				}
			}
			if((e.X>=172+deltax)&&(e.X<187+deltax)&&
			   (e.Y>=2+deltay)&&(e.Y<34+deltay)){
				//go left
				if(currStory>0){
					putBitmap(goleftHigh,172+deltax,20+deltay);
				}else{
					putBitmap(goleftOff,172+deltax,20+deltay);
				}
			}else{
				if(currStory>0){
					putBitmap(goleftOn,172+deltax,20+deltay);
				}else{
					putBitmap(goleftOff,172+deltax,20+deltay);
				}
			}
			if((e.X>=518+deltax)&&(e.X<533+deltax)&&
			   (e.Y>=19+deltay)&&(e.Y<35+deltay)){
				//close
				putBitmap(closeHigh,518+deltax,19+deltay);
			}else{
				putBitmap(close,518+deltax,19+deltay);
			}
			// The diggit highlight is only copied while the pointer is over it; otherwise the
			// plain background from the backup shows through.
			int dox=42,doy=106;
			if((e.X>=dox+deltax)&&(e.X<dox+51+deltax)&&
			   (e.Y>=doy+deltay)&&(e.Y<doy+24+deltay)){
				//diggit
				putBitmap(diggitHigh,dox+deltax,doy+deltay);
			}
			if(winMode==0){
				this.BackgroundImage=mainWindowBitmap;
			}else{
				SelectBitmap(mainWindowBitmap,((theConf.duTransparency*255)/100));
			}
		}
		/// <summary>
		/// Only absolute http or https URIs are opened; anything else, including an unparsable
		/// link, is ignored without an error.
		/// </summary>
		private static void openWebLink(string link){
			Uri u;
			if(Uri.TryCreate(link,UriKind.Absolute,out u)&&
			   (u.Scheme==Uri.UriSchemeHttp||u.Scheme==Uri.UriSchemeHttps)){
				System.Diagnostics.Process.Start(u.AbsoluteUri);
			}
		}
		/// <summary>
		/// Skips the first 16 characters and returns the text before the next slash, so a link
		/// whose remaining text is "tech/item" yields "tech". It returns "-" when there is no slash
		/// or the slash comes first, and expects a link of at least 16 characters.
		/// </summary>
		private string getCat(string cl){
			string s=cl.Substring(16);
			int i=s.IndexOf("/");
			if(i>0){
				return s.Substring(0,i);
			}
			return "-";
		}
		void floatingWindow_MouseDown_1(object sender, MouseEventArgs e)
		{
			if(e.Button==MouseButtons.Left){
				// The title, comments and diggit areas all open the story link; the currStory
				// check stops a click before loadFeed from reading diggFeed.
				if((e.X>=100+deltax)&&(e.X<534+deltax)&&
				   (e.Y>=40+deltay)&&(e.Y<60+deltay)&&currStory>=0){
					//Title
					openWebLink(diggFeed.rsselList[currStory].link);
				}
				if((e.X>=121+deltax)&&(e.X<206+deltax)&&
				   (e.Y>=134+deltay)&&(e.Y<148+deltay)&&currStory>=0){
					//comments
					openWebLink(diggFeed.rsselList[currStory].link);
				}
				if((e.X>=210+deltax)&&(e.X<270+deltax)&&
				   (e.Y>=134+deltay)&&(e.Y<148+deltay)&&currStory>=0){
					//email
					System.Diagnostics.Process.Start("mailto:?subject="+Uri.EscapeDataString(diggFeed.rsselList[currStory].title??"")+
						"&body="+Uri.EscapeDataString(diggFeed.rsselList[currStory].link??""));
				}
				if((e.X>=330+deltax)&&(e.X<416+deltax)&&
				   (e.Y>=134+deltay)&&(e.Y<148+deltay)&&currStory>=0){
					//category
					string category=getCat(diggFeed.rsselList[currStory].link);
					// "-" from getCat means no category was found, so nothing is opened.
					if(category!="-"){
						System.Diagnostics.Process.Start("http://digg.com/"+category);
					}
				}
				
				// Arrows and close are tested as an else-if chain because their rectangles do not
				// overlap, so at most one of them acts on a click.
				if((e.X>=192+deltax)&&(e.X<207+deltax)&&
				   (e.Y>=2+deltay)&&(e.Y<34+deltay)){
					//go right
					if(currStory<0)return;
					if(currStory<diggFeed.rsselList.Length-1){
						currStory++;
						drawDiggStory(currStory+1,diggFeed.rsselList.Length,
						              diggFeed.rsselList[currStory].title,
						              diggFeed.rsselList[currStory].submitterNick,
						              diggFeed.rsselList[currStory].pubDate,
						              diggFeed.rsselList[currStory].description,
						              Convert.ToInt32(diggFeed.rsselList[currStory].commentCount),
						              diggFeed.rsselList[currStory].category,
						              Convert.ToInt32(diggFeed.rsselList[currStory].diggCount),
						              255,
						              false,false,false,false,
						              diggFeed.rsselList[currStory].isByFriend);
						putBitmap(gorightOn,193+deltax,20+deltay);
						// The left arrow is lit because, after moving right, an earlier story
						// always exists.
						putBitmap(goleftOn,172+deltax,20+deltay);
						if(winMode==0){
							this.BackgroundImage=mainWindowBitmap;
						}else{
							SelectBitmap(mainWindowBitmap,((theConf.duTransparency*255)/100));
						}
					}
				}else
				if((e.X>=172+deltax)&&(e.X<187+deltax)&&
				   (e.Y>=2+deltay)&&(e.Y<34+deltay)){
					//go left
					if(currStory>0){
						currStory--;
						drawDiggStory(currStory+1,diggFeed.rsselList.Length,
						              diggFeed.rsselList[currStory].title,
						              diggFeed.rsselList[currStory].submitterNick,
						              diggFeed.rsselList[currStory].pubDate,
						              diggFeed.rsselList[currStory].description,
						              Convert.ToInt32(diggFeed.rsselList[currStory].commentCount),
						              diggFeed.rsselList[currStory].category,
						              Convert.ToInt32(diggFeed.rsselList[currStory].diggCount),
						              255,
						              false,false,false,false,
						              diggFeed.rsselList[currStory].isByFriend);
						// The right arrow is lit because, after moving left, a later story always
						// exists; the left arrow is dimmed again on reaching the first story.
						putBitmap(gorightOn,193+deltax,20+deltay);
						if(currStory>0){
							putBitmap(goleftOn,172+deltax,20+deltay);
						}else{
							putBitmap(goleftOff,172+deltax,20+deltay);
						}
						if(winMode==0){
							this.BackgroundImage=mainWindowBitmap;
						}else{
							SelectBitmap(mainWindowBitmap,((theConf.duTransparency*255)/100));
						}
					}
				}else
				if((e.X>=518+deltax)&&(e.X<533+deltax)&&
				   (e.Y>=19+deltay)&&(e.Y<35+deltay)&&!isClosing){
					//close
					isClosing=true;
					timer2.Start();
				}
				int dox=42,doy=106;
				if((e.X>=dox+deltax)&&(e.X<dox+51+deltax)&&
				   (e.Y>=doy+deltay)&&(e.Y<doy+24+deltay)&&currStory>=0){
					//diggit
					openWebLink(diggFeed.rsselList[currStory].link);
				}
				
			}
		}
	}
}

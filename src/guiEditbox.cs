/*
 * A single-line text box drawn into a shared form bitmap. A click inside it gives it focus, and
 * key presses while focused append characters filtered by editboxType, or remove the last one, up
 * to maxtl characters. Each change sets mustRedraw. The next redraw rebuilds controlBm from the
 * focused or unfocused art, fills its transparent pixels from a parent snapshot, draws the text
 * and copies the result to (xs, ys). getValue returns the current text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DiggUpdate
{
	/// <summary>
	/// Summary description for guiEditbox.
	/// </summary>
	public class guiEditbox : guiComponent
	{
		Bitmap editboxNofocus ;
		Bitmap editboxFocus;
		Bitmap controlBm;
		Bitmap parentBitmap;

		int xs;
		int ys;
		string curtxt;
		bool large;
		int maxtl;
		int editboxType;  // 0-number, 1-decimal, 2-alphanumeric

		public guiEditbox(int ucx, int ucy, string txt, bool islarge, int mtl,Bitmap parbit, int edittype)
		{
			hasFocus = false;
			curtxt = txt;
			editboxType = edittype;
			
			xs = ucx;
			ys = ucy;
			large = islarge;
			maxtl = mtl;

			if (!islarge)
			{
				editboxNofocus = (Bitmap)Bitmap.FromFile("images/editboxNofocus.png");
				editboxFocus = (Bitmap)Bitmap.FromFile("images/editboxFocus.png");
			}
			else
			{
				editboxNofocus = (Bitmap)Bitmap.FromFile("images/editboxLargeNofocus.png");
				editboxFocus = (Bitmap)Bitmap.FromFile("images/editboxLargeFocus.png");
			}


			controlBm = (Bitmap)editboxFocus.Clone();
			parentBitmap = (Bitmap)parbit.Clone();
			
			mustRedraw = true;
		}

		public override string getValue()
		{
			return curtxt;
		}

		/// <summary>
		/// Copies bm's non-transparent pixels to destb at (px, py) with their own alpha;
		/// transparent pixels are filled from parentBitmap at (j+px+xx, i+py+yy) when fl is true
		/// and left untouched otherwise.
		/// </summary>
		void putBitmapAlpha(Bitmap bm, int px, int py, Bitmap destb, bool fl, int xx, int yy)
		{
			for (int i=0;i<bm.Size.Height;i++)
			{
				for (int j=0;j<bm.Size.Width;j++)
				{
					Color pixel = bm.GetPixel(j,i);

					if (pixel.A!=0)
					{
						destb.SetPixel(j+px,i+py,Color.FromArgb(pixel.A,pixel.R,pixel.G,pixel.B));
					}
					else
					{
						if (fl)
						{
							destb.SetPixel(j+px,i+py,parentBitmap.GetPixel(j+px+xx,i+py+yy));
						}
					}
				}
			}
		}

		public override void redraw(Bitmap destbm)
		{
			if (mustRedraw)
			{
				// The first pass works inside controlBm at offset 0, while xx and yy read the
				// parent snapshot at the control's real position; the final pass then skips only
				// pixels the snapshot itself left transparent.
				controlBm.Dispose();
				if (hasFocus)
				{
					controlBm = (Bitmap)editboxFocus.Clone();
					putBitmapAlpha(editboxFocus,0,0,controlBm,true,xs,ys);
				}
				else
				{
					controlBm = (Bitmap)editboxNofocus.Clone();
					putBitmapAlpha(editboxNofocus,0,0,controlBm,true,xs,ys);
				}
				
				Graphics g1 = Graphics.FromImage(controlBm);
				Font fnt = new Font("Arial",11,FontStyle.Bold);
				SolidBrush br = new SolidBrush(Color.FromArgb(255,0,0,0));
				// Text starts 4 pixels in and 6 down; anything past controlBm's edge is cut off.
				g1.DrawString(curtxt,fnt,br,4,6);
				g1.Dispose();
				fnt.Dispose();
				br.Dispose();
				
				putBitmapAlpha(controlBm,xs,ys,destbm,false,0,0);
				mustRedraw = false;
			}
		}

		public override void pumpMessage(eveent ev)
		{
			if (ev.typee==eveent.msgtypeMouseClick)
			{
				if (ev.mouseev.X>=xs)
				{
					if (ev.mouseev.X<xs+controlBm.Size.Width)
					{
						if (ev.mouseev.Y>=ys)
						{
							if (ev.mouseev.Y<ys+controlBm.Size.Height)
							{
								// Focus is set here and not cleared anywhere in this class.
								hasFocus = true;
								mustRedraw = true;
							}
						}
					}
				}
			}
			else
				if (ev.typee==eveent.msgtypeKeypress)
			{
				if (hasFocus)
				{
					char theKey = ev.keyeev.KeyChar; 

					// KeyChar 8 is Backspace; it is checked before the length limit, so it works
					// even at maxtl, and it does nothing on empty text.
					if (theKey==8)
					{
						if (curtxt.Length>0)
						{
							curtxt = curtxt.Substring(0,curtxt.Length-1);
							mustRedraw=true;
						}
					}
					else
					if (curtxt.Length<maxtl)
					{
						// Each filter returns early to drop the key; type 2 drops only Enter (13),
						// and any other type accepts every key.
						if (editboxType==0)
						{
							string addstr = ev.keyeev.KeyChar.ToString();

							if ((addstr=="0")||(addstr=="1")||(addstr=="2")||(addstr=="3")||(addstr=="4")||(addstr=="5")||(addstr=="6")||(addstr=="7")||(addstr=="8")||(addstr=="9"))
							{
							}
							else
							{
								return;
							}
						}
						else
						if (editboxType==1)
						{
							string addstr = ev.keyeev.KeyChar.ToString();
							
							if ((addstr=="0")||(addstr=="1")||(addstr=="2")||(addstr=="3")||(addstr=="4")||(addstr=="5")||(addstr=="6")||(addstr=="7")||(addstr=="8")||(addstr=="9")||(addstr=="."))
							{
							}
							else
							{
								return;
							}
						}
						else
						if (editboxType==2)
						{
							if (ev.keyeev.KeyChar==13)
							{
								return;
							}
						}

						curtxt = curtxt + ev.keyeev.KeyChar.ToString();
						mustRedraw=true;
					}
				}
			}
		}
	}
}

/*
 * Four radio buttons sharing one state, whichOne (0 to 3), drawn into a shared form bitmap. A
 * click inside one button's image selects that button and sets mustRedraw. The next redraw paints
 * the checked image at the selected position and the unchecked image at the other three. getValue
 * returns the selected index as a string.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DiggUpdate
{
	/// <summary>
	/// Summary description for guiOption.
	/// </summary>
	public class guiOption : guiComponent
	{
		/// <summary>
		/// Index of the selected button, in the order of the four coordinate pairs given to the
		/// constructor.
		/// </summary>
		public int whichOne;

		Bitmap checkedOption ;
		Bitmap uncheckedOption;
		Bitmap controlBm;
		Bitmap parentBitmap;
		
		int xs1;
		int xs2;
		int xs3;
		int xs4;

		int ys1;
		int ys2;
		int ys3;
		int ys4;

		public guiOption(int ucx1, int ucy1, int ucx2, int ucy2, 
			int ucx3, int ucy3, int ucx4, int ucy4,
			Bitmap parbit, int theOne)
		{
			hasFocus = false;
			whichOne = theOne;
			
			xs1 = ucx1;
			xs2 = ucx2;
			xs3 = ucx3;
			xs4 = ucx4;

			ys1 = ucy1;
			ys2 = ucy2;
			ys3 = ucy3;
			ys4 = ucy4;
			
			checkedOption = (Bitmap)Bitmap.FromFile("images/checkedOption.png");
			uncheckedOption = (Bitmap)Bitmap.FromFile("images/uncheckedOption.png");

			// Supplies the click box size for all four buttons: the checked image's width and
			// height.
			controlBm = (Bitmap)checkedOption.Clone();
			parentBitmap = (Bitmap)parbit.Clone();
			
			mustRedraw = true;
		}

		public override string getValue()
		{
			return whichOne.ToString();
		}


		/// <summary>
		/// Writes only non-transparent pixels, forcing their alpha to 255, and leaves the rest of
		/// destb as it was, so a newly drawn image replaces the old one only where the new image is
		/// opaque.
		/// </summary>
		void putBitmapAlpha(Bitmap bm, int px, int py, Bitmap destb)
		{
			for (int i=0;i<bm.Size.Height;i++)
			{
				for (int j=0;j<bm.Size.Width;j++)
				{
					Color pixel = bm.GetPixel(j,i);

					if (pixel.A!=0)
					{
						destb.SetPixel(j+px,i+py,Color.FromArgb(255,pixel.R,pixel.G,pixel.B));
					}
				}
			}
		}

		/// <summary>
		/// All four buttons are repainted together, since a change of selection affects two of
		/// them.
		/// </summary>
		public override void redraw(Bitmap destbm)
		{
			if (mustRedraw)
			{
				if (whichOne==0)
				{
					putBitmapAlpha(checkedOption,xs1,ys1,destbm);
				}
				else
				{
					putBitmapAlpha(uncheckedOption,xs1,ys1,destbm);		
				}

				if (whichOne==1)
				{
					putBitmapAlpha(checkedOption,xs2,ys2,destbm);
				}
				else
				{
					putBitmapAlpha(uncheckedOption,xs2,ys2,destbm);		
				}
			
				if (whichOne==2)
				{
					putBitmapAlpha(checkedOption,xs3,ys3,destbm);
				}
				else
				{
					putBitmapAlpha(uncheckedOption,xs3,ys3,destbm);		
				}

				if (whichOne==3)
				{
					putBitmapAlpha(checkedOption,xs4,ys4,destbm);
				}
				else
				{
					putBitmapAlpha(uncheckedOption,xs4,ys4,destbm);		
				}
				mustRedraw = false;
			}
		}

		public override void pumpMessage(eveent ev)
		{
			// Buttons are tested in order and the first hit returns, so where boxes overlap the
			// earlier button wins. Example: with buttons at (10, 10) and (10, 30) and a
			// 16-pixel-high image, a click at (12, 35) misses the first box (y 10..25) and selects
			// index 1.
			if (ev.typee==eveent.msgtypeMouseClick)
			{
				if (ev.mouseev.X>=xs1)
				{
					if (ev.mouseev.X<xs1+controlBm.Size.Width)
					{
						if (ev.mouseev.Y>=ys1)
						{
							if (ev.mouseev.Y<ys1+controlBm.Size.Height)
							{
								hasFocus = true;
								whichOne = 0;
								mustRedraw = true;
								return;
							}
						}
					}
				}
				if (ev.mouseev.X>=xs2)
				{
					if (ev.mouseev.X<xs2+controlBm.Size.Width)
					{
						if (ev.mouseev.Y>=ys2)
						{
							if (ev.mouseev.Y<ys2+controlBm.Size.Height)
							{
								hasFocus = true;
								whichOne = 1;
								mustRedraw = true;
								return;
							}
						}
					}
				}
				
				if (ev.mouseev.X>=xs3)
				{
					if (ev.mouseev.X<xs3+controlBm.Size.Width)
					{
						if (ev.mouseev.Y>=ys3)
						{
							if (ev.mouseev.Y<ys3+controlBm.Size.Height)
							{
								hasFocus = true;
								whichOne = 2;
								mustRedraw = true;
								return;
							}
						}
					}
				}

				// A click outside all four boxes leaves whichOne and mustRedraw as they were.
				if (ev.mouseev.X>=xs4)
				{
					if (ev.mouseev.X<xs4+controlBm.Size.Width)
					{
						if (ev.mouseev.Y>=ys4)
						{
							if (ev.mouseev.Y<ys4+controlBm.Size.Height)
							{
								hasFocus = true;
								whichOne = 3;
								mustRedraw = true;
							}
						}
					}
				}	
			}
	
		}
	}
}

/*
 * A two-state check box drawn into a shared form bitmap: a click inside its image toggles
 * isChecked and sets mustRedraw. The next redraw paints the matching image at (xs, ys), filling
 * transparent pixels from a snapshot of the parent bitmap.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DiggUpdate
{
	/// <summary>
	/// Summary description for guiCheckbox.
	/// </summary>
	public class guiCheckbox : guiComponent
	{
		public bool isChecked;

		Bitmap checkedCheckbox ;
		Bitmap uncheckedCheckbox;
		Bitmap controlBm;
		Bitmap parentBitmap;

		int xs;
		int ys;

		public guiCheckbox(int ucx, int ucy, bool checkd, Bitmap parbit)
		{
			hasFocus = false;
			isChecked = checkd;
			
			xs = ucx;
			ys = ucy;

			checkedCheckbox = (Bitmap)Bitmap.FromFile("images/checkedCheckbox.png");
			uncheckedCheckbox = (Bitmap)Bitmap.FromFile("images/uncheckedCheckbox.png");

			// Only its size is used, as the click box in pumpMessage: the checked image's width
			// and height.
			controlBm = (Bitmap)checkedCheckbox.Clone();
			// Snapshot taken at construction; later drawing on parbit does not reach it.
			parentBitmap = (Bitmap)parbit.Clone();
			
			mustRedraw = true;
		}

		public override string getValue()
		{
			if (!isChecked)
			{
				return "false";
			}
			else
			{
				return "true";
			}
		}


		/// <summary>
		/// Writes non-transparent pixels with alpha forced to 255 and restores fully transparent
		/// ones from parentBitmap at the same coordinates, so destb and parbit share one coordinate
		/// system.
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
					else
					{
						destb.SetPixel(j+px,i+py,parentBitmap.GetPixel(j+px,i+py));
					}
				}
			}
		}

		/// <summary>
		/// Paints nothing unless the constructor or pumpMessage set mustRedraw.
		/// </summary>
		public override void redraw(Bitmap destbm)
		{
			if (mustRedraw)
			{
				if (isChecked)
				{
					putBitmapAlpha(checkedCheckbox,xs,ys,destbm);
				}
				else
				{
					putBitmapAlpha(uncheckedCheckbox,xs,ys,destbm);		
				}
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
								hasFocus = true;
								// Every click in the box flips the state, so two clicks leave it
								// where it was.
								isChecked = !isChecked;
								mustRedraw = true;
							}
						}
					}
				}
			}
	
		}
	}
}

/*
 * A horizontal slider drawn into a shared form bitmap: sldrpoz is the value (0 to 100) returned by
 * getValue, and poz is the knob's pixel offset from xs. A click inside the active band moves the
 * knob there and starts dragging. Mouse moves while dragging make the knob follow. Leaving the
 * band, or releasing inside it, ends the drag. Each change sets mustRedraw for the next redraw.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DiggUpdate
{
	/// <summary>
	/// Summary description for guiSlider.
	/// </summary>
	public class guiSlider : guiComponent
	{
		Bitmap sliderBar ;
		Bitmap sliderPomel ;
		Bitmap controlBm;
		Bitmap parentBitmap;

		bool dragging = false;

		int xs;
		int ys;

		/// <summary>
		/// poz and sldrpoz are linked by about 1.54 one way and 0.65 the other: value 50 gives poz
		/// 77, and poz 77 maps back to 50.
		/// </summary>
		int poz;
		int sldrpoz = 0;

		public guiSlider(int ucx, int ucy, int sliderPos, Bitmap parbit)
		{
			hasFocus = false;
			poz = sliderPos;
			xs = ucx;
			ys = ucy;

			poz = (int)(sliderPos*1.54f);
			sldrpoz = sliderPos;

			sliderBar = (Bitmap)Bitmap.FromFile("images/sliderBar.png");
			sliderPomel = (Bitmap)Bitmap.FromFile("images/sliderPomel.png");

			// Blank 172 by 17 bitmap used only for its size, which sets the hit band.
			controlBm = new Bitmap(172,17);
			parentBitmap = (Bitmap)parbit.Clone();
			
			mustRedraw = true;
		}

		public override string getValue()
		{
			return sldrpoz.ToString();
		}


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

		public override void redraw(Bitmap destbm)
		{
			if (mustRedraw)
			{
				// Drawing the bar first rewrites every pixel of the bar area, erasing the previous
				// knob wherever it lay on the bar before the knob is drawn at its new offset.
				putBitmapAlpha(sliderBar,xs,ys,destbm);
				putBitmapAlpha(sliderPomel,xs+poz,ys,destbm);
				mustRedraw = false;
			}
		}

		public override void pumpMessage(eveent ev)
		{
			// Margins in pixels: the band runs from xs+6 up to, but not including, xs+162 (172
			// minus 10), and from ys to ys+16.
			int minsus = 6;
			int maxjos = 10;

			if (ev.typee==eveent.msgtypeMouseClick)
			{
				if (ev.mouseev.X>=xs+minsus)
				{
					if (ev.mouseev.X<xs+controlBm.Size.Width-maxjos)
					{
						if (ev.mouseev.Y>=ys)
						{
							if (ev.mouseev.Y<ys+controlBm.Size.Height)
							{
								hasFocus = true;

								int abspos = ev.mouseev.X-xs;
								// Example: a click at X = xs+60 gives poz 56 and sldrpoz (int)36.4
								// = 36; the band limits poz to 2..157 and the value to 1..102,
								// capped to 100.
								poz = abspos-4;
								sldrpoz = (int)(poz*0.65f);
								if (sldrpoz>100) sldrpoz=100;

								dragging = true;
								
								mustRedraw = true;
							}
						}
					}
				}
			}
			else
			if (ev.typee==eveent.msgtypeMouseMove)
			{
				if (ev.mouseev.X>=xs+minsus)
				{
					if (ev.mouseev.X<xs+controlBm.Size.Width-maxjos)
					{
						if (ev.mouseev.Y>=ys)
						{
							if (ev.mouseev.Y<ys+controlBm.Size.Height)
							{
								if (dragging)
								{
									
									int abspos = ev.mouseev.X-xs;
									poz = abspos-4;

									sldrpoz = (int)(poz*0.65f);
									if (sldrpoz>100) sldrpoz=100;
									
									mustRedraw = true;
								}
							}
							else
							{
								// Moving out of the band in any direction ends the drag, even with
								// the button still down.
								dragging = false;
							}
						}
						else
						{
							dragging = false;
						}
					}
					else
					{
						dragging = false;
					}
				}
				else
				{
					dragging = false;
				}
			}
			else
			if (ev.typee==eveent.msgtypeMouseUp)
			{
				// A release outside the band leaves dragging set; the next move outside the band
				// clears it.
				if (ev.mouseev.X>=xs+minsus)
				{
					if (ev.mouseev.X<xs+controlBm.Size.Width-maxjos)
					{
						if (ev.mouseev.Y>=ys)
						{
							if (ev.mouseev.Y<ys+controlBm.Size.Height)
							{
								if (dragging)
								{
									dragging = false;
								}
							}
						}
					}
				}
			}



		}
	}
}

/*
 * Base for the gui controls: hasFocus and mustRedraw flags, plus no-op redraw and pumpMessage and
 * a getValue returning "defVal".
 */
using System.Drawing;
using System.Windows.Forms;

namespace DiggUpdate
{
	/// <summary>
	/// Summary description for guiComponent.
	/// </summary>
	public class guiComponent
	{
		public bool hasFocus;
		public bool mustRedraw;

		public guiComponent()
		{
		}

		public virtual void redraw(Bitmap destbm)
		{
		}
		public virtual void pumpMessage(eveent ev)
		{
		}

		public virtual string getValue()
		{
			return "defVal";
		}
	}
}

/*
 * Carries one input event to the gui controls: typee holds one of the five msgtype codes,
 * alongside the matching mouse or key arguments.
 */
using System.Windows.Forms;

namespace DiggUpdate
{
	/// <summary>
	/// Summary description for eveent.
	/// </summary>
	public class eveent
	{
		public const int msgtypeMouseClick = 1;
		public const int msgtypeMouseMove = 2;
		public const int msgtypeMouseUp = 3;
		public const int msgtypeMouseLeave = 4;
		public const int msgtypeKeypress = 5;

		public int typee;
		public MouseEventArgs mouseev;
		public KeyPressEventArgs keyeev;

		public eveent()
		{
		}
	}
}

/*
 * Xunit tests of the Preferences controls and of config.xml parsing, without starting a
 * controller. Controls get synthetic eveent messages through pumpMessage and are read back with
 * getValue. The configuration test saves a file, edits its text, then reads it again.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using DiggUpdate;
using Xunit;

namespace DiggUpdate.Tests
{
	/// <summary>
	/// The rules the jobs rest on: the Preferences controls and the configuration file.
	/// </summary>
	public class ruleTests
	{
		/// <summary>
		/// One shared 400x520 32bpp ARGB background handed to every control.
		/// </summary>
		static readonly Bitmap background = new Bitmap(400, 520, PixelFormat.Format32bppArgb);

		static void click(guiComponent g, int x, int y, int type = eveent.msgtypeMouseClick)
		{
			eveent ev = new eveent();
			ev.typee = type;
			ev.mouseev = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
			g.pumpMessage(ev);
		}

		/// <summary>
		/// Sends each character as a key press, then returns the control's value after the last
		/// one.
		/// </summary>
		static string type(guiComponent g, string keys)
		{
			foreach (char c in keys)
			{
				eveent ev = new eveent();
				ev.typee = eveent.msgtypeKeypress;
				ev.keyeev = new KeyPressEventArgs(c);
				g.pumpMessage(ev);
			}
			return g.getValue();
		}

		[Fact]
		public void editboxFiltersKeysByKindAndCapsLength()
		{
			guiEditbox number = new guiEditbox(10, 10, "5", false, 2, background, 0);
			// Before the click gives focus, typing leaves "5" as it was.
			Assert.Equal("5", type(number, "7"));
			click(number, 15, 15);
			// Kind 0 takes digits only, up to 2: "a" and "." are dropped, 7 is added and 8
			// refused.
			Assert.Equal("57", type(number, "a.78"));
			Assert.Equal("", type(number, "\b\b\b"));

			guiEditbox dec = new guiEditbox(10, 10, "1", false, 4, background, 1);
			click(dec, 15, 15);
			// Kind 1 takes digits and '.', dropping 'x' and ','.
			Assert.Equal("1.5", type(dec, "x.5,"));

			guiEditbox text = new guiEditbox(10, 10, "", true, 32, background, 2);
			click(text, 15, 15);
			// Kind 2 takes text, including spaces, but drops the carriage return.
			Assert.Equal("ke vin", type(text, "ke\r vin"));
		}

		[Fact]
		public void sliderMapsClicksToValuesUpTo100()
		{
			guiSlider s = new guiSlider(10, 10, 50, background);
			click(s, 15, 15);
			Assert.Equal("50", s.getValue());
			// A click at x=16 gives 1 and one at x=171 gives 100, so clicks map onto 1 to 100.
			click(s, 16, 15);
			Assert.Equal("1", s.getValue());
			click(s, 171, 15);
			Assert.Equal("100", s.getValue());
			click(s, 91, 15, eveent.msgtypeMouseMove);
			Assert.Equal("50", s.getValue());
			// Leaving the bar ends the drag; moving back does not move the knob.
			click(s, 91, 40, eveent.msgtypeMouseMove);
			click(s, 120, 15, eveent.msgtypeMouseMove);
			// The drag ends when the pointer leaves the bar at y=40, so the later move to x=120 is
			// ignored.
			Assert.Equal("50", s.getValue());
		}

		[Fact]
		public void optionTakesTheFirstHitAndCheckboxToggles()
		{
			guiOption o = new guiOption(10, 10, 10, 10, 50, 10, 90, 10, background, 3);
			click(o, 12, 12);
			Assert.Equal("0", o.getValue());
			click(o, 55, 12);
			Assert.Equal("2", o.getValue());
			click(o, 200, 200);
			// A click that hits no choice keeps the last one.
			Assert.Equal("2", o.getValue());

			guiCheckbox c = new guiCheckbox(10, 10, false, background);
			click(c, 12, 12);
			Assert.Equal("true", c.getValue());
			// A click outside the box leaves the checkbox as it was.
			click(c, 40, 12);
			Assert.Equal("true", c.getValue());
			click(c, 12, 12);
			Assert.Equal("false", c.getValue());
		}

		[Fact]
		public void onlyTrueInConfigSetsAnOption()
		{
			File.Delete("config.xml");
			bool found = false;
			duConfiguration conf = new duConfiguration();
			conf.readConfiguration(ref found);
			conf.setConfiguration(5, 5, 1, 0, 100, 100, true, true, "", true, 5.01f);
			conf.saveConfiguration();
			// Only lowercase "true" turns an option on: "True" and "yes" both read back as false.
			File.WriteAllText("config.xml", File.ReadAllText("config.xml").Replace(">true</displayhpstories>", ">True</displayhpstories>").Replace(">true</fadeslimwindows>", ">yes</fadeslimwindows>"));
			conf.readConfiguration(ref found);
			Assert.False(conf.duDisplayhpstories);
			Assert.True(conf.duDisplayfrienddiggs);
			Assert.False(conf.duFadeSlimWindows);
		}
	}
}

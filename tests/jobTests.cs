/*
 * Xunit tests that each drive one user-visible job through a real controllerWindow built by
 * harness.start, with config.xml written first and the feed served locally. They reach private
 * fields and handlers by reflection and call event handlers directly instead of sending input.
 * Menu, bars and windows are checked through their state and through pixels of the rendered
 * background bitmap. Every test that starts a controller disposes it and all open forms in
 * finally, so no timer carries into the next test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DiggUpdate;
using Xunit;

namespace DiggUpdate.Tests
{
	/// <summary>
	/// One test a job of the program, each through the classes as controllerWindow joins them.
	/// </summary>
	public class jobTests : IClassFixture<feedServer>
	{
		/// <summary>
		/// Colours the tests expect at x=20 of a menu row: new front-page story, already-seen
		/// story, friends' story.
		/// </summary>
		static readonly int newMarker = Color.FromArgb(240, 192, 0).ToArgb();
		static readonly int seenMarker = Color.FromArgb(200, 200, 200).ToArgb();
		static readonly int friendMarker = Color.FromArgb(48, 160, 48).ToArgb();

		/// <summary>
		/// Reads the controller's private homePageFeed through reflection.
		/// </summary>
		static rssElement[] stories(controllerWindow c)
		{
			return ((rssFeed)harness.get(c, "homePageFeed")).rsselList;
		}

		// The menu's rows as render draws them in mode 0; a click anywhere in a row's band takes it.
		static void menuClick(controllerWindow c, int y)
		{
			harness.mouse(c.mainMenu, "duMenu_MouseMove", 100, y);
			harness.tick(c.mainMenu, "duMenu_Click");
		}

		/// <summary>
		/// Y of a menu entry below the story rows. For 3 stories, entry 0 gives 4*(8+24)+22+0+2 =
		/// 152 and entry 1 gives 168.
		/// </summary>
		static int menuEntry(int stories, int entry)
		{
			return 4 * (8 + stories * 8) + 22 + 16 * entry + 2;
		}

		[Fact]
		public void startFetchesTheFrontPageIntoTheMenu()
		{
			// Arguments: 3 front-page stories, 5 friends' stories, window type 0 (menu), front
			// page on, friends off, no username.
			controllerWindow c = harness.start(3, 5, 0, true, false, "");
			try
			{
				Assert.True(c.initialized);
				Assert.Equal(harness.feedTitles(null).Take(3), stories(c).Select(r => r.title));
				// The menu must hold the very same feed object, not a copy.
				Assert.Same(harness.get(c, "homePageFeed"), harness.get(c.mainMenu, "fpFeed"));
			}
			finally { harness.stop(c); }
		}

		[Fact]
		public void anUnreachableFeedGivesOne()
		{
			harness.writeConfig(3, 5, 0, true, false, "");
			bool found = false;
			duConfiguration conf = new duConfiguration();
			conf.readConfiguration(ref found);
			// freePort returns a port nothing listens on, so the proxy connection is refused.
			conf.duProxyPort = harness.freePort().ToString();
			rssFeed feed = new rssFeed();
			rssFeed given = feed;
			// parseFeed signals the failure by returning 1 and leaves the ref feed pointing at the
			// object passed in.
			Assert.Equal(1, new diggRssParser().parseFeed("http://www.digg.com/rss/index.xml", ref feed, conf));
			Assert.Same(given, feed);
		}

		[Fact]
		public void firstRunChoiceIsInEffectAndSaved()
		{
			File.Delete("config.xml");
			bool found = true;
			duConfiguration conf = new duConfiguration();
			conf.readConfiguration(ref found);
			Assert.False(found);
			// The intro window is modal: the user's clicks come from inside its loop.
			Timer t = new Timer();
			t.Interval = 200;
			t.Tick += (s, e) => {
				t.Stop();
				Form w = Application.OpenForms.Cast<Form>().First(f => f is introWindow);
				harness.mouse(w, "introWindow_MouseDown", 343, 181);
				harness.mouse(w, "introWindow_MouseDown", 300, 370);
				harness.mouse(w, "introWindow_MouseUp", 300, 370);
			};
			t.Start();
			new introWindow(0, ref conf);
			// The three mouse events in the tick are expected to leave window type 2 chosen.
			Assert.Equal(2, conf.duWintype);
			conf.saveConfiguration();
			duConfiguration next = new duConfiguration();
			next.readConfiguration(ref found);
			Assert.Equal(2, next.duWintype);
		}

		[Fact]
		public void menuRowsFollowTheFeedAndSettings()
		{
			controllerWindow c = harness.start(3, 5, 0, true, false, "");
			try
			{
				harness.tick(c, "notifyIcon1_Click");
				Assert.True(c.mainMenu.Visible);
				Bitmap bm = (Bitmap)c.mainMenu.BackgroundImage;
				// Height for 3 stories: 25+50+(8+24)*4 = 203.
				Assert.Equal(25 + 50 + (8 + 3 * 8) * 4, bm.Height);
				for (int i = 0; i < 3; i++)
					Assert.Equal(newMarker, bm.GetPixel(20, 60 + i * 30).ToArgb());
				// Rows are 30 pixels apart from y=56, so y=91 falls in row 1. The row is then
				// drawn with the highlight colour at (400,88).
				harness.mouse(c.mainMenu, "duMenu_MouseMove", 100, 56 + 30 + 5);
				Assert.Equal(1, harness.get(c.mainMenu, "itemsel"));
				Assert.Equal(Color.FromArgb(70, 137, 215).ToArgb(), ((Bitmap)c.mainMenu.BackgroundImage).GetPixel(400, 56 + 30 + 2).ToArgb());
				harness.tick(c.mainMenu, "duMenu_MouseLeave");
				Assert.Equal(-1, harness.get(c.mainMenu, "itemsel"));
				harness.tick(c, "notifyIcon1_Click");
				Assert.False(c.mainMenu.Visible);
			}
			finally { harness.stop(c); }
		}

		[Fact]
		public void aTickWhilePausedFetchesNothing()
		{
			controllerWindow c = harness.start(3, 5, 0, true, false, "");
			try
			{
				string top = stories(c)[0].title;
				// The same click at y=35 pauses and, below, resumes.
				menuClick(c, 35);
				Assert.True(c.updatePaused);
				harness.addTopStory("A story while paused", "alex");
				// While paused a timer tick keeps the old top story even though the feed now has a
				// new one.
				harness.tick(c, "mainTimer_Tick");
				Assert.Equal(top, stories(c)[0].title);
				menuClick(c, 35);
				Assert.False(c.updatePaused);
			}
			finally { harness.stop(c); }
		}

		[Fact]
		public void preferencesReachTheConfigurationWithItsClamps()
		{
			controllerWindow c = harness.start(3, 5, 0, true, false, "");
			try
			{
				// Entry 0 opens Preferences. The clicks at x=305 focus number fields, where a
				// backspace then '0' is typed.
				menuClick(c, menuEntry(3, 0));
				Assert.True(c.prefOpen);
				Preferences p = c.prefWindow;
				harness.mouse(p, "Preferences_MouseDown", 305, 117);
				harness.key(p, "Preferences_KeyPress", '\b');
				harness.key(p, "Preferences_KeyPress", '0');
				harness.mouse(p, "Preferences_MouseDown", 305, 57);
				harness.key(p, "Preferences_KeyPress", '\b');
				harness.key(p, "Preferences_KeyPress", '0');
				// An emptied field is saved as 0 (the friends' section is off, so no clamp).
				harness.mouse(p, "Preferences_MouseDown", 305, 87);
				harness.key(p, "Preferences_KeyPress", '\b');
				harness.mouse(p, "Preferences_MouseDown", 160, 291);
				harness.mouse(p, "Preferences_MouseDown", 140, 492);
				foreach (char ch in "kevin") harness.key(p, "Preferences_KeyPress", ch);
				harness.mouse(p, "Preferences_MouseDown", 5, 5);
				harness.mouse(p, "Preferences_MouseUp", 5, 5);
				Assert.False(c.prefOpen);
				Assert.True(p.IsDisposed);
				duConfiguration conf = c.programConfiguration;
				// Typed zeros come back as 1 for refresh time and front-page count, while the live
				// duNumfpstories keeps 3, so only the shadow fields change here.
				Assert.Equal(1, conf.shadowRefreshtime);
				Assert.Equal(1, conf.shadowNumfpstories);
				Assert.Equal(0, conf.shadowNumFriendstories);
				Assert.Equal(2, conf.shadowWintype);
				Assert.Equal("kevin", conf.shadowUsername);
				Assert.Equal(3, conf.duNumfpstories);
			}
			finally { harness.stop(c); }
		}

		[Fact]
		public void aboutOpensClosesAndOpensAgain()
		{
			controllerWindow c = harness.start(3, 5, 0, true, false, "");
			try
			{
				menuClick(c, menuEntry(3, 1));
				Assert.True(c.aboutOpen);
				aboutWindow first = c.abWindow;
				harness.mouse(first, "aboutWindow_MouseDown", 5, 5);
				harness.mouse(first, "aboutWindow_MouseUp", 5, 5);
				Assert.False(c.aboutOpen);
				Assert.True(first.IsDisposed);
				// A second open after closing gives a new, undisposed window.
				menuClick(c, menuEntry(3, 1));
				Assert.True(c.aboutOpen);
				Assert.False(c.abWindow.IsDisposed);
			}
			finally { harness.stop(c); }
		}

		[Fact]
		public void savedConfigurationReadsBackTheShadowValues()
		{
			File.Delete("config.xml");
			bool found = true;
			duConfiguration conf = new duConfiguration();
			conf.readConfiguration(ref found);
			Assert.False(found);
			// Defaults when no file exists: 5 front-page stories, window type 0, front page shown.
			Assert.Equal(5, conf.duNumfpstories);
			Assert.Equal(0, conf.duWintype);
			Assert.True(conf.duDisplayhpstories);
			conf.setConfiguration(7, 4, 15, 3, 80, 60, false, true, "kevin", false, 2.5f);
			conf.saveConfiguration();
			duConfiguration next = new duConfiguration();
			next.readConfiguration(ref found);
			Assert.True(found);
			// The array follows the setConfiguration argument order, so each value must round-trip
			// through the file unchanged.
			Assert.Equal(new object[] { 7, 4, 15, 3, 80, 60, false, true, "kevin", false, 2.5f },
				new object[] { next.duNumfpstories, next.duNumFriendstories, next.duRefreshtime, next.duWintype, next.duOpeningspeed, next.duTransparency,
					next.duDisplayhpstories, next.duDisplayfrienddiggs, next.duUsername, next.duFadeSlimWindows, next.duFadeSpeed });
		}

		[Fact]
		public void aStoryAddedAtTheTopCountsAsOneNew()
		{
			controllerWindow c = harness.start(5, 5, 0, true, false, "");
			try
			{
				harness.addTopStory("A story added at the top", "kevin");
				harness.tick(c, "mainTimer_Tick");
				rssElement[] l = stories(c);
				Assert.Equal("A story added at the top", l[0].title);
				// Only the added story is marked new; the four pushed down count as seen.
				Assert.Equal(new[] { true, false, false, false, false }, l.Select(r => r.isNew));
				c.mainMenu.render();
				Bitmap bm = (Bitmap)c.mainMenu.BackgroundImage;
				Assert.Equal(newMarker, bm.GetPixel(20, 60).ToArgb());
				Assert.Equal(seenMarker, bm.GetPixel(20, 90).ToArgb());
				// A tick with nothing new leaves every story seen.
				harness.tick(c, "mainTimer_Tick");
				Assert.All(stories(c), r => Assert.False(r.isNew));
			}
			finally { harness.stop(c); }
		}

		[Fact]
		public void classicArrowsMoveThroughTheStories()
		{
			// Window type 1 is the classic floating window. Clicks at x=160 step forward and at
			// x=140 step back, stopping at the ends: three steps from 0 give 2, then three back
			// give 0.
			controllerWindow c = harness.start(3, 5, 1, true, false, "");
			try
			{
				floatingWindow w = c.splash;
				for (int i = 0; i < 3; i++) harness.mouse(w, "floatingWindow_MouseDown_1", 160, 5);
				Assert.Equal(2, harness.get(w, "currStory"));
				for (int i = 0; i < 3; i++) harness.mouse(w, "floatingWindow_MouseDown_1", 140, 5);
				Assert.Equal(0, harness.get(w, "currStory"));
			}
			finally { harness.stop(c); }
		}

		[Fact]
		public void closeAllDisposesEverySlimBar()
		{
			// Window type 2 makes one slim bar a story. The click at (530,14) disposes one bar,
			// and Close all must still dispose the rest and itself.
			controllerWindow c = harness.start(3, 5, 2, true, false, "");
			try
			{
				Assert.Equal(3, c.sWin.Length);
				harness.mouse(c.sWin[1], "slimWindow_MouseDown", 530, 14);
				Assert.True(c.sWin[1].IsDisposed);
				harness.mouse(c.clWin, "closeWindow_MouseDown", 100, 10);
				Assert.All(c.sWin, w => Assert.True(w.IsDisposed));
				Assert.True(c.clWin.IsDisposed);
			}
			finally { harness.stop(c); }
		}

		[Fact]
		public void growlShowsTheTopStoryAndLeaves()
		{
			// Window type 3 shows the top story. While the mouse is over it, daxpos must not
			// change; after leaving, at most 300 ticks must carry it past the right edge and
			// dispose it.
			controllerWindow c = harness.start(3, 5, 3, true, false, "");
			try
			{
				growlWindow g = c.growlWin;
				Assert.Same(stories(c)[0], harness.get(g, "theRssel"));
				for (int i = 0; i < 40; i++) harness.tick(g, "timer1_Tick");
				int x = (int)harness.get(g, "daxpos");
				harness.tick(g, "growlWindow_MouseEnter");
				for (int i = 0; i < 150; i++) harness.tick(g, "timer1_Tick");
				Assert.Equal(x, harness.get(g, "daxpos"));
				harness.tick(g, "growlWindow_MouseLeave");
				Timer t = (Timer)harness.get(g, "timer1");
				for (int i = 0; i < 300 && t.Enabled; i++) harness.tick(g, "timer1_Tick");
				Assert.False(t.Enabled);
				Assert.True((int)harness.get(g, "daxpos") > Screen.PrimaryScreen.Bounds.Width);
				Assert.True(g.IsDisposed);
			}
			finally { harness.stop(c); }
		}

		[Fact]
		public void friendsStoriesFollowTheFrontPage()
		{
			controllerWindow c = harness.start(2, 3, 0, true, true, "kevin");
			try
			{
				rssFeed fr = (rssFeed)harness.get(c, "friendsFeed");
				Assert.Equal(harness.feedTitles("alex,jay,dan").Take(3), fr.rsselList.Take(3).Select(r => r.title));
				Bitmap bm = (Bitmap)c.mainMenu.BackgroundImage;
				// Two front rows and three friend rows: 25+50+(8+16+24)*4 = 267.
				Assert.Equal(25 + 50 + (8 + 2 * 8 + 3 * 8) * 4, bm.Height);
				Assert.Equal(newMarker, bm.GetPixel(20, 90).ToArgb());
				// Friend rows start after the front rows and an 8-pixel gap: y = 128, 158, 188.
				for (int j = 0; j < 3; j++)
					Assert.Equal(friendMarker, bm.GetPixel(20, 2 * 30 + 8 + 60 + j * 30).ToArgb());
			}
			finally { harness.stop(c); }
		}

		[Fact]
		public void countsFollowWhatTheFeedsHold()
		{
			// More front-page stories asked for than the feed holds.
			controllerWindow c = harness.start(20, 3, 0, true, false, "");
			try { Assert.Equal(harness.feedTitles(null), stories(c).Select(r => r.title)); }
			finally { harness.stop(c); }
			// No username: no friends' feed, for the classic window and for the menu's rows.
			c = harness.start(2, 3, 1, true, true, "");
			try
			{
				Assert.Equal(2, ((rssFeed)harness.get(c.splash, "diggFeed")).rsselList.Length);
				// y=116 is just below the two front rows; itemsel stays -1, so no friend row is
				// drawn there.
				menuClick(c, 56 + 2 * 30);
				Assert.Equal(-1, harness.get(c.mainMenu, "itemsel"));
			}
			finally { harness.stop(c); }
			// Only the friends' section, and no friends' feed: no classic window to show.
			c = harness.start(2, 3, 1, false, true, "");
			try { Assert.Null(c.splash); }
			finally { harness.stop(c); }
			// A user the site doesn't know: the friends' feed fails, the slim bars show the front page.
			c = harness.start(2, 3, 2, true, true, "nobody");
			try { Assert.Equal(2, c.sWin.Length); }
			finally { harness.stop(c); }
			// jay's one friend submitted 3 stories, fewer than the 5 asked for.
			c = harness.start(2, 5, 1, true, true, "jay");
			try
			{
				Assert.Equal(3, c.programConfiguration.duNumFriendstories);
				Assert.Equal(5, ((rssFeed)harness.get(c.splash, "diggFeed")).rsselList.Length);
			}
			finally { harness.stop(c); }
			// dan has no friends, so his friends' feed is empty, at the start and at a refresh.
			c = harness.start(2, 3, 0, true, true, "dan");
			try
			{
				Assert.True(c.initialized);
				harness.addTopStory("A story while dan has no friends", "kevin");
				harness.tick(c, "mainTimer_Tick");
				Assert.Equal("A story while dan has no friends", stories(c)[0].title);
			}
			finally { harness.stop(c); }
		}
	}
}

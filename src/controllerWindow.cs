using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;

namespace DiggUpdate
{
	/// <summary>
	/// Summary description for controllerWindow.
	/// </summary>
	public class controllerWindow : System.Windows.Forms.Form
	{
	
		public closeWindow clWin;
		public slimWindow [] sWin;
		public floatingWindow splash = null;
		public introWindow introWin;
		public growlWindow growlWin;
		public Preferences prefWindow = null;
		public aboutWindow abWindow = null;		
		public System.Windows.Forms.NotifyIcon notifyIcon1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenu notifyMenu;
		private System.Windows.Forms.Timer mainTimer;


		public bool prefOpen = false;
		public bool aboutOpen = false;
		
		public duConfiguration programConfiguration;
		public bool initialized;
		private bool updating = false;
		public duMenu mainMenu = null;
		public bool menuOpen = false;

		private rssFeed homePageFeed = null;
		private rssFeed friendsFeed = null;
		
		private string latestStoryTitle = "";
		private string latestStoryTitleFriends = "";
		public string programName = "DiggUpdate 2.5.1";
		private string hpfeedUrl="http://www.digg.com/rss/index.xml";
		private string friendsfeedUrlPre="http://www.digg.com/friends/";
		private string friendsfeedUrlPost="/submitted.xml";

		//is this windows 2000 or xp?
		int isWindowsXP2000 = 0;
		public bool updatePaused = false;

		public controllerWindow()
		{
			InitializeComponent();

			// Sets the flag only for NT platforms with major version 5. The flag is passed on to
			// every window created here.
			if (System.Environment.OSVersion.Platform==PlatformID.Win32NT) {
				if (System.Environment.OSVersion.Version.Major.ToString()=="5") {
					isWindowsXP2000 = 1;
				}
			}

			bool cfgfound = false;
			programConfiguration = new duConfiguration();
			programConfiguration.readConfiguration(ref cfgfound);

			//get the rss feed here
			diggRssParser diggrssparse = new diggRssParser();
            
			//get the feed
			rssFeed dummyFeed = new rssFeed(); //we don't want to populate 20 stories when we want only 10, so this is a dummy to read all, then its contents
			//are copied into the homePageFeed structure.
			homePageFeed = new rssFeed();
			int loadresult = diggrssparse.parseFeed(hpfeedUrl,ref dummyFeed,programConfiguration);

			if (loadresult == 1) {
				string error = "\nWarning: DiggUpdate was unable to retrieve digg's rss feed.\n\nPlease check if you are connected to the Internet and, if you use a proxy, define you proxy settings in the 'config.xml' file. \n\nDigg may be down, also, but that's likely as the universe rebooting.\n\nThe application will now exit.";
				MessageBox.Show(error,programName);
				programConfiguration.saveConfiguration();
				// The constructor returns early with initialized false, and the caller is expected
				// to check this flag.
				this.Hide();
				this.initialized = false;
				return;
			}
				
			// Only the first duNumfpstories items are kept. A feed with fewer items lowers the count
			// for this run, so every list that reads the count stays inside the feed.
			if (dummyFeed.rsselList.Length < programConfiguration.duNumfpstories) programConfiguration.duNumfpstories = dummyFeed.rsselList.Length;
			this.homePageFeed.rsselList = new rssElement[programConfiguration.duNumfpstories];
			for(int i=0;i<programConfiguration.duNumfpstories;i++)
			{
				this.homePageFeed.rsselList[i] = dummyFeed.rsselList[i];
			}
			
			// Seeds the marker that mainTimer_Tick compares against to count new stories.
			latestStoryTitle = this.homePageFeed.rsselList[0].title;
            
			//process the friend's feed (if wish for it)
			if (programConfiguration.duDisplayfrienddiggs == true && programConfiguration.duUsername != "") {
				string fFeedUrl = friendsfeedUrlPre + programConfiguration.duUsername + friendsfeedUrlPost;
				friendsFeed = new rssFeed();
				diggRssParser fdiggrssp = new diggRssParser();
				int loadresult2 = fdiggrssp.parseFeed(fFeedUrl,ref friendsFeed,programConfiguration);
				if (loadresult2 == 1) {
					friendsFeed = null;
				} else if (friendsFeed.rsselList.Length > 0) {
					// The friends title marker is set only when the friends feed loaded with a story.
					// A failed load leaves friendsFeed null for the rest of the run.
					latestStoryTitleFriends = friendsFeed.rsselList[0].title;
				}
			}
			// As for the front page, fewer friends' stories than asked for (none when the feed is
			// not loaded) lower the friends' count for this run.
			int friendStories = (friendsFeed == null ? 0 : friendsFeed.rsselList.Length);
			if (friendStories < programConfiguration.duNumFriendstories) programConfiguration.duNumFriendstories = friendStories;
			
			//make sure we have an images directory
			
			if (this.imagesDirExists()==false) {
				string error2 = "Error: couldn't find the 'images' subdirectory, aborting. (did you unzip the program correctly?)";
				MessageBox.Show(error2,programName);
				programConfiguration.saveConfiguration();
				this.Hide();
				this.initialized=false;
				return;
			}
            
			//have we run this before?
			if (cfgfound==false) {
				// The intro window is shown only when no config file could be loaded.
				introWin = new introWindow(isWindowsXP2000,ref programConfiguration);
			}

			// The path is relative to the working directory, like the images check above.
			notifyIcon1.Icon = new System.Drawing.Icon("images/diggoff.ico");

			mainMenu = new duMenu(isWindowsXP2000,homePageFeed,friendsFeed,this,ref programConfiguration,programName);
			
			if (programConfiguration.duWintype == 1) {
				showFloatingWindow();
			} else if (programConfiguration.duWintype == 2) {
				showSlimWindows(programConfiguration.duNumfpstories,programConfiguration.duNumFriendstories);
			} else if (programConfiguration.duWintype == 3) {
				showGrowlWindow();
			}

			//set timer
			mainTimer.Interval = 60000*programConfiguration.duRefreshtime;
			mainTimer.Start();

			this.initialized=true;
		}
		
		[STAThread]
		static void Main() 
		{
			controllerWindow controller = new controllerWindow();
			if (controller.initialized) Application.Run();
		}

		private bool imagesDirExists() {
			return System.IO.Directory.Exists("./images");
		}

		private void controllerWindow_Load(object sender, System.EventArgs e)
		{

		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.notifyMenu = new System.Windows.Forms.ContextMenu();
			this.mainTimer = new System.Windows.Forms.Timer(this.components);
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.Text = "Digg Update for Windows!";
			this.notifyIcon1.Visible = true;
			this.notifyIcon1.Click += new System.EventHandler(this.notifyIcon1_Click);
			// 
			// mainTimer
			// 
			this.mainTimer.Tick += new System.EventHandler(this.mainTimer_Tick);
			// 
			// controllerWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(136, 72);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "controllerWindow";
			this.Opacity = 0;
			this.ShowInTaskbar = false;
		}

		private void showFloatingWindow() {
			
			//get proxy settings
			if (programConfiguration.duProxyAddress != "") {
				// Assigning the global default proxy affects every later WebClient in the process,
				// not only the downloads here.
				WebProxy wp = new WebProxy("http://"+programConfiguration.duProxyAddress+":"+programConfiguration.duProxyPort+"/");
				wp.Credentials = new NetworkCredential(programConfiguration.duProxyUsername,programConfiguration.duProxyPassword,programConfiguration.duProxyDomain);
				GlobalProxySelection.Select = wp;
			}
			//
			
			//we have to do strange things with the images here
			//before showing the window, since we're loading images
			//from the Internet and these could take some time.
			//we don't want to show the window and as it loads the
			//images have it suddenly screw itself up, which to me
			//doesn't look very polished
			//
			
			//images for stories
			int nhps  = programConfiguration.duNumfpstories;
			int nfrs  = programConfiguration.duNumFriendstories;
			
			Bitmap [] hpimages = new Bitmap[nhps];
			for (int i=0; i < nhps; i++) {
				WebClient wc = new WebClient();
				try {
					//first store the images from digg front page stories 
					//
					hpimages[i] = (Bitmap)Bitmap.FromStream(new System.IO.MemoryStream(wc.DownloadData(this.homePageFeed.rsselList[i].submitterImg)));
				} catch (Exception xcep) {
					// A failed avatar download leaves a null entry in the image array.
					xcep.ToString();
				}
			}
			//
			//then the template for floating window 
			//
			rssFeed concFeed = null;
			
			//now images for friend's stories
			Bitmap [] frimages = new Bitmap[nfrs];
			if (friendsFeed != null) {
				for (int i=0; i < nfrs; i++) {
					WebClient wc = new WebClient();
					try {
						frimages[i] = (Bitmap)Bitmap.FromStream(new System.IO.MemoryStream(wc.DownloadData(this.friendsFeed.rsselList[i].submitterImg)));
					} catch (Exception xcep) {
						xcep.ToString();
					}
				}
			}
			//
			
			//now concatenate the lists
			int ntot = 0;
			if (programConfiguration.duDisplayhpstories == true) {
				ntot += nhps;
			}

			if (programConfiguration.duDisplayfrienddiggs == true) {
				ntot += nfrs;
			}
			
			if ((programConfiguration.duDisplayhpstories == false && programConfiguration.duDisplayfrienddiggs == false) || ntot == 0) {
				return;
			}

			concFeed = new rssFeed();
			concFeed.rsselList = new rssElement[ntot];
            
			Bitmap [] concImages = new Bitmap[ntot];
			
			for (int i=0;i<ntot;i++) {
				// Front-page stories come first, then friend stories offset by nhps. For example,
				// with nhps=5 and nfrs=3, indices 0 to 4 are front page and 5 to 7 are friends.
				if (programConfiguration.duDisplayhpstories == true && i < nhps) {
					concFeed.rsselList[i]=this.homePageFeed.rsselList[i];
					concImages[i] = hpimages[i];
				} else {
					if (programConfiguration.duDisplayhpstories == true) {
						concFeed.rsselList[i]=this.friendsFeed.rsselList[i-nhps];
						// Marks the shared rssElement itself, so the flag stays on the object held
						// in friendsFeed.
						concFeed.rsselList[i].isByFriend = true;
						concImages[i] = frimages[i-nhps];
					} else {
						concFeed.rsselList[i]=this.friendsFeed.rsselList[i];
						concFeed.rsselList[i].isByFriend = true;
						concImages[i] = frimages[i];
					}
				}
			}

			//now show the window
			//
			if (splash==null) {
				splash=new floatingWindow(this.isWindowsXP2000,concImages,ref programConfiguration);
				splash.loadFeed(concFeed);
				return;
			}
			
			// While the previous floating window is still animating, this update is skipped rather
			// than queued.
			if (splash.isOpen == true) {
				//the window is already open and, well... it's effect is not done
				//so we can't do this again now, we'll wait until the next update
				//if an update comes
				return;
			}

			splash=new floatingWindow(this.isWindowsXP2000,concImages,ref programConfiguration);
			splash.loadFeed(concFeed);
			
		}

		private void showSlimWindows(int nhps,int nfrs) {
			
			if (programConfiguration.duDisplayhpstories == false && programConfiguration.duDisplayfrienddiggs == false) {
				return;
			}
			
			//get proxy settings
			if (programConfiguration.duProxyAddress != "") {
				WebProxy wp = new WebProxy("http://"+programConfiguration.duProxyAddress+":"+programConfiguration.duProxyPort+"/");
				wp.Credentials = new NetworkCredential(programConfiguration.duProxyUsername,programConfiguration.duProxyPassword,programConfiguration.duProxyDomain);
				GlobalProxySelection.Select = wp;
			}
			//
			
			//we have to do strange things with the images here
			//before showing the window, since we're loading images
			//from the Internet and these could take some time.
			//we don't want to show the window and as it loads the
			//images have it suddenly screw itself up, which to me
			//doesn't look very polished
			//
			
			//images for storyes
			
			Bitmap [] hpimages = new Bitmap[nhps];
			for (int i=0; i < nhps; i++) {
				WebClient wc = new WebClient();
				try {
					//first store the images from digg front page stories 
					//
					hpimages[i] = (Bitmap)Bitmap.FromStream(new System.IO.MemoryStream(wc.DownloadData(this.homePageFeed.rsselList[i].submitterImg)));
				} catch (Exception xcep) {
					xcep.ToString();
				}
			}
			//
			//now images for friend's stories
			Bitmap [] frimages = new Bitmap[nfrs];
			if (friendsFeed != null) {
				for (int i=0; i < nfrs; i++) {
					WebClient wc = new WebClient();
					try {
						frimages[i] = (Bitmap)Bitmap.FromStream(new System.IO.MemoryStream(wc.DownloadData(this.friendsFeed.rsselList[i].submitterImg)));
					} catch (Exception xcep) {
						xcep.ToString();
					}
				}
			}
			//
			//now those windows
			int ln = 0;
			if (programConfiguration.duDisplayhpstories == true) {
				ln += nhps;
			}

			if (programConfiguration.duDisplayfrienddiggs == true) {
				ln += nfrs;
			}

			sWin = new slimWindow[ln];

			int i2;
			for (i2=0;i2<ln;i2++) {
				if (programConfiguration.duDisplayhpstories == true) {
					if (i2 < nhps) {
						//front page stories
						sWin[i2]=new slimWindow(this.isWindowsXP2000,i2*30,i2*24,this.homePageFeed.rsselList[i2],false,hpimages[i2],programConfiguration);
					} else {
						//friend's
						sWin[i2]=new slimWindow(this.isWindowsXP2000,i2*30,i2*24,this.friendsFeed.rsselList[i2-nhps],true,frimages[i2-nhps],programConfiguration);
					}
				} else {
					//friend's only
					sWin[i2]=new slimWindow(this.isWindowsXP2000,i2*30,i2*24,this.friendsFeed.rsselList[i2],true,frimages[i2],programConfiguration);
				}
			}
			
			// i2 equals ln after the loop, so the close window takes the slot after the last
			// story. For example, 3 windows put it at offset 90, 72.
			clWin = new closeWindow(this.isWindowsXP2000,i2*30,i2*24,ref sWin,programConfiguration);
		}

		private void showGrowlWindow() {
			// This style shows only the top front-page story.
			growlWin = new growlWindow(this.isWindowsXP2000,this.homePageFeed.rsselList[0]);
		}
		
		private void notifyIcon1_Click(object sender, System.EventArgs e)
		{
			// menuOpen tracks visibility, so each click alternates between showing and hiding the
			// menu.
			if (this.menuOpen==false) {
				this.menuOpen = true;
				mainMenu.render();
				mainMenu.Show();
			} else {
				this.menuOpen = false;
				mainMenu.Hide();
			}
			
		}

		private void mainTimer_Tick(object sender, System.EventArgs e)
		{
			// The tick is skipped while a previous update is still running. Every exit path below
			// must reset updating to false, or the timer stops doing work for good.
			if (updating == true) {
				return; //it still hasn't finished the last
			}
			updating = true;
			// While paused, ticks still fire but return at once without fetching.
			if (updatePaused == true) {
				updating = false;
				return;
			}
			int newstories = 0;
			int newstoriesfriends = 0;
			rssFeed tempfeed = new rssFeed();
			diggRssParser diggrssparse = new diggRssParser();
			
			//digg feed
			int loadresult = diggrssparse.parseFeed(this.hpfeedUrl,ref tempfeed,this.programConfiguration);
			// If the front-page fetch fails, the whole tick is abandoned, including the friends
			// check.
			if (loadresult == 1) {
				updating = false;
				return; //if error just escape
			}
			//

			rssFeed frTempfeed = null;
			//friend's feed
			if (programConfiguration.duDisplayfrienddiggs == true  && programConfiguration.duUsername != "") {
				string fFeedUrl = friendsfeedUrlPre + programConfiguration.duUsername + friendsfeedUrlPost;
				frTempfeed = new rssFeed();
				diggRssParser fdiggrssp = new diggRssParser();
				int loadresult2 = fdiggrssp.parseFeed(fFeedUrl,ref frTempfeed,this.programConfiguration);
				// If the friends fetch fails, the tick is abandoned too. Front-page changes are
				// then picked up on the next tick.
				if (loadresult2 == 1) {
					updating = false;
					return;
				}
			}
			//
			
			//---
			//front page stories
			//check the newly-fetched rss story list with the one we have here
			bool isupdated = false;
			// Change detection compares only titles. The first item's title is the marker for
			// "already seen".
			if (this.latestStoryTitle != tempfeed.rsselList[0].title) {
				isupdated = true;
				int cnt = 0; //count stories till we see the one we know.
				bool cnt_ok = false;
				while (cnt_ok == false && cnt < programConfiguration.duNumfpstories) {
					// cnt ends as the position of the previously newest title in the fresh feed.
					// For example, if the old top story is now at index 3, then 3 stories are new.
					if (this.latestStoryTitle == tempfeed.rsselList[cnt].title) {
						cnt_ok = true;
					} else {
						cnt++;
					}
				}
				if (cnt_ok==true) {
					newstories = cnt;
					
					//new stories
					//the following updates the 'isNew' boolean which made us count the stories in the prior lines,
					//make sure it's called after the counting code
					for (int i=cnt;i<programConfiguration.duNumfpstories;i++) {
						// Everything from the previously known top story onward was already shown,
						// so only the first cnt entries stay flagged as new. This must run after
						// the counting loop.
						tempfeed.rsselList[i].isNew = false;
					}
					//
				} else {
					//we're not so lucky, so it's better to render anyway,
					//new articles, old articles, whatever.
					newstories = programConfiguration.duNumfpstories;
				}
				
				//finally:
				this.latestStoryTitle = tempfeed.rsselList[0].title;
				
                // Replaces the array with the freshly parsed elements. Their isNew flags default
                // to true, apart from those cleared above.
                this.homePageFeed.rsselList = new rssElement[programConfiguration.duNumfpstories];
				
				for(int i=0;i<programConfiguration.duNumfpstories;i++)
				{
					this.homePageFeed.rsselList[i] = tempfeed.rsselList[i];
				}
			} else {
				//new stories
				//the following updates the 'isNew' boolean which made us count the stories in the prior lines,
				//make sure it's called after the counting code
				for (int i=0;i<this.homePageFeed.rsselList.Length;i++) {
					// No change at the top of the feed, so the held stories are no longer new. The
					// next popup will not highlight them again.
					this.homePageFeed.rsselList[i].isNew = false;
				}
				//
			}
			//---
			//---
			//friend story updates.
			//check the newly-fetched rss story list with the one we have here.
			if (this.friendsFeed != null && frTempfeed != null && frTempfeed.rsselList != null && frTempfeed.rsselList.Length > 0) {
				if (this.latestStoryTitleFriends != frTempfeed.rsselList[0].title) {
					isupdated = true;
					int cnt = 0; //count stories till we see the one we know.
					bool cnt_ok = false;
					// Same counting as for the front page, but limited to duNumFriendstories. cnt
					// is the number of friend stories above the last known one.
					while (cnt_ok == false  && cnt < programConfiguration.duNumFriendstories) {
						if (this.latestStoryTitleFriends == frTempfeed.rsselList[cnt].title) {
							cnt_ok = true;
						} else {
							cnt++;
						}
					}
					if (cnt_ok==true) {
						newstoriesfriends = cnt;
						//new stories
						//the following updates the 'isNew' boolean which made us count the stories in the prior lines,
						//make sure it's called after the counting code
						for (int i=cnt;i<programConfiguration.duNumFriendstories;i++) {
							frTempfeed.rsselList[i].isNew = false;
						}
					} else {
						//we're not so lucky, so it's better to render anyway,
						//new articles, old articles, whatever.
						newstoriesfriends = programConfiguration.duNumFriendstories;
					}
					
					//finally:
					this.latestStoryTitleFriends = frTempfeed.rsselList[0].title;
					
					this.friendsFeed.rsselList = new rssElement[programConfiguration.duNumFriendstories];
					
					for(int i=0;i<programConfiguration.duNumFriendstories;i++)
					{
						this.friendsFeed.rsselList[i] = frTempfeed.rsselList[i];
					}
				} else if (this.friendsFeed != null && this.friendsFeed.rsselList != null) {
					//new stories
					//the following updates the 'isNew' boolean which made us count the stories in the prior lines,
					//make sure it's called after the counting code
					for (int i=0;i<this.friendsFeed.rsselList.Length;i++) {
						this.friendsFeed.rsselList[i].isNew = false;
					}
				}
			}

			//---
			if (isupdated == true) {
				// A popup is drawn only when at least one story in either list counted as new.
				if (newstories > 0 || newstoriesfriends > 0) {
					//only draw if there's 1 or more new stories
					if (programConfiguration.duWintype == 1) {
						showFloatingWindow();
					} else if (programConfiguration.duWintype == 2) {
						showSlimWindows(newstories,newstoriesfriends);
					} else if (programConfiguration.duWintype == 3) {
						showGrowlWindow();
					}
				}
			}
			updating = false;
		}
	}
	
	public class rssFeed {
		public string feedTitle;
		public string feedLink;
		public string feedDescription;
		public string feedLang;
		public string feedCopyright;
		public string feedPubDate;
		public rssElement [] rsselList;
		
		public rssFeed() {
			rsselList = null;
		}
		
	}
	
	public class rssElement {
		public string title;
		public string link;
		public string guid;
		public string pubDate;
		public string description;
		
		//digg specific rss tags
		public string diggCount;
		public string submitterNick;
		public string submitterImg;
		public string commentCount;
		public string category;
		
		//additional, non-rss standard fields
		public bool isByFriend = false; //is this story by one of my friends
		public bool isNew = true; //is this story new
		
		public rssElement() {
			
		}
	}

	class diggRssParser {
		
		public void parseRss2Feed(System.Xml.XmlDocument doc,rssFeed thef) {
			try {
				
				//get the channel title
				thef.feedTitle = doc.SelectSingleNode("/rss/channel/title").InnerText;
				
				//get the channel element list
				//notice the awkwardness to have to get this item
				//again, but there's no other workaround at the moment
				int listSize = doc.SelectNodes("/rss/channel/item/title").Count;
				thef.rsselList = new rssElement[listSize];

				int i = 0;
                // Items are matched to their other fields by position, so every item must carry
                // each of these elements in the same order.
                foreach (System.Xml.XmlNode nd in doc.SelectNodes("/rss/channel/item/title")) {
					thef.rsselList[i] = new rssElement();
					thef.rsselList[i].title = nd.InnerText;
					
					//these I'll have to find out by a (non-dynamical) index number.
					//otherwise I don't see any way of doing it right now...
					//
					thef.rsselList[i].description = doc.SelectNodes("/rss/channel/item/description")[i].InnerText;
					thef.rsselList[i].link = doc.SelectNodes("/rss/channel/item/link")[i].InnerText;
					thef.rsselList[i].pubDate = doc.SelectNodes("/rss/channel/item/pubDate")[i].InnerText;
					
					// Tags are looked up by qualified name across the whole document, so any
					// digg:* element outside an item would shift the indices.
					thef.rsselList[i].diggCount = doc.GetElementsByTagName("digg:diggCount")[i].InnerText;
					thef.rsselList[i].submitterNick = doc.GetElementsByTagName("digg:username")[i].InnerText;
					thef.rsselList[i].submitterImg = doc.GetElementsByTagName("digg:userimage")[i].InnerText;
					thef.rsselList[i].commentCount = doc.GetElementsByTagName("digg:commentCount")[i].InnerText;
					thef.rsselList[i].category = doc.GetElementsByTagName("digg:category")[i].InnerText;
					
					i++;
				}
				
			} catch (Exception exp) {
				exp.ToString();
				// Parse errors are rethrown, not turned into the return code 1. Callers of
				// parseFeed see them as exceptions.
				throw;
			}
		}

		public int parseFeed(string feedUrl,ref rssFeed thef,duConfiguration theConf) {

			if (theConf.duProxyAddress != "") {
				WebProxy wp = new WebProxy("http://"+theConf.duProxyAddress+":"+theConf.duProxyPort+"/");
				wp.Credentials = new NetworkCredential(theConf.duProxyUsername,theConf.duProxyPassword,theConf.duProxyDomain);
				GlobalProxySelection.Select = wp;
			}
			
			System.Xml.XmlDocument doc;
			WebClient wc = new WebClient();
			try {
				// Bytes are decoded as UTF-8, the encoding the site's feeds declare.
				string lString = System.Text.Encoding.UTF8.GetString(wc.DownloadData(feedUrl));
				doc = new System.Xml.XmlDocument();
				// A null resolver stops LoadXml from fetching external DTDs or entities.
				doc.XmlResolver = null;
				doc.LoadXml(lString);
			} catch (Exception exp) {
				exp.ToString();
				// 1 means the download or XML load failed. In that case thef is left untouched.
				return 1; //an error, not loaded
			}
			
			// Replaces the caller's object through the ref parameter. Whatever the caller passed
			// in is discarded.
			thef = null;
			thef = new rssFeed();
			this.parseRss2Feed(doc,thef);
			return 0; //ok
		}
	}
	
	
	/// <summary>
	/// The du* fields are the values in effect during this run. The shadow* fields are pending
	/// values that setConfiguration changes and saveConfiguration writes, so edits take effect on
	/// the next start. Proxy settings have no shadow and are saved from the live fields.
	/// </summary>
	public class duConfiguration {
        
		public int duNumfpstories;
		public int duNumFriendstories;
		public int duRefreshtime;
		public int duWintype;
		public int duOpeningspeed;
		public int duTransparency;
		public bool duDisplayhpstories;
		public bool duDisplayfrienddiggs;
		public string duUsername;
		public bool duFadeSlimWindows;
		public float duFadeSpeed;
		
		public int shadowNumfpstories;
		public int shadowNumFriendstories;
		public int shadowRefreshtime;
		public int shadowWintype;
		public int shadowOpeningspeed;
		public int shadowTransparency;
		public bool shadowDisplayhpstories;
		public bool shadowDisplayfrienddiggs;
		public string shadowUsername;
		public bool shadowFadeSlimWindows;
		public float shadowFadeSpeed;

		public string duProxyAddress;
		public string duProxyPort;
		public string duProxyUsername;
		public string duProxyPassword;
		public string duProxyDomain;

		private string configFile = "config.xml";

		public duConfiguration() {
		
		}
	
		public void readConfiguration(ref bool cfgfound) {
			System.Xml.XmlDocument tempdoc = new System.Xml.XmlDocument();
			try {
				tempdoc.Load(configFile);
			} catch (Exception exp) {
				// If the file is missing or unreadable, defaults are used and the shadow copies
				// match them. A later save then writes these defaults.
				cfgfound =false;
				exp.ToString();
				this.duNumfpstories  = 5;
				this.duNumFriendstories  = 5;
				this.duRefreshtime  = 1;
				this.duWintype  = 0;
				this.duOpeningspeed  = 100;
				this.duTransparency  = 100;
				this.duDisplayhpstories  = true;
				this.duDisplayfrienddiggs  = false;
				this.duUsername  = "";
				this.duFadeSlimWindows = true;
				this.duFadeSpeed = 5.01f;
				this.duProxyAddress = "";
				this.duProxyDomain = "";
				this.duProxyPassword = "";
				this.duProxyPort = "";
				this.duProxyUsername = "";
				this.shadowNumfpstories = this.duNumfpstories;
				this.shadowNumFriendstories = this.duNumFriendstories;
				this.shadowRefreshtime = this.duRefreshtime;
				this.shadowWintype = this.duWintype;
				this.shadowOpeningspeed = this.duOpeningspeed;
				this.shadowTransparency = this.duTransparency;
				this.shadowDisplayhpstories = this.duDisplayhpstories;
				this.shadowDisplayfrienddiggs = this.duDisplayfrienddiggs;
				this.shadowUsername = this.duUsername;
				this.shadowFadeSlimWindows = this.duFadeSlimWindows;
				this.shadowFadeSpeed = this.duFadeSpeed;

				return;
			}
			
			cfgfound = true;
			
			//with the parsing code you can only make a list of ALL nodes with
			//a certain tag. This is dumb, because if we have a certain conf. file
			//with only 1 entry with such tag (and its fairly easy to get a bug and
			//have more than one entry) the programs will crash.
			//so if there is more than one of the following entries to evaluate
			//comment this section of code:
			//---
			this.duNumfpstories  = System.Convert.ToInt32(tempdoc.GetElementsByTagName("numfpstories")[0].InnerText);
			this.duNumFriendstories  = System.Convert.ToInt32(tempdoc.GetElementsByTagName("numfriendstories")[0].InnerText);
			this.duRefreshtime  = System.Convert.ToInt32(tempdoc.GetElementsByTagName("refreshtime")[0].InnerText);
			this.duWintype  = System.Convert.ToInt32(tempdoc.GetElementsByTagName("wintype")[0].InnerText);
			this.duOpeningspeed  = System.Convert.ToInt32(tempdoc.GetElementsByTagName("openingspeed")[0].InnerText);
			this.duTransparency  = System.Convert.ToInt32(tempdoc.GetElementsByTagName("transparency")[0].InnerText);
			// Only the exact lowercase text "true" enables the option. Anything else reads as
			// false.
			this.duDisplayhpstories  = (tempdoc.GetElementsByTagName("displayhpstories")[0].InnerText=="true"?true:false);
			this.duDisplayfrienddiggs  = (tempdoc.GetElementsByTagName("displayfrienddiggs")[0].InnerText=="true"?true:false);
			this.duUsername  = tempdoc.GetElementsByTagName("username")[0].InnerText;
			this.duFadeSlimWindows  = (tempdoc.GetElementsByTagName("fadeslimwindows")[0].InnerText=="true"?true:false);
			// Parsed with the current culture, matching the culture-dependent ToString used when
			// saving.
			this.duFadeSpeed  = (float)System.Convert.ToDouble(tempdoc.GetElementsByTagName("fadespeed")[0].InnerText);
			this.duProxyAddress = tempdoc.GetElementsByTagName("proxyAddress")[0].InnerText;
			this.duProxyDomain = tempdoc.GetElementsByTagName("proxyDomain")[0].InnerText;
			this.duProxyPort = tempdoc.GetElementsByTagName("proxyPort")[0].InnerText;
			this.duProxyUsername = tempdoc.GetElementsByTagName("proxyUsername")[0].InnerText;
			this.duProxyPassword = tempdoc.GetElementsByTagName("proxyPassword")[0].InnerText;
			this.shadowNumfpstories = this.duNumfpstories;
			this.shadowNumFriendstories = this.duNumFriendstories;
			this.shadowRefreshtime = this.duRefreshtime;
			this.shadowWintype = this.duWintype;
			this.shadowOpeningspeed = this.duOpeningspeed;
			this.shadowTransparency = this.duTransparency;
			this.shadowDisplayhpstories = this.duDisplayhpstories;
			this.shadowDisplayfrienddiggs = this.duDisplayfrienddiggs;
			this.shadowUsername = this.duUsername;
			this.shadowFadeSlimWindows = this.duFadeSlimWindows;
			this.shadowFadeSpeed = this.duFadeSpeed;
			//---
		}
		
		public void saveConfiguration() {
			
			System.Xml.XmlDocument tempdoc = new System.Xml.XmlDocument();
			// The document root is an element named xml. Settings go under its configuration
			// child, and readConfiguration finds them by tag name anywhere.
			tempdoc.InnerXml = "<xml version=\"1.0\"></xml>";
			
			System.Xml.XmlElement root = tempdoc.DocumentElement;
            
			System.Xml.XmlNode configurationnodelist = tempdoc.CreateNode("element","configuration","");
			
			System.Xml.XmlNode numfpstoriesNode = tempdoc.CreateNode("element","numfpstories","");
			numfpstoriesNode.InnerText = System.Convert.ToString(this.shadowNumfpstories,10);
			
			System.Xml.XmlNode numfriendstoriesNode = tempdoc.CreateNode("element","numfriendstories","");
			numfriendstoriesNode.InnerText = System.Convert.ToString(this.shadowNumFriendstories,10);
			
			System.Xml.XmlNode refreshtimeNode = tempdoc.CreateNode("element","refreshtime","");
			refreshtimeNode.InnerText = System.Convert.ToString(this.shadowRefreshtime,10);
			
			System.Xml.XmlNode wintypeNode = tempdoc.CreateNode("element","wintype","");
			wintypeNode.InnerText = System.Convert.ToString(this.shadowWintype,10);
			
			System.Xml.XmlNode openingspeedNode = tempdoc.CreateNode("element","openingspeed","");
			openingspeedNode.InnerText = System.Convert.ToString(this.shadowOpeningspeed,10);
			
			System.Xml.XmlNode transparencyNode = tempdoc.CreateNode("element","transparency","");
			transparencyNode.InnerText = System.Convert.ToString(this.shadowTransparency,10);
			
			System.Xml.XmlNode displayhpstoriesNode = tempdoc.CreateNode("element","displayhpstories","");
			displayhpstoriesNode.InnerText = (shadowDisplayhpstories==true?"true":"false");
			
            
			System.Xml.XmlNode displayfrienddiggsNode = tempdoc.CreateNode("element","displayfrienddiggs","");
			displayfrienddiggsNode.InnerText = (shadowDisplayfrienddiggs==true?"true":"false");
            
			System.Xml.XmlNode usernameNode = tempdoc.CreateNode("element","username","");
			usernameNode.InnerText = shadowUsername;

			System.Xml.XmlNode fadeSlimWindowsNode = tempdoc.CreateNode("element","fadeslimwindows","");
			fadeSlimWindowsNode.InnerText = shadowFadeSlimWindows==true?"true":"false";

			System.Xml.XmlNode fadeSpeedNode = tempdoc.CreateNode("element","fadespeed","");
			fadeSpeedNode.InnerText = shadowFadeSpeed.ToString();

			System.Xml.XmlNode proxyAddress = tempdoc.CreateNode("element","proxyAddress","");
			// Proxy values are written from the live fields, since they have no shadow copy.
			proxyAddress.InnerText = this.duProxyAddress;

			System.Xml.XmlNode proxyDomain = tempdoc.CreateNode("element","proxyDomain","");
			proxyDomain.InnerText = this.duProxyDomain;

			System.Xml.XmlNode proxyPort = tempdoc.CreateNode("element","proxyPort","");
			proxyPort.InnerText = this.duProxyPort;

			System.Xml.XmlNode proxyUsername = tempdoc.CreateNode("element","proxyUsername","");
			proxyUsername.InnerText = this.duProxyUsername;

			System.Xml.XmlNode proxyPassword = tempdoc.CreateNode("element","proxyPassword","");
			proxyPassword.InnerText = this.duProxyPassword;

			configurationnodelist.AppendChild(numfpstoriesNode);
			configurationnodelist.AppendChild(numfriendstoriesNode);
			configurationnodelist.AppendChild(refreshtimeNode);
			configurationnodelist.AppendChild(wintypeNode);
			configurationnodelist.AppendChild(openingspeedNode);
			configurationnodelist.AppendChild(transparencyNode);
			configurationnodelist.AppendChild(displayhpstoriesNode);
			configurationnodelist.AppendChild(displayfrienddiggsNode);
			configurationnodelist.AppendChild(usernameNode);
			configurationnodelist.AppendChild(fadeSlimWindowsNode);
			configurationnodelist.AppendChild(fadeSpeedNode);
			configurationnodelist.AppendChild(proxyAddress);
			configurationnodelist.AppendChild(proxyDomain);
			configurationnodelist.AppendChild(proxyPort);
			configurationnodelist.AppendChild(proxyUsername);
			configurationnodelist.AppendChild(proxyPassword);

			root.AppendChild(configurationnodelist);

			tempdoc.Save(configFile);
		}
	
		/// <summary>
		/// Only the shadow values change here. The running program keeps using the du* values until
		/// the config is read again.
		/// </summary>
		public void setConfiguration(int numfpstories, int numfriendstories, int refreshtime, int wintype, int openingspeed, int transparency, bool displayhpstories, bool displayfrienddiggs, string username,bool fadeSlimWindows,float fadeSpeed) {
			this.shadowNumfpstories = numfpstories;
			this.shadowNumFriendstories = numfriendstories;
			this.shadowRefreshtime = refreshtime;
			this.shadowWintype = wintype;
			this.shadowOpeningspeed = openingspeed;
			this.shadowTransparency = transparency;
			this.shadowDisplayhpstories = displayhpstories;
			this.shadowDisplayfrienddiggs = displayfrienddiggs;
			this.shadowUsername = username;
			this.shadowFadeSlimWindows = fadeSlimWindows;
			this.shadowFadeSpeed = fadeSpeed;
		}
	}
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using DiggUpdate;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DiggUpdate.Tests
{
	/// <summary>
	/// Stops the feed stand-in once the tests that use it are done.
	/// </summary>
	public class feedServer : IDisposable
	{
		public void Dispose()
		{
			harness.stopServer();
		}
	}

	/// <summary>
	/// Starts the program's parts the way controllerWindow does: config.xml in the working folder,
	/// the feed stand-in reached through the proxy setting, events raised on the real forms.
	/// </summary>
	public static class harness
	{
		public static readonly string feedCopy = Path.Combine(Path.GetTempPath(), "feed-" + Process.GetCurrentProcess().Id + ".json");
		static string feedOriginal;
		static Process server;
		public static int port;

		public static int freePort()
		{
			TcpListener l = new TcpListener(System.Net.IPAddress.Loopback, 0);
			l.Start();
			int p = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return p;
		}

		static void startServer()
		{
			if (server != null) return;
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs", "feedserver.py"))) dir = Path.GetDirectoryName(dir);
			feedOriginal = Path.Combine(dir, "stubs", "feed.json");
			port = freePort();
			server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "feedserver.py") + "\" " + port + " \"" + feedCopy + "\"") { UseShellExecute = false, RedirectStandardError = true });
			server.ErrorDataReceived += (s, e) => { };
			server.BeginErrorReadLine();
			for (int i = 0; i < 100; i++)
			{
				try { new TcpClient("127.0.0.1", port).Close(); return; }
				catch (SocketException) { System.Threading.Thread.Sleep(100); }
			}
		}

		public static void stopServer()
		{
			if (server != null) server.Kill();
			File.Delete(feedCopy);
			server = null;
		}

		/// <summary>
		/// Writes config.xml through duConfiguration itself, with the proxy pointed at the stand-in.
		/// </summary>
		public static void writeConfig(int numfp, int numfr, int wintype, bool hp, bool fr, string user)
		{
			startServer();
			File.Copy(feedOriginal, feedCopy, true);
			File.Delete("config.xml");
			bool found = false;
			duConfiguration conf = new duConfiguration();
			conf.readConfiguration(ref found);
			conf.setConfiguration(numfp, numfr, 1, wintype, 100, 100, hp, fr, user, true, 5.01f);
			conf.duProxyAddress = "127.0.0.1";
			conf.duProxyPort = port.ToString();
			conf.saveConfiguration();
		}

		public static controllerWindow start(int numfp, int numfr, int wintype, bool hp, bool fr, string user)
		{
			writeConfig(numfp, numfr, wintype, hp, fr, user);
			return new controllerWindow();
		}

		/// <summary>
		/// Closes every window a test left, so no timer of theirs runs in a later test's loop.
		/// </summary>
		public static void stop(controllerWindow c)
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
			c.notifyIcon1.Dispose();
			if (c.mainMenu != null) c.mainMenu.Dispose();
			c.Dispose();
		}

		/// <summary>
		/// Adds a story at the top of the stand-in's feed, as a user editing feed.json does.
		/// </summary>
		public static void addTopStory(string title, string user)
		{
			string s = File.ReadAllText(feedCopy);
			int at = s.IndexOf('[', s.IndexOf("\"stories\"")) + 1;
			File.WriteAllText(feedCopy, s.Insert(at, "{\"title\": \"" + title + "\", \"link\": \"http://digg.com/software/new\", \"description\": \"d\", \"pubDate\": \"Mon, 14 Dec 2026 10:00:00 GMT\", \"diggs\": 1, \"user\": \"" + user + "\", \"comments\": 0, \"category\": \"Software\"},"));
		}

		public static string[] feedTitles(string byUsers)
		{
			return System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(feedOriginal), "\"title\": \"([^\"]*)\".*\"user\": \"([^\"]*)\"")
				.Cast<System.Text.RegularExpressions.Match>()
				.Where(m => byUsers == null || byUsers.Split(',').Contains(m.Groups[2].Value))
				.Select(m => m.Groups[1].Value).ToArray();
		}

		public static object get(object o, string field)
		{
			return o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		public static object call(object o, string method, params object[] args)
		{
			return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
		}

		public static void mouse(object o, string handler, int x, int y)
		{
			call(o, handler, o, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		}

		public static void key(object o, string handler, char c)
		{
			call(o, handler, o, new KeyPressEventArgs(c));
		}

		public static void tick(object o, string handler)
		{
			call(o, handler, o, EventArgs.Empty);
		}
	}
}

using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using galriTra;
using galriTra.Browser;
using lanvaria.Classes;
using lanvaria.Objects;
using Xunit;

namespace Screens.Tests
{
	/// <summary>
	/// The client's browser with its configured engine, CEF (the stand-in fetches the pages of a web
	/// server the test starts on 127.0.0.1).
	/// </summary>
	public abstract class BrowserSession : ScreenSession
	{
		protected readonly HttpListener Web = new HttpListener();
		protected readonly string WebRoot;
		protected readonly System.Collections.Concurrent.ConcurrentQueue<string> Requests = new System.Collections.Concurrent.ConcurrentQueue<string>();

		protected BrowserSession()
		{
			string config = Field<string>(this, "m_Config");
			File.WriteAllText(config, File.ReadAllText(config).Replace("</appSettings>", "<add key=\"BrowserType\" value=\"4\" /></appSettings>"));
			AppConfiguration.Init(config);
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			WebRoot = "http://127.0.0.1:" + port + "/";
			Web.Prefixes.Add(WebRoot);
			Web.Start();
			ThreadPool.QueueUserWorkItem(delegate
			{
				while (Web.IsListening)
				{
					HttpListenerContext c;
					try { c = Web.GetContext(); } catch { return; }
					Requests.Enqueue(c.Request.RawUrl);
					byte[] body = Encoding.UTF8.GetBytes(Page(c.Request.Url.AbsolutePath, c.Request.QueryString));
					c.Response.ContentType = "text/html; charset=utf-8";
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			});
		}

		/// <summary>The page the web server gives for a path.</summary>
		protected virtual string Page(string path, System.Collections.Specialized.NameValueCollection query)
		{
			return "<html><head><title>Portal of " + query["user"] + "</title></head><body><a href=\"" + WebRoot + "ext\" target=\"_blank\">ext</a></body></html>";
		}

		public override void Dispose()
		{
			Web.Close();
			base.Dispose();
		}

		/// <summary>Logs in as admin and opens the main window without showing a screen.</summary>
		protected void OpenMainWindow()
		{
			LogIn("admin", "admin");
			MainForm = new lanvariaMainForm();
			ClientStatic.MainForm = MainForm;
			MainForm.Show();
			Application.DoEvents();
		}

		protected static bool Loaded(ChromiumWebBrowser b, string address)
		{
			return Pump(() => b.Address == address && b.PageText != null && !b.IsLoading, 10000);
		}
	}

	public class BrowserTests : BrowserSession
	{
		[Fact]
		public void MenuWebPageOpensWithTheUserGoesHomeAndSendsLinksToTheDefaultBrowser()
		{
			// A web page of the plugin menu, as the administration saves it, seen by everyone.
			LogIn("admin", "admin");
			CPluginMenuModuleInfo entry = new CPluginMenuModuleInfo
			{
				Id = Guid.NewGuid(), Type = CPluginMenuModuleInfo.EMenuPluginType.Web, MenuItemText = "Portal",
				AddressString = WebRoot + "portal?user=[user_login]", Enabled = true, VisibleAllDefault = true,
			};
			ClientStatic.CP.Admin_PluginMenuModules_Save(entry, new ArrayList());
			OpenMainWindow();

			// Its place under the plugins opens a CEF browser tab at the address with the login filled in.
			ScreenPlaces.Place p = MainForm.ScreenPlaces.ShownPlaces.Single(x => x.Text == "Portal");
			Assert.Equal(ERoleRights.ViewPlugins, p.Right);
			MainForm.ScreenPlaces.ShowPlace(p);
			BackBrowserControlCef page = Assert.IsType<BackBrowserControlCef>(MainForm.ScreenPlaces.CurrentScreen);
			ChromiumWebBrowser cef = Field<ChromiumWebBrowser>(page, "cefBrowser");
			string url = WebRoot + "portal?user=admin";
			Assert.True(Loaded(cef, url));
			Assert.Contains("/portal?user=admin", Requests);
			Assert.Equal("Portal of admin", cef.Title);
			Assert.Equal("Portal", page.TabCaption);
			Assert.Equal(url, page.LastUrlNavigated);
			Assert.Equal(url, page.LocationURL);

			// Home is the blank page, and that is the last address reported.
			page.NavigateHome();
			Assert.True(Loaded(cef, "about:blank"));
			Assert.Equal("about:blank", page.LastUrlNavigated);

			// A link the page opens in a new window goes to the user's default browser
			// (ClientStatic.BrowseWeb), not to a window of the engine: the engine is told no window is
			// made and stays where it was.
			bool noJs = false;
			IWebBrowser popup;
			Assert.True(cef.LifeSpanHandler.OnBeforePopup(cef, cef.GetBrowser(), cef.GetBrowser().MainFrame, WebRoot + "ext", "_blank",
				WindowOpenDisposition.NewForegroundTab, true, null, null, null, ref noJs, out popup));
			Assert.Null(popup);
			Thread.Sleep(300);
			Application.DoEvents();
			Assert.Equal("about:blank", cef.Address);
		}

		[Fact]
		public void OfficeAdditionalItemIsAWebPageOnlyWhenTheSettingsShowIt()
		{
			LogIn("admin", "admin");
			Hashtable ht = (Hashtable)ClientStatic.CP.Admin_SettingsCommonGet()[0];
			ht["b_ShowAdditionalMenu"] = 1;
			ht["s_MenuItemName"] = "Intranet";
			ht["s_MenuItemWebAddress"] = WebRoot + "portal?user=[user_guid]";
			ClientStatic.CP.Admin_SettingsCommonSet(new ArrayList { ht });
			// Hidden from a user the entry sets apart.
			ClientStatic.CP.Admin_PluginMenuModules_Save(new CPluginMenuModuleInfo
			{
				Id = Guid.NewGuid(), Type = CPluginMenuModuleInfo.EMenuPluginType.Web, MenuItemText = "Hidden",
				AddressString = WebRoot, Enabled = true, VisibleAllDefault = true,
			}, new ArrayList { ClientStatic.User.ID });
			OpenMainWindow();
			Assert.DoesNotContain(MainForm.ScreenPlaces.ShownPlaces, x => x.Text == "Hidden");
			ScreenPlaces.Place p = MainForm.ScreenPlaces.ShownPlaces.Single(x => x.Text == "Intranet");
			Assert.Equal(ERoleRights.ViewOffice, p.Right);
			MainForm.ScreenPlaces.ShowPlace(p);
			BackBrowserControlCef page = Assert.IsType<BackBrowserControlCef>(MainForm.ScreenPlaces.CurrentScreen);
			Assert.True(Loaded(Field<ChromiumWebBrowser>(page, "cefBrowser"), WebRoot + "portal?user=" + ClientStatic.User.ID));

			// Switched off, no place.
			MainForm.Dispose();
			ht["b_ShowAdditionalMenu"] = 0;
			ClientStatic.CP.Admin_SettingsCommonSet(new ArrayList { ht });
			MainForm = new lanvariaMainForm();
			Assert.DoesNotContain(MainForm.ScreenPlaces.ShownPlaces, x => x.Text == "Intranet");
		}

		[Fact]
		public void MenuWebPageOpensInTheIEEngineToo()
		{
			string config = Field<string>(this, "m_Config");
			File.WriteAllText(config, File.ReadAllText(config).Replace("\"BrowserType\" value=\"4\"", "\"BrowserType\" value=\"1\""));
			AppConfiguration.Init(config);
			LogIn("admin", "admin");
			ClientStatic.CP.Admin_PluginMenuModules_Save(new CPluginMenuModuleInfo
			{
				Id = Guid.NewGuid(), Type = CPluginMenuModuleInfo.EMenuPluginType.Web, MenuItemText = "Portal",
				AddressString = WebRoot + "portal?user=[user_login]", Enabled = true, VisibleAllDefault = true,
			}, new ArrayList());
			OpenMainWindow();
			MainForm.ScreenPlaces.ShowPlace(MainForm.ScreenPlaces.ShownPlaces.Single(x => x.Text == "Portal"));
			BackBrowserControlAx page = Assert.IsType<BackBrowserControlAx>(MainForm.ScreenPlaces.CurrentScreen);
			Assert.True(Pump(() => Requests.Contains("/portal?user=admin"), 5000));
			Assert.Equal(WebRoot + "portal?user=admin", page.LastUrlNavigated);

			// The page's document events are hooked when it loads: a right-click in it opens no menu.
			AxSHDocVw.AxWebBrowser engine = Field<AxSHDocVw.AxWebBrowser>(page, "Browser");
			Assert.True(Pump(() => engine.Document != null, 5000));
			Invoke(engine, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
			ContextMenuStrip menu = Field<ContextMenuStrip>(engine, "m_Menu");
			Assert.True(menu == null || !menu.Visible);
		}
	}
}

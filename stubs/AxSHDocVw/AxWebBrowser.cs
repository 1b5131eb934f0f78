// Stand-in for AxSHDocVw (the Windows Forms wrapper of Internet Explorer's WebBrowser ActiveX, made by aximp
// from shdocvw.dll; COM that Mono lacks and no package registry serves). A renderer: the control keeps the
// address, raises BeforeNavigate2 (which may cancel), fetches the page text itself (http(s)://, file:// or a
// local path; about:blank is empty) on a worker thread and raises NavigateComplete2 and DocumentComplete on
// the control's thread, as IE raises them. It draws nothing; its Document is the page's elements (the
// MSHTML stand-in's document, whose connection point calls the sinks of its events). A right-click shows
// IE's menu of the page (here only "Обновить") unless the document's oncontextmenu sinks refuse it.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AxSHDocVw
{
	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object sender, DWebBrowserEvents2_DocumentCompleteEvent e);
	public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object sender, DWebBrowserEvents2_BeforeNavigate2Event e);
	public delegate void DWebBrowserEvents2_NavigateComplete2EventHandler(object sender, DWebBrowserEvents2_NavigateComplete2Event e);

	public class DWebBrowserEvents2_DocumentCompleteEvent
	{
		public object pDisp;
		public object uRL;
		public DWebBrowserEvents2_DocumentCompleteEvent(object pDisp, object uRL) { this.pDisp = pDisp; this.uRL = uRL; }
	}

	public class DWebBrowserEvents2_NavigateComplete2Event
	{
		public object pDisp;
		public object uRL;
		public DWebBrowserEvents2_NavigateComplete2Event(object pDisp, object uRL) { this.pDisp = pDisp; this.uRL = uRL; }
	}

	public class DWebBrowserEvents2_BeforeNavigate2Event
	{
		public object pDisp;
		public object uRL;
		public object flags;
		public object targetFrameName;
		public object postData;
		public object headers;
		public bool cancel;
		public DWebBrowserEvents2_BeforeNavigate2Event(object pDisp, object uRL, object flags, object targetFrameName, object postData, object headers, bool cancel)
		{
			this.pDisp = pDisp; this.uRL = uRL; this.flags = flags; this.targetFrameName = targetFrameName;
			this.postData = postData; this.headers = headers; this.cancel = cancel;
		}
	}

	public class AxWebBrowser : Control, System.ComponentModel.ISupportInitialize
	{
		private int m_Generation;
		private ContextMenuStrip m_Menu;

		/// <summary>The ActiveX's saved state from the designer (kept, nothing reads it).</summary>
		public AxHost.State OcxState { get; set; }
		public bool Silent { get; set; }
		public bool Offline { get; set; }
		public string LocationURL { get; private set; } = "about:blank";
		public bool Busy { get; private set; }
		/// <summary>The page's document: its elements as its text gives them.</summary>
		public object Document { get; private set; }

		public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
		public event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;
		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			object url = URL;
			Navigate2(ref url, ref Flags, ref TargetFrameName, ref PostData, ref Headers);
		}

		public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			string url = Convert.ToString(URL);
			DWebBrowserEvents2_BeforeNavigate2Event e = new DWebBrowserEvents2_BeforeNavigate2Event(this, url, Flags, TargetFrameName, PostData, Headers, false);
			if (BeforeNavigate2 != null) BeforeNavigate2(this, e);
			if (e.cancel) return;
			int gen = Interlocked.Increment(ref m_Generation);
			string headers = Convert.ToString(Headers);
			Busy = true;
			ThreadPool.QueueUserWorkItem(delegate
			{
				string text;
				try { text = Fetch(url, headers); }
				catch (Exception ex) { text = ex.Message; }
				if (gen != m_Generation || IsDisposed || !IsHandleCreated) return;
				BeginInvoke((MethodInvoker)delegate
				{
					if (gen != m_Generation) return;
					LocationURL = url;
					mshtml.HTMLDocumentClass doc = new mshtml.HTMLDocumentClass();
					doc.write(text);
					doc.close();
					Document = doc;
					Busy = false;
					if (NavigateComplete2 != null) NavigateComplete2(this, new DWebBrowserEvents2_NavigateComplete2Event(this, url));
					if (DocumentComplete != null) DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent(this, url));
				});
			});
		}

		/// <summary>A right-click in the page: IE's menu, unless the page's document refuses it.</summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			mshtml.HTMLDocumentClass doc = Document as mshtml.HTMLDocumentClass;
			if (e.Button != MouseButtons.Right || (doc != null && !doc.ContextMenu())) return;
			if (m_Menu == null)
			{
				m_Menu = new ContextMenuStrip();
				m_Menu.Items.Add("Обновить", null, delegate { object o = null, url = LocationURL; Navigate2(ref url, ref o, ref o, ref o, ref o); });
			}
			m_Menu.Show(this, e.Location);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && m_Menu != null) m_Menu.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>The designer's initialisation brackets (nothing to defer).</summary>
		public void BeginInit() { }
		public void EndInit() { }

		public void Stop()
		{
			Interlocked.Increment(ref m_Generation);
			Busy = false;
		}

		private static string Fetch(string url, string headers)
		{
			if (url == "" || url.StartsWith("about:", StringComparison.OrdinalIgnoreCase)) return "";
			if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) return File.ReadAllText(new Uri(url).LocalPath);
			if (Path.IsPathRooted(url) && File.Exists(url)) return File.ReadAllText(url);
			using (WebClient wc = new WebClient())
			{
				wc.Encoding = Encoding.UTF8;
				// IE's extra headers: "Name: value" lines.
				foreach (string line in (headers ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					int i = line.IndexOf(':');
					if (i > 0) wc.Headers[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
				}
				return wc.DownloadString(url);
			}
		}
	}
}

namespace SHDocVw
{
	/// <summary>The flags of WebBrowser.Navigate (SHDocVw, the interop of shdocvw.dll).</summary>
	[Flags]
	public enum BrowserNavConstants
	{
		navOpenInNewWindow = 0x1,
		navNoHistory = 0x2,
		navNoReadFromCache = 0x4,
		navNoWriteToCache = 0x8,
	}
}

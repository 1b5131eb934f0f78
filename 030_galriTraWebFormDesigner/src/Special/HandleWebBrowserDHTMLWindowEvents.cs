/*
 * Receives MSHTML window events for an embedded browser and ignores them all except load, whose
 * bubbling it cancels, and help, which returns false.
 */
using mshtml;


namespace galriTra.WebFormDesigner.Special
{
  internal class HandleWebBrowserDHTMLWindowEvents : HTMLWindowEvents2
  {
		#region IHTMLWindowEvents2 メンバ

		public void onbeforeprint(IHTMLEventObj pEvtObj)
		{
		}

		public bool onhelp(IHTMLEventObj pEvtObj)
		{
			return false;
		}

		public void onunload(IHTMLEventObj pEvtObj)
		{
		}

		public void onbeforeunload(IHTMLEventObj pEvtObj)
		{
		}

		public void onblur(IHTMLEventObj pEvtObj)
		{
		}

		public void onscroll(IHTMLEventObj pEvtObj)
		{
		}

		/// <summary>
		/// Script errors arrive as plain values here and are ignored.
		/// </summary>
		public void onerror(string description, string url, int line)
		{
		}

		public void onafterprint(IHTMLEventObj pEvtObj)
		{
		}

		public void onresize(IHTMLEventObj pEvtObj)
		{
		}

		public void onload(IHTMLEventObj pEvtObj)
		{
			// Marks the load event so it does not bubble further.
			pEvtObj.cancelBubble = true;
		}

		public void onfocus(IHTMLEventObj pEvtObj)
		{
		}

		#endregion
	}
}

/*
 * Manages the browser's lifetime. It attaches a DownloadHandler after creation and removes it on
 * close, raises closeWindowEvent as the browser closes, and suppresses every popup, raising
 * openWindowEvent with the target URL instead so the host decides where the link opens.
 */
using System;
using CefSharp;

namespace galriTra.WebFormDesignerCef
{
    public class SampleLifeSpanHandler : ILifeSpanHandler
    {
        public event EventHandler<EventArgs> closeWindowEvent;
        public event EventHandler<ClickEventArgs> openWindowEvent;

        #region ILifeSpanHandler Members
        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            return true;
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
            browserControl.DownloadHandler = new DownloadHandler();
        }

        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // Returning true cancels the popup, so no new browser window is ever created. The
            // target URL goes to subscribers, and with none the new-window link does nothing.
            newBrowser = null; //'Do not create any browser window'
            if (openWindowEvent != null)
            {
                ClickEventArgs args = new ClickEventArgs(targetUrl);
                openWindowEvent(this, args);
            }
            return true;
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
            // Subscribers are notified before the download handler is detached.
            if (closeWindowEvent != null)
            {
                closeWindowEvent(this, new EventArgs());
            }

            //Remove the download handler
            browserControl.DownloadHandler = null;
        }

        #endregion

    }
}

/*
 * Lets each CefSharp download proceed under its suggested file name with a save dialog shown, and
 * ignores progress updates.
 */
using CefSharp;

namespace galriTra.WebFormDesignerCef
{
    public class DownloadHandler : IDownloadHandler
    {   
        public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            // Continue is only called on a live callback, which the using block then disposes.
            if (!callback.IsDisposed)
                using (callback)
                {
                callback.Continue(downloadItem.SuggestedFileName, showDialog: true);                
                }
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {

        }
        }
}

/*
 * Sends the hosted browser control to a URL while asking it neither to read from nor to write to
 * its cache. Navigate builds the COM argument objects that the control takes by reference, and it
 * logs any failure instead of throwing.
 */
using System;
using AxSHDocVw;

namespace galriTra.WebFormDesigner.Special
{
    /// <summary>
    /// Работа с браузером через COM.
    /// </summary>
    public class BrowserNavigation
    {
        public static void Navigate(AxWebBrowser axBrowser, string sURL)
        {
            try
            {
                // Посылаем команду перехода на нет документа через интерфейс COM объекта.
                object Flags = new object();
                // The two flags are combined and boxed as an int, so the load bypasses the cache
                // in both directions.
                Flags = (int)(SHDocVw.BrowserNavConstants.navNoReadFromCache | SHDocVw.BrowserNavConstants.navNoWriteToCache);
                object TargetFrameName = new object();
                object PostData = new object();
                object Headers = new object();
                // This text goes to the control as extra request headers.
                Headers =
                    "Expires: content=0";
                axBrowser.Navigate(sURL, ref Flags, ref TargetFrameName, ref PostData, ref Headers);
            }
            catch (Exception ex)
            {
                ClientStatic.Log("_WebDesigner", ex);
            }
        }
    }
}

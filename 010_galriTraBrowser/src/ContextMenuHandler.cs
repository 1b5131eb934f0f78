/*
 * Replaces Chromium's default right-click menu in a CefSharp browser with a localized one, and
 * carries out the chosen commands. OnBeforeContextMenu clears the model and adds items tagged with
 * private command ids. OnContextMenuCommand maps those ids back to browser calls and returns true
 * for each one it handles. Zoom is kept as a percentage in the "browsercontrolzoom" setting
 * through ClientStatic. SetZoom saves that value and converts it to a Chromium zoom level, so the
 * step commands continue from the last percentage set here.
 */
using CefSharp;
using System.Windows.Forms;

namespace galriTra.Browser
{
    public class ContextMenuHandler : IContextMenuHandler
    {
        /// <summary>
        /// The ids start above 26500, inside the range CEF leaves for user-defined menu commands,
        /// so they do not clash with built-in ones. OnContextMenuCommand casts back to int and
        /// matches against these same constants.
        /// </summary>
        private const int stop = 26501;
        private const int open = 26502;
        private const int openNewWindow = 26503;
        private const int copyLink = 26504;

        private const int back = 26506;
        private const int forward = 26507;

        private const int reload = 26509;

        private const int scale = 26510;

        private const int scaleLow = 26511;
        private const int scaleHigh = 26512;

        private const int scale25 = 26514;
        private const int scale50 = 26515;
        private const int scale75 = 26516;
        private const int scale100 = 26517;
        private const int scale125 = 26518;
        private const int scale150 = 26519;
        private const int scale175 = 26520;
        private const int scale200 = 26522;

        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            // Clearing first removes every built-in Chromium entry, so only the items added below
            // appear.
            model.Clear();

            // Stop is offered only while a page is loading, and the three link items only when the
            // click was on a link.
            if (browserControl.IsLoading)
            {
                model.AddItem((CefMenuCommand)stop, lanvaria.Objects.Lang.Get("cli.buttons.stopload", "Остановить загрузку"));
            }
            if (!string.IsNullOrEmpty(parameters.LinkUrl))
            {
                model.AddItem((CefMenuCommand)open, lanvaria.Objects.Lang.Get("cli.buttons.open", "Открыть"));
                model.AddItem((CefMenuCommand)openNewWindow, lanvaria.Objects.Lang.Get("cli.buttons.opennewwindow", "Открыть в новом окне"));
                model.AddItem((CefMenuCommand)copyLink, lanvaria.Objects.Lang.Get("cli.buttons.copylink", "Копировать адрес ссылки"));
            }
            model.AddItem((CefMenuCommand)reload, lanvaria.Objects.Lang.Get("cli.buttons.reload", "Перезагрузить"));

            // The separator after Reload is always added. A second one follows only if Back or
            // Forward was added, so with no history two separators never sit side by side.
            model.AddSeparator();
            bool addedSep = false;
            if (browserControl.CanGoBack)
            {
                model.AddItem((CefMenuCommand)back, lanvaria.Objects.Lang.Get("cli.buttons.goback", "Назад"));
                addedSep = true;
            }
            if (browserControl.CanGoForward)
            {
                model.AddItem((CefMenuCommand)forward, lanvaria.Objects.Lang.Get("cli.buttons.goforward", "Вперед"));
                addedSep = true;
            }
            if (addedSep)
            {
                model.AddSeparator();
            }
            // The submenu id has no case of its own in OnContextMenuCommand; only its children are
            // commands. The percentage labels are fixed text and are not localized.
            var subMenu = model.AddSubMenu((CefMenuCommand)scale, lanvaria.Objects.Lang.Get("cli.buttons.zoom", "Масштаб"));
            subMenu.AddItem((CefMenuCommand)scaleLow, lanvaria.Objects.Lang.Get("cli.buttons.zoomdown", "Уменьшить"));
            subMenu.AddItem((CefMenuCommand)scaleHigh, lanvaria.Objects.Lang.Get("cli.buttons.zoomup", "Увеличить"));
            subMenu.AddSeparator();
            subMenu.AddItem((CefMenuCommand)scale25, "25%");
            subMenu.AddItem((CefMenuCommand)scale50, "50%");
            subMenu.AddItem((CefMenuCommand)scale75, "75%");
            subMenu.AddItem((CefMenuCommand)scale100, "100%");
            subMenu.AddItem((CefMenuCommand)scale125, "125%");
            subMenu.AddItem((CefMenuCommand)scale150, "150%");
            subMenu.AddItem((CefMenuCommand)scale175, "175%");
            subMenu.AddItem((CefMenuCommand)scale200, "200%");
            return;
        }

        /// <summary>
        /// Returning true tells CEF the command was handled. Returning false leaves the command to
        /// CEF; this happens for unknown ids and for zoom steps already at a limit.
        /// </summary>
        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            int zoom = 0;
            switch ((int)commandId)
            {
                case stop:
                    browserControl.Stop();
                    return true;

                case open:
                    browserControl.Load(parameters.LinkUrl);
                    return true;

                case openNewWindow:
                    ClientStatic.BrowseWeb(parameters.LinkUrl);
                    return true;

                case copyLink:
                    // Clipboard.SetText needs a single-threaded apartment thread, so the text is
                    // set on a new STA thread and Join blocks until it finishes. The URL is copied
                    // into a local first, so the lambda does not read parameters from the other
                    // thread.
                    string linkUrl = parameters.UnfilteredLinkUrl;
                    var clipThread = new System.Threading.Thread(() => Clipboard.SetText(linkUrl));
                    clipThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    clipThread.Start();
                    clipThread.Join();
                    return true;

                case back:
                    browserControl.Back();
                    return true;

                case forward:
                    browserControl.Forward();
                    return true;

                case reload:
                    browserControl.Reload();
                    return true;

                case scaleLow:
                    // Steps by 25 from the saved percentage, which defaults to 100 when nothing is
                    // saved. Example: a saved 100 becomes 75; at 25 or below nothing changes and
                    // false is returned. The step starts from the saved value, not from the
                    // browser's current level.
                    zoom = ClientStatic.Registry_GetInt("browsercontrolzoom", 100);
                    if (zoom <= 25) return false;
                    zoom -= 25;
                    SetZoom(browserControl, zoom);
                    return true;

                case scaleHigh:
                    // Mirrors scaleLow: a saved 175 becomes 200, and at 200 or above the command
                    // is refused.
                    zoom = ClientStatic.Registry_GetInt("browsercontrolzoom", 100);
                    if (zoom >= 200) return false;
                    zoom += 25;
                    SetZoom(browserControl, zoom);
                    return true;

                case scale25:
                    // The fixed percentages only set zoom and break; all of them are applied
                    // together after the switch.
                    zoom = 25;
                    break;
                case scale50:
                    zoom = 50;
                    break;
                case scale75:
                    zoom = 75;
                    break;
                case scale100:
                    zoom = 100;
                    break;
                case scale125:
                    zoom = 125;
                    break;
                case scale150:
                    zoom = 150;
                    break;
                case scale175:
                    zoom = 175;
                    break;
                case scale200:
                    zoom = 200;
                    break;
            }

            // zoom stays 0 for ids with no case, such as the submenu id, so 0 means "not a zoom
            // command".
            if (zoom != 0)
            {
                SetZoom(browserControl, zoom);
                return true;
            }

            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
        }

        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            // false lets CEF show the menu itself, using the model filled in OnBeforeContextMenu.
            return false;
        }

        private void SetZoom(IWebBrowser browserControl, int zoom)
        {
            // Converts a percentage to a Chromium zoom level, where the scale is 1.2 raised to the
            // level. For example, 100 gives 0. The percentage is saved first so
            // the next step command starts from it.
            double cefZoom = System.Math.Log(zoom / 100.0) / System.Math.Log(1.2);
            ClientStatic.Registry_Set("browsercontrolzoom", zoom);
            // Example: 200 gives ln 2 / ln 1.2 ≈ 3.80, and 50 gives about −3.80.
            browserControl.SetZoomLevel(cefZoom);
        }
    }
}

/*
 * Builds the browser's right-click menu and carries out the commands picked from it.
 * OnBeforeContextMenu clears the default model and adds items under integer ids, choosing them by
 * load state, whether a link was clicked, the runner and designer flags, history and the current
 * address. OnContextMenuCommand later receives one of those ids and either acts on the browser
 * itself (stop, reload, back, forward, zoom, copy) or raises an event for the host to handle.
 * RunContextMenu returns false, so the default renderer still draws the menu, now from the rebuilt
 * model. The zoom percentage is kept in the "webformzoom" registry value, which the step commands
 * read and SetZoom writes.
 */
using System;
using CefSharp;
using System.Windows.Forms;

using lanvaria.Objects;

namespace galriTra.WebFormDesignerCef
{
    /// <summary>
    /// Event data that carries a link URL to the link events here and to the popup event in
    /// SampleLifeSpanHandler; LinkUrl returns the string the constructor received.
    /// </summary>
    public class ClickEventArgs : EventArgs
    {
        public string LinkUrl
        {
            get { return m_url; }
        }

        private string m_url = string.Empty;

        public ClickEventArgs(string Url)
        {
            m_url = Url;
        }
    }

    public class ContextMenuHandler : IContextMenuHandler
    {
        /// <summary>
        /// The mode flags and the start address are read again on every menu build, so changes made
        /// through these properties take effect at the next right-click.
        /// </summary>
        public string BasicUrl
        {
            get { return m_BasicUrl; }
            set { m_BasicUrl = value; }
        }

        public bool Is_Runner
        {
            get { return m_isRunner; }
            set { m_isRunner = value; }
        }

        public bool Is_Designer
        {
            get { return m_isDesigner; }
            set { m_isDesigner = value; }
        }

        /// <summary>
        /// The link events receive ClickEventArgs built from the clicked link's URL; if an event
        /// has no subscriber, its command returns false and does nothing.
        /// </summary>
        public event EventHandler<ClickEventArgs> goToLinkEvent;
        public event EventHandler<ClickEventArgs> openLinkEvent;
        public event EventHandler<ClickEventArgs> openBrowserLinkEvent;
        public event EventHandler<EventArgs> homeClickEvent;

        /// <summary>
        /// These events are raised only when the matching id comes back to OnContextMenuCommand; of
        /// them, OnBeforeContextMenu adds only the delete item to the menu.
        /// </summary>
        public event EventHandler<EventArgs> delete_Click;
        public event EventHandler<EventArgs> moveToParent_Click;
        public event EventHandler<EventArgs> moveToTop_Click;
        public event EventHandler<EventArgs> deleteMoveToParent_Click;
        public event EventHandler<EventArgs> deleteMoveToTop_Click;

        /// <summary>
        /// Command ids, passed to CEF as CefMenuCommand casts; they start just above 26500, where
        /// CEF's user-defined command range begins, and each must be distinct because they are also
        /// the switch labels in OnContextMenuCommand.
        /// </summary>
        const int stop = 26501;

        const int open = 26502;
        const int openNewWindow = 26503;
        const int copyLink = 26504;

        const int home = 26505;
        const int back = 26506;
        const int forward = 26507;

        const int gotoLink = 26508;
        const int reload = 26509;

        const int scale = 26510;
        const int scaleLow = 26511;
        const int scaleHigh = 26512;
        const int scale25 = 26514;
        const int scale50 = 26515;
        const int scale75 = 26516;
        const int scale100 = 26517;
        const int scale125 = 26518;
        const int scale150 = 26519;
        const int scale175 = 26520;
        const int scale200 = 26522;

        const int delete = 26523;
        const int deleteMoveToParent = 26524;
        const int deleteMoveToTop = 26525;
        const int moveToParent = 26526;
        const int moveToTop = 26527;

        private string m_BasicUrl = string.Empty;

        private bool m_isRunner = true;
        private bool m_isDesigner = false;
        /// <summary>
        /// Consulted only for its SelectedElement, to decide whether the delete item is offered.
        /// </summary>
        private WebDesigner m_designer = null;

        /// <summary>
        /// isRunner enables the in-app open item for links; isDesigner enables the go-to-link item
        /// and, when the designer has a selected element, the delete item.
        /// </summary>
        public ContextMenuHandler(bool isRunner, bool isDesigner, WebDesigner designer, string basicUrl)
        {
            m_isRunner = isRunner;
            m_isDesigner = isDesigner;
            m_designer = designer;
            m_BasicUrl = basicUrl;
            
        }

        #region IContextMenuHandler Members
        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {           
            // Any of three signals counts as loading: the control is not yet initialized, or
            // either the browser or the control reports a load. In that case a stop item is
            // offered first.
            bool is_wb_in_progressLoad = !browserControl.IsBrowserInitialized  || browser.IsLoading || browserControl.IsLoading;
            // LinkUrl is non-empty only when the click landed on a link, so the link items appear
            // only then.
            bool isLink = !String.IsNullOrEmpty(parameters.LinkUrl);
            bool isLastElementDesigner = m_isDesigner && m_designer != null && m_designer.SelectedElement != null;

            // Clearing drops Chromium's default entries, so only the items added below are shown.
            model.Clear();

            if (is_wb_in_progressLoad) //запущен процесс загрузки, можно  остановить
            {
                model.AddItem((CefMenuCommand)stop, lanvaria.Objects.Lang.Get("cli.buttons.stopload", "Остановить загрузку"));
            }

            // Opening inside the application is offered only in runner mode, while opening in an
            // external browser and copying are offered for any link.
            if (isLink && m_isRunner)
            {
                model.AddItem((CefMenuCommand)open, lanvaria.Objects.Lang.Get("cli.buttons.openlink", "Открыть ссылку"));
            }

            if (isLink)
            {
                model.AddItem((CefMenuCommand)openNewWindow, lanvaria.Objects.Lang.Get("cli.buttons.openbrowser", "Открыть в браузере"));
                model.AddItem((CefMenuCommand)copyLink, lanvaria.Objects.Lang.Get("cli.buttons.copylink", "Копировать адрес ссылки"));               
            }

            model.AddItem((CefMenuCommand)reload, lanvaria.Objects.Lang.Get("cli.buttons.reload", "Перезагрузить"));

            model.AddSeparator();

            // isAdd records whether the current group received any item, so a separator follows
            // only a non-empty group and two separators never sit together.
            bool isAdd = false;
            // Back is hidden while on the start address, so the user cannot step back past the
            // start page even if history exists; the home item below is hidden there for the same
            // reason.
            if (browserControl.CanGoBack && !m_BasicUrl.Equals(browserControl.Address))
            {
                model.AddItem((CefMenuCommand)back, lanvaria.Objects.Lang.Get("cli.buttons.goback", "Назад"));
                isAdd = true;
            }
            if (browserControl.CanGoForward)
            {
                model.AddItem((CefMenuCommand)forward, lanvaria.Objects.Lang.Get("cli.buttons.goforward", "Вперед"));
                isAdd = true;
            }
            if (!m_BasicUrl.Equals(browserControl.Address))
            {
                model.AddItem((CefMenuCommand)home, lanvaria.Objects.Lang.Get("cli.buttons.gohome", "К начальной странице"));
                isAdd = true;
            }

            if (isAdd)
                model.AddSeparator();
          
            isAdd = false;

            if (isLink && m_isDesigner)
            {
                model.AddItem((CefMenuCommand)gotoLink, lanvaria.Objects.Lang.Get("cli.buttons.golink", "Перейти по ссылке"));
                isAdd = true;
            }

            // Needs designer mode, a designer object and a selected element all at once.
            if (isLastElementDesigner)
            {
                model.AddItem((CefMenuCommand)delete, lanvaria.Objects.Lang.Get("cli.buttons.removelink", "Удалить привязку"));
                isAdd = true;
            }

            string prefix = "cli.modules.admin.scripts.formdesigner.";
        
            if(isAdd)
                model.AddSeparator();
            
            // The zoom submenu is always the last entry. Decrease and increase step from the saved
            // value, while the fixed percentages set the zoom directly.
            IMenuModel menuChangeScale = model.AddSubMenu((CefMenuCommand)scale, lanvaria.Objects.Lang.Get("cli.buttons.zoom", "Масштаб"));
            menuChangeScale.AddItem((CefMenuCommand)scaleLow, lanvaria.Objects.Lang.Get("cli.buttons.zoomdown", "Уменьшить"));
            menuChangeScale.AddItem((CefMenuCommand)scaleHigh, lanvaria.Objects.Lang.Get("cli.buttons.zoomup", "Увеличить"));
            menuChangeScale.AddSeparator();
            menuChangeScale.AddItem((CefMenuCommand)scale25, "25%");
            menuChangeScale.AddItem((CefMenuCommand)scale50, "50%");
            menuChangeScale.AddItem((CefMenuCommand)scale75, "75%");
            menuChangeScale.AddItem((CefMenuCommand)scale100, "100%");
            menuChangeScale.AddItem((CefMenuCommand)scale125, "125%");
            menuChangeScale.AddItem((CefMenuCommand)scale150, "150%");
            menuChangeScale.AddItem((CefMenuCommand)scale175, "175%");
            menuChangeScale.AddItem((CefMenuCommand)scale200, "200%");

        }

        /// <summary>
        /// Returns true when the command was handled and false otherwise, which is the result for
        /// event commands with no subscriber and for unknown ids. Step commands return from inside
        /// the switch, while preset percentages only set scaleInt and fall through to the shared
        /// SetZoom call below.
        /// </summary>
        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            // Stays 0 for every case that is not a preset percentage, which is what makes the
            // check after the switch skip them.
            int scaleInt = 0;
            switch ((int)commandId)
            {
                case delete:
                    if (delete_Click != null)
                    {
                        delete_Click(this, new EventArgs());
                        return true;
                    }
                    return false;

                case deleteMoveToParent:
                    if (deleteMoveToParent_Click != null)
                    {
                        deleteMoveToParent_Click(this, new EventArgs());
                        return true;
                    }
                    return false;

                case deleteMoveToTop:
                    if (deleteMoveToTop_Click != null)
                    {
                        deleteMoveToTop_Click(this, new EventArgs());
                        return true;
                    }
                    return false;

                case moveToParent:
                    if (moveToParent_Click != null)
                    {
                        moveToParent_Click(this, new EventArgs());
                        return true;
                    }
                    return false;

                case moveToTop:
                    if (moveToTop_Click != null)
                    {
                        moveToTop_Click(this, new EventArgs());
                        return true;
                    }
                    return false;

                case gotoLink:
                    if (goToLinkEvent != null)
                    {
                        ClickEventArgs args = new ClickEventArgs(parameters.LinkUrl);
                        goToLinkEvent(this, args);
                        return true;
                    }
                    return false;

                case home:
                    if (homeClickEvent != null)
                    {
                        homeClickEvent(this, new EventArgs());
                        return true;
                    }
                    return false;

                case stop:
                    WebBrowserExtensions.Stop(browserControl);
                    return true;

                case open:
                    if (openLinkEvent != null)
                    {
                        ClickEventArgs args = new ClickEventArgs(parameters.LinkUrl);
                        openLinkEvent(this, args);
                        return true;
                    }
                    return false;

                case openNewWindow:
                    if (openBrowserLinkEvent != null)
                    {
                        ClickEventArgs args = new ClickEventArgs(parameters.LinkUrl);
                        openBrowserLinkEvent(this, args);
                        return true;
                    }
                    return false;

                case copyLink:
                    // The unfiltered URL is copied into a local, so the thread lambda captures
                    // only the string and not the callback parameters.
                    string linkUrl = parameters.UnfilteredLinkUrl;
                    // WinForms clipboard access needs an STA thread, and the CEF callback thread
                    // is not guaranteed to be one, so a dedicated STA thread does the copy. Join
                    // blocks until it finishes, so the copy is complete before the method returns.
                    var clipThread = new System.Threading.Thread(() => Clipboard.SetText(linkUrl));
                    clipThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    clipThread.Start();
                    clipThread.Join();
                    return true;
                case back:
                    // CanGoBack is checked again because history can change between building the
                    // menu and picking the command.
                    if (browserControl.CanGoBack)
                    {
                        WebBrowserExtensions.Back(browserControl);
                        return true;
                    }
                    return false;

                case forward:
                    if (browserControl.CanGoForward)
                    {
                        WebBrowserExtensions.Forward(browserControl);
                        return true;
                    }
                    return false;
                case reload:
                    // false reloads without ignoring the cache.
                    WebBrowserExtensions.Reload(browserControl, false);
                    return true;
                case scaleLow:
                    // The step reads the saved percentage (100 if none) and moves it by 25 within
                    // 25..200. Example: saved 75 becomes 50; saved 25 returns false and leaves the
                    // zoom unchanged, as does saved 200 for the increase below.
                    scaleInt = ClientStatic.Registry_GetInt("webformzoom", 100);
                    if (scaleInt <= 25) return false;
                    scaleInt -= 25;
                    SetZoom(browserControl, scaleInt);
                    return true;
                case scaleHigh:
                    scaleInt = ClientStatic.Registry_GetInt("webformzoom", 100);
                    if (scaleInt >= 200) return false;
                    scaleInt += 25;
                    SetZoom(browserControl, scaleInt);
                    return true;
                case scale25:
                    scaleInt = 25;
                    break;
                case scale50:
                    scaleInt = 50;
                    break;
                case scale75:
                    scaleInt = 75;
                    break;
                case scale100:
                    scaleInt = 100;
                    break;
                case scale125:
                    scaleInt = 125;
                    break;
                case scale150:
                    scaleInt = 150;
                    break;
                case scale175:
                    scaleInt = 175;
                    break;
                case scale200:
                    scaleInt = 200;
                    break;
            }

            // Only the eight preset cases reach this point with a non-zero value, 25 through 200.
            if (scaleInt != 0)
            {
                SetZoom(browserControl, scaleInt);
                return true;
            }

            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
        }

        /// <summary>
        /// Returning false leaves display to the default menu, which shows the model built in
        /// OnBeforeContextMenu.
        /// </summary>
        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            //Do not keep references to IMenuModel or IContextMenuParams outside of this callback.

            //return true to cancel the default popup menu, return false to use custom implementation and 
            //execute callback to display your custom context menu.  Since we're not overriding anything
            //if you try and execute callback all you'll get is a wrapper with IsDispose=True
            //on the callback, returning false we'll get the normal context menu :) 
            return false;
        }

        #endregion

        /// <summary>
        /// Stores the percentage, then maps it to a CEF zoom level, the power of 1.2 that gives it.
        /// </summary>
        private void SetZoom(IWebBrowser browserControl, int zoom)
        {
            // For example, 100 gives 0.
            double res = System.Math.Log(zoom / 100.0) / System.Math.Log(1.2);
            // The percentage is saved before the level is applied, and the step commands read it
            // back as their starting point, so it is stored in percent and not as the converted
            // level. Example: 150 gives ln 1.5 / ln 1.2 ≈ 2.22, 50 gives ≈ −3.80 and 200 gives ≈
            // 3.80.
            ClientStatic.Registry_Set("webformzoom", zoom);
            WebBrowserExtensions.SetZoomLevel(browserControl, res);

        }
    }

    /// <summary>
    /// Event data that carries an id string; LinkId returns the value the constructor received.
    /// </summary>
    public class ClickerListenerEventArgs : EventArgs
    {
        public string LinkId
        {
            get { return m_Id; }
        }

        private string m_Id = string.Empty;

        public ClickerListenerEventArgs(string Id)
        {
            m_Id = Id;
        }

    }



}

using System;
using System.Drawing;

namespace galriTra.Browser
{
    /// <summary>
    /// Contract for a browser hosted in a tab: tab colour and caption, a subset of the IBrowserPage
    /// navigation members, plus Message and Focus.
    /// </summary>
    public interface IBackBrowserControl
    {
        Color TabColor
        {
            get;
            set;
        }
        string TabCaption
        {
            get;
            set;
        }
        // отключение всех сообщений для пользователя и для скрипта
        bool NavigationSilent
        {
            get;
            set;
        }
        bool NavigationOffline
        {
            get;
            set;
        }
        bool NavigateBlankOnClientHide
        {
            get;
            set;
        }
        /// <summary>
        /// сохраняет ссылку открытой страницы
        /// </summary>
        string LastUrlNavigated
        {
            get;
        }
        /// <summary>
        /// полный URL ссылка открытой страницы
        /// </summary>
        string LocationURL
        {
            get;
        }



        void NavigateHome();
        void NavigateAsync(string sURL, int pause);
        void Navigate(string sURL);
        void Message(String msg);
        void Focus();
    }
    /// <summary>
    /// Contract implemented by BrowserPageNET. There, Navigate and the async forms may be called
    /// from non-UI threads, because Navigate marshals to the control's thread.
    /// </summary>
    public interface IBrowserPage
    {        
        // отключение всех сообщений для пользователя и для скрипта
        bool NavigationSilent
        {
            get;
            set;
        }
        bool NavigationOffline
        {
            get;
            set;
        }
        bool NavigateBlankOnClientHide
        {
            get;
            set;
        }
        /// <summary>
        /// сохраняет ссылку открытой страницы
        /// </summary>
        string LastUrlNavigated
        {
            get;
        }
        /// <summary>
        /// открывать ссылки, не заданные программно, во внешнем браузере по умолчанию
        /// </summary>
        bool NavigateToExtDefaultBrowser
        {
            get;
            set;
        }
        /// <summary>
        /// полный URL ссылка открытой страницы
        /// </summary>
        string LocationURL
        {
            get;
        }

        /// <summary>
        /// показывает или скрывает контекстное меню по правой кнопке
        /// </summary>
        bool HideContextMenu
        {
            get;
            set;
        }
        void NavigateHome();
        void NavigateAsync(string sURL, int pause);
        /// <summary>
        /// headers is sent as the additional request headers. In BrowserPageNET, null sends the
        /// fixed Expires header instead.
        /// </summary>
        void NavigateAsync(string sURL, int pause,object headers);
        void NavigatePause(string sURL, int pause, object headers);
        void Navigate(string sURL);
        /// <summary>
        /// In BrowserPageNET, the caller's oHeaders is replaced with the header string that was
        /// sent.
        /// </summary>
        void Navigate(string sURL, ref object oHeaders);
    }
}

/*
 * Defines the contract for a browser control: navigation, loading and reading HTML, and looking up
 * elements by id, unique class name or unique attribute name. It also runs JavaScript that returns
 * a string, and has events for document readiness, window closing and string commands.
 */
using System;
using System.ComponentModel;
using lanvaria.Objects;

namespace galriTra.WebFormDesignerCef
{
    /// <summary>
    /// Браузер
    /// </summary>
    public interface IMyBrowser
    {
        // отключен
        bool IsOffline { get; set; }
        bool IsSilent { get; set; }
        bool IsNavigating { get; }
        bool IsDocumentReady { get; }

        void Navigate(string url);
        void NavigateBlank();
        void StopNavigate();
        void LoadHTML(string html);
        string GetHTML();
        void FocusControl();
        string CurrentUrl { get; }
        IMyHtmlElement GetElementById(string id);
        IMyHtmlElement GetElementByUniqueClassName(string className);
        IMyHtmlElement GetElementByUniqueAttrName(string name);
        void ChangeElementId(string previousid, string newid);

        string ExecuteJavascript(string script);

        event EventHandler DocumentReady;
        /// <summary>
        /// Uses CancelEventHandler, so subscribers receive a Cancel flag.
        /// </summary>
        event CancelEventHandler WindowClosing;
        event MethodInvokerString LanvariaCommand;
    }
}

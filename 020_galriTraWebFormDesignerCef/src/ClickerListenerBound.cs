/*
 * Raises clickBrowserEvent with the given link whenever clickListener is called; with no
 * subscribers the call does nothing.
 */
using System;

namespace galriTra.WebFormDesignerCef
{
    public class ClickerListenerBound
    {
        public static string boundClass = "ClickerListenerBound";
        public static string boundFun = "clickListener";

        public event EventHandler<ClickerListenerEventArgs> clickBrowserEvent;

        public void clickListener(string link)
        {
            // The local copy keeps the null check and the call on the same delegate.
            EventHandler<ClickerListenerEventArgs> handler = clickBrowserEvent;
            if (handler != null)
            {
                handler(this, new ClickerListenerEventArgs(link));
            }
        }
    }

}

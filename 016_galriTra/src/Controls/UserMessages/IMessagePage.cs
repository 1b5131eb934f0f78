/*
 * Declares a message page with editor text and focus, a history that can be cleared or added to,
 * scrolling, and send and call events.
 */
using lanvaria.Objects;
using System.Windows.Forms;

namespace galriTra.Controls.UserMessages
{
    public interface IMessagePage
    {
        string EditorText { get; set; }
        void FocusEditor();
        void ScrollDown(bool updatesendbox);
        event MethodInvoker OnSend;
        event MethodInvoker OnCall;
        void ClearHistory();
        void AddHistoryText(CUserMessage msg);
    }
}

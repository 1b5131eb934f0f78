/*
 * Declares a web form preview contract tied to a task id. It is prepared from a show-card command,
 * then moves through public next, previous and stop steps. It exposes the dialog result, a
 * show-card answer, a comment and user values. Flags control hiding instead of closing, saving
 * bounds, the switch and whether it sends its own answer to the server.
 */
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace.Talk;
using System;
using System.Windows.Forms;

namespace galriTra.Controls
{
    public interface IWebFormPreview
    {
        bool Disposing { get; set; }
        bool HideInsteadClose { get; set; }
        bool SaveBounds { get; set; }
        bool ShowSwitch { get; set; }
        Guid TaskId { get; set; }
        bool SendAnswerToServerSelf { get; set; }
        void SetPhoneControl(Control phoneControl);
        int InfoWidth {set;}
        bool SwitchEnabled { set; }
        void PrepareShow(CShowCardCommandParams param);
        DialogResult RetDialogResult { get; }
        CShowCardAnswerParams Answer { get; }
        void SetCloseNoNext();
        string Comment { get; }
        object GetUserValues();
        bool PublicNext();
        bool PublicStop();
        bool PublicPrev();
        bool Visible { get; set; }
        void ActivateCloseBtn(bool active);
    }
}

namespace galriTra.Controls.FormObjectInspector
{
    /// <summary>
    /// What a form executer serves: the script editor's dialogs, a form at work (the client forms).
    /// The web form designer (020) names the script editor's dialogs its own way.
    /// </summary>
    public enum EExecuterMode { DialogScripts, Work, WebFormDesigner = DialogScripts, }
}

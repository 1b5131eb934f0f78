namespace galriTra.Controls.FormObjectInspector
{
    /// <summary>
    /// What a form executer serves: the script editor's dialogs, a form at work (the client forms),
    /// the web form designer.
    /// </summary>
    public enum EExecuterMode { DialogScripts, Work, WebFormDesigner, }
}

namespace galriTra.Controls.FormObjectInspector
{
    /// <summary>
    /// At present the executer has only one mode.
    /// </summary>
    public enum EExecuterMode { DialogScripts, }
}

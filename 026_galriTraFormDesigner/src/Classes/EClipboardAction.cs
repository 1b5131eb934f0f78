/*
 * Names the three clipboard operations a caller can choose: copy, paste, cut.
 */
namespace galriTra.FormDesigner.Classes
{
    public enum EClipboardAction { caCopy, caPaste, caCut };
}

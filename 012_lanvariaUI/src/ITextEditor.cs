/*
 * Contract for an editor exposing read-only and copy flags plus cancel, clipboard, selection and
 * layout actions.
 */
namespace lanvaria.UI
{
	public interface ITextEditor
	{
		bool ReadOnly{get;}
		bool AllowCopy { get;}

		void ActionCancel();
		void ActionCut();
		void ActionCopy();
		void ActionCopyAll();
		void ActionPaste();
		void ActionDelete();
		void ActionSelectAll();
		void ActionLayout();
	}
}

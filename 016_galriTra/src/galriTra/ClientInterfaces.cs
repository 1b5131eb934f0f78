using System.Windows.Forms;

namespace galriTra
{
	/// <summary>
	/// The window state commands of the main window, which a screen's lanvariaTabPanel header calls.
	/// </summary>
	public interface IStateMainForm
	{
		void CloseApp();
		void Maximize();
		void Minimize();
		/// <summary>Takes the whole screen; returns whether the window is now large.</summary>
		bool MakeLarge();
		/// <summary>Back to the working area; returns whether the window is still large.</summary>
		bool MakeSmallToField();
	}

	/// <summary>A form that can hand the focus back to the main window.</summary>
	public interface IoktellParentForm
	{
		void ThrowFocusToMainForm();
	}

	/// <summary>A screen of the main window, told when it is shown and hidden.</summary>
	public interface IClientControl
	{
		void ClientShow();
		void ClientHide();
	}

	/// <summary>A screen that takes the keys the main window receives.</summary>
	public interface IClientKeyDown
	{
		void KeyDownFromMainForm(KeyEventArgs e);
	}
}

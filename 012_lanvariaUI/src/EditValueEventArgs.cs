using System;

namespace lanvaria.UI
{
	/// <summary>
	/// Raised by OTextBox after its text changed; NewValue is the text now held.
	/// </summary>
	public class EditValueChangedEventArgs : EventArgs
	{
		public readonly string NewValue;

		public EditValueChangedEventArgs(string newValue)
		{
			NewValue = newValue;
		}
	}

	/// <summary>
	/// Raised by OTextBox before its text changes; a handler that sets Cancel keeps the old text.
	/// </summary>
	public class EditValueChangingEventArgs : EventArgs
	{
		public readonly string NewValue;
		public readonly string OldValue;
		public bool Cancel;

		public EditValueChangingEventArgs(string newValue, string oldValue)
		{
			NewValue = newValue;
			OldValue = oldValue;
		}
	}
}

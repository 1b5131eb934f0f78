/*
 * Declares a subclass of OTextBox that adds no members or behavior.
 */
using System.Windows.Forms;

namespace lanvaria.UI
{
	public class OComboBox : OTextBox
	{
		/// <summary>
		/// Adds no setup; only the implicit parameterless OTextBox constructor runs.
		/// </summary>
		public OComboBox()
		{
		}
	}
}

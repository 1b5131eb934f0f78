using System.Drawing;

namespace galriTra.Controls
{
	/// <summary>What the call-centre screens use of the check combo: its main colour, and the text its owner gives it.</summary>
	public partial class lanvariaComboCheckSet
	{
		/// <summary>The main colour the designer sets (the colours come from ColorGroup).</summary>
		public Color MainColor { get; set; }

		/// <summary>Asks the owner for the text shown for the checked items (after UpdateText).</summary>
		public event QueryDisplayTextEventHandler QueryDisplayText;

		private void OnQueryDisplayText()
		{
			if (QueryDisplayText == null) return;
			QueryDisplayTextEventArgs e = new QueryDisplayTextEventArgs(EditValue, Text);
			QueryDisplayText(this, e);
			Text = e.DisplayText;
		}
	}
}

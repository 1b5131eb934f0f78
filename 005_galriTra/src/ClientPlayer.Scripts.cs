using System;
using System.Windows.Forms;

namespace galriTra
{
	public static partial class ClientPlayer
	{
		/// <summary>Takes a sound file here (a script's static sound) and shows the player for the control.</summary>
		public static bool PlayLocalFile(Control parent, string filename)
		{
			Playing = false;
			m_Parent = parent;
			Record = new CRecord() { ALineFile = filename ?? "", BLineFile = "", InnerNumber = "", OuterNumber = "" };
			PlayerOn(parent).Player.PlayFile(Record.ALineFile, "");
			Show(parent);
			return true;
		}
	}
}

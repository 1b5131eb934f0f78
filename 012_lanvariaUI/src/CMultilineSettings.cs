/*
 * Holds two public arrays, CRLFs and Lights, with no logic of its own; callers fill them after
 * construction.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;


using static lanvaria.UI.Classes.CStatic;
using static lanvaria.UI.Classes.CStatic.StrMeasure;


namespace lanvaria.UI
{
	public class CMultilineSettings
	{
		public int[] CRLFs;
		public CLight[] Lights;
		public CMultilineSettings()
		{
		}

	}
}

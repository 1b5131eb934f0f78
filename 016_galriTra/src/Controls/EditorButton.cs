/*
 * Declares an empty editor button type with only a parameterless constructor.
 */
using System.Drawing.Design;
using System.Windows.Forms;

namespace galriTra.Controls
{
	public class EditorButton
	{
		public EditorButton()
		{
		}
	}
}

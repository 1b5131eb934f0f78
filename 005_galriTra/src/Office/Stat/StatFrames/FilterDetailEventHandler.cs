/*
 * Declares a callback that passes a StatFilter, the type IStatControl.ApplyFilter accepts.
 */
using System.Windows.Forms;

using lanvaria.Objects;

namespace galriTra.Office.Stat.StatFrames
{
	public delegate void FilterDetailEventHandler(StatFilter filter);
}

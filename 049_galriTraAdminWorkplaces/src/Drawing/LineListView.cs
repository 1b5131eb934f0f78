/*
 * Declares a void callback type whose handlers receive an untyped ArrayList of objects.
 */
using System.Collections;
using System.Windows.Forms;

using lanvaria;
using lanvaria.Objects;
using lanvaria.Tc;
using lanvaria.ClientComponents;
using lanvaria.Security;
using lanvaria.Localize;
using galriTra.Admin.Workplaces;
using galriTra.Admin.Lines.Sub;

namespace galriTra.Admin.Workplaces.Drawing{
	/// <summary>
	/// Elements carry no type, so each handler must cast the entries itself.
	/// </summary>
	public delegate void PropertiesClicked_handler(ArrayList objects);
}

/*
 * Declares a void callback type that takes a single CObjectWP argument.
 */
using System.Windows.Forms;

using lanvaria.Administrating;

using lanvaria.Objects;
using lanvaria.Tc;
using lanvaria.Localize;

using galriTra.Admin.Workplaces;

namespace galriTra.Admin.Workplaces{	
	public delegate void handler_Locate(CObjectWP obj);	
}

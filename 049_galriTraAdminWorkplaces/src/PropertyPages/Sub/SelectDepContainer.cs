/*
 * Declares a void callback that receives a CSipChannelStream and a flag marking it as new.
 */
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Administrating;
using lanvaria.Localize;
using galriTra.Dialogs;

namespace galriTra.Admin.Workplaces.PropertyPages.Sub{
	public delegate void ModifyStreamHandler(CSipChannelStream stream, bool isnew);
}

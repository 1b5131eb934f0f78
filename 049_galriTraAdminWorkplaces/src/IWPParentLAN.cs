/*
 * Requires implementers to expose four read-write properties: an integer id, a name, a workplace
 * Guid and an item collection.
 */
using System;
using System.Windows.Forms;
using lanvaria.Administrating;

using lanvaria.Tc;
using lanvaria.Objects;
using lanvaria.Localize;
namespace galriTra.Admin.Workplaces{
	public interface IWPParentLAN{
		int Id { get; set; }
		string Name{ get; set; }
		System.Guid WorkPlaceId{ get; set; }
		ObjectWPItemCollection TCPColl{ get; set; }
	}
}

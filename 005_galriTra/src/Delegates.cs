/*
 * Declares callback signatures for passing a client contact type or client info.
 */
using lanvaria.Objects;

namespace galriTra
{
	public delegate void ContactTypeSelectHandler(CClientContactType cct);
	public delegate void OfficeClientsHandler(lanvaria.Objects.CClientInfo clientinfo);
}

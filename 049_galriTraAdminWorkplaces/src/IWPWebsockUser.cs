/*
 * Requires implementers to expose one read-write CGuidString property named WebsockUser.
 */
namespace galriTra.Admin.Workplaces{
	public interface IWPWebsockUser{
		lanvaria.Objects.CGuidString WebsockUser{ get; set; }
	}
}

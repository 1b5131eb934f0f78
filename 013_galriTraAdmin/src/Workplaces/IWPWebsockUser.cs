/*
 * Contract that exposes a settable WebsockUser held as a CGuidString.
 */
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces
{
    public interface IWPWebsockUser
    {
        CGuidString WebsockUser { get; set; }
    }
}

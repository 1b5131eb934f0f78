/*
 * Contract that exposes a settable DefaultUser held as a CGuidString.
 */
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces
{
    public interface IWPDefaultUser
    {
        CGuidString DefaultUser { get; set; }
    }
}

/*
 * Exposes a current tick count so callers can swap its source.
 */
namespace Lanvaria.Common.Timers
{
    public interface ITickCounter
    {
        int Current { get; }
    }    
}

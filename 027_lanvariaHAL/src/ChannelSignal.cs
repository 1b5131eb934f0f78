/*
 * Implicit values: PBX is 0, City 1, Busy 2, Long 3, NoSignal 4.
 */
namespace lanvaria.HAL
{
    public enum ChannelSignal {PBX=0, City, Busy, Long, NoSignal};
}

/*
 * Zero-based conference enums; ConfSessionEvent is what conference event handlers deliver.
 */
namespace lanvaria.HAL
{
    public enum ConfMode {Passive=0, Active, Ghost};
    public enum ConfSessionEvent {Ready=0, Empty, ChannelAdded, ChannelDeleted, PlayStart, PlayStop, RecStart, RecStop}; 
    public enum ConfPlayMode {Exclusive=0, Background, BackgroundGhost};

}

/*
 * Server event kinds 0 to 14 in declared order; setEmpty is last at 14, not 0, so
 * default(EServerEventType) is setFreeAfterDisconnect.
 */
namespace lanvaria.Objects
{
    public enum EServerEventType
    {
        setFreeAfterDisconnect,
        setClear,
        setMakeFlash,
        setCloseCall,
        setAbortTalk,
        setIVRstarted,
        setIVRstopped,
        setSoftClear,
        setDeclineCall,
        setAnalyseQueueOnReady,
        setBuildConf,
        setBuildConn,
        setSetFlag,
        setTransferCall,
        setEmpty,
    }
}

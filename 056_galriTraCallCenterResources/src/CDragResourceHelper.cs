/*
 * Holds two GUIDs, an Id and a SourceId, as public mutable fields, settable through either
 * constructor.
 */
using System;

namespace galriTra.CallCenter.Resources
{
    public class CDragResourceHelper
    {
        public CDragResourceHelper() { }
        public CDragResourceHelper(Guid id, Guid srcid)
        {
            Id = id;
            SourceId = srcid;
        }
        public Guid Id;
        public Guid SourceId;
    }
}

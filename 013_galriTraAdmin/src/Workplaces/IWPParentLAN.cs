/*
 * Parent contract that IWPLAN.ParentLAN points to, holding an int Id, a Name, a WorkPlaceId Guid
 * and a TCPColl collection.
 */
using System;

namespace galriTra.Admin.Workplaces
{
    public interface IWPParentLAN
    {
        int Id { get; set; }

        string Name { get; set; }

        Guid WorkPlaceId { get; set; }

        ObjectWPItemCollection TCPColl { get; set; }
    }
}

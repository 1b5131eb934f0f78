/*
 * Contract for an object that holds a selected user Guid and a first visible row index.
 */
using System;

namespace galriTra.Admin.Rights
{
    public interface IAdminRightsSelectedUser
    {
        Guid SelectedUser { get; set; }

        int FirstVisibleRow { get; set; }
    }
}

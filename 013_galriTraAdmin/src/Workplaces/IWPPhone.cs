/*
 * Contract that links a line Guid, a CIntLine, a parent CObjectWP and a Department CGuidString.
 */
using System;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces
{
    public interface IWPPhone
    {
        Guid LineGuid { get; set; }

        CIntLine IntLine { get; set; }

        CObjectWP ParentLogic { get; set; }

        CGuidString Department { get; set; }
    }
}

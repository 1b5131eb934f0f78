/*
 * Ordering modes for outgoing tasks, with explicit values 0 to 6.
 */
using System;

namespace lanvaria.Objects
{
    public enum EOutTaskPriority
    {
        ListDefault = 0,
        Random = 1,
        ResourceProportion = 2,
        ResourceSortAsc = 3,
        ResourceSortDesc = 4,
        NameSort = 5,
        CodeSort = 6,
    }
}

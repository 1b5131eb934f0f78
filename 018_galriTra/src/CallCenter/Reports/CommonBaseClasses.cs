/*
 * Declares a contract for applying task statistics data as a filter, and a detail-card event
 * signature.
 */
using lanvaria.Objects;

namespace galriTra.CallCenter.Reports
{
    public interface ICCTaskFilter
    {
        void ApplyFilter(CTaskStatData filter);
    }


    public delegate void TaskStatDetailEventHandler(CDetailCardData cardData);
}

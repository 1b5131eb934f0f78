/*
 * Property control contract with an ArrayList of Objects, a SaveChanges call and a ClosingHandler
 * close event.
 */
using System.Collections;

namespace galriTra.Admin.Workplaces
{
    public interface IWPPropertyCtrl
    {
        event ClosingHandler OnCloseClick;

        ArrayList Objects { get; set; }

        void SaveChanges();
    }
}

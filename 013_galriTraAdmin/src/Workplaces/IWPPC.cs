/*
 * Contract that exposes a settable ObjectWPItemCollection named LogicColl.
 */
namespace galriTra.Admin.Workplaces
{
    public interface IWPPC
    {
        ObjectWPItemCollection LogicColl { get; set; }
    }
}

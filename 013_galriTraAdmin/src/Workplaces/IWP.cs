/*
 * Contract for items that hold a settable parent CObjectWPRoom reference.
 */
namespace galriTra.Admin.Workplaces
{
    public interface IWP
    {
        CObjectWPRoom ParentRoom { get; set; }
    }
}

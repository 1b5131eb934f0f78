/*
 * Contract for an item with a string Address and a settable IWPParentLAN parent link.
 */
namespace galriTra.Admin.Workplaces
{
    public interface IWPLAN
    {
        string Address { get; set; }

        IWPParentLAN ParentLAN { get; set; }
    }
}

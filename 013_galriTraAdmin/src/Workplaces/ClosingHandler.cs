/*
 * Bool-returning callback given a Save flag; IWPPropertyCtrl.OnCloseClick is declared with this
 * type.
 */
namespace galriTra.Admin.Workplaces
{
    public delegate bool ClosingHandler(bool Save);
}

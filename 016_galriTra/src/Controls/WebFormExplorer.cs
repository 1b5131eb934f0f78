/*
 * Declares select and up-click callbacks keyed by id, and a DevExpress list box item drawing
 * handler.
 */
using System.Windows.Forms;

namespace galriTra.Controls
{
    public delegate void Select(int id);
    public delegate void UpClick(int id);
    public delegate void ListBoxDrawItemEventHandler(object sender, DevExpress.XtraEditors.ListBoxDrawItemEventArgs e);
}

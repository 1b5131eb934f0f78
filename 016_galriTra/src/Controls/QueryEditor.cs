/*
 * Declares the event handler type that takes query display text event arguments.
 */
using System.Windows.Forms;

namespace galriTra.Controls
{
    public delegate void QueryDisplayTextEventHandler(object sender, QueryDisplayTextEventArgs e);
}

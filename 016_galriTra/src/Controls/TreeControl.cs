/*
 * Declares tree node callbacks keyed by an integer id. Only the can-check callback returns a bool.
 */
using System.Windows.Forms;

namespace galriTra.Controls
{
    public delegate void NodeCheck(int id, bool Value);
    public delegate bool NodeCanCheck(int id, bool Value);
    public delegate void NodeDblClick(int id);
    public delegate void NodeExpand(int id, bool Value);
    public delegate void NodeSelect(int id);
}

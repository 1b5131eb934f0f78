/*
 * Declares callbacks for a tree checkbox node. Only the can-check callback returns a bool, and the
 * rest return nothing.
 */
using System.Windows.Forms;

namespace galriTra.Controls.Tree
{
    public delegate bool DoNodeCanCheck(lanvariaTreeCheckBox s, bool Value);

    public delegate void DoNodeCheck(lanvariaTreeCheckBox s, bool Value);

    public delegate void DoNodeClick(lanvariaTreeCheckBox s);

    public delegate void DoNodeDblClick(lanvariaTreeCheckBox s);

    public delegate void DoNodeExpand(lanvariaTreeCheckBox s, bool Value);
}

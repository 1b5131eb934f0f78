/*
 * Holds one option list entry's state: a visibility flag that starts true, a caption that starts
 * empty, and a tag of any object type that starts null, each read and written through a plain
 * property.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace galriTra.Controls.OptionListSpace
{
    public class OptionItemBasic
    {
        protected bool m_Visible = true;

        public bool Visible
        {
            get { return m_Visible; }
            set { m_Visible = value; }
        }

        protected string m_Caption = "";

        public string Caption
        {
            get { return m_Caption; }
            set { m_Caption = value; }
        }

        protected object m_Tag = null;

        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

    }
}

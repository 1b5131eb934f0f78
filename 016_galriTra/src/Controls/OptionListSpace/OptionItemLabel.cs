/*
 * A two-part option entry, a caption plus a string value, each with its own drawing rectangle; its
 * option type is Label2.
 */
using System.Drawing;

namespace galriTra.Controls.OptionListSpace
{
    public class OptionItemLabel : OptionItemBasic, IOptionItem
    {
        private string m_Value = "";
        private Rectangle m_RectCaption;
        private Rectangle m_RectValue;

        public string Value { get { return m_Value; } set { m_Value = value; } }
        public Rectangle RectCaption { get { return m_RectCaption; } set { m_RectCaption = value; } }
        public Rectangle RectValue { get { return m_RectValue; } set { m_RectValue = value; } }
        /// <summary>
        /// RectLocation is another name for RectValue; writing either changes the same rectangle.
        /// </summary>
        public Rectangle RectLocation { get { return m_RectValue; } set { m_RectValue = value; } }
        /// <summary>
        /// Any assigned object is stored as its ToString text, so reading back yields a string;
        /// assigning null throws NullReferenceException.
        /// </summary>
        public object SelectedValue { get { return m_Value; } set { m_Value = value.ToString(); } }
        public EOptionType OptionType { get { return EOptionType.Label2; } }

        public OptionItemLabel(string caption, string val)
            : this()
        {
            m_Caption = caption;
            m_Value = val;
        }
        /// <summary>
        /// Same as the string constructor but converts val with ToString, so a null val throws.
        /// </summary>
        public OptionItemLabel(string caption, object val)
            : this()
        {
            m_Caption = caption;
            m_Value = val.ToString();
        }
        public OptionItemLabel()
        {
        }
    }
}

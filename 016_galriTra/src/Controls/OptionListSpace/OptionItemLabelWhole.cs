/*
 * A caption-only option entry of type Label1, with a single rectangle.
 */
using System.Drawing;

namespace galriTra.Controls.OptionListSpace
{
    public class OptionItemLabelWhole : OptionItemBasic, IOptionItem
    {
        private Rectangle m_RectCaption;

        /// <summary>
        /// Always reads as an empty string, and assignments are discarded.
        /// </summary>
        public object SelectedValue { get { return ""; } set { } }
        public Rectangle RectCaption { get { return m_RectCaption; } set { m_RectCaption = value; } }
        /// <summary>
        /// RectLocation and RectCaption share one field.
        /// </summary>
        public Rectangle RectLocation { get { return m_RectCaption; } set { m_RectCaption = value; } }
        public EOptionType OptionType { get { return EOptionType.Label1; } }

        public OptionItemLabelWhole(string caption)
            : this()
        {
            m_Caption = caption;
        }
        public OptionItemLabelWhole()
        {
        }
    }
}

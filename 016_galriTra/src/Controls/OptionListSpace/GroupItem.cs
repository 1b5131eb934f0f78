/*
 * A named group of options that owns an OptionCollection, carries hover settings, and relays
 * clicks on its options to subscribers through the Clicked event, with MakeClicked as the raising
 * side.
 */
namespace galriTra.Controls.OptionListSpace
{
    public class GroupItem
    {
        private string m_Caption = "";
        private string m_HoverTextExtra = "";
        private OptionCollection m_Items;
        private bool m_DoHover = false;
        public string Caption { get { return m_Caption; } set { m_Caption = value; } }
        public OptionCollection Items { get { return m_Items; } set { m_Items = value; } }
        public bool DoHover { get { return m_DoHover; } set { m_DoHover = value; } }

        public delegate void OptionItemClicked(IOptionItem item);
        /// <summary>
        /// Private backing delegate behind the public Clicked add and remove accessors, so only
        /// this class can invoke it.
        /// </summary>
        private event OptionItemClicked ei;
        public event OptionItemClicked Clicked { add { ei += value; } remove { ei -= value; } }

        public EHoverMode HoverMode { get { return m_HoverMode; } set { m_HoverMode = value; } }
        public string HoverTextExtra { get { return m_HoverTextExtra; } set { m_HoverTextExtra = value; } }

        public enum EHoverMode { None, Link, Button }
        /// <summary>
        /// Hover mode starts as None and DoHover as false until set.
        /// </summary>
        private EHoverMode m_HoverMode = EHoverMode.None;

        public GroupItem(string caption) : this()
        {
            m_Caption = caption;
        }

        public GroupItem()
        {
            m_Items = new OptionCollection();
        }

        /// <summary>
        /// Invokes every subscribed handler with the clicked item; with no handler attached nothing
        /// happens.
        /// </summary>
        public void MakeClicked(IOptionItem item)
        {
            if (ei != null) ei(item);
        }
    }
}

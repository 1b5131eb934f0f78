/*
 * A named chapter that owns a GroupCollection; both constructors create an empty collection, and
 * the caption starts as an empty string.
 */
namespace galriTra.Controls.OptionListSpace
{
    public class ChapterItem
    {
        private string m_Caption = "";
        private GroupCollection m_Items;
        public string Caption { get { return m_Caption; } set { m_Caption = value; } }
        public GroupCollection Items { get { return m_Items; } set { m_Items = value; } }

        public ChapterItem(string caption) : this()
        {
            m_Caption = caption;
        }

        public ChapterItem()
        {
            m_Items = new GroupCollection();
        }
    }
}

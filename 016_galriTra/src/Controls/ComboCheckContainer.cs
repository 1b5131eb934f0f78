using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using DevExpress.XtraEditors.ButtonPanel;
using lanvaria;
using lanvaria.Objects;

namespace galriTra.Controls
{
    /// <summary>
    /// Сontrol that represents popop menu / List / Tree
    /// </summary>
    public class ComboCheckContainer : PopupContainerEdit2
    {
        private lanvariaTreeSimple m_TreeCheck;

        public lanvariaTreeSimple TreeCheck
        {
            get
            {
                return m_TreeCheck;
            }
            set
            {
                m_TreeCheck = value;
            }
        }

        /// <summary>
        /// Builds the single-select tree that fills the popup. Items are added to TreeCheck.Items
        /// by callers.
        /// </summary>
        public ComboCheckContainer()
        {
            m_TreeCheck = new lanvariaTreeSimple();
            m_TreeCheck.MultiSelect = false;
            
            m_TreeCheck.Dock = DockStyle.Fill;
            m_TreeCheck.Visible = true;
            // The tree is parented to this container so it fills the popup and resizes with it.
            m_TreeCheck.Parent = this;
            // The popup takes the height the list sets (a text box's own height is fixed otherwise).
            this.AutoSize = false;
            this.Height = 150;
            this.Width = 150;
        }

        public void SortByName()
        {
            m_TreeCheck.Items.SortByName();
        }

        /// <summary>
        /// Sorting applies to the item collection as given; the comparer must handle
        /// TreeSimpleItemInfo entries.
        /// </summary>
        public void Sort(IComparer cmp)
        {
            m_TreeCheck.Items.Sort(cmp);
        }
    }
}

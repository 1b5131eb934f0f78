/*
 * Shows every client group as a checkbox tree under one "all clients" root and checks the groups
 * that the current contragent belongs to. The tree is rebuilt only when the control becomes
 * visible while a refresh is pending. Clear marks a refresh as pending, and the constructor sets
 * it pending at start. Setting Contragent alone does not reload the tree. The Add, Edit and Delete
 * buttons change only the tree items on screen. The button bar passes Save and Cancel on to
 * whichever handlers the host has assigned.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using lanvaria.Objects;

namespace galriTra.Office.Contragents
{
    public partial class ClientEditorGroup : System.Windows.Forms.UserControl, IContragentEditor, IContragentPage
	{
        private bool m_bNeedRefresh = false;
        private bool m_bIsNew = true;
        private Hashtable m_htTreeItems = null;
        /// <summary>
        /// Maps each group Guid loaded from the server to its tree item. A group whose parent could
        /// not be found is still stored here, even though it is not in the tree.
        /// </summary>
        public Hashtable TreeItems
        {
            get { return m_htTreeItems; }
        }
        private void RefreshData()
        {
            // Skips the rebuild when there is no data source, when running in the designer, or
            // when no refresh is pending.
            if (ClientStatic.CP == null || DesignMode || !m_bNeedRefresh)
                return;
            
            // The flag is cleared before loading, so later visibility changes reuse the tree until
            // Clear is called again.
            m_bNeedRefresh = false;
            // With no contragent there is nothing to check, so the check-marking pass below is
            // skipped.
            m_bIsNew = m_Contragent == null;

            treeGroups.Items.Clear();
            treeGroups.Redraw();
            m_htTreeItems.Clear();

            galriTra.Controls.TreeSimpleItemInfo ti = new galriTra.Controls.TreeSimpleItemInfo();
            // Guid.Empty marks the root, matching the ParentId that top-level rows carry.
            ti.Tag = Guid.Empty;
            ti.Text = "Все клиенты";
            ti.Opened = true;
            ti.Checked = false;
            ti.ParentTree = treeGroups;
            ti.Parent = null;
            treeGroups.Items.Add(ti);

            ArrayList Params = null;
            ClientStatic.CP.OfficeContragents_GetClientGroups(ref Params);

            object[] aoParams = null;
            for (int i = 0; i < Params.Count; i++)
            {
                // Each row is an object array holding the group Id, the ParentId and the name, in
                // that order.
                aoParams = Params[i] as object[];
                Guid Id = (Guid)aoParams[0];
                Guid ParentId = (Guid)aoParams[1];
                string sName = Convert.ToString(aoParams[2]);

                galriTra.Controls.TreeSimpleItemInfo tiNew = new galriTra.Controls.TreeSimpleItemInfo();
                tiNew.Tag = Id;
                tiNew.Text = sName;
                tiNew.Opened = true;
                tiNew.Checked = false;
                tiNew.ParentTree = treeGroups;

                // A parent is found only if its row came earlier. For example, with A (top level),
                // B (parent A) and C (parent B) in that order, the result is root > A > B > C. If
                // C came before B, C would be logged and left out of the tree.
                if (ParentId == Guid.Empty)
                {
                    tiNew.Parent = ti;
                    ti.Children.Add(tiNew);
                }
                else if (m_htTreeItems.Contains(ParentId))
                {
                    galriTra.Controls.TreeSimpleItemInfo tiP = m_htTreeItems[ParentId] as galriTra.Controls.TreeSimpleItemInfo;
                    tiNew.Parent = tiP;
                    tiP.Children.Add(tiNew);
                }
                else
                    ClientStatic.Log("ClientContragents: Incorrect DB data found");

                // Hashtable.Add throws ArgumentException if the same Id appears twice.
                m_htTreeItems.Add(Id, tiNew);
            }
            treeGroups.Redraw();
            
            
            if (!m_bIsNew)
            {
                // перебираем группы и выделяем, если есть, нужные
                galriTra.Controls.TreeSimpleItemInfo titem = null;
                int iRootChecked = 0;
                Guid Pparent = Guid.Empty;
                foreach (CContragentGroup Group in m_Contragent.Groups)
                {
                    if (m_htTreeItems.Contains(Group.Id))
                    {
                        titem = m_htTreeItems[Group.Id] as galriTra.Controls.TreeSimpleItemInfo;
                        titem.Checked = true;
                        // A group whose parent was missing at load has no Parent and does not
                        // count toward the root.
                        Pparent = titem.Parent != null ? (Guid)titem.Parent.Tag : Guid.Empty;

                        // Only groups directly under the root are counted. Their parent's Tag is
                        // Guid.Empty because the root carries that tag.
                        if (titem.Parent != null && Pparent == Guid.Empty)
                            iRootChecked++;
                    }
                    else
                        ClientStatic.Log("ClientContragents : Incorrect Client data from server: not found such client contact in client tree");
                }

                // If the root has 3 children and all 3 are checked, the root is checked too. With
                // no top-level groups, 0 equals 0 and the root is also checked.
                if (iRootChecked == treeGroups.Items[0].Children.Count)
                    treeGroups.Items[0].Checked = true;

                treeGroups.Redraw();
            }
        }

        private void ClientEditorGroup_VisibleChanged(object sender, System.EventArgs e)
        {
            if (Visible)
                RefreshData();
        }

        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            string sGrpName = string.Empty;
            if (lanvariaMB.ShowInput("Введите название группы", "", ref sGrpName) == DialogResult.OK)
            {

                galriTra.Controls.TreeSimpleItemInfo tiSelected = treeGroups.SelectedItem;
                galriTra.Controls.TreeSimpleItemInfo tiNew = new galriTra.Controls.TreeSimpleItemInfo();
                // With no selection, the new group goes under the root. Its fresh Guid is not
                // added to TreeItems.
                if (tiSelected == null)
                {
                    tiNew.Tag = Guid.NewGuid();
                    tiNew.Text = sGrpName;
                    tiNew.Opened = true;
                    tiNew.Checked = false;
                    tiNew.ParentTree = treeGroups;
                    tiNew.Parent = treeGroups.Items[0];
                    treeGroups.Items[0].Children.Add(tiNew);
                }
                else
                {
                    tiNew.Tag = Guid.NewGuid();
                    tiNew.Text = sGrpName;
                    tiNew.Opened = true;
                    tiNew.Checked = false;
                    tiNew.ParentTree = treeGroups;
                    tiNew.Parent = tiSelected;
                    tiSelected.Children.Add(tiNew);
                }

                treeGroups.Redraw();
                
            }
        }

        private void btnEdit_Click(object sender, System.EventArgs e)
        {
            galriTra.Controls.TreeSimpleItemInfo tiSelected = treeGroups.SelectedItem;
            if (tiSelected == null)
            {
                ClientStatic.Notify.ShowInfo("Сначала нужно выбрать группу");
                return;
            }

            string sGrpName = string.Empty;
            // Only the displayed text changes, and the Tag Guid stays the same.
            if (lanvariaMB.ShowInput("Введите новое название группы", "", ref sGrpName) == DialogResult.OK)
            {
                tiSelected.Text = sGrpName;
                treeGroups.Redraw();
            }
        }

        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            galriTra.Controls.TreeSimpleItemInfo tiSelected = treeGroups.SelectedItem;
            if (tiSelected == null)
            {
                ClientStatic.Notify.ShowInfo("Сначала нужно выбрать группу");
                return;
            }
            galriTra.Controls.TreeSimpleItemInfo tiParent = tiSelected.Parent;
            // The root has no Parent, so it can never be removed here.
            if (tiParent == null)
                return;
            // Removing the item also drops its whole subtree from the tree, but their TreeItems
            // entries stay.
            tiParent.Children.Remove(tiSelected);
            tiSelected = null;
            treeGroups.SelectedItem = tiParent;
        }

        private void ButtonBar_OnButtonPressed(object Tag)
        {
            // The tags 1 (F2, Save) and 2 (Esc, Cancel) are assigned when the buttons are added in
            // the constructor. Each handler is called with a null sender and null arguments.
            switch ((int)Tag)
            {
                case 1:
                    if (SaveClick != null)
                        SaveClick(null, null);
                    break;
                case 2:
                    if (CancelClick != null)
                        CancelClick(null, null);
                    break;
            }
        }
        #region Events
        private EventHandler m_SaveClick = null;
        public EventHandler SaveClick
        {
            set { m_SaveClick = value; }
            get { return m_SaveClick; }
        }

        private EventHandler m_CancelClick = null;
        public EventHandler CancelClick
        {
            set { m_CancelClick = value; }
            get { return m_CancelClick; }
        }
        #endregion

        #region IContragentPage Members

        /// <summary>
        /// Nothing reloads at this point. The rebuild happens the next time the control becomes
        /// visible.
        /// </summary>
        public void Clear()
        {
            m_bNeedRefresh = true;
        }

        DockStyle IContragentPage.Dock
        {
            set { this.Dock = value; }
        }

        Control IContragentPage.Parent
        {
            set { this.Parent = value; }
        }

        bool IContragentPage.Visible
        {
            set { this.Visible = value; }
        }


        #endregion
        #region IContragentEditor Members
        /// <summary>
        /// Set this before calling Clear and showing the control, because the setter itself does
        /// not schedule a refresh.
        /// </summary>
        public CContragent Contragent
        {
            set { m_Contragent = value; }
            get { return m_Contragent; }
        }

        #endregion
    }
}

/*
 * Shows a combo box whose dropdown is a tree of the server's drives, folders and, unless
 * ChooseFolders is set, files, all fetched through ClientStatic.CP HDD_ calls. Each time the popup
 * opens, FillTreeData rebuilds the tree from the current Text: drives go under a server root node,
 * then the path is walked segment by segment, opening each matching node and listing its contents.
 * Nodes off that path that may hold entries get a "..." placeholder child whose tag ends in \?,
 * and TreeCheck_NodeExpanded replaces it with a real listing when the node is opened. Selecting a
 * node writes its path into Text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace galriTra.Controls
{
    /// <summary>
    /// Элемент управления для выбора файла или папки
    /// в файловой системе сервера
    /// </summary>
    public class lanvariaFileFolderList : lanvariaComboCheckSet
    {
        /// <summary>
        /// When true, directory listings get false as their fourth argument, files are never
        /// appended, and a double-click closes the popup for any node.
        /// </summary>
        private bool m_ChooseFolders = false;
        /// <summary>
        /// When true, TreeCheck_NodeSelected strips the server work directory prefix from the
        /// chosen path, so Text holds a path starting with a backslash.
        /// </summary>
        private bool m_UpdateToRelativePath = false;
        /// <summary>
        /// Prefix of the localization keys passed to Lang.Get for the server label and the
        /// drive-type names.
        /// </summary>
        private string m_LangPref = "cli.controls.folderlist.";
        private bool m_UseServerCatalog = true;
        /// <summary>
        /// Passed unchanged to every HDD_GetDirectories and HDD_GetFiles call in this class; empty
        /// by default.
        /// </summary>
        private string m_FileSearchFilter = "";

        /// <summary>
        /// Папка запуска серверного приложения
        /// </summary>
        private string m_SrvAppStartupPath = "";

        /// <summary>
        /// Рабочая папка серверного приложения
        /// </summary>
        private string m_SrvAppWorkDir = "";

        /// <summary>
        /// Цвет корневого элемента списка
        /// </summary>
        private Color c_Root = Color.Black;

        /// <summary>
        /// Цвет заголовка списка
        /// </summary>
        private Color c_Header = Color.Black;

        /// <summary>
        /// Цвет каталогов в списке
        /// </summary>
        private Color c_Folder = Color.DarkSlateGray;

        /// <summary>
        /// Цвет файлов в списке
        /// </summary>
        private Color c_File = Color.SlateGray;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public lanvariaFileFolderList()
        {
            m_ShouldUpdateText = true;
            // Single selection without check boxes, since the control picks one path rather than a
            // set.
            BoxTree.MultiSelect = false;
            BoxTree.DrawCheckBoxes = false;
            // Fixed item height and the same indent step of 14 for every tree level.
            BoxTree.ItemHeight = 16;
            BoxTree.UseUniqueStepSize = true;
            BoxTree.UniqueStepSize = 14;

            this.PopupWindowHeight = 300;
            this.AutoHeightMinS2 = true;

            // Text starts editable, which matches CanManualModify reading true.
            this.Properties.TextEditStyle = TextEditStyles.Standard;
        }

        /// <summary>
        /// Признак возможности выбора узлов для содержащихся в них файлов
        /// </summary>
        public bool ChooseFolders
        {
            get { return m_ChooseFolders; }
            set { m_ChooseFolders = value; }
        }

        /// <summary>
        /// Признак использования серверного каталога
        /// </summary>
        public bool UseServerCatalog
        {
            get { return m_UseServerCatalog; }
            set { m_UseServerCatalog = value; }
        }

        /// <summary>
        /// Выражение фильтра для поиска файлов
        /// </summary>
        public string FileSearchFilter
        {
            get { return m_FileSearchFilter; }
            set { m_FileSearchFilter = value; }
        }

        /// <summary>
        /// Признак необходимости обновлять текст в компоненте
        /// для необходимого пользователю формата пути
        /// </summary>
        public bool UpdateToRelativePath
        {
            get { return m_UpdateToRelativePath; }
            set { m_UpdateToRelativePath = value; }
        }

        /// <summary>
        /// Признак необходимости возможности ручного изменения
        /// содержимого в комбобоксе
        /// </summary>
        public bool CanManualModify
        {
            get 
            {
                // Only the Standard style counts as editable; any other style reads as false.
                return (this.Properties.TextEditStyle == TextEditStyles.Standard);
            }
            set 
            {
                // False maps to DisableTextEditor, so the path can then come only from selecting a
                // tree node.
                if (value)
                    this.Properties.TextEditStyle = TextEditStyles.Standard;
                else
                    this.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            }
        }

        /// <summary>
        /// Left empty; Text is written in TreeCheck_NodeSelected instead.
        /// </summary>
        public override void UpdateText()
        {
        }

        /// <summary>
        /// Обработка события показа выпадающего списка
        /// </summary>
        /// <param name="sender">источник события</param>
        /// <param name="e">аргумент события</param>
        protected override void lanvariaComboCheckSet_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // After the base handler, the whole tree is rebuilt from the current Text on every
            // popup, so typed paths and server-side changes show up each time it opens.
            base.lanvariaComboCheckSet_QueryPopUp(sender, e);
            UpdateTreeData();
        }

        /// <summary>
        /// Обработка события окончательного выбора пользователем значения
        /// </summary>
        /// <param name="item">выбранный в списке элемент</param>
        protected override void TreeCheck_NodeDblClicked(TreeSimpleItemInfo item)
        {
            // In folder mode any node ends the choice; otherwise the popup closes only when the
            // node's path names an existing server file, so double-clicking a folder leaves it
            // open.
            bool canstop = false;
            if (m_ChooseFolders)
            {
                canstop = true;
            }
            else
            {
                string val = item.Tag as string;
                // A single leading backslash marks a path relative to the server work directory,
                // e.g. \Logs\a.txt with work dir D:\App becomes D:\App\Logs\a.txt; paths starting
                // with \\ are kept as they are.
                if (val.StartsWith("\\") && !val.StartsWith("\\\\"))
	            {
                    val = m_SrvAppWorkDir + val;
	            }
                if (galriTra.ClientStatic.CP.HDD_FileExists(val))
                {
                    canstop = true;
                }
            }
            if (canstop)
                ClosePopup();

            // The base handler runs whether or not the popup was closed.
            base.TreeCheck_NodeDblClicked(item);
        }
        
        /// <summary>
        /// Обработка события расширения или сворачивания узла дерева
        /// </summary>
        /// <param name="item">раскрываемый узел</param>
        /// <param name="Value">признак состояния узла (раскрыт\свернут)</param>
        protected override void TreeCheck_NodeExpanded(TreeSimpleItemInfo item, bool Value)
        {
            // Only opening a node reloads it; collapsing keeps its children. The root's tag is
            // empty, so opening the root lists nothing here.
            if (Value && item.Tag.ToString() != System.String.Empty)
            {
                string curPath = item.Tag as string;
                ArrayList dirs = null;
                Hashtable attrs = null;
                // Filled from the directory names before files are appended, so membership later
                // tells folders from files for coloring.
                Hashtable IsFoldersData = new Hashtable();
                    galriTra.ClientStatic.CP.HDD_GetDirectories(curPath, ref dirs, ref attrs,
                                                                    !m_ChooseFolders, true, m_FileSearchFilter);
                if (dirs != null)
                    for (int i = 0; i < dirs.Count; i++)
                                    IsFoldersData[dirs[i]] = true;
                // Files are appended after the directories, so folders always come first among the
                // children.
                if (!m_ChooseFolders)
                {
                    ArrayList files = galriTra.ClientStatic.CP.HDD_GetFiles(curPath, m_FileSearchFilter);
                    // Files are dropped when the directory listing came back null.
                    if (files != null && dirs != null)
                        dirs.AddRange(files);
                }

                // Walking from the last index down keeps the remaining indices valid; this
                // discards the old children, including the "..." placeholder.
                for (int i = item.Children.Count - 1; i >= 0; i--)
                {
                    TreeSimpleItemInfo it = item.Children[i];
                    item.Children.Remove(it);
                }

                // A null listing is taken to mean the folder no longer exists, so the node itself
                // is removed from its parent or from the top-level items.
                if (dirs == null)
				{
					//Папка не существует
                    if (item.Parent != null)
                        item.Parent.Children.Remove(item);
                    else
                        BoxTree.Items.Remove(item);
				}
                else
                {
                    for (int i = 0; i < dirs.Count; i++)
                    {
                        string itemVal = dirs[i] as string;

                        bool isfolder = IsFoldersData.Contains(itemVal);
                        // The child's tag is its full path, built with Path.Combine from the
                        // expanded node's tag.
                        string tagVal = System.IO.Path.Combine(curPath, itemVal);
                        TreeSimpleItemInfo node = new TreeSimpleItemInfo();
                        node.ParentTree = this.BoxTree;
                        node.Parent = item;
                        node.Enabled = true;
                        node.Visible = true;
                        node.Opened = false;
                        node.Selected = false;
                        node.Text = itemVal;
                        node.Tag = tagVal;
                        if (isfolder)
                            node.ForeColor = c_Folder;
                        else
                            node.ForeColor = c_File;
                        item.Children.Add(node);

                        // Entries in attrs are object arrays whose first two slots are read as
                        // ints to decide whether a placeholder is needed.
                        object[] vals = attrs[itemVal] as object[];
                        bool cleverPoints = false;
                        // In folder mode a placeholder is added when the entry is missing or
                        // short, or its first value is positive; otherwise the first two values
                        // must sum above zero, e.g. 0 and 3 give a placeholder, 0 and 0 do not.
                        if (m_ChooseFolders)
                        {
                            if (vals == null || vals.Length < 2)
				            {
				            	cleverPoints = true;
				            }
				            else
				            {
				            	if ((int)vals[0] > 0)
                                    cleverPoints = true;
				            }
                        }
                        else
                        {
                            if (vals != null && vals.Length >= 2 && ((int)vals[0] + (int)vals[1]) > 0)
                                cleverPoints = true;
                        }

                        if (cleverPoints)
                        {
                            TreeSimpleItemInfo subnode = new TreeSimpleItemInfo();
                            subnode.ParentTree = this.BoxTree;
                            subnode.Parent = node;
                            subnode.Enabled = true;
                            subnode.Visible = true;
                            subnode.Opened = false;
                            subnode.Selected = false;
                            subnode.Text = "...";
                            // The trailing \? marks the placeholder; TreeCheck_NodeSelected maps
                            // it back to the parent folder's path.
                            subnode.Tag = tagVal + "\\?";
                            subnode.ForeColor = c_File;
                            node.Children.Add(subnode);
                        }
                    }
                }
            }
            // Redraw comes after the base handler so the replaced children are shown.
            base.TreeCheck_NodeExpanded (item, Value);
            BoxTree.Redraw(true);
        }

        /// <summary>
        /// Обработка события выбора узла
        /// </summary>
        /// <param name="item">выбранный элемент</param>
        protected override void TreeCheck_NodeSelected(TreeSimpleItemInfo item)
        {
            string tag = item.Tag as string;
            string path = "";
            // A placeholder stands for its parent folder, so selecting "..." picks that folder.
            if (tag.EndsWith("?"))
            {
                path = item.Parent.Tag as string;
            }
            else
                path = tag;
            // Case-insensitive prefix test against the work directory read in the last
            // FillTreeData; e.g. work dir D:\App and path D:\App\Logs give \Logs, and D:\App
            // itself gives \. FillTreeData and the double-click handler add the prefix back.
            if (m_UpdateToRelativePath && path.ToLower().StartsWith(m_SrvAppWorkDir.ToLower()))
            {
                path = path.Remove(0, m_SrvAppWorkDir.Length);
                if (path == "")
                {
                    path = @"\";
                }
            }

            // Text is set before the base handler runs.
            this.Text = path;
            base.TreeCheck_NodeSelected(item);
        }

        /// <summary>
        /// Заполняет статические части компонента данными
        /// </summary>
        protected void UpdateTreeData()
        {
            FillTreeData();
        }

        /// <summary>
        /// Also reads the server start-up path and work directory, so the selection and
        /// double-click handlers use values fetched at this popup.
        /// </summary>
        protected void FillTreeData()
        {
            BoxTree.Items.Clear();
            m_SrvAppStartupPath = galriTra.ClientStatic.CP.HDD_GetApplicationStartupPath();
            m_SrvAppWorkDir = galriTra.ClientStatic.CP.HDD_GetApplicationWorkDirectory();
            // Trailing backslashes are dropped and \? appended, e.g. C:\Data\ becomes C:\Data\?
            // and splits into C:, Data and ?. Unless an entry is named ?, the last pass lists
            // C:\Data, matches nothing and selects the Data node.
            string curPath = this.Text.Trim().TrimEnd(@"\".ToCharArray());
            curPath = curPath + @"\?";
            // Relative paths get the work directory prefix; empty Text becomes \? and is excluded
            // here, so it splits into an empty segment and ?, shows only the drives and selects
            // nothing.
            if (curPath.StartsWith("\\") && !curPath.StartsWith("\\\\") && !curPath.StartsWith(@"\?"))
            {
                curPath = m_SrvAppWorkDir + curPath;
            }
            string[] tree = curPath.Split(@"\".ToCharArray());
            
            string val = "";

            if (tree.Length > 0)
                val = tree[0];

            // The root node's empty tag is what makes the first loop pass list drives instead of
            // directories.
            TreeSimpleItemInfo rootNode = new TreeSimpleItemInfo();
            rootNode.ParentTree = this.BoxTree;
            rootNode.Parent = null;
            rootNode.Enabled = true;
            rootNode.Visible = true;
            rootNode.Opened = true;
            rootNode.Selected = false;
            string headline =
                lanvaria.Objects.Lang.Get(m_LangPref + "serveritem", "Сервер");
            rootNode.Text = headline + " " + galriTra.ClientStatic.CP.HDD_GetServerHostName();
            rootNode.Tag = "";
            rootNode.ForeColor   = this.c_Header;

            this.BoxTree.Items.Add(rootNode);
            TreeSimpleItemInfo parentNode = rootNode;
            string parentVal = "";
            // Each pass lists the children of parentNode and looks among them for the node
            // matching segment val to descend into.
            for (int ind = 0; ind < tree.Length; ind++)
            {
                val = tree[ind];
                string curval = parentNode.Tag as string;
                curval = curval.TrimEnd('\\');

                ArrayList arr = null;
                Hashtable IsFolders = null;
                Hashtable attrs = null;
                Hashtable curItems = new Hashtable();
                bool rootState = false;
                // At the root, attrs is an empty table, so every attrs lookup for a drive below
                // yields null.
                if (curval == "")
                {
                    galriTra.ClientStatic.CP.HDD_GetLogicalDrives(ref arr, ref IsFolders);
                    attrs = new Hashtable();
                    rootState = true;
                }
                else
                {
                    // Deeper levels list parentVal, the matched segments joined with a trailing
                    // backslash, e.g. C:\ then C:\Data\.
                    galriTra.ClientStatic.CP.HDD_GetDirectories(parentVal, ref arr, ref attrs,
                                                                    !m_ChooseFolders, true, m_FileSearchFilter);
                    // Names added to curItems before files are appended, so it marks folders only.
                    if (arr != null)
                        for (int i = 0; i < arr.Count; i++)
                            curItems[arr[i]] = true;

                    if (!m_ChooseFolders)
                    {
                        ArrayList files = galriTra.ClientStatic.CP.HDD_GetFiles(parentVal, m_FileSearchFilter);
                        if (files != null && arr != null)
                            arr.AddRange(files);
                    }
                }
                
                TreeSimpleItemInfo nextParent = null;
                if (arr != null)
                {
                    
                    for (int i = 0; i < arr.Count; i++)
                    {
                        string itemVal = arr[i] as string;
                        bool isfolder = curItems.Contains(itemVal);
                        // Drives keep the returned name as their tag; deeper items get parentVal
                        // plus the name, e.g. C:\ plus Data gives C:\Data.
                        string tagVal = (parentVal == "") ? itemVal : parentVal + itemVal;
                        TreeSimpleItemInfo node = new TreeSimpleItemInfo();
                        node.ParentTree = this.BoxTree;
                        node.Parent = parentNode;
                        node.Enabled = true;
                        node.Visible = true;
                        node.Opened = false;
                        node.Selected = false;
                        string userText = Path.GetFileName(itemVal);
                        if (rootState)
                        {
                            // Drive entries are object arrays: slot 1 is cast to EDriveType and
                            // slot 2 is read as a label; a non-empty label is shown, otherwise a
                            // localized name for the drive type.
                            object[] cur = IsFolders[itemVal] as object[];
                            lanvaria.Objects.EDriveType drvt = (lanvaria.Objects.EDriveType)cur[1];
                            string drvl = cur[2] as string;
                            if (drvl != null && drvl != "")
                                userText = drvl;
                            else
                            {
                                userText = "";
                                switch (drvt)
                                {                                    
                                    case lanvaria.Objects.EDriveType.Fixed:
                                        userText = lanvaria.Objects.Lang.Get(m_LangPref + "hdd", "Жесткий диск");
                                        break;
                                    case lanvaria.Objects.EDriveType.CDROM:
                                        userText = lanvaria.Objects.Lang.Get(m_LangPref + "cdrom", "CD/DVD-RAM");
                                        break;
                                    case lanvaria.Objects.EDriveType.Removable:
                                        userText = lanvaria.Objects.Lang.Get(m_LangPref + "removable", "Съемный диск");
                                        break;
                                    case lanvaria.Objects.EDriveType.Remote:
                                        userText = lanvaria.Objects.Lang.Get(m_LangPref + "net", "Сетевой диск");
                                        break;                                    
                                    default:
                                        userText = lanvaria.Objects.Lang.Get(m_LangPref + "unknown", "Неизвестный диск");
                                        break;                                   
                                }
                            }
                            // The drive root without its trailing backslash is appended in
                            // parentheses, e.g. C:\ gives "(C:)".
                            userText = userText + " (" + Path.GetPathRoot(itemVal).TrimEnd('\\') + ")";
                        }
                        node.Text = userText;
                        node.Tag = tagVal;
                        // Drives always take the folder color, since curItems is empty at the
                        // root.
                        if (isfolder || rootState)
                            node.ForeColor = this.c_Folder;
                        else
                            node.ForeColor = this.c_File;
                        parentNode.Children.Add(node);
                        // A drive matches when its tag equals the segment plus a backslash, e.g.
                        // C: gives C:\; other nodes match on their shown name, ignoring case. The
                        // match is opened and becomes the next parent, with no placeholder, since
                        // the next pass fills it.
                        if ((rootState && node.Tag.ToString().ToLower() == (val.ToLower() + @"\")) ||
                            node.Text.ToLower() == val.ToLower())
                        {
                            node.Opened = true;
                            nextParent = node;
                        }
                        else
                        {
                            object[] vals = attrs[itemVal] as object[];

                            bool cleverPoints = false;
                            if (m_ChooseFolders)
                            {
                                if (vals == null || vals.Length < 2)
                                {
                                    cleverPoints = true;
                                }
                                else
                                {
                                    if ((int)vals[0] > 0)
                                        cleverPoints = true;
                                }
                            }
                            else
                            {
                                // Outside folder mode every drive gets a placeholder; in folder
                                // mode the null attrs entry has the same effect.
                                if (rootState)                                
                                    cleverPoints = true;
                                
                                else if (vals != null && vals.Length >= 2 && ((int)vals[0] + (int)vals[1]) > 0)                                
                                    cleverPoints = true;                                
                            }                            

                            if (cleverPoints)
                            {
                                TreeSimpleItemInfo subnode = new TreeSimpleItemInfo();
                                subnode.ParentTree = this.BoxTree;
                                subnode.Parent = node;
                                subnode.Enabled = true;
                                subnode.Visible = true;
                                subnode.Opened = false;
                                subnode.Selected = false;
                                subnode.Text = "...";
                                subnode.Tag = tagVal + "\\?";
                                subnode.ForeColor = this.c_File;
                                node.Children.Add(subnode);
                            }
                        }
                    }
                }

                // The segment is appended even when nothing matched, but the loop then stops
                // below, so the extra part is never used.
                parentVal = parentVal + val + @"\";
                // No match ends the walk: at the root nothing is selected, deeper down the last
                // matched folder is marked selected.
                if (nextParent != null)
                    parentNode = nextParent;
				else
				{
					if (parentNode == rootNode)
					{
						break;
					}
					else
					{
						parentNode.Selected = true;
						break;
					}
				}
            }
            // The redraw is given the last node reached, the deepest point of the path walk.
            this.BoxTree.Redraw(true, parentNode);
        }
    }
}

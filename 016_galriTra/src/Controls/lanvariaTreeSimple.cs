/*
 * A Windows Forms control that shows a tree of TreeSimpleItemInfo nodes as a column of row
 * controls, with optional checkboxes, single or multiple selection and a vertical scroll bar.
 * CountItemsVisible flattens the tree into VisibleList (nodes in display order) and StepList
 * (their depths), walking from root nodes through opened children only. internal_Redraw keeps a
 * pool of row controls in cbc, one per on-screen row, and fills row i from
 * VisibleList[FirstVisible + i]. Row events arrive with a row index, are mapped back through
 * VisibleList[id + FirstVisible], update the node, raise this control's own events and queue a
 * Redraw.
 */
using System;
using System.Drawing;

namespace galriTra.Controls
{
	///<summary>
	///Простое дерево, может быть множественный выбор
	///</summary>
	public class lanvariaTreeSimple : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Hosts the row controls; its height decides how many rows internal_Redraw creates.
		/// </summary>
		private System.Windows.Forms.Panel panel;
		/// <summary>
		/// Its Value mirrors FirstVisible: the scroll handler copies Value in, and internal_Redraw
		/// copies FirstVisible back out.
		/// </summary>
		private lanvariaScrollV_up v_Scroll;
		private System.Windows.Forms.ContextMenu menu;
		private System.Windows.Forms.MenuItem mniSelectAll;
		private System.Windows.Forms.MenuItem mniClearAll;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must run before SetLanguage, because SetLanguage writes into the
		/// menu items that it creates. The row-pool events are subscribed once here, and they fire
		/// for any row control added to cbc later.
		/// </summary>
		public lanvariaTreeSimple()
		{
			// User painting with double buffering; the control itself paints only its border, and
			// every row is a child control.
			this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint |
				System.Windows.Forms.ControlStyles.ResizeRedraw | 
				System.Windows.Forms.ControlStyles.Selectable | 
				System.Windows.Forms.ControlStyles.UserMouse | 
				System.Windows.Forms.ControlStyles.AllPaintingInWmPaint |
				System.Windows.Forms.ControlStyles.DoubleBuffer, true);	

			InitializeComponent();
			SetLanguage();

			cbc.OnNodeCheck += new NodeCheck(cbc_OnNodeCheck);
			cbc.OnNodeExpand += new NodeExpand(cbc_OnNodeExpand);
			cbc.OnNodeSelect += new NodeSelect(cbc_OnNodeSelect);
			cbc.OnNodeDblClick += new NodeDblClick(cbc_OnNodeDblClick);
			cbc.OnNodeCanCheck += new NodeCanCheck(cbc_OnNodeCanCheck);
			Font = CGraphic.UpdateFont(Font, CGraphic.DefaultFontSize);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Prefix for the keys that SetLanguage looks up.
		/// </summary>
		private string m_LangPref = "cli.controls.tree.";

		private Color m_BackColor = Color.White;
		private Color m_ScrollArrowsColor = Color.FromArgb(152, 192, 109);
		private Color m_ScrollColor = Color.FromArgb(230, 237, 217);
		private Color m_SelColor = Color.FromArgb(245, 247, 236);
		private Color m_MainColor = Color.Empty;
		private Color m_BorderColor = Color.FromArgb(185, 214, 153);
		/// <summary>
		/// Holds the single selection. It starts as a fresh node that is not in Items, and it can
		/// be set to null.
		/// </summary>
		private TreeSimpleItemInfo m_SelectedItem = new TreeSimpleItemInfo();
		/// <summary>
		/// Applied to a row only when internal_Redraw creates that row and UseUniqueStepSize is
		/// true; rows already in the pool keep their step size.
		/// </summary>
		private int m_UniqueStepSize = 24;
		/// <summary>
		/// Kept up to date by the multi-select click paths and by ShiftSelected; the SelectedItem
		/// setter does not touch it.
		/// </summary>
		private TreeSimpleItemCollection m_SelectedItems = new TreeSimpleItemCollection();
		private bool m_DrawCheckBoxes = true;
		private bool m_AutoCheckParent = false;
		private bool m_AutoCheckSelection = true;
		private bool m_AllowRangeSelection = true;
		private Color m_GrayColor = Color.FromArgb(234, 238, 242);
		private int m_ItemHeight = 20;
		/// <summary>
		/// May hold child nodes as well as roots. CountItemsVisible starts only from the entries
		/// whose Parent is null, while the bulk methods below loop over every entry.
		/// </summary>
		public TreeSimpleItemCollection Items = new TreeSimpleItemCollection();
		private EColorGroup m_ColorGroup = EColorGroup.cgOffice;
		/// <summary>
		/// Pool of row controls, one for each row on screen. The id passed to the cbc_On* handlers
		/// is a position in this pool.
		/// </summary>
		private TreeCheckBoxCollection cbc = new TreeCheckBoxCollection();
		/// <summary>
		/// Display-order list of the nodes that can be shown; the node in on-screen row r is
		/// VisibleList[FirstVisible + r].
		/// </summary>
		private System.Collections.ArrayList VisibleList = new System.Collections.ArrayList();
		/// <summary>
		/// Parallel to VisibleList, holding each node's depth (0 for a root); CreateStepLine reads
		/// it.
		/// </summary>
		private System.Collections.ArrayList StepList = new System.Collections.ArrayList();
		private bool m_MultiSelect = false;
		private bool m_UseUniqueStepSize = false;
		private DoOnNodeSelectedTreeSimple nodeSelectedHandler;
		private DoOnNodeDblClickedTreeSimple nodeDblClickedHandler;
		private DoOnNodeCheckedTreeSimple nodeCheckedHandler;
		private DoOnNodeExpandedTreeSimple nodeExpandedHandler;
		private DoOnNodeCanCheckedTreeSimple nodeCanCheckedHandler;
		private DoOnNodeExpandedTreeSimple nodeCheckedFromPopupMenuHandler;
		private int m_Pos = 0;
		/// <summary>
		/// Anchor for Shift range selection. Ctrl clicks and plain clicks in multi-select mode move
		/// it; a Shift range click leaves it in place, so repeated Shift clicks extend from the
		/// same anchor.
		/// </summary>
		private TreeSimpleItemInfo m_FocItem = null;
		/// <summary>
		/// Index into VisibleList of the node drawn in the top row.
		/// </summary>
		int FirstVisible = 0;
		/// <summary>
		/// When true and Items.Count has not changed, CountItemsVisible returns the cached count
		/// and leaves VisibleList and StepList as they are.
		/// </summary>
		bool SkipCalcVisible = false;
		/// <summary>
		/// Cache used by CountItemsVisible: the visible count and the Items.Count it was computed
		/// for.
		/// </summary>
		int d_CountItemsVisible = 0;
		int d_CountItems = 0;
		/// <summary>
		/// Windows mouse-wheel message, intercepted in WndProc.
		/// </summary>
		const int WM_MOUSEWHEEL = 0x020A;

		public EColorGroup ColorGroup
		{
			get
			{
				return this.m_ColorGroup;
			}
			// Looks up every color for the group in the ClientColors tables by the enum's integer
			// value. MainColor and BorderColor both come from the same table. No Redraw is queued,
			// so rows take the new colors on the next redraw.
			set
			{
				m_ColorGroup = value;
				m_BackColor = Color.White;
				v_Scroll.ColorGroup = m_ColorGroup;
				m_MainColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];
				m_BorderColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];
				m_SelColor = galriTra.ClientColors.c_GridFocusedRowBackColor[(int)m_ColorGroup];
				m_GrayColor = galriTra.ClientColors.c_Shadow[(int)m_ColorGroup];
			}
		}

		/// <summary>
		/// Hides the base property so the value can be kept in m_BackColor; internal_Redraw gives
		/// this color to every unselected row.
		/// </summary>
		public new Color BackColor
		{
			get
			{
				return this.m_BackColor;
			}
			set
			{
				m_BackColor = value;
				base.BackColor = m_BackColor;
				Redraw();
			}
		}

		public Color ScrollArrowsColor
		{
			get
			{
				return this.m_ScrollArrowsColor;
			}
			set
			{
				m_ScrollArrowsColor = value;
				Redraw();
			}
		}

		public Color ScrollColor
		{
			get
			{
				return this.m_ScrollColor;
			}
			set
			{
				m_ScrollColor = value;
				Redraw();
			}
		}

		public Color SelColor
		{
			get
			{
				return this.m_SelColor;
			}
			set
			{
				m_SelColor = value;
				Redraw();
			}
		}

		public Color MainColor
		{
			get
			{
				return this.m_MainColor;
			}
			// No Redraw is queued; rows receive MainColor on the next redraw.
			set
			{
				m_MainColor = value;
			}
		}

		public Color BorderColor
		{
			get
			{
				return this.m_BorderColor;
			}
			set
			{
				m_BorderColor = value;
				Redraw();
			}
		}

		public bool MultiSelect
		{
			get
			{
				return m_MultiSelect;
			}
			set
			{
				m_MultiSelect = value;
			}
		}

		public TreeSimpleItemInfo SelectedItem
		{
			get
			{
				return this.m_SelectedItem;
			}
			// DeselectAll clears the Selected flag on every entry in Items before the new node is
			// marked, so single selection holds. Null leaves nothing selected.
			set
			{
				DeselectAll();
				m_SelectedItem = value;
				if(m_SelectedItem != null)
					m_SelectedItem.Selected = true;
				Redraw();
			}
		}

		public bool UseUniqueStepSize
		{
			get
			{
				return this.m_UseUniqueStepSize;
			}
			set
			{
				m_UseUniqueStepSize = value;
			}
		}

		public int UniqueStepSize
		{
			get
			{
				return this.m_UniqueStepSize;
			}
			set
			{
				m_UniqueStepSize = value;
			}
		}

		public TreeSimpleItemCollection SelectedItems
		{
			get
			{
				return this.m_SelectedItems;
			}
			set
			{
				m_SelectedItems = value;
			}
		}

		public bool DrawCheckBoxes
		{
			get
			{
				return this.m_DrawCheckBoxes;
			}
			// The "check all / clear all" menu is attached only while checkboxes are drawn.
			// DrawBox is copied to a row only when internal_Redraw creates it, so rows already in
			// the pool keep the previous value.
			set
			{
				m_DrawCheckBoxes = value;
				// итого отображаем check и вдобавок включаем меню отметить все снять все
				if (m_DrawCheckBoxes == true)
				{
					panel.ContextMenu = menu;
					return;
				}
				panel.ContextMenu = null;
			}
		}

		public bool AutoCheckParent
		{
			get
			{
				return this.m_AutoCheckParent;
			}
			set
			{
				m_AutoCheckParent = value;
			}
		}

		public bool AutoCheckSelection
		{
			get
			{
				return this.m_AutoCheckSelection;
			}
			set
			{
				m_AutoCheckSelection = value;	
			}
		}

		public bool AllowRangeSelection
		{
			get
			{
				return this.m_AllowRangeSelection;
			}
			set 
			{
				m_AllowRangeSelection = value;	
			}
		}

		public void DeselectAll()
		{
			for (int i = 0; i < Items.Count; i++)
			{
				Items[i].Selected = false;
			}
		}

		public void EnableAll()
		{
			for (int i = 0; i < Items.Count; i++)
			{
				Items[i].Enabled = true;
			}
		}

		public void DecheckAll()
		{
			for (int i = 0; i < Items.Count; i++)
			{
				Items[i].Checked = false;
			}
		}

		/// <summary>
		/// Resets all three per-node flags in a single pass over Items.
		/// </summary>
		public void EmptyAll()
		{
			for (int i = 0; i < Items.Count; i++)
			{
				Items[i].Enabled = true;
				Items[i].Selected = false;
				Items[i].Checked = false;
			}
		}

		/// <summary>
		/// Полная очистка, после этого заполняй Items
		/// </summary>
		public void ClearItems()
		{
			DeselectAll();
			EnableAll();
			SelectedItem = null;
			Items.Clear();
			m_SelectedItems.Clear();
			m_FocItem = null;
		}

		/// <summary>
		/// Lock-free add and remove: each combines the handler with the current delegate and
		/// publishes it with CompareExchange, and retries if another thread replaced the field in
		/// between. The events below use the same loop.
		/// </summary>
		public event DoOnNodeSelectedTreeSimple NodeSelected
		{
			add
			{
				DoOnNodeSelectedTreeSimple current = this.nodeSelectedHandler;
				DoOnNodeSelectedTreeSimple previous;
				do
				{
					previous = current;
					DoOnNodeSelectedTreeSimple updated = (DoOnNodeSelectedTreeSimple) System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<DoOnNodeSelectedTreeSimple>(ref this.nodeSelectedHandler, updated, previous);
				}
				while (current != previous);
			}
			remove
			{
				DoOnNodeSelectedTreeSimple current = this.nodeSelectedHandler;
				DoOnNodeSelectedTreeSimple previous;
				do
				{
					previous = current;
					DoOnNodeSelectedTreeSimple updated = (DoOnNodeSelectedTreeSimple) System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<DoOnNodeSelectedTreeSimple>(ref this.nodeSelectedHandler, updated, previous);
				}
				while (current != previous);
			}
		}

		public event DoOnNodeDblClickedTreeSimple NodeDblClicked
		{
			add
			{
				DoOnNodeDblClickedTreeSimple current = this.nodeDblClickedHandler;
				DoOnNodeDblClickedTreeSimple previous;
				do
				{
					previous = current;
					DoOnNodeDblClickedTreeSimple updated = (DoOnNodeDblClickedTreeSimple) System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<DoOnNodeDblClickedTreeSimple>(ref this.nodeDblClickedHandler, updated, previous);
				}
				while (current != previous);
			}
			remove
			{
				DoOnNodeDblClickedTreeSimple current = this.nodeDblClickedHandler;
				DoOnNodeDblClickedTreeSimple previous;
				do
				{
					previous = current;
					DoOnNodeDblClickedTreeSimple updated = (DoOnNodeDblClickedTreeSimple) System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<DoOnNodeDblClickedTreeSimple>(ref this.nodeDblClickedHandler, updated, previous);
				}
				while (current != previous);
			}
		}

		public event DoOnNodeCheckedTreeSimple NodeChecked
		{
			add
			{
				DoOnNodeCheckedTreeSimple current = this.nodeCheckedHandler;
				DoOnNodeCheckedTreeSimple previous;
				do
				{
					previous = current;
					DoOnNodeCheckedTreeSimple updated = (DoOnNodeCheckedTreeSimple) System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<DoOnNodeCheckedTreeSimple>(ref this.nodeCheckedHandler, updated, previous);
				}
				while (current != previous);
			}
			remove
			{
				DoOnNodeCheckedTreeSimple current = this.nodeCheckedHandler;
				DoOnNodeCheckedTreeSimple previous;
				do
				{
					previous = current;
					DoOnNodeCheckedTreeSimple updated = (DoOnNodeCheckedTreeSimple) System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<DoOnNodeCheckedTreeSimple>(ref this.nodeCheckedHandler, updated, previous);
				}
				while (current != previous);
			}
		}

		public event DoOnNodeExpandedTreeSimple NodeExpanded
		{
			add
			{
				DoOnNodeExpandedTreeSimple current = this.nodeExpandedHandler;
				DoOnNodeExpandedTreeSimple previous;
				do
				{
					previous = current;
					DoOnNodeExpandedTreeSimple updated = (DoOnNodeExpandedTreeSimple) System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<DoOnNodeExpandedTreeSimple>(ref this.nodeExpandedHandler, updated, previous);
				}
				while (current != previous);
			}
			remove
			{
				DoOnNodeExpandedTreeSimple current = this.nodeExpandedHandler;
				DoOnNodeExpandedTreeSimple previous;
				do
				{
					previous = current;
					DoOnNodeExpandedTreeSimple updated = (DoOnNodeExpandedTreeSimple) System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<DoOnNodeExpandedTreeSimple>(ref this.nodeExpandedHandler, updated, previous);
				}
				while (current != previous);
			}
		}

		/// <summary>
		/// Raised from cbc_OnNodeCanCheck; a subscriber's return value decides whether a row may
		/// change its check state. Without a subscriber the answer is true.
		/// </summary>
		public event DoOnNodeCanCheckedTreeSimple NodeCanChecked
		{
			add
			{
				DoOnNodeCanCheckedTreeSimple current = this.nodeCanCheckedHandler;
				DoOnNodeCanCheckedTreeSimple previous;
				do
				{
					previous = current;
					DoOnNodeCanCheckedTreeSimple updated = (DoOnNodeCanCheckedTreeSimple) System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<DoOnNodeCanCheckedTreeSimple>(ref this.nodeCanCheckedHandler, updated, previous);
				}
				while (current != previous);
			}
			remove
			{
				DoOnNodeCanCheckedTreeSimple current = this.nodeCanCheckedHandler;
				DoOnNodeCanCheckedTreeSimple previous;
				do
				{
					previous = current;
					DoOnNodeCanCheckedTreeSimple updated = (DoOnNodeCanCheckedTreeSimple) System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<DoOnNodeCanCheckedTreeSimple>(ref this.nodeCanCheckedHandler, updated, previous);
				}
				while (current != previous);
			}
		}

		/// <summary>
		/// Uses the expand delegate type; the menu handlers raise it with each node and its new
		/// check value.
		/// </summary>
		public event DoOnNodeExpandedTreeSimple NodeCheckedFromPopupMenu
		{
			add
			{
				DoOnNodeExpandedTreeSimple current = this.nodeCheckedFromPopupMenuHandler;
				DoOnNodeExpandedTreeSimple previous;
				do
				{
					previous = current;
					DoOnNodeExpandedTreeSimple updated = (DoOnNodeExpandedTreeSimple) System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange<DoOnNodeExpandedTreeSimple>(ref this.nodeCheckedFromPopupMenuHandler, updated, previous);
				}
				while (current != previous);
			}
			remove
			{
				DoOnNodeExpandedTreeSimple current = this.nodeCheckedFromPopupMenuHandler;
				DoOnNodeExpandedTreeSimple previous;
				do
				{
					previous = current;
					DoOnNodeExpandedTreeSimple updated = (DoOnNodeExpandedTreeSimple) System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange<DoOnNodeExpandedTreeSimple>(ref this.nodeCheckedFromPopupMenuHandler, updated, previous);
				}
				while (current != previous);
			}
		}

		/// <summary>
		/// Clears Checked on all descendants, depth first, whether or not they are opened or
		/// visible.
		/// </summary>
		private void UncheckChildItems(TreeSimpleItemInfo item)
		{
			// depending on AutoCheckParent
			for (int i = 0; i < item.Children.Count; i++)
			{
				TreeSimpleItemInfo child = item.Children[i];
				child.Checked = false;
				UncheckChildItems(child);
			}
		}

		/// <summary>
		/// Checking a node checks every ancestor up to its root. Unchecking clears every descendant
		/// and leaves the ancestors alone. Example: for A &gt; B &gt; C, checking C checks B and A,
		/// and unchecking B then unchecks C while A stays checked.
		/// </summary>
		private void CheckParents(TreeSimpleItemInfo item)
		{
			// depending on AutoCheckParent
			if (item.Checked == true) // Если значение у  item true, то надо включить все предки в иерархии о том и рассказ.
			{
				TreeSimpleItemInfo parentitem = item.Parent;
				while (parentitem != null) // вверху тоже обработать
				{
					parentitem.Checked = true;
					parentitem = parentitem.Parent;
				}
				return;
			}
			// если пункт выключается и был включен родитель или если родитель и так был выключен, то
			// выключаем все его дочерние пункты
			UncheckChildItems(item);
		}


		/// <summary>
		/// NodeChecked is raised only for the clicked node, before the cascades run; nodes changed
		/// by AutoCheckSelection or AutoCheckParent raise no event. When the clicked node is
		/// selected, every selected node in Items takes the same value.
		/// </summary>
		private void cbc_OnNodeCheck(int id, bool Value)
		{
			TreeSimpleItemInfo item = ((TreeSimpleItemInfo)VisibleList[id + FirstVisible]);
			item.Checked = Value;
			if (this.nodeCheckedHandler != null)
				this.nodeCheckedHandler.Invoke(item, Value);
			// Если включаемый узел относится к выделенным и автовыделение вы включено, то все 
			// выделеннные включаемые
			if (item.Selected == true)
			{
				if (m_AutoCheckSelection == true)
				{
					for (int i = 0; i < this.Items.Count; i++)
					{
						TreeSimpleItemInfo selectedItem = Items[i];
						if (selectedItem.Selected == true)
						{
							selectedItem.Checked = Value;
							if (m_AutoCheckParent==true)
								CheckParents(selectedItem);
						}
					}
				}
			}
			// Если включен автокорень, то последовательно идем по дереву вверх, включаем всех кого найдем.
			if (m_AutoCheckParent == true)
				CheckParents(item);
			// Plain Redraw: checking changes no visibility, so the cached VisibleList stays valid.
			Redraw();
		}

		private void cbc_OnNodeExpand(int id, bool Value)
		{
			TreeSimpleItemInfo item = ((TreeSimpleItemInfo)VisibleList[id + FirstVisible]);
			item.Opened = Value;
			// Expanding or collapsing changes which nodes are visible, so the flattened list must
			// be rebuilt.
			SkipCalcVisible = false;
			Redraw();
			// Once the handle exists, Redraw only queues the repaint, so children that a
			// NodeExpanded handler adds here are included in the rebuilt list.
			if (this.nodeExpandedHandler != null)
				this.nodeExpandedHandler.Invoke(item, Value);
		}

		// стадия 2 значит, что сейчас прощелкиваем те пункты, которые надо выделять, остальные 
		// деселектим, ставя стадию 3. И сверху и снизу стоят пункты 0. Это когда обрабатываем 
		// те пункты, в которые мы ткнули мышью

		bool ShiftSelected(TreeSimpleItemCollection coll, TreeSimpleItemInfo start, TreeSimpleItemInfo stop, ref int stage, int level)
		{
			bool ret = false;
			// прощелкиваем по всему списку, как это ни страшно. Пункты 0 уровня - а это именно такой коллекция
			// отбрасываем. Все до или после пунктов 1 уровня деселектим и выходим
			// Нашли пункт в котором начали или закончили клик. Если он первый, то второй ставим, если второй, то третий.
			for (int i = 0; i < coll.Count; i++)
			{
				TreeSimpleItemInfo item = coll[i];
				m_Pos++;
				// At the top level, child nodes are skipped, along with their subtrees, because
				// they are reached through their parent's recursion instead.
				if (item.Parent != null)
				{
					if (level == 0)
						continue;
				}
				// Checked before the endpoint test, so the node that follows the second endpoint
				// switches to stage 3.
				if (stage >= 2 )
					stage = 3;
				else if (item == start || item == stop )
				{
					if (stage == 0 && start != stop)
						stage = 1;
					else
						stage = 2;
				}
				bool issel = item.Selected;
				bool isopen = item.Opened;
				switch (stage)
				{
					case 0:
					case 3: // выключаем выделение этого пункта
						if (issel == true)
						{
							item.Selected = false;
							m_SelectedItems.Remove(item);
						}
						break;
					default: // в случае 1 , то есть пересающего собой диапазон пункта и в 
						// случае 2, то есть узла, на котором заряжаем границу выделения, надо
						// включить выделение
						if (issel == false)
						{
							item.Selected = true;
							m_SelectedItems.Add(item);
						}
						// A node inside the range is opened so that its selected children can be
						// seen; NodeExpanded is raised for it.
						if (isopen == false)
						{
							item.Opened = true;
							if (this.nodeExpandedHandler != null)
								this.nodeExpandedHandler.Invoke(item, true);
							ret = true;
						}
						break;
				}
				// Children are visited right after their parent, keeping display order across the
				// shared stage.
				if (item.Children.Count>0)
				{
					ret = ret | ShiftSelected(item.Children, start, stop, ref stage, level + 1);
					continue;
				}
			}
			return ret;
		}

		private void cbc_OnNodeSelect(int id)
		{
			// находим выделенный пункт - это быстро
			TreeSimpleItemInfo item = ((TreeSimpleItemInfo)VisibleList[id + FirstVisible]);
			// мы нажаты с шифтом или контролом?
			bool shifted = ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift);
			// Modifier keys are read when the click is handled.
			bool ctrled = ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control);
			if (m_MultiSelect == true)
			{
				// если вкл. шифт и не вкл. диапазон то одион или с контролом , то другой вариант
				// если не берем диапазон, то это или контрол или контрол и шифт илил шифт - все одно
				if (shifted == true && m_AllowRangeSelection == true)
				{
					//надо снять все предыдущие выделения и все пункты между 
					//предыдущим выбранным пунктом и текущим выбранным пунктом
					//выбрать. Самый плохой вариант- у нас выделено 10 пунктов, мы
					// выделяем 1, срещу чего откатываемся в самое начало и выделяем
					// самый первый пункт. Тогда потом выделяется все. Пока
					// будем так и делать. Правда, это плохо если есть скроллинг.
					// Выделять-то мы будем всех, но на экране-то нет. Ладно, сделаем пока так.

					//проставляем все пункты между FocItem и нажатым item - и вышле
					// но с условием меньше курсора и меньше item
					bool focfound = false;
					// The anchor is valid only if it belongs to the clicked node's tree; otherwise
					// the first item of that tree becomes the anchor.
					for (int k = 0; k < item.ParentTree.Items.Count; k++)
						if (item.ParentTree.Items[k] == m_FocItem)
							focfound = true;
					if (focfound == false)
						m_FocItem = item.ParentTree.Items[0];
					int stage = 0;
					bool modified = ShiftSelected(item.ParentTree.Items, m_FocItem, item, ref stage, 0);
					if (nodeSelectedHandler != null)
						nodeSelectedHandler.Invoke(item);
					// If ShiftSelected opened nodes, the list is rebuilt and the view is scrolled
					// to the clicked node.
					if (modified == true)
					{
						Redraw(true, item);
						return;
					}
					Redraw();
					return;
				}
				// This branch also handles Shift when range selection is off: it toggles the node
				// and keeps SelectedItems in step.
				if (ctrled == true || shifted == true)
				{
					item.Selected = ! item.Selected;
					if (item.Selected == true)
						m_SelectedItems.Add(item);
					else
						m_SelectedItems.Remove(item);
					m_FocItem = item;
					Redraw();
				}
				// A plain click replaces the whole multi-selection with this one node and makes it
				// the new anchor.
				if (ctrled == false && shifted == false) // поэтому просто запускаем 
				{
					// иначе
					if (SelectedItem != null)
						SelectedItem.Selected = false;
					item.Selected = true;
					SelectedItem = item;
					SelectedItems.Clear();
					SelectedItems.Add(item);
					m_FocItem = item;
				}				
			}
			else
			{
				// Single-select mode changes SelectedItem only; SelectedItems is left as it is.
				if (SelectedItem != null)
					SelectedItem.Selected = false;
				item.Selected = true;
				SelectedItem = item;
			}
			// Every path except the range path reaches this point, so each click raises
			// NodeSelected once.
			if (nodeSelectedHandler != null)
				nodeSelectedHandler.Invoke(item);
		}

		private void cbc_OnNodeDblClick(int id)
		{
			TreeSimpleItemInfo item = ((TreeSimpleItemInfo)VisibleList[id + FirstVisible]);
			// Toggles Opened, but NodeExpanded is raised only when the node opens, never when it
			// collapses.
			item.Opened = !item.Opened;
			SkipCalcVisible = false;
			Redraw();
			if(this.nodeDblClickedHandler != null)
				this.nodeDblClickedHandler.Invoke(item);
			if (item.Opened == true &&  this.nodeExpandedHandler != null)
				this.nodeExpandedHandler.Invoke(item, true);
		}

		private bool cbc_OnNodeCanCheck(int id, bool Value)
		{
			TreeSimpleItemInfo item = ((TreeSimpleItemInfo)VisibleList[id + FirstVisible]);
			if (this.nodeCanCheckedHandler != null)
				return this.nodeCanCheckedHandler.Invoke(item, Value);
			return true;
		}

		public Color GrayColor
		{
			get
			{
				return this.m_GrayColor;
			}
			set
			{
				m_GrayColor = value;
				// Forces the flattened list to be rebuilt as well as repainted.
				Redraw(true);
			}
		}

		public int ItemHeight
		{
			get
			{
				return this.m_ItemHeight;
			}
			// No redraw is queued. The new height sets the row count and the positions of rows
			// created later, while existing rows keep their bounds.
			set
			{
				m_ItemHeight = value;
			}
		}

		private void v_Scroll_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			FirstVisible = v_Scroll.Value;
			Redraw();
		}

		private void lanvariaTree_Resize(object sender, System.EventArgs e)
		{
			Redraw();
		}

		/// <summary>
		/// Draws only the one-pixel border; the rows paint themselves as child controls.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			System.Drawing.Pen p = new Pen(m_BorderColor, 1);            
			e.Graphics.DrawRectangle(p, 0, 0, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1);
			p.Dispose();
		}

		/// <summary>
		/// Rebuilds VisibleList and StepList from scratch unless the cache is allowed and
		/// Items.Count is unchanged. A change in item count always forces a rebuild, even with
		/// SkipCalcVisible set.
		/// </summary>
		private int CountItemsVisible()
		{
			if (SkipCalcVisible == true && d_CountItems == Items.Count)
				return d_CountItemsVisible;
			int ret = 0;
			VisibleList.Clear();
			StepList.Clear();
			for(int i=0;i<Items.Count;i++)
			{
				if(Items[i].Parent == null && Items[i].Visible == true)
					ret = ret + CountVisibleInItem(Items[i], 0);
			}
			d_CountItems = Items.Count;
			d_CountItemsVisible = ret;
			SkipCalcVisible = true;
			return ret;
		}

		// счет видимых пунктов в дочерних пунктах
		private int CountVisibleInItem(TreeSimpleItemInfo item, int step)
		{
			int ret = 0;
			// сам item
			ret++;
			VisibleList.Add(item);
			StepList.Add(step);
			int c = item.Children.Count;
			if(item.Opened==true)
			{
				for(int i=0;i<c;i++)
				{
					TreeSimpleItemInfo child = item.Children[i];
					if (child.Visible == true)
						ret = ret + CountVisibleInItem(child, step + 1);
				}
			}
			return ret;
		}

		/// <summary>
		/// WithCalcVisible true forces CountItemsVisible to rebuild. A non-null locateitem scrolls
		/// so that node is near the middle.
		/// </summary>
		public void Redraw(bool WithCalcVisible, TreeSimpleItemInfo locateitem)
		{
			SkipCalcVisible = !WithCalcVisible;
			Redraw(locateitem);
		}

		public void Redraw(bool WithCalcVisible)
		{
			SkipCalcVisible = !WithCalcVisible;
			Redraw(null);
		}

		public void Redraw()
		{
			Redraw(null);
		}

		/// <summary>
		/// Scrolls back to the first node before redrawing.
		/// </summary>
		public void RedrawTop(bool WithCalcVisible)
		{
			SkipCalcVisible = !WithCalcVisible;
			FirstVisible = 0;
			Redraw(null);
		}

		protected delegate void RedrawTreeEventHandler(TreeSimpleItemInfo locateitem);

		/// <summary>
		/// Once the handle exists, the repaint is posted with BeginInvoke and runs later on the UI
		/// thread, and each call posts its own repaint. Before that, it runs at once.
		/// </summary>
		protected void Redraw(TreeSimpleItemInfo locateitem)
		{
			if (this.IsHandleCreated == true)
				BeginInvoke(new RedrawTreeEventHandler(internal_Redraw), new object[] { locateitem });
			else
				internal_Redraw(locateitem);
		}

		protected void internal_Redraw(TreeSimpleItemInfo locateitem)
		{
			int i;
			// hide all
			if(Items.Count==0)
			{
				FirstVisible = 0;
				v_Scroll.Visible = false;
				v_Scroll.Value = 0;
				panel.Width = this.Width - 2;
			}
			// ScreenVisible rounds up, so a partly visible bottom row still gets a control;
			// ScreenReallyVisible counts only whole rows. Example: a panel 410 high with 20-pixel
			// rows gives 21 and 20.
			int ItemsVisible = CountItemsVisible();
			int ScreenVisible = (panel.Height + m_ItemHeight - 1) / m_ItemHeight;
			int ScreenReallyVisible = panel.Height / m_ItemHeight;
			// The scroll bar appears only when the nodes exceed the whole rows. Its Maximum is the
			// node count and a page is one screen of whole rows.
			if(ItemsVisible > ScreenReallyVisible)
			{
				v_Scroll.Maximum = ItemsVisible;
				v_Scroll.LargeChange = ScreenReallyVisible;
				v_Scroll.Visible = true;
				panel.Width = this.Width - v_Scroll.Width - 1;
			}
			else
			{
				v_Scroll.Visible = false;
				FirstVisible = 0;
				panel.Width = this.Width - 2;
			}
			// The pool is cut down to the nodes left below FirstVisible. Example: 25 nodes,
			// FirstVisible 10 and 20 rows of room give 15 rows.
			if (ScreenVisible > ItemsVisible - FirstVisible)
				ScreenVisible = ItemsVisible - FirstVisible;
			galriTra.Controls.Tree.lanvariaTreeCheckBox c = new galriTra.Controls.Tree.lanvariaTreeCheckBox();
			// Grows the pool with hidden rows placed at row index × ItemHeight, or disposes
			// surplus rows from the end.
			if (ScreenVisible > cbc.Count)
			{
				i = cbc.Count;
				for(;i<ScreenVisible;i++)
				{
					c = new galriTra.Controls.Tree.lanvariaTreeCheckBox();
					c.DrawBox = m_DrawCheckBoxes;
					if(m_UseUniqueStepSize == true)
						c.StepSize = m_UniqueStepSize;
					c.CheckByRow = false;
					c.BackColor = m_BackColor;
					c.SetBounds(0, m_ItemHeight * i, panel.Width, m_ItemHeight);
					c.Visible = false;
					c.Parent = panel;
					cbc.Add(c);
				}
			}
			else if(ScreenVisible < cbc.Count)
			{
				i = cbc.Count - 1;
				for(;i>=ScreenVisible;i--)
				{
					if(i < 0)
						break;
					c = cbc[i];
					cbc.RemoveAt(i);
					c.Dispose();
				}
			}
			// ищем locateitem , если есть, то перемещаемся на него, используется при открытиии
			// дерева, чтобы пункты были на виду, а не как обычно - наверху
			if (locateitem != null)
			{
				// Centers the node, clamped so the view stays in range. Example: loc 50, 20 rows,
				// 100 nodes gives locmin 30, locmax 50, fv1 40, FirstVisible 40 (row 10); loc 5
				// gives fv1 -5, clamped to 0.
				int loc = VisibleList.IndexOf(locateitem);
				if (loc >= 0)
				{
					// надо расположить locateitem по центру, но такое бывает не
					// всегда, требуются коррекции
					int locmin = Math.Max(0, loc - cbc.Count);
					int locmax = Math.Max(locmin, Math.Min(loc, ItemsVisible - cbc.Count));
					int fv1 = loc - cbc.Count / 2;
					int fv2 = Math.Min(locmax, Math.Max(locmin, fv1));
					FirstVisible = fv2;
				}
			}

			int boxIndex = 0;
			// код рисования не всех пунктов Visible, а только тех, которые видны на экране- cbc.Count пунктов
			int itemto = cbc.Count + FirstVisible;
			if (itemto > ItemsVisible)
				itemto = ItemsVisible;
			for (i = FirstVisible; i < itemto; i++)
			{
				TreeSimpleItemInfo item = (TreeSimpleItemInfo)(VisibleList[i]);
				if (item.Visible == true)
				{
					if (boxIndex >= cbc.Count)
						break;
					cbc[boxIndex].Width = panel.Width;
					cbc[boxIndex].Text = item.Text;
					cbc[boxIndex].GrayText = item.SubText;
					cbc[boxIndex].MainColor = m_MainColor;
					cbc[boxIndex].ForeColor = item.ForeColor;
					cbc[boxIndex].Selected = item.Selected;
					if (item.Selected == true)
						cbc[boxIndex].BackColor = SelColor;
					else
						cbc[boxIndex].BackColor = BackColor;
					cbc[boxIndex].Gray = item.Gray;
					cbc[boxIndex].GrayColor = m_GrayColor;
					cbc[boxIndex].Step = (int)(StepList[i]);
					cbc[boxIndex].StepLine = CreateStepLine(i);
					// "-" marks an opened node with children, "+" a closed one, and an empty
					// string a leaf.
					if (item.Children.Count != 0)
					{
						if (item.Opened == true)
							cbc[boxIndex].StepPlusImage = "-";
						else
							cbc[boxIndex].StepPlusImage = "+";
					}
					else
						cbc[boxIndex].StepPlusImage = "";
					cbc[boxIndex].Checked = item.Checked;
					cbc[boxIndex].Enabled = item.Enabled;
					cbc[boxIndex].Visible = true;
					// Invalidate followed by Refresh makes each row repaint right away instead of
					// waiting for the message loop.
					cbc[boxIndex].Invalidate();
					cbc[boxIndex].Refresh();
					boxIndex++;
				}
			}
			// прячем оставшиеся пункты
			for (i = itemto; i < cbc.Count+FirstVisible; i++)
			{
				if (boxIndex >= cbc.Count)
					break;
				cbc[boxIndex].Visible = false;
				boxIndex++;
			}
			v_Scroll.Value = FirstVisible;
			v_Scroll.Invalidate();
			v_Scroll.Refresh();

		}

		/// <summary>
		/// Builds one marker per depth level, from the node's own level up to level 1, prepending
		/// each so level 1 ends up leftmost. Scanning forward, a later row at that level gives "+"
		/// at the node's own level (a sibling follows) or "|" at an ancestor level; a shallower row
		/// first gives "-" or a space. Example: StepList [0, 1, 2, 1] gives "+" for row 1, "|-" for
		/// row 2 and "-" for row 3; a root gives "".
		/// </summary>
		private string CreateStepLine(int id)
		{
			string ret = "";
			string c = "";
			for (int level = (int)StepList[id]; level > 0; level--)
			{
				// The default when the scan finds nothing: "-" for the node's own level, which is
				// built first, and a space for ancestor levels.
				c = ret.Length > 0 ? " " : "-";
				for (int i = id + 1; i < StepList.Count; i++)
				{
					if ((int)StepList[i] == level)
					{
						if (level == (int)StepList[id])
						{
							c = "+";
							break;
						}
						c = "|";
						break;
					}
					if ((int)StepList[i] < level)
					{
						if (level == (int)StepList[id])
						{
							c = "-";
							break;
						}
						c = " ";
						break;
					}
				}
				ret = c + ret;
			}
			return ret;
		}

		/// <summary>
		/// Wheel messages are handled here and not passed to the base class.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			if (m.Msg == WM_MOUSEWHEEL)
			{
				// The high word of WParam holds the signed wheel delta. Casting to int before the
				// arithmetic shift keeps its sign on 64-bit.
				int delta = unchecked(IntPtr.Size == 8 ? (int)m.WParam.ToInt64() >> 16 : m.WParam.ToInt32() >> 16);
				Point p = new Point(unchecked((int)m.LParam.ToInt64()));
				System.Windows.Forms.MouseEventArgs e = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, p.X, p.Y, delta);
				MouseWheelDetected(this, e);
			}
			else
				base.WndProc(ref m);
		}

		/// <summary>
		/// Each notch scrolls 5 × SmallChange rows, and a positive delta moves up. The result is
		/// clamped to [Minimum, Maximum − LargeChange]. Example: Value 78, Maximum 100, LargeChange
		/// 20, wheel down gives 83, clamped to 80. The scroll handler is then called directly so
		/// FirstVisible follows.
		/// </summary>
		private void MouseWheelDetected(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Delta == 0)
				return;
			if (v_Scroll.Visible == false) // невидимая полоса прокрутки, работать не будет
				return;
			try
			{
				int dir = Math.Sign(e.Delta);
				int delta = dir * v_Scroll.SmallChange * 5; // 5 - на сколько за раз двигать
				int pos = Math.Max(Math.Min(v_Scroll.Value - delta, v_Scroll.Maximum - v_Scroll.LargeChange), v_Scroll.Minimum);
				v_Scroll.Value = pos;
				v_Scroll.Update();
				System.Windows.Forms.ScrollEventType type = (delta > 0 ? System.Windows.Forms.ScrollEventType.SmallDecrement : System.Windows.Forms.ScrollEventType.SmallIncrement);
				System.Windows.Forms.ScrollEventArgs se = new System.Windows.Forms.ScrollEventArgs(type, pos);
				v_Scroll_Scroll(v_Scroll, se);
			}
			catch (Exception ex)
			{
				galriTra.ClientStatic.Log(ex);
			}
		}

		/// <summary>
		/// Checks every entry in Items and raises NodeCheckedFromPopupMenu for each one.
		/// NodeCanChecked, AutoCheckParent and AutoCheckSelection are not consulted.
		/// </summary>
		private void mniSelectAll_Click(object sender, System.EventArgs e)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				Items[i].Checked = true;
				if (this.nodeCheckedFromPopupMenuHandler != null)
					this.nodeCheckedFromPopupMenuHandler.Invoke(Items[i], true);
			}
			Redraw(true);
		}

		/// <summary>
		/// Same as select-all but clears Checked on every entry.
		/// </summary>
		private void mniClearAll_Click(object sender, System.EventArgs e)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				Items[i].Checked = false;
				if (this.nodeCheckedFromPopupMenuHandler != null)
					this.nodeCheckedFromPopupMenuHandler.Invoke(Items[i], false);
			}
			Redraw(true);
		}
		/// <summary>
		/// Creates the scroll bar, the panel and the two-item context menu, and wires the scroll,
		/// click and size events. The menu texts set here are placeholders that SetLanguage
		/// replaces.
		/// </summary>
		private void InitializeComponent()
		{
			this.v_Scroll = new galriTra.Controls.lanvariaScrollV_up();
			this.panel = new System.Windows.Forms.Panel();
			this.menu = new System.Windows.Forms.ContextMenu();
			this.mniSelectAll = new System.Windows.Forms.MenuItem();
			this.mniClearAll = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			
			this.v_Scroll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.v_Scroll.ArrowColor = System.Drawing.Color.Empty;
			this.v_Scroll.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(241)), ((System.Byte)(245)));
			this.v_Scroll.BarColor = System.Drawing.Color.Empty;
			this.v_Scroll.ColorGroup = EColorGroup.cgOffice;
			this.v_Scroll.EmptyColor = System.Drawing.Color.Empty;
			this.v_Scroll.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(151)), ((System.Byte)(158)), ((System.Byte)(166)));
			this.v_Scroll.FramesPerSecond = 15;
			this.v_Scroll.Horizontal = false;
			this.v_Scroll.LargeChange = 10;
			this.v_Scroll.Location = new System.Drawing.Point(306, 1);
			this.v_Scroll.Maximum = 100;
			this.v_Scroll.Minimum = 0;
			this.v_Scroll.Name = "v_Scroll";
			this.v_Scroll.PageHeight = 100;
			this.v_Scroll.PageTop = 0;
			this.v_Scroll.ScreenHeight = 10;
			this.v_Scroll.ScrollBarAutoSize = true;
			this.v_Scroll.Size = new System.Drawing.Size(13, 404);
			this.v_Scroll.SmallChange = 1;
			this.v_Scroll.TabIndex = 3;
			this.v_Scroll.Value = 0;
			this.v_Scroll.Visible = false;
			this.v_Scroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.v_Scroll_Scroll);
			
			this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel.ContextMenu = this.menu;
			this.panel.Location = new System.Drawing.Point(1, 3);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(304, 400);
			this.panel.TabIndex = 2;

			this.menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mniSelectAll,
				this.mniClearAll});

			this.mniSelectAll.Index = 0;
			this.mniSelectAll.Text = "#Отметить все";
			this.mniSelectAll.Click += new System.EventHandler(this.mniSelectAll_Click);
			
			this.mniClearAll.Index = 1;
			this.mniClearAll.Text = "#Снять все";
			this.mniClearAll.Click += new System.EventHandler(this.mniClearAll_Click);
			
			this.BackColor = System.Drawing.Color.White;
			
			this.Controls.Add(this.v_Scroll);
			this.Controls.Add(this.panel);
			this.Name = "lanvariaTreeSimple";
			this.Size = new System.Drawing.Size(320, 406);
			this.SizeChanged += new System.EventHandler(this.lanvariaTreeSimple_SizeChanged);
			this.Resize += new System.EventHandler(this.lanvariaTree_Resize);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Each text is looked up under m_LangPref plus a key, and the Russian text given is passed
		/// as the default.
		/// </summary>
		private void SetLanguage()
		{
			mniSelectAll.Text = lanvaria.Objects.Lang.Get(m_LangPref + "menusetall", "Отметить все");
			mniClearAll.Text = lanvaria.Objects.Lang.Get(m_LangPref + "menuclearall", "Снять все");
		}

		public new bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			// Goes through the BackColor property, so a Redraw is queued. The disabled color is
			// taken from the current ColorGroup.
			set
			{
				if(value==true)
					BackColor = Color.White;
				else
					BackColor = galriTra.ClientColors.c_DisabledColor[(int)ColorGroup];
				base.Enabled = value;
			}
		}

		/// <summary>
		/// Reserves room on the right for the scroll bar and a 3-pixel margin top and bottom;
		/// internal_Redraw then resets the panel width depending on whether the scroll bar is
		/// visible.
		/// </summary>
		private void lanvariaTreeSimple_SizeChanged(object sender, EventArgs e)
		{
			panel.Bounds = new Rectangle(1, 3, this.ClientRectangle.Width - 16, ClientRectangle.Height - 6);
		}
	}
}

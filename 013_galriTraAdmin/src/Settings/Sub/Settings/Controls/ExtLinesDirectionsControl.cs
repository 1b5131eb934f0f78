/*
 * Lets an administrator choose either any available external line or an ordered, checked subset of
 * call routes and external lines. The Value setter stores a list of element GUIDs and calls
 * Refresh. Loading is put off until the control is both loaded and visible, tracked by m_IsFilled.
 * internal_Refresh fetches every line and route, caching them for ten seconds, and lists the saved
 * IDs first as checked items, followed by the remaining routes and lines unchecked. The Value
 * getter rebuilds the GUID list from the checked items in their current display order, and user
 * edits set Modified.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using lanvaria.Objects;

using galriTra.Controls;


namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	public class ExtLinesDirectionsControl : System.Windows.Forms.UserControl,ISettingItem
	{
		/// <summary>
		/// Base key for Lang lookups. SetLanguage appends the extension plus a dot when one is set,
		/// so extension "x" gives keys such as "cli.modules.admin.settings.extlinesdirs.x.header".
		/// The item subtexts always use the base key alone.
		/// </summary>
		private static string m_LangPref="cli.modules.admin.settings.extlinesdirs.";
		private string       m_LangPrefExtension="";
		/// <summary>
		/// Maps each GUID already placed in the list to its route or line object, so the three fill
		/// passes never add an element twice; it is cleared on every refresh.
		/// </summary>
		private Hashtable    m_ElementHash=new Hashtable();
		/// <summary>
		/// Ordered GUIDs of the selected elements. The Value setter replaces it with the caller's
		/// ArrayList, and the Value getter refills it in place.
		/// </summary>
		private ArrayList    m_ElementList=new ArrayList();

		private galriTra.Controls.lanvariaCheckBoxList listLines;
		private galriTra.Controls.lanvariaBevel Bevel;
		private galriTra.Controls.lanvariaRadioBox rAll;
		private galriTra.Controls.lanvariaRadioBox rSelected;
		private galriTra.Controls.lanvariaLabel lblHeader;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		// цветовая группа
		private EColorGroup m_ColorGroup;
		// коллекция тупо всех внешних линий
		private ExtLineItemCollection m_ExtlineColl;
		// коллекция тупо всех маршрутов
		private CCallRouteCollection  m_RouteColl;
		// тик последней загрузки линий и маршрутов
		private uint                  m_LastLoadTick;
		// грузили у сервера линии или нет
		private bool                  m_IsFilled=false;
		// окно полностью нарисовано и элементы управления созданы
		private bool                  m_IsLoaded=false;
		// св-во для модифицированности
		private bool                  m_Modified=false;
		public event System.Windows.Forms.MethodInvoker OnModified;

		/// <summary>
		/// Applies the colour group to the list and both radio boxes, then hooks the list's check
		/// and reorder events, each of which only marks the control modified.
		/// </summary>
		public ExtLinesDirectionsControl(EColorGroup cg)
		{
			InitializeComponent();

			// установим цвет
			m_ColorGroup              = cg;
			// The designer leaves UseColorGroup false, so it is switched on here after
			// InitializeComponent.
			listLines.UseColorGroup   = true;
			listLines.ColorGroup      = m_ColorGroup;
			rAll.UseColorGroup        = true;
			rAll.ColorGroup           = m_ColorGroup;
			rSelected.UseColorGroup   = true;
			rSelected.ColorGroup      = m_ColorGroup;

			listLines.ItemChecked     += new galriTra.Controls.DoOnItemChecked(this.listLines_ItemChecked);
			listLines.ItemDownClick   += new galriTra.Controls.DoOnItemDown(this.listLines_ItemDownClick);
			listLines.ItemUpClick     += new galriTra.Controls.DoOnItemUp(this.listLines_ItemUpClick);

		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.listLines = new galriTra.Controls.lanvariaCheckBoxList();
			this.Bevel = new galriTra.Controls.lanvariaBevel();
			this.rAll = new galriTra.Controls.lanvariaRadioBox();
			this.rSelected = new galriTra.Controls.lanvariaRadioBox();
			this.lblHeader = new galriTra.Controls.lanvariaLabel();
			this.SuspendLayout();
			// 
			// listLines
			// 
			this.listLines.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.listLines.BlockCheckBoxes = false;
			this.listLines.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(184)), ((System.Byte)(90)), ((System.Byte)(91)));
			this.listLines.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.listLines.ColorScrollArrow = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
			this.listLines.ColorScrollBar = System.Drawing.Color.FromArgb(((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
			this.listLines.ColorScrollEmpty = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
			this.listLines.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(220)), ((System.Byte)(221)));
			this.listLines.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.listLines.FirstVisible = 0;
			this.listLines.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.listLines.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
			this.listLines.Location = new System.Drawing.Point(298, 31);
			this.listLines.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(184)), ((System.Byte)(90)), ((System.Byte)(91)));
			this.listLines.Name = "listLines";
			this.listLines.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(184)), ((System.Byte)(90)), ((System.Byte)(91)));
			this.listLines.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(245)), ((System.Byte)(238)), ((System.Byte)(240)));
			this.listLines.ShowUpDown = true;
			this.listLines.Size = new System.Drawing.Size(327, 233);
			this.listLines.TabIndex = 5;
			this.listLines.UseColorGroup = false;
			// 
			// Bevel
			// 
			this.Bevel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.Bevel.BevelType = galriTra.Controls.EBevelType.Horizontal;
			this.Bevel.LineColor = System.Drawing.Color.Gray;
			this.Bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.Bevel.LineMargin = 0;
			this.Bevel.Location = new System.Drawing.Point(7, 0);
			this.Bevel.Name = "Bevel";
			this.Bevel.Size = new System.Drawing.Size(618, 4);
			this.Bevel.TabIndex = 7;
			this.Bevel.Text = "lanvariaBevel1";
			// 
			// rAll
			// 
			this.rAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.rAll.Checked = true;
			this.rAll.CheckState = System.Windows.Forms.CheckState.Checked;
			this.rAll.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.rAll.CyrcleColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.rAll.Diameter = 13;
			this.rAll.DisabledColor = System.Drawing.Color.LightGray;
			this.rAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.rAll.GrayText = "";
			this.rAll.Location = new System.Drawing.Point(277, 5);
			this.rAll.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.rAll.Name = "rAll";
			this.rAll.Size = new System.Drawing.Size(347, 24);
			this.rAll.TabIndex = 8;
			this.rAll.Text = "#Любые доступные внешние линии";
			this.rAll.UseColorGroup = false;
			this.rAll.CheckedChanged += new System.EventHandler(this.rAll_CheckedChanged);
			// 
			// rSelected
			// 
			this.rSelected.ColorGroup = galriTra.Controls.EColorGroup.Red;
			this.rSelected.CyrcleColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.rSelected.Diameter = 13;
			this.rSelected.DisabledColor = System.Drawing.Color.LightGray;
			this.rSelected.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.rSelected.GrayText = "";
			this.rSelected.Location = new System.Drawing.Point(277, 29);
			this.rSelected.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.rSelected.Name = "rSelected";
			this.rSelected.Size = new System.Drawing.Size(21, 24);
			this.rSelected.TabIndex = 8;
			this.rSelected.UseColorGroup = false;
			this.rSelected.CheckedChanged += new System.EventHandler(this.rSelected_CheckedChanged);
			// 
			// lblHeader
			// 
			this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblHeader.Location = new System.Drawing.Point(7, 8);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(273, 88);
			this.lblHeader.TabIndex = 6;
			this.lblHeader.Text = "#Использовать для набора экстренных номеров:";
			// 
			// ExtLinesDirectionsControl
			// 
			this.BackColor = System.Drawing.Color.Gainsboro;
			this.Controls.Add(this.rAll);
			this.Controls.Add(this.Bevel);
			this.Controls.Add(this.listLines);
			this.Controls.Add(this.lblHeader);
			this.Controls.Add(this.rSelected);
			this.Name = "ExtLinesDirectionsControl";
			this.Size = new System.Drawing.Size(632, 264);
			this.Load += new System.EventHandler(this.this_Load);
			this.VisibleChanged += new System.EventHandler(this.this_VisibleChanged);
			this.ResumeLayout(false);

		}
		#endregion

		//---------------------------------------------------------------------
		private void SetLanguage()
		{
			// установления языка в компонентах
			string LangPref=m_LangPref; if(this.m_LangPrefExtension!="") LangPref=LangPref+this.m_LangPrefExtension+".";
			// main
			this.lblHeader.Text=
				Lang.Get(LangPref+"header","Использовать для набора экстренных номеров");
			this.rAll.Text=
				Lang.Get(LangPref+"rall","Любые доступные внешние линии");
		}
		//---------------------------------------------------------------------
		public string LangPrefExtension
		{
			get
			{
				return this.m_LangPrefExtension;
			}
			set
			{
				this.m_LangPrefExtension=value;
				// Re-applies the texts immediately, so the new key prefix takes effect without a
				// reload.
				SetLanguage();
			}
		}
		//---------------------------------------------------------------------
		// вызывается если мы нуждаемся в обновлении
		private void this_Load(object sender, System.EventArgs e)
		{
			// Refresh needs m_IsLoaded before it will fill the list; a Value set earlier left
			// m_IsFilled false, so the fill happens here.
			m_IsLoaded=true;

			// обновление - только если мы нужны и если нас грузили раньше
			if(m_IsFilled==false) internal_Refresh();
		}
		//---------------------------------------------------------------------
		private void this_VisibleChanged(object sender, System.EventArgs e)
		{
			// обновление - только если мы нужны и если нас грузили раньше
			if(m_IsFilled==false && this.Visible) internal_Refresh();
		}
		//---------------------------------------------------------------------
		// вызывается если необходимо обновится (данные в контрол не закатятся)
		public new void Refresh()
		{
			// When not loaded or hidden, only m_IsFilled is cleared, and the Load or
			// VisibleChanged handler fills the list later.
			if(m_IsLoaded && this.Visible)
			{
				internal_Refresh();
			}else
			{
				m_IsFilled=false;
			}
		}

		// внутренний вариант обновления
		private void internal_Refresh()
		{
			// The returned id is passed to CursorClear in the finally block, so the wait cursor is
			// removed even when the fetch throws.
			System.Guid glsID=ClientStatic.CursorSet(Cursors.WaitCursor);
			// Set before the fetch, so it stays true even if the fetch fails.
			m_IsFilled=true;
			try
			{
				// запишем данные в контрол
				this.listLines.Items.Clear();
				this.m_ElementHash.Clear();

				// скачаем маршруты и линии
				uint DeltaTick=((uint)Environment.TickCount)-m_LastLoadTick;
				if(DeltaTick>10*1000)
				{
					m_ExtlineColl=ClientStatic.CP.Admin_LinesExt_GetAll();
					m_RouteColl  =ClientStatic.CP.Admin_CallRoutes_GetAll();
					m_LastLoadTick=(uint)Environment.TickCount;
				}

				// создаем индекс для маршрутов, теперь для быстрого поиска
				Hashtable RouteIndex=new Hashtable();
				for(int i=0;i<m_RouteColl.Count;i++)
				{
					RouteIndex[m_RouteColl[i].Id]=m_RouteColl[i];
				}

				// создаем индекс для внешних линий, теперь для быстрого поиска
				Hashtable ExtLineIndex=new Hashtable();
				for(int i=0;i<m_ExtlineColl.Count;i++)
				{
					ExtLineIndex[m_ExtlineColl[i].ID]=m_ExtlineColl[i];
				}

				// добавим сначала элементы из set-листа, выбранные
				int AddedCount=0;
				// First pass, in the saved order, adds checked items. GUIDs found in neither
				// collection add nothing.
				for(int i=0;i<m_ElementList.Count;i++)
				{
					// проверим, есть ли в списке маршрутов
					Guid ElementID=(Guid)m_ElementList[i];
					CCallRoute cr =(CCallRoute)RouteIndex [ElementID];
					CExtLine   cel=(CExtLine)  ExtLineIndex[ElementID];

					// добавление в ListBox
					if(m_ElementHash.Contains(ElementID)==false)
					{
						// 1) запись маршруты
						if(cr!=null)
						{
							// A GUID present in both indexes is treated as a route.
							m_ElementHash.Add(ElementID,cr);
							ItemInfo ii=this.GetItemInfoByRoute(true,cr);
							listLines.Items.Add(ii);
							AddedCount++;
						}else
						if(cel!=null)
						{
							// The line is recorded in the hash before the type filter, so a saved
							// service, virtual or loopback line is neither shown nor re-added
							// later, and it is not counted.
							m_ElementHash.Add(ElementID,cel);
							switch(cel.LineType)
							{
								case ELineType.Service:
								case ELineType.Virtual:
								case ELineType.Loopback:
									continue;
							}
							ItemInfo ii=this.GetItemInfoByExtLine(true,cel);
							listLines.Items.Add(ii);
							AddedCount++;
						}
					}
				}
				// если мы обнаружили, что в set-листе есть недобавленные элементы,
				// то есть они либо удалены, либо не используются, мы форсируем modified
				if(AddedCount<this.m_ElementList.Count)
				{
					// For example, three saved GUIDs with one of them deleted give AddedCount 2,
					// so Modified is forced and the pruned list can be saved. Duplicate and
					// filtered IDs have the same effect.
					m_Modified=true;
				}

				// добавим те маршруты, которые остались
				for(int i=0;i<m_RouteColl.Count;i++)
				{
					CCallRoute cr=m_RouteColl[i];
					if(m_ElementHash.Contains(cr.Id)==false)
					{
						m_ElementHash.Add(cr.Id,cr);
						ItemInfo ii=this.GetItemInfoByRoute(false,cr);
						listLines.Items.Add(ii);
					}
				}
				// добавим тe линии, которые остались
				for(int i=0;i<m_ExtlineColl.Count;i++)
				{
					CExtLine cel=m_ExtlineColl[i];
					// Service, virtual and loopback lines are never offered.
					switch(cel.LineType)
					{
						case ELineType.Service:
						case ELineType.Virtual:
						case ELineType.Loopback:
							continue;
					}
					if(m_ElementHash.Contains(cel.ID)==false)
					{
						m_ElementHash.Add(cel.ID,cel);
						ItemInfo ii=this.GetItemInfoByExtLine(false,cel);
						listLines.Items.Add(ii);
					}
				}
				// обновляем список
				listLines.Redraw();
			}finally
			{
				ClientStatic.CursorClear(glsID);
			}
		}

		// преобразование маршрута в item
		private ItemInfo GetItemInfoByRoute(bool check,CCallRoute cr)
		{
			// The subtext is the on/off word, the line count, and the call command when it is
			// non-empty. For example, an enabled route with two lines and command 9 gives "Вкл.,
			// <two lines>, 9" with the default texts.
			ItemInfo ii=new ItemInfo();
			ii.Checked=check;
			ii.ID=cr.Id;
			ii.Selected=false;
			ii.Gray=false;
			ii.Text=cr.Name;
			ii.SubText="";
			// вкл/выкл
			string TextEnabled =Lang.Get(m_LangPref+"enabledshortcut","Вкл.");
			string TextDisabled=Lang.Get(m_LangPref+"disabledshortcut","Выкл.");
			ii.SubText+=(cr.Enabled)?TextEnabled:TextDisabled;
			// кол-во линий в маршруте
			ii.SubText+=", "+TextRuler.GetLangNumber(cr.Lines.Count,false,ENumberText.Lines);
			// внутр. номер
			if(cr.CallCommand!=string.Empty)
				ii.SubText+=", "+cr.CallCommand;
			return ii;
		}

		// преобразование внешней линии в линию
		private ItemInfo GetItemInfoByExtLine(bool check,CExtLine el)
		{
			// Text is the system number followed by « code » when a code exists. The subtext is
			// the type name, caption, stream or server name, external number and on/off word.
			ItemInfo ii=new ItemInfo();
			ii.Checked=check;
			ii.ID=el.ID;
			ii.Selected=false;
			ii.Gray=false;

			// Строка отображ-я
			string Text=el.SystemNumStr;
			if(el.LineCode!="")
				Text+=": «"+el.LineCode+"»";
			ii.Text=Text;

			// строка доп. информации
			string Text2=TextFunctions.GetLineTypeNameLower(el.LineType);
			if(el.Caption!="")
				Text2+=", "+el.Caption;
			// The parent stream name is used in preference to the server name, and only one of the
			// two appears.
			if(el.ParentStream.Name.Length>0)
				Text2+=", "+el.ParentStream.Name;
			else
				if(el.ServerName!="")
				Text2+=", "+el.ServerName;
			if(el.ExtNumber!="")
				Text2+=", "+el.ExtNumber;

			// вкл/выкл
			string TextEnabled =Lang.Get(m_LangPref+"enabledshortcut","Вкл.");
			string TextDisabled=Lang.Get(m_LangPref+"disabledshortcut","Выкл.");
			Text2+=", "+((el.Enabled)?TextEnabled:TextDisabled);

			ii.SubText=Text2;
			return ii;
		}

		//---------------------------------------------------------------------
		public bool Modified
		{
			set
			{
				this.m_Modified=value;
			}
			get
			{
				return this.m_Modified;
			}
		}
		//---------------------------------------------------------------------
		public bool UseAllChecked
		{
			get { return rAll.Checked; }
			set 
			{
				// Suppresses the Modified flag that the CheckedChanged handlers would set during
				// this programmatic change; the list stays editable only when rSelected is
				// checked.
				m_RadioAutoChange=true;
				if(value)
					this.rAll.Checked=true;
				else
					this.rSelected.Checked=true;

				this.listLines.Enabled=this.rSelected.Checked; 
				m_RadioAutoChange=false;
			}
		}
		//---------------------------------------------------------------------
		#region ISettingItem Members

		public Color ColorLabelText
		{
			set 
			{
				this.lblHeader.ForeColor=value;
			}
		}

		public Color ColorElementDisabledBack
		{
			set 
			{
				this.listLines.DisabledBackColor=value;
			}
		}

		public Control MainControl
		{
			get 
			{
				return this.listLines;
			}
		}

		public object Value
		{
			get
			{
				// Rebuilt from the checked items in display order, so reordering the list changes
				// the result; the returned ArrayList is the control's own instance and is refilled
				// on the next get.
				m_ElementList.Clear();
				for(int i=0;i<listLines.Items.Count;i++)
				{
					ItemInfo ii=listLines.Items[i];
					if(ii.Checked)
					{
						Guid id=ii.ID;
						m_ElementList.Add(id);
					}
				}
				return m_ElementList;
			}
			set
			{
				// The value must be an ArrayList or the cast throws. Modified is reset before
				// Refresh, because the first fill pass may set it again.
				m_ElementList=(ArrayList)value;
				m_Modified=false;
				this.Refresh();
			}
		}

		public Color ColorBack
		{
			set
			{
				this.BackColor=value;
				this.rAll.BackColor=value;
				this.rSelected.BackColor=value;
			}
		}

		private bool m_RadioAutoChange=false;

		/// <summary>
		/// Always reports true, and the setter ignores its value.
		/// </summary>
		public bool Checked
		{
			get
			{
				return true;
			}
			set
			{
			}
		}


		/// <summary>
		/// These colour setters do nothing for this control.
		/// </summary>
		public Color ColorElementBorder
		{
			set
			{
			}
		}

		public Color ColorElementText
		{
			set
			{
			}
		}

		public Color ColorElementBack
		{
			set
			{
			}
		}

		#endregion

		/// <summary>
		/// Checking an item or moving it up or down marks the control modified; the Value getter
		/// reads the checks and order.
		/// </summary>
		private void listLines_ItemChecked(ItemInfo item, bool Value)
		{
			m_Modified=true;
		}

		private void listLines_ItemDownClick(ItemInfo item)
		{
			m_Modified=true;
		}

		private void listLines_ItemUpClick(ItemInfo item)
		{
			m_Modified=true;
		}

		/// <summary>
		/// The two radio boxes are kept exclusive by hand: each handler clears the other when it
		/// becomes checked.
		/// </summary>
		private void rAll_CheckedChanged(object sender, System.EventArgs e)
		{
			if(rAll.Checked)
				this.rSelected.Checked=false;
			if(m_RadioAutoChange==false)
				m_Modified=true;
		}

		private void rSelected_CheckedChanged(object sender, System.EventArgs e)
		{
			if(rSelected.Checked)
				this.rAll.Checked=false;
			// The list is editable only while rSelected is checked.
			this.listLines.Enabled=this.rSelected.Checked;
			if(m_RadioAutoChange==false)
				m_Modified=true;
		}
	}
}

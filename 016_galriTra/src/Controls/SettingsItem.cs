using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;

namespace galriTra.Controls
{
	#region SettingsItem
	[Serializable()]
	public class SettingsItem
	{
		#region Private
		protected String m_Caption;
		protected ESettingType m_Type;
		protected ISettingItem m_Ctrl;
		protected ArrayList m_PrivateParams;
		protected Object m_Tag;
		event EventHandler OnModifiedEvent;
		protected Boolean m_TagModified;
		protected SettingsList m_ParentSettingsList;
		protected SettingsFolder m_ParentFolder;
		#endregion

		#region Public
		public String Caption
		{
			get { return m_Caption; }
			set { m_Caption=value; }
		}
		public ESettingType Type
		{
			get { return m_Type; }
			set { m_Type=value; }
		}
		public ISettingItem Ctrl
		{
			get { return m_Ctrl; }
			set { m_Ctrl=value; }
		}
		public ArrayList PrivateParams
		{
			get { return m_PrivateParams; }
			set { m_PrivateParams=value; }
		}
		public Object Tag
		{
			get { return m_Tag; }
			set { m_Tag=value; }
		}
		public event EventHandler OnModified
		{
			// Handlers are stored in a private delegate field. m_Ctrl_OnModified forwards the
			// editor's change notice to them, with this item as the sender and null arguments.
			add { OnModifiedEvent=(EventHandler)Delegate.Combine(OnModifiedEvent, value); }
			remove { OnModifiedEvent=(EventHandler)Delegate.Remove(OnModifiedEvent, value); }
		}
		public Boolean TagModified
		{
			get { return m_TagModified; }
			set { m_TagModified=value; }
		}
		#endregion

		#region Set Parent
		public void SetParentFolder(SettingsFolder folder)
		{
			m_ParentFolder=folder;
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Every constructor and Init method goes through InitItem, so the editor is rebuilt and
		/// recolored in one place. The parameterless constructor builds no editor until an Init
		/// method is called.
		/// </summary>
		public SettingsItem(SettingsList parent, ESettingType type, String caption1, String caption2, String caption3, Boolean usecheck, Boolean ischecked, Object val, Boolean locateunderlabel, Int32 offset, Int32 width, ArrayList items, Boolean canedit)
		{
			InitItem(parent, type, caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, items, canedit);
		}

		public SettingsItem(SettingsList parent, ESettingType type, String caption1, String caption2, String caption3, Boolean usecheck, Boolean ischecked, Object val, Boolean locateunderlabel, Int32 offset, Int32 width)
		{
			InitItem(parent, type, caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, null, false);
		}

		public SettingsItem(SettingsList parent, ESettingType type, String caption1, String caption2, String caption3, Object val, Boolean locateunderlabel, Int32 offset, Int32 width)
		{
			InitItem(parent, type, caption1, caption2, caption3, false, false, val, locateunderlabel, offset, width, null, false);
		}

		public SettingsItem(SettingsList parent, ESettingType type, String caption1, String caption2, Object val, Int32 offset, Int32 width)
		{
			InitItem(parent, type, caption1, caption2, "", false, false, val, false, offset, width, null, false);
		}

		public SettingsItem(SettingsList parent, ESettingType type, String caption1, Object val, Int32 offset, Int32 width)
		{
			InitItem(parent, type, caption1, "", "", false, false, val, false, offset, width, null, false);
		}

		public SettingsItem(SettingsList parent, ESettingType type, String caption1, Int32 offset, Int32 width)
		{
			InitItem(parent, type, caption1, "", "", false, false, "", false, offset, width, null, false);
		}

		public SettingsItem(SettingsList parent, ESettingType type, String caption1, String caption2, String caption3, Boolean ischecked, Int32 offset)
		{
			// This overload always turns usecheck on and passes width -1, the same values
			// InitCheck uses.
			InitItem(parent, type, caption1, caption2, caption3, true, ischecked, "", false, offset, -1, null, false);
		}

		public SettingsItem()
		{
		}

		#region Init Items
		public void InitLabel(SettingsList parent, String caption, Int32 offset, Int32 width)
		{
			InitItem(parent, ESettingType.Label, caption, "", "", false, false, null, false, offset, width, null, false);
		}

		public void InitHyperLink(SettingsList parent, String caption, Int32 offset, Int32 width, Object oId, Boolean bDrawMDash)
		{
			// For hyperlinks the usecheck slot carries the mdash flag, and the value slot carries
			// the link id.
			InitItem(parent, ESettingType.HyperLink, caption, "", "", bDrawMDash, false, oId, false, offset, width, null, false);
		}

		public void InitCombo(SettingsList parent, String caption1, String caption2, String caption3, Boolean usecheck, Boolean ischecked, Object val, Boolean locateunderlabel, Int32 offset, Int32 width, ArrayList items, Boolean canedit)
		{
			InitItem(parent, ESettingType.ComboBox, caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, items, canedit);
		}

		public void InitScriptsCombo(SettingsList parent, String caption1, String caption2, String caption3, Boolean usecheck, Boolean ischecked, Object val, Boolean locateunderlabel, Int32 offset, Int32 width, lanvaria.Service.ScriptLogicSpace.EScriptType scripttype, Boolean canedit)
		{
			ArrayList items=new ArrayList();
			items.Add(scripttype);
			InitItem(parent, ESettingType.ScriptCombo, caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, items, canedit);
		}

		public void InitFileFolder(SettingsList parent, String caption1, String caption2, String caption3, Boolean usecheck, Boolean ischecked, Object val, Boolean locateunderlabel, Int32 offset, Int32 width, Boolean canedit, Boolean choosefolder, Boolean onserver, Boolean userelative, String filefilter, Int32 boxheight)
		{
			// FileFolderSetting receives these as a positional list. The order choosefolder,
			// onserver, userelative, filefilter, boxheight must match what it reads.
			ArrayList items=new ArrayList();
			items.Add(choosefolder);
			items.Add(onserver);
			items.Add(userelative);
			items.Add(filefilter);
			items.Add(boxheight);

			InitItem(parent, ESettingType.FileFolder, caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, items, canedit);
		}

		public void InitIvrFileFolder(SettingsList parent, String caption1, String caption2, String caption3, Boolean usecheck, Boolean ischecked, Object val, Boolean locateunderlabel, Int32 offset, Int32 width, Boolean canedit, Boolean choosefolder, Boolean onserver, Boolean userelative, String filefilter, Int32 boxheight, Guid projectid)
		{
			// This is the same list as InitFileFolder with the project id appended sixth, so the
			// first five positions must stay in step with it.
			ArrayList items=new ArrayList();
			items.Add(choosefolder);
			items.Add(onserver);
			items.Add(userelative);
			items.Add(filefilter);
			items.Add(boxheight);
			items.Add(projectid);

			InitItem(parent, ESettingType.IvrFileFolder, caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, items, canedit);
		}

		public void InitText(SettingsList parent, String caption1, String caption2, String caption3, Boolean usecheck, Boolean ischecked, Object val, Boolean locateunderlabel, Int32 offset, Int32 width)
		{
			InitItem(parent, ESettingType.TextBox, caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, null, false);
		}

		public void InitTextPass(SettingsList parent, String caption1, String caption2, String caption3, Boolean usecheck, Boolean ischecked, Object val, Boolean locateunderlabel, Int32 offset, Int32 width)
		{
			InitItem(parent, ESettingType.TextBoxPass, caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, null, false);
		}

		public void InitCheck(SettingsList parent, String caption1, String caption2, String caption3, Boolean ischecked, Boolean locateunderlabel, Int32 offset)
		{
			InitItem(parent, ESettingType.CheckBox, caption1, caption2, caption3, true, ischecked, "", locateunderlabel, offset, -1, null, false);
		}

		public void InitSpin(SettingsList parent, String caption1, String caption2, String caption3, Boolean usecheck, Boolean ischecked, Int32 val,  Int32 minvalue, Int32 maxvalue, Boolean locateunderlabel, Int32 offset, Int32 width, Boolean canedit, Boolean usespin, Boolean useslider)
		{
			// The slots are read by InitItem by position: 0 min, 1 max, 2 usespin, 3 useslider, 4
			// increment, 5 isfloat. This overload fixes the increment at 1 and isfloat at false.
			ArrayList items=new ArrayList();
			items.Add(minvalue);
			items.Add(maxvalue);
			items.Add(usespin);
			items.Add(useslider);
			items.Add(1);
			items.Add(false);

			InitItem(parent, ESettingType.SpinEdit, caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, items, canedit);
		}

		public void InitSpin(SettingsList parent, String caption1, String caption2, String caption3, Boolean usecheck, Boolean ischecked, Double val, Int32 minvalue, Int32 maxvalue, Int32 increment, Boolean isfloat, Boolean locateunderlabel, Int32 offset, Int32 width, Boolean canedit, Boolean usespin, Boolean useslider)
		{
			ArrayList items=new ArrayList();
			items.Add(minvalue);
			items.Add(maxvalue);
			items.Add(usespin);
			items.Add(useslider);
			items.Add(increment);
			items.Add(isfloat);

			InitItem(parent, ESettingType.SpinEdit, caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, items, canedit);
		}

		public void InitDateTime(SettingsList parent, String caption1, String caption2, String caption3, Boolean usecheck, Boolean ischecked, DateTime[] val, Boolean locateunderlabel, Int32 offset, Int32 width, ECalendarViewType viewmode)
		{
			ArrayList items=new ArrayList();
			items.Add(viewmode);

			InitItem(parent, ESettingType.DateTime, caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, items, false);
		}

		public void InitArbitrary(SettingsList parent ,ISettingItem control)
		{
			ArrayList items=new ArrayList();
			items.Add(control);

			// An arbitrary item carries the caller's control in items[0], and no editor is built
			// here. Captions, offset and width are unused.
			InitItem(parent, ESettingType.Arbitrary, "", "", "", false, false, null, false, 0, 0, items, false);
		}

		public void InitLine(SettingsList parent)
		{
			InitItem(parent, ESettingType.Line, "", "", "", false, false, null, false, 0, 0, null, false);
		}
		#endregion

		#region InitItem
		private void InitItem(SettingsList parent, ESettingType type, String caption1, String caption2, String caption3, Boolean usecheck, Boolean ischecked, Object val, Boolean locateunderlabel, Int32 offset, Int32 width, ArrayList items, Boolean canedit)
		{
			m_Caption=caption1;
			m_Type=type;
			#region Init item
			// A wrong type in a positional slot, or a missing slot, throws a cast or index error
			// here. The error is logged and swallowed, so m_Ctrl stays null, or keeps an earlier
			// editor when an Init method is called again.
			try
			{
				switch (type)
				{
					case ESettingType.Arbitrary:
						// When the supplied object is not an ISettingItem, the as cast leaves
						// m_Ctrl null, so no colors or change handler are attached below.
						m_Ctrl=items[0] as ISettingItem;
						System.Windows.Forms.Control ctrl=m_Ctrl as System.Windows.Forms.Control;
						if(ctrl!=null)
						{
							// A control that changes size forces the folder to rebuild its items
							// and the list to reposition them. This only happens once the item has
							// a parent folder.
							ctrl.SizeChanged+=new EventHandler(ctrlArbitrary_SizeChanged);
						}
						break;
					case ESettingType.Label:
						m_Ctrl=new LabelSetting(caption1, offset, width);
						break;
					case ESettingType.HyperLink:
						m_Ctrl=new HyperLinkSetting(caption1, offset, width, val, usecheck);
						break;
					case ESettingType.DateTime:
						m_Ctrl=new DateTimeSetting(caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, (ECalendarViewType)items[0]);
						break;
					case ESettingType.ComboBox:
						m_Ctrl=new ComboSetting(caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, items, canedit);
						break;
					case ESettingType.ScriptCombo:
						m_Ctrl=new ScriptComboSetting(caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, (lanvaria.Service.ScriptLogicSpace.EScriptType)items[0], canedit);
						break;
					case ESettingType.FileFolder:
						m_Ctrl=new FileFolderSetting(caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, canedit, items);
						break;
					case ESettingType.IvrFileFolder:
						m_Ctrl=new IvrFileFolderSetting(caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, canedit, items);
						break;
					case ESettingType.CheckBox:
						m_Ctrl=new CheckSetting(caption1, caption2, caption3, ischecked, locateunderlabel, offset);
						break;
					case ESettingType.TextBox:
						m_Ctrl=new TextSetting(caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width);
						break;
					case ESettingType.TextBoxPass:
						m_Ctrl=new TextPassSetting(caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width);
						break;
					case ESettingType.SpinEdit:
						// Increment and isfloat use Convert, while min, max and the flags are
						// unboxed directly. Those four slots must hold exactly Int32 and Boolean.
						m_Ctrl=new SpinSetting(caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, (Int32)items[0], (Int32)items[1], canedit, Convert.ToInt32(items[4]), Convert.ToBoolean(items[5]), (Boolean)items[2], (Boolean)items[3]);
						break;
					case ESettingType.Line:
						m_Ctrl=new LineSetting();
						break;
				}
			}
			catch (Exception e)
			{
				galriTra.ClientStatic.Log(e);
			}
			#endregion
			#region Set colors
			// Colors come from the parent list, so parent must not be null when an editor was
			// built. Labels are always gray, and check boxes also gray their element text.
			if (m_Ctrl!=null)
			{
				m_Ctrl.ColorBack=parent.ColorBack;
				m_Ctrl.ColorElementBorder=parent.ColorElementBorder;
				m_Ctrl.ColorLabelText=Color.Gray;
				m_Ctrl.ColorElementText=parent.ColorElementText;
				m_Ctrl.ColorElementDisabledBack=parent.ColorElementDisabledBack;
				if (type==ESettingType.CheckBox) m_Ctrl.ColorElementText=Color.Gray;
				m_Ctrl.OnModified+=new System.Windows.Forms.MethodInvoker(m_Ctrl_OnModified);
			}
			#endregion
			// The parent is stored after the editor is built, so a size change raised during
			// construction does not relayout.
			m_ParentSettingsList=parent;
		}
		#endregion

		private void ctrlArbitrary_SizeChanged(object sender, EventArgs e)
		{
			if(m_ParentSettingsList!=null && m_ParentFolder!=null)
			{
				m_ParentFolder.SetRefreshItems();
				m_ParentSettingsList.UpdatePositions();
			}
		}
		#endregion

		#region OnModified
		void m_Ctrl_OnModified()
		{
			if (OnModifiedEvent!=null) OnModifiedEvent(this, null);
		}
		#endregion
	}
	#endregion

	#region SettingsItemCollection
	[Serializable]
	public class SettingsItemCollection : IList
	{
		#region Private
		private ArrayList list;
		private SettingsFolder parentfolder;
		#endregion

		#region Constructor
		public SettingsItemCollection(SettingsFolder parent)
		{
			this.parentfolder=parent;
			this.list=new ArrayList(100);
		}
		#endregion

		#region Utility
		/// <summary>
		/// The item's control is hidden and detached from its parent, so it vanishes from the
		/// panel. The control is not disposed.
		/// </summary>
		private void RemoveControl(SettingsItem si)
		{
			if (si.Ctrl is System.Windows.Forms.Control)
			{
				System.Windows.Forms.Control ctrl=si.Ctrl as System.Windows.Forms.Control;
				ctrl.Hide();
				ctrl.Parent=null;
			}
		}
		#endregion

		#region Add
		public Int32 Add(SettingsItem value)
		{
			if (value==null) throw new ArgumentNullException();
			Int32 i=this.list.Add(value);
			value.SetParentFolder(parentfolder);
			// Each change marks the folder's items as changed, so the folder can refresh its
			// layout. A null folder is allowed and simply skips this.
			if (parentfolder!=null) parentfolder.SetItemsChanged();
			return i;
		}
		#endregion

		#region Insert
		public void Insert(Int32 index, SettingsItem value)
		{
			if (value==null) throw new ArgumentNullException();
			this.list.Insert(index, value);
			value.SetParentFolder(parentfolder);
			if (parentfolder!=null) parentfolder.SetItemsChanged();
		}
		#endregion

		#region Remove
		public void Remove(SettingsItem value)
		{
			if (value==null) throw new ArgumentNullException();
			RemoveControl(value);
			this.list.Remove(value);
			if (parentfolder!=null) parentfolder.SetItemsChanged();;
		}

		public void RemoveAt(Int32 index)
		{
			// A bad index throws before anything is changed.
			SettingsItem item=list[index] as SettingsItem;
			this.RemoveControl(item);
			this.list.RemoveAt(index);
			if (parentfolder!=null) parentfolder.SetItemsChanged();
		}
		#endregion

		#region Contains
		public Boolean Contains(SettingsItem value)
		{
			if (value==null) return false;
			return this.list.Contains(value);
		}
		#endregion

		#region GetByName
		public SettingsItem GetByName(String Name)
		{
			for(Int32 i=0;i<list.Count;i++)
			{
				SettingsItem item=(SettingsItem)list[i];
				// Captions are compared with ordinal string equality. The first match wins when
				// captions repeat, and null is returned when none match.
				if (item.Caption==Name) return item;
			}
			return null;
		}
		#endregion

		#region Clear
		public void Clear()
		{
			for (Int32 i=0;i<list.Count;i++)
			{
				SettingsItem item=this.list[i] as SettingsItem;
				RemoveControl(item);
			}
			this.list.Clear();
			if (parentfolder!=null) parentfolder.SetItemsChanged();
		}
		#endregion

		#region IndexOf
		public Int32 IndexOf(SettingsItem value)
		{
			if (value==null) return -1;
			return this.list.IndexOf(value);
		}
		#endregion

		#region IIndexed
		public SettingsItem this[Int32 index] 
		{
			get 
			{
				return (SettingsItem)this.list[index];
			}
			set 
			{
				if (value==null) throw new ArgumentNullException();
				// Replacing an item through the indexer does not detach the old control, set the
				// parent folder, or notify the folder.
				this.list[index]=value;
			}
		}
		#endregion

		#region ICollection
		public Boolean IsSynchronized
		{
			get {return this.list.IsSynchronized;}
		}

		public Int32 Count
		{
			get {return this.list.Count;}
		}

		public void CopyTo(Array array, Int32 index)
		{
			this.list.CopyTo(array, index);
		}

		public Object SyncRoot
		{
			get {return this.list.SyncRoot;}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return this.list.GetEnumerator();
		}
		#endregion

		#region IList
		public bool IsReadOnly
		{
			get {return false;}
		}

		Object IList.this[Int32 index] 
		{
			get 
			{
				return this[index];
			}
			set 
			{
				if (value==null) throw new ArgumentNullException();
				if (!(value is SettingsItem)) throw new ArgumentException();
				this[index]=(SettingsItem)value;
			}
		}

		void IList.Insert(Int32 index, Object value)
		{
			if (value==null) throw new ArgumentNullException();
			if (!(value is SettingsItem)) throw new ArgumentException();
			this.Insert(index, (SettingsItem)value);
		}

		void IList.Remove(Object value)
		{
			if (value==null) throw new ArgumentNullException();
			if (!(value is SettingsItem)) throw new ArgumentException();
			this.Remove((SettingsItem)value);
		}

		Boolean IList.Contains(Object value)
		{
			if (value==null) return false;
			// Lookups accept null as absent but reject objects of other types with
			// ArgumentException, unlike ArrayList itself.
			if (!(value is SettingsItem)) throw new ArgumentException();
			return this.Contains((SettingsItem)value);
		}

		Int32 IList.IndexOf(Object value)
		{
			if (value==null) return -1;
			if (!(value is SettingsItem)) throw new ArgumentException();
			return this.IndexOf((SettingsItem)value);
		}
		
		Int32 IList.Add(Object value)
		{
			// A null value fails the type test, so IList.Add throws ArgumentException instead of
			// ArgumentNullException.
			if (!(value is SettingsItem)) throw new ArgumentException();
			return this.Add((SettingsItem)value);
		}

		public bool IsFixedSize
		{
			get {return false;}
		}
		#endregion
	}
	#endregion
}

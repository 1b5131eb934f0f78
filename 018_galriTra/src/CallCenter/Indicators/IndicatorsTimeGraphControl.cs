/*
 * Shows a stack of time graphs, one item control per visible graph of a bound virtual graph
 * collection, with an interval picker and a check-list filter above them. FillData binds the
 * collection, hooks its value-change callback, restores remembered check states, fills the filter,
 * then builds the item controls at once or defers this until the control becomes visible.
 * ShowGraphs resizes the item list to the visible count, stacks the items vertically and resizes
 * this control and its parent folder, while display settings such as MaxValue are pushed to every
 * item each time they change. A static list of live controls, joined in the constructor and left
 * in Dispose, lets GetByVGI find the control bound to a given collection. GraphsCollection is a
 * typed list of the item controls whose Remove and Clear also dispose them.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Indicators
{
	public class IndicatorsTimeGraphControl : UserControl, ISettingItem
	{
		/// <summary>
		/// Prefix prepended to every localisation key looked up by this control.
		/// </summary>
		private string m_LangPref = "cli.modules.cc.indicators.";
		public IndicatorsTimeGraphControl()
		{
			InitializeComponent();
			SetLanguage();

			// Each interval entry pairs a boxed int, which Interval, GetInterval and
			// VGI_GraphValueChanged cast back with (int), with the caption the combo shows.
			string itemText = "";
			itemText = Lang.Get(m_LangPref + "intervals.1min", "1 минута");
			listInterval.Properties.Items.Add(new ItemInfo(1, itemText));
			itemText = Lang.Get(m_LangPref + "intervals.5min", "5 минут");
			listInterval.Properties.Items.Add(new ItemInfo(5, itemText));
			itemText = Lang.Get(m_LangPref + "intervals.10min", "10 минут");
			listInterval.Properties.Items.Add(new ItemInfo(10, itemText));
			itemText = Lang.Get(m_LangPref + "intervals.20min", "20 минут");
			listInterval.Properties.Items.Add(new ItemInfo(20, itemText));
			itemText = Lang.Get(m_LangPref + "intervals.30min", "30 минут");
			listInterval.Properties.Items.Add(new ItemInfo(30, itemText));
			itemText = Lang.Get(m_LangPref + "intervals.60min", "60 минут");
			listInterval.Properties.Items.Add(new ItemInfo(60, itemText));
			// Registers this control in the static list scanned by GetByVGI.
			m_TimeGraphControls.Add(this);

			// Kept in a field so every FillData call hands the same delegate instance to
			// HandleEvent.
			ppp = new GraphValueChangedDelegate(VGI_GraphValueChanged);

			listInterval.UseColorGroup = true;
			listInterval.ColorGroup = m_ColorGroup;
			cbxFilter.ColorGroup = m_ColorGroup;
		}

		protected override void Dispose(bool disposing)
		{
			// Runs whether or not disposing is true, so a disposed control is never returned by
			// GetByVGI.
			m_TimeGraphControls.Remove(this);
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private System.ComponentModel.Container components;
		private lanvariaLabel lblInterval;
		private lanvariaComboBox2 listInterval;
		private lanvariaLabel lblType;
		private lanvariaComboCheckSet cbxFilter;
		private EColorGroup m_ColorGroup = EColorGroup.Default;
		private void InitializeComponent()
		{
			this.lblType = new galriTra.Controls.lanvariaLabel();
			this.lblInterval = new galriTra.Controls.lanvariaLabel();
			this.listInterval = new galriTra.Controls.lanvariaComboBox2();
			this.cbxFilter = new galriTra.Controls.lanvariaComboCheckSet();
			((System.ComponentModel.ISupportInitialize)(this.listInterval.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxFilter.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// lblType
			// 
			this.lblType.AutoSize = true;
			this.lblType.Location = new System.Drawing.Point(8, 4);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(54, 18);
			this.lblType.TabIndex = 0;
			this.lblType.Text = "#Задачи:";
			// 
			// lblInterval
			// 
			this.lblInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblInterval.Location = new System.Drawing.Point(464, 4);
			this.lblInterval.Name = "lblInterval";
			this.lblInterval.Size = new System.Drawing.Size(72, 16);
			this.lblInterval.TabIndex = 1;
			this.lblInterval.Text = "#Интервал:";
			// 
			// listInterval
			// 
			this.listInterval.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.listInterval.EditValue = "";
			this.listInterval.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(241)))), ((int)(((byte)(241)))), ((int)(((byte)(230)))));
			this.listInterval.Location = new System.Drawing.Point(528, 0);
			this.listInterval.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.listInterval.Name = "listInterval";
			this.listInterval.Properties.AllowFocused = false;
			this.listInterval.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.listInterval.Properties.Appearance.Options.UseBorderColor = true;
			this.listInterval.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(220)))), ((int)(((byte)(221)))));
			this.listInterval.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.listInterval.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.listInterval.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.listInterval.Properties.AutoHeight = false;
			this.listInterval.Properties.DropDownRows = 20;
			this.listInterval.Properties.ShowPopupShadow = false;
			this.listInterval.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.listInterval.Size = new System.Drawing.Size(120, 19);
			this.listInterval.TabIndex = 8;
			this.listInterval.SelectedValueChanged += new System.EventHandler(this.listInterval_SelectedValueChanged);
			// 
			// cbxFilter
			// 
			this.cbxFilter.AutoWidth = false;
			this.cbxFilter.ColorGroup = galriTra.Controls.EColorGroup.Default;
			this.cbxFilter.EditValue = "";
			this.cbxFilter.Location = new System.Drawing.Point(144, 0);
			this.cbxFilter.Name = "cbxFilter";
			this.cbxFilter.PopupWindowHeight = 150;
			this.cbxFilter.Properties.AllowFocused = false;
			this.cbxFilter.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.cbxFilter.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxFilter.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
			this.cbxFilter.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.cbxFilter.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxFilter.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxFilter.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.cbxFilter.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxFilter.Properties.AutoHeight = false;
			this.cbxFilter.Properties.PopupFormWidth = 200;
			this.cbxFilter.Properties.PopupSizeable = false;
			this.cbxFilter.Properties.ShowPopupCloseButton = false;
			this.cbxFilter.Properties.ShowPopupShadow = false;
			this.cbxFilter.ShouldUpdateText = true;
			this.cbxFilter.Size = new System.Drawing.Size(184, 19);
			this.cbxFilter.TabIndex = 11;
			this.cbxFilter.OnCloseUp += new galriTra.Controls.ClosedEventHandler(this.cbxFilter_OnCloseUp);
			this.cbxFilter.OnNodeChecked += new galriTra.Controls.DoOnNodeCheckedTreeSimple(this.cbxFilter_OnNodeChecked);
			// 
			// IndicatorsTimeGraphControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.cbxFilter);
			this.Controls.Add(this.listInterval);
			this.Controls.Add(this.lblInterval);
			this.Controls.Add(this.lblType);
			this.Name = "IndicatorsTimeGraphControl";
			this.Size = new System.Drawing.Size(648, 120);
			this.VisibleChanged += new System.EventHandler(this.IndicatorsTimeGraphControl_VisibleChanged);
			((System.ComponentModel.ISupportInitialize)(this.listInterval.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxFilter.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		void SetLanguage()
		{
			lblType.Text = Lang.Get(m_LangPref + "label.tasks", "Задачи:");
			lblInterval.Text = Lang.Get(m_LangPref + "label.interval", "Интервал:");
		}

		public event MethodInvoker OnModified;

		#region ISettingItem Members

		/// <summary>
		/// Value always reads 0 and ignores writes, MainControl is null, and among the colour
		/// setters only ColorBack has an effect.
		/// </summary>
		public object Value
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		public Control MainControl
		{
			get
			{
				return null;
			}
		}

		public Color ColorLabelText
		{
			set
			{
			}
		}

		public Color ColorElementDisabledBack
		{
			set
			{
			}
		}


		public Color ColorBack
		{
			set
			{
				this.BackColor = value;
			}
		}


		bool i_Checked = false;
		public bool Checked
		{
			get
			{
				return i_Checked;
			}
			set
			{
				i_Checked = value;
			}
		}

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

		private SettingsFolder m_ParentFolder;
		/// <summary>
		/// Must be set before ShowGraphs runs, because ShowGraphs calls UpdateSize on it.
		/// </summary>
		public SettingsFolder ParentFolder
		{
			get
			{ 
				return m_ParentFolder;
			}
			set
			{ 
				m_ParentFolder = value;
			}
		}

		SettingsList m_ParentList;
		public SettingsList ParentList
		{
			get
			{
				return m_ParentList;
			}
			set
			{
				m_ParentList = value;
			}
		}

		#endregion

		/// <summary>
		/// Each display setter below stores its value and then pushes all settings to the existing
		/// items through RefreshItems; items created later receive them in ShowGraphs.
		/// </summary>
		private float _MaxValue = 100;
		public float MaxValue
		{
			get
			{ 
				return _MaxValue;
			}
			set
			{
				_MaxValue = value;
				RefreshItems();
			}
		}

		private float _MinValue;
		public float MinValue
		{
			get
			{ 
				return _MinValue;
			}
			set
			{
				_MinValue = value;
				RefreshItems();
			}
		}

		private float _HighAlarmValue = 80;
		public float HighAlarmValue
		{
			get
			{ 
				return _HighAlarmValue;
			}
			set
			{
				_HighAlarmValue = value;
				RefreshItems();
			}
		}

		private float _LowAlarmValue = 20;
		public float LowAlarmValue
		{
			get
			{ 
				return _LowAlarmValue;
			}
			set
			{
				_LowAlarmValue = value;
				RefreshItems();
			}
		}


		private string _BoxSubText = "";
		public string BoxSubText
		{
			get
			{ 
				return _BoxSubText;
			}
			set
			{
				_BoxSubText = value;
				RefreshItems();
			}
		}


		private float _ItemWidth = 10;
		public float ItemWidth
		{
			get
			{ 
				return _ItemWidth;
			}
			set
			{
				_ItemWidth = value;
				RefreshItems();
			}
		}


		private float _ItemMargin = 0;
		public float ItemMargin
		{
			get
			{ 
				return _ItemMargin;
			}
			set
			{
				_ItemMargin = value;
				RefreshItems();
			}
		}


		public int ItemsCount
		{
			get
			{
				// Reads the count from the first item only; with no items it is 0.
				if( graphs.Count > 0 )
				{
					return graphs[0].ItemsCount;
				}
				return 0;
			}
		}


		private int _ReactionCount = 1;
		public int ReactionCount
		{
			get
			{
				return _ReactionCount;
			}
			set
			{
				_ReactionCount = value;
				RefreshItems();
			}
		}


		#region "Refreshing"
		/// <summary>
		/// One item control per visible graph, matched by position to the visible entries of
		/// virtgraphs.
		/// </summary>
		GraphsCollection graphs = new GraphsCollection();
		ArrayList virtgraphs = new ArrayList();
		VirtualGraphsCollectionItemInfo VGI = new VirtualGraphsCollectionItemInfo();
		GraphValueChangedDelegate ppp;

		/// <summary>
		/// Maps each GraphsItemInfo to its last known bool Value, so check states carry over when
		/// FillData is given the same graph objects again.
		/// </summary>
		Hashtable VisibleItems = new Hashtable();

		/// <summary>
		/// Set when FillData runs while hidden; the VisibleChanged handler then builds the items.
		/// </summary>
		bool NeedShowGraphsOnVisible = false;
		private static ArrayList m_TimeGraphControls = new ArrayList();

		public int Interval
		{
			get
			{
				// Returns 0 when nothing is selected, whereas GetInterval falls back to 10.
				if( listInterval.SelectedItem != null )
				{
					return (int)(( listInterval.SelectedItem as ItemInfo ).Value);
				}
				return 0;
			}
			set
			{
				// Selects the first entry with a matching value; a value with no entry, such as
				// 15, leaves the previous selection, but VGI and the items are still updated.
				foreach( ItemInfo dr in (CProperties.SortSwitchCollection)listInterval.Properties.Items )
				{
					if( (int)dr.Value == value )
					{
						listInterval.SelectedItem = dr;
						break;
					}
				}
				SetTimerInterval();
				RefreshItems();
			}
		}

		public void FillData( VirtualGraphsCollectionItemInfo Value, string labelCaption )
		{
			VGI = Value;
			// If nothing is selected yet, this writes 0 into the collection.
			VGI.Interval = Interval;
			VGI.HandleEvent( ppp );

			virtgraphs = VGI.Graphs;
			SetVisibleGraphs();

			// With zero or one graph the filter and its label are hidden; with three graphs the
			// filter gets three check items, each tagged with its GraphsItemInfo for
			// cbxFilter_OnNodeChecked.
			if( virtgraphs.Count > 1 )
			{
				cbxFilter.Items.Clear();
				cbxFilter.Redraw();
				foreach( GraphsItemInfo virtgraph in virtgraphs )
				{
					TreeSimpleItemInfo tii = new TreeSimpleItemInfo();
					tii.Tag = virtgraph;
					tii.Text = virtgraph.Text;
					tii.SubText = virtgraph.SubText;
					tii.Checked = virtgraph.Value;

					cbxFilter.Items.Add( tii );
				}
				cbxFilter.AutoWidth = true;
				cbxFilter.Redraw();
				cbxFilter.UpdateText();
				lblType.Text = labelCaption;
				cbxFilter.Show();
				lblType.Show();
			}
			else
			{
				cbxFilter.Hide();
				lblType.Hide();
			}
			if (Visible)
			{
				ShowGraphs();
			}
			else
			{
				NeedShowGraphsOnVisible = true;
			}
		}

		#endregion

		public void GetVisibleGraphs()
		{
			// Snapshots the current Value of every graph into VisibleItems.
			foreach( GraphsItemInfo virtgraph in virtgraphs )
			{
				VisibleItems[virtgraph] = virtgraph.Value;
			}
		}

		public void SetVisibleGraphs()
		{
			// Graphs seen before get their stored flag back, new graphs keep their own Value, and
			// the final snapshot gives every current graph an entry.
			foreach( GraphsItemInfo virtgraph in virtgraphs )
			{
				if( VisibleItems[virtgraph] != null )
				{
					virtgraph.Value = (bool)VisibleItems[virtgraph];
				}
			}
			GetVisibleGraphs();
		}



		#region
		bool NeedRebuild = false;
		private void cbxFilter_OnNodeChecked(TreeSimpleItemInfo item, bool Value)
		{
			// The check state is written straight to the graph, but a rebuild is only flagged on a
			// real change and waits for the popup to close, so toggling several boxes rebuilds
			// once.
			if( (item.Tag as GraphsItemInfo).Value != Value )
			{
				NeedRebuild = true;
			}
			(item.Tag as GraphsItemInfo).Value = Value;
		}

		private void cbxFilter_OnCloseUp(object sender, EventArgs e)
		{
			if( NeedRebuild )
			{
				GetVisibleGraphs();
				ShowGraphs();
				IndicatorGraphs.RefreshGraphs();
			}
			NeedRebuild = false;
		}

		#endregion

		int itemHeight = 72;

		private void ShowGraphs()
		{
			IndicatorsTimeGraphItemControl gg = new IndicatorsTimeGraphItemControl();
			int VisibleItemsCount = 0;
			// Counts graphs whose explicit bool conversion is true, then grows or shrinks the item
			// list to match: with 2 items and 4 visible graphs two are added; with 4 items and 1
			// visible the last three are removed and disposed.
			foreach( GraphsItemInfo gii in virtgraphs )
			{
				if( (bool)gii )
				{
					VisibleItemsCount++;
				}
			}

			if( VisibleItemsCount == 0 )
			{
				graphs.Clear();
			}
			else if( graphs.Count < VisibleItemsCount )
			{
				for( int i = graphs.Count; i < VisibleItemsCount; i++ )
				{
					gg = new IndicatorsTimeGraphItemControl();
					graphs.Add( gg );
				}
			}
			else if( graphs.Count > VisibleItemsCount )
			{
				for( int i = graphs.Count; i > VisibleItemsCount; i-- )
				{
					graphs.Remove( graphs[graphs.Count - 1] );
				}
			}

			int num_graph_euqals = 0;
			foreach( GraphsItemInfo gii in virtgraphs )
			{
				{
					if( (bool)gii )
					{
							// Items are reused by position, so the k-th item always shows the k-th
							// visible graph.
							gg = graphs[num_graph_euqals];
							RefreshItemParams( gg );
							RefreshItemValues( gg, gii );
							gg.BackColor = this.BackColor;
							// Items start at y=24 and are 76 apart (72 high plus a 4 gap); the
							// third item sits at y=176.
							gg.Bounds = new Rectangle( 0, 24 + num_graph_euqals * ( itemHeight + 4 ), this.Width, itemHeight );
							gg.Anchor = ( ( ( AnchorStyles.Left | AnchorStyles.Top ) | AnchorStyles.Right ) );
							gg.Parent = this;
							gg.Visible = true;
						num_graph_euqals++;
					}
				}
			}
			// For three items the control becomes 3*76+20 = 248 high before the parent folder
			// relays out.
			this.Height = graphs.Count * ( itemHeight + 4 ) + 20;
			m_ParentFolder.UpdateSize();
			NeedShowGraphsOnVisible = false;
		}

		void RefreshItems()
		{
			foreach( IndicatorsTimeGraphItemControl gg in graphs )
			{
				RefreshItemParams( gg );
			}
		}

		void RefreshItemParams( IndicatorsTimeGraphItemControl item )
		{
			// Copies every display setting plus the current Interval, which is 0 when nothing is
			// selected.
			item.MaxValue = _MaxValue;
			item.MinValue = _MinValue;
			item.HighAlarmValue = _HighAlarmValue;
			item.LowAlarmValue = _LowAlarmValue;
			item.ItemWidth = _ItemWidth;
			item.ItemMargin = _ItemMargin;
			item.ReactionCount = _ReactionCount;
			item.BoxSubText = _BoxSubText;
			item.Interval = Interval;
		}

		void RefreshItemValues( IndicatorsTimeGraphItemControl item, GraphsItemInfo graph )
		{
			item.GII = graph;
			// The shown value is that of the last BarItem in the graph's series, or 0 for an empty
			// series.
			if( graph.Graph.Count != 0 )
			{
				item.Value = ( graph.Graph[graph.Graph.Count - 1] as BarItem ).Value;
			}
			else
			{
				item.Value = 0;
			}
		}

		private void listInterval_SelectedValueChanged(object sender, EventArgs e)
		{
			// Pushes the new interval into the bound collection and asks IndicatorGraphs to
			// refresh just that collection.
			SetTimerInterval();
			IndicatorGraphs.RefreshGraph( VGI );
		}

		private void SetTimerInterval()
		{
			VGI.Interval = GetInterval();
		}

		private int GetInterval()
		{
			if( listInterval.SelectedItem != null )
			{
				return (int)( listInterval.SelectedItem as ItemInfo ).Value;
			}
			else
			{
				// Fallback used when nothing is selected.
				return 10;
			}
		}

		/// <summary>
		/// Value and caption pair for the interval combo; ToString supplies the caption it
		/// displays.
		/// </summary>
		class ItemInfo
		{
			private object m_Value;

			private string m_Name = "";

			public ItemInfo()
			{

			}

			public ItemInfo(object Value, string Name)
			{
				m_Value = Value;
				m_Name = Name;
			}

			public object Value
			{
				get { return m_Value; }
				set { m_Value = value; }
			}

			public string Name
			{
				get { return m_Name; }
				set { m_Name = value; }
			}

			public override string ToString()
			{
				return m_Name;
			}
		}


        #region VGI
        private void IndicatorsTimeGraphControl_VisibleChanged(object sender, System.EventArgs e)
		{
			// Becoming hidden only clears VGI.Visible; becoming visible restores check states,
			// builds deferred items, pushes the interval and starts and refreshes IndicatorGraphs.
			VGI.Visible = Visible;
			if( Visible )
			{
				SetVisibleGraphs();
				if( NeedShowGraphsOnVisible )
				{
					ShowGraphs();
				}
				SetTimerInterval();
				IndicatorGraphs.Start();
				IndicatorGraphs.RefreshGraphs();
			}
		}

		private void VGI_GraphValueChanged()
		{
			// Does nothing while no interval is selected.
			if( listInterval.SelectedItem != null )
			{
				// When the selected interval matches the collection's, every item is repainted;
				// otherwise the selection is moved to the entry matching VGI.Interval, and stays
				// unchanged if none matches.
				if( (int)( listInterval.SelectedItem as ItemInfo ).Value == VGI.Interval )
				{
					foreach( IndicatorsTimeGraphItemControl gg in graphs )
					{
						gg.Refresh();
					}
				}
				if( (int)( listInterval.SelectedItem as ItemInfo ).Value != VGI.Interval )
				{
					foreach( ItemInfo ii in (CProperties.SortSwitchCollection)listInterval.Properties.Items )
					{
						if( (int)ii.Value == VGI.Interval )
						{
							listInterval.SelectedItem = ii;
						}
					}
				}
			}
		}

		/// <summary>
		/// Linear scan of live controls returning the first whose VGI Equals the argument; null for
		/// a null argument or no match.
		/// </summary>
		public static IndicatorsTimeGraphControl GetByVGI( VirtualGraphsCollectionItemInfo VGI )
		{
			if( VGI == null )
			{
				return null;
			}
			foreach( IndicatorsTimeGraphControl gg in m_TimeGraphControls )
			{
				if( gg.VGI.Equals( VGI ) )
				{
					return gg;
				}
			}
			return null;
		}
		#endregion
	}

	/// <summary>
	/// Typed wrapper over an ArrayList with initial capacity 100; typed members throw
	/// ArgumentNullException on null, and the object-typed IList members also throw
	/// ArgumentException for other types.
	/// </summary>
	public class GraphsCollection : IList
	{
		ArrayList list;

		public GraphsCollection()
		{
			list = new ArrayList( 100 );
			return;
		}

		public int Add( IndicatorsTimeGraphItemControl value )
		{
			if( value == null )
			{
				throw new ArgumentNullException();
			}
			return list.Add( value );
		}

		public void Insert( int index, IndicatorsTimeGraphItemControl value )
		{
			if( value == null )
			{
				throw new ArgumentNullException();
			}
			list.Insert( index, value );
		}

		public void Remove( IndicatorsTimeGraphItemControl value )
		{
			if( value == null )
			{
				throw new ArgumentNullException();
			}
			// The item is disposed before it leaves the list; RemoveAt does not dispose.
			value.Dispose();
			list.Remove( value );
		}

		public void RemoveAt( int index )
		{
			list.RemoveAt( index );
		}

		public bool Contains( IndicatorsTimeGraphItemControl value )
		{
			if( value == null )
			{
				return false;
			}
			return list.Contains( value );
		}

		public void Clear()
		{
			IndicatorsTimeGraphItemControl graph = new IndicatorsTimeGraphItemControl();

			// The index stays 0 because each removal shifts the rest down, so the loop disposes
			// and removes items from the front until the list is empty.
			for( int index = 0; index < list.Count; )
			{
				graph = list[index] as IndicatorsTimeGraphItemControl;
				graph.Dispose();
				list.Remove( graph );
			}
		}

		public int IndexOf( IndicatorsTimeGraphItemControl value )
		{
			if( value == null )
			{
				return -1;
			}
			return list.IndexOf( value );
		}

		public IndicatorsTimeGraphItemControl this[int index]
		{
			get
			{
				return (IndicatorsTimeGraphItemControl)list[index];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException();
				}
				list[index] = value;
			}
		}

		public bool IsSynchronized
		{
			get { return list.IsSynchronized; }
		}

		public int Count
		{
			get { return list.Count; }
		}

		public void CopyTo( System.Array array, int index )
		{
			list.CopyTo( array, index );
		}

		public object SyncRoot
		{
			get { return list.SyncRoot; }
		}


		public System.Collections.IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		object System.Collections.IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException();
				}
				if( !( value is IndicatorsTimeGraphItemControl ) )
				{
					throw new ArgumentException();
				}
				this[index] = (IndicatorsTimeGraphItemControl)value;
			}
		}

		void System.Collections.IList.Insert( int index, object value )
		{
			if( value == null )
			{
				throw new ArgumentNullException();
			}
			if( !( value is IndicatorsTimeGraphItemControl ) )
			{
				throw new ArgumentException();
			}
			Insert( index, (IndicatorsTimeGraphItemControl)value );
		}

		void System.Collections.IList.Remove( object value )
		{
			if( value == null )
			{
				throw new ArgumentNullException();
			}
			if( !( value is IndicatorsTimeGraphItemControl ) )
			{
				throw new ArgumentException();
			}
			Remove( (IndicatorsTimeGraphItemControl)value );
		}

		bool System.Collections.IList.Contains( object value )
		{
			// Through IList a null gives false, like IndexOf's -1, while a non-item object throws
			// ArgumentException.
			if( value == null )
			{
				return false;
			}
			if( !( value is IndicatorsTimeGraphItemControl ) )
			{
				throw new ArgumentException();
			}
			return Contains( (IndicatorsTimeGraphItemControl)value );
		}

		int System.Collections.IList.IndexOf( object value )
		{
			if( value == null )
			{
				return -1;
			}
			if( !( value is IndicatorsTimeGraphItemControl ) )
			{
				throw new ArgumentException();
			}
			return IndexOf( (IndicatorsTimeGraphItemControl)value );
		}

		int System.Collections.IList.Add( object value )
		{
			// A null fails this type test, so it raises ArgumentException rather than
			// ArgumentNullException.
			if( !( value is IndicatorsTimeGraphItemControl ) )
			{
				throw new ArgumentException();
			}
			return Add( (IndicatorsTimeGraphItemControl)value );
		}

		public bool IsFixedSize
		{
			get { return false; }
		}
	}
}

/*
 * Builds one labelled editor row for every property of a CCEBase event that carries
 * CCEPropertyInfoAttribute, and writes the edited values back to the event. LoadParams reflects
 * over the event's properties, localizes each caption and creates a CCtrlEventParamItem, which
 * picks a control by EditorType and fills it from the property's current value. The items are kept
 * in m_Params and laid out as rows. SaveParams walks the same m_Params and converts each control's
 * value back to the property type, so it needs a prior LoadParams for the same event. CCompareType
 * wraps the comparison enum so the combo box shows a symbol and matches items by enum value.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using lanvaria.Service.ControlEvents;
using galriTra.Controls;
using lanvaria.Service.TaskManagerSpace;
using lanvaria.Objects;
using lanvaria.Dialogs;
using lanvaria.UI;

namespace galriTra.CallCenter.Events.Controls
{
	public class CEParamPanel : System.Windows.Forms.UserControl
	{
		#region CCtrlEventParamItem( in CEParamPanel )
		/// <summary>
		/// Holds the label, the editor control, the reflected property and its attribute for one
		/// row; all of them are set up in the constructor from the event's current value.
		/// </summary>
		internal class CCtrlEventParamItem
		{
			#region fields
			private lanvariaLabel m_Label = null;
			private Control m_Control = null;
			private PropertyInfo m_PropertyInfo = null;
			private CCEPropertyInfoAttribute m_CEPropInfo = null;
			#endregion

			#region properties
			public lanvariaLabel Label
			{
				get { return m_Label; }
				set { m_Label = value; }
			}

			public Control InfoControl
			{
				get { return m_Control; }
				set { m_Control = value; }
			}

			public PropertyInfo Info
			{
				get { return m_PropertyInfo; }
			}

			public CCEPropertyInfoAttribute CtrlEventPropertyInfo
			{
				get { return m_CEPropInfo; }
			}
			#endregion

			#region constructors

			/// <summary>
			/// The label text always ends in one colon: "Duration" becomes "Duration:", while
			/// "Duration:" is kept as is.
			/// </summary>
			public CCtrlEventParamItem( PropertyInfo pInfo, CCEPropertyInfoAttribute ctrlEventPropInfo, CCEBase cevent )
			{
				m_PropertyInfo = pInfo;
				m_CEPropInfo = ctrlEventPropInfo;
				string s = m_CEPropInfo.Caption;
				m_Label = new lanvariaLabel();
				m_Label.Text = m_CEPropInfo.Caption.EndsWith(":")? s: s + ":";
				m_Label.AutoSize = true;
				switch( m_CEPropInfo.EditorType )
				{
						// комбобокс с чекбоксами
					case ECEEditorType.ComboCheckSet:
						lanvariaComboCheckSet ccs = new lanvariaComboCheckSet();
						ccs.ColorGroup = BaseEventControl.ColorGroup;
						// заполняем поле
						ArrayList selgr = pInfo.GetValue(cevent, null) as ArrayList;
						// The selected ids come from the property as an ArrayList; if the value is
						// null or of another type, selgr is null and nothing is checked.
						if ( m_CEPropInfo.FillEditorType == ECEFillEditorType.Operator )
						{
							// операторы
							CallCenterGroupItemCollection grOut;
							CallCenterOperatorItemCollection opOut;
							// получаем список операторов
							ClientStatic.CP.CC_GetOperatorsAndGroups( out grOut, out opOut );
							// Operators form a flat list, each tagged with its Id; an operator is
							// checked when its Id equals any element of selgr.
							foreach( CCallCenterOperator op in opOut )
							{
								TreeSimpleItemInfo itm = new TreeSimpleItemInfo();
								itm.Text = op.Name;
								itm.Tag = op.Id;
								ccs.Items.Add( itm );
								// если есть выбранные группы, то отмечаем их
								if ( selgr != null )
								{
									for( int i = 0; i < selgr.Count; i++ )
									{
										if ( op.Id.Equals( selgr[ i ] ) )
										{
											itm.Checked = true;
											break;
										}
									}
								}
							}
						}
						else
							if( m_CEPropInfo.FillEditorType == ECEFillEditorType.Project )
						{
							// задачи
							TaskItemCollection tasks = ClientStatic.CP.CallTask_GetAll();
							// получаем все проекты
							ArrayList prjcts = ClientStatic.CP.CallCenter_Project_GetAll();
							// Project items are indexed by project Id so that tasks can be nested
							// under them; a later project with the same Id replaces the earlier
							// entry.
							Hashtable prjs = new Hashtable( prjcts.Count );
							foreach( TaskProject prc in prjcts )
							{
								TreeSimpleItemInfo itmp = new TreeSimpleItemInfo();
								itmp.Text = prc.Name;
								itmp.Tag = prc;
								itmp.ParentTree = ccs.BoxTree;
								itmp.Opened =true;
								ccs.Items.Add( itmp );
								prjs[ prc.Id ] = itmp;
							}
							foreach( Task tsk in tasks )
							{
								// The Hashtable returns null for a task whose IdProject has no
								// project, and such a task is added at top level further below.
								TreeSimpleItemInfo itmp = prjs[ tsk.IdProject ] as TreeSimpleItemInfo;
								TreeSimpleItemInfo itm = new TreeSimpleItemInfo();
								itm.Text = tsk.Name;
								itm.Tag = tsk.Id;
								itm.Parent = itmp;
								itm.ParentTree = ccs.BoxTree;
								// если есть выбранные группы, то отмечаем их
								if ( selgr != null )
								{
									for( int i = 0; i < selgr.Count; i++ )
									{
										if ( tsk.Id.Equals( selgr[ i ] ) )
										{
											itm.Checked = true;
											break;
										}
									}
								}
								if ( itmp != null )
									itmp.Children.Add( itm );
								else
									ccs.Items.Add( itm );
							}
						}
						// Sorting, redrawing and updating the text run only after all items and
						// checks are in place.
						ccs.SortByName();
						ccs.Redraw();
						ccs.UpdateText();
						m_Control = ccs;
						break;
						// спин
					case ECEEditorType.SpinEdit:
						lanvariaSpinEdit2 spe = new lanvariaSpinEdit2();
						// Any int can be entered; fractions are allowed only when the property is
						// decimal.
						spe.MaxValue = int.MaxValue;
						spe.MinValue = int.MinValue;
						spe.Increment = 1;
						spe.IsFloatValue = pInfo.PropertyType == typeof( decimal );
						spe.UseColorGroup = true;
						spe.ColorGroup = BaseEventControl.ColorGroup;
						spe.EditValue = pInfo.GetValue( cevent, null );
						m_Control = spe;
						break;
						// таймедит
					case ECEEditorType.TimeEdit:
						lanvariaTimeEdit te = new lanvariaTimeEdit();
						te.UseColorGroup = true;
						te.ColorGroup = BaseEventControl.ColorGroup;
						// The property holds a number of seconds, e.g. 3725 gives 1 h, 2 min, 5 s;
						// DateTime accepts hours 0–23 only, so the value must be below 86400.
						int seconds = (int)pInfo.GetValue( cevent, null );
						te.Time = new DateTime( 1, 1, 1, seconds / 3600, ( seconds % 3600 ) / 60, seconds % 60 );
						m_Control = te;
						break;
						// комбокс
					case ECEEditorType.ComboBox2:
						lanvariaComboBox2 cb = new lanvariaComboBox2();
						cb.Properties.AllowFocused = false;
						cb.UseColorGroup = true;
						cb.ColorGroup = BaseEventControl.ColorGroup;
						cb.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
						cb.Properties.Items.BeginUpdate();
						// Items are added only for the CompareType fill type; for any other fill
						// type the combo stays empty.
						if ( m_CEPropInfo.FillEditorType == ECEFillEditorType.CompareType )
						{
							// Enum.GetValues returns an array of ECompareType here, so the cast
							// succeeds and lists every enum value in declared order.
							ECompareType[] cts = Enum.GetValues(typeof(ECompareType))as ECompareType[];
							foreach( ECompareType ct in cts )
							{
								CCompareType compareType = new CCompareType( ct );
								cb.Properties.Items.Add( compareType );
							}
							// дефолтный выбранный
							cb.SelectedIndex = 0;
							// выбранный для данного параметра
							ECompareType selCT = (ECompareType)pInfo.GetValue( cevent, null );
							// A new instance is assigned, so it can match a listed item only
							// through CCompareType.Equals, which compares enum values.
							cb.SelectedItem = new CCompareType( selCT );
						}
						cb.Properties.Items.EndUpdate();
						m_Control = cb;
						break;
				}
			}
			#endregion
		}
		#endregion

		#region CCompareType
		/// <summary>
		/// Pairs an ECompareType with its display symbol, which ToString returns so the combo box
		/// shows "=", "&lt;" and so on.
		/// </summary>
		internal class CCompareType
		{
			private ECompareType m_Cmp = ECompareType.EQ;
			public ECompareType CompareType
			{
				get {
					return m_Cmp;
				}
				set {
					m_Cmp = value;
					// The setter keeps m_Name in step with m_Cmp; the constructor goes through
					// this setter, so the name is set from the start.
					m_Name = StringName( m_Cmp );
				}
			}
			private string m_Name = "";

			public CCompareType( ECompareType ct )
			{
				CompareType = ct;
			}

			public CCompareType() : this( ECompareType.EQ )
			{
			}

			/// <summary>
			/// Maps each comparison to its symbol; a value not handled here yields an empty string.
			/// </summary>
			private static string StringName(ECompareType compareType)
			{
				string res = "";
				switch( compareType )
				{
					case ECompareType.EQ: 
						res = "=";
						break;
					case ECompareType.NEQ: 
						res = "!=";
						break;
					case ECompareType.LEQ: 
						res = "<=";
						break;
					case ECompareType.LT: 
						res = "<";
						break;
					case ECompareType.GT: 
						res = ">";
						break;
					case ECompareType.GEQ: 
						res = ">=";
						break;
				}
				return res;
			}

			/// <summary>
			/// Returns a String that represents the current Object.
			/// </summary>
			/// <returns>A <see cref="T:System.String"></see> that represents a CCompareType Object.
			/// </returns>
			public override string ToString()
			{
				return m_Name;
			}

			/// <summary>
			/// Determines whether the specified Object is equal to the current Object.
			/// </summary>
			/// <param name="obj">The Object to compare with the current Object. </param>
			/// <returns>true if the specified Object is equal to the current Object; otherwise, false.
			/// </returns>
			/// <filterpriority>2</filterpriority>
			public override bool Equals( object obj )
			{
				// Two CCompareType objects are equal when they hold the same enum value; any other
				// object falls back to reference equality.
				if ( obj is CCompareType )
					return CompareType.Equals( ( obj as CCompareType ).CompareType );
				return base.Equals( obj );
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		}
		#endregion

		#region fields
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// One CCtrlEventParamItem per editable property, in reflection order; LoadParams rebuilds
		/// it and SaveParams reads it.
		/// </summary>
		private ArrayList m_Params = new ArrayList( 2 );
		#endregion

		public CEParamPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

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
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// Returns the height the rows need, 32 pixels each: three edited properties give 96. With
		/// no public properties the height is 16 and the existing controls stay; with properties
		/// but none attributed, the controls are cleared and 0 is returned.
		/// </summary>
		public int LoadParams( CCEBase cevent )
		{
			m_Params.Clear();
			Type evtType = cevent.GetType();
			PropertyInfo[] infos = evtType.GetProperties();
			int maxLabelWidth = 0;
			int resHeight = 16;
			if ( infos != null && infos.Length > 0 )
			{
				this.Controls.Clear();
				for ( int i = 0; i < infos.Length; i++ )
				{
					PropertyInfo info = infos[ i ];
					object[] attr = info.GetCustomAttributes( typeof ( CCEPropertyInfoAttribute ), true );
					if ( attr != null && attr.Length > 0 )
					{
						CCEPropertyInfoAttribute ctrlPropInfo = attr[ 0 ] as CCEPropertyInfoAttribute;
						// The default caption loses any leading '#', and the localized text is
						// looked up by a key made of the event type name and property name; the
						// result replaces the attribute's Caption, which the item constructor then
						// reads.
						string defCaption = ctrlPropInfo.Caption.TrimStart( '#' );
						string key = "cli.modules.cc.cevents.ceprops." + evtType.Name + "." + info.Name;
						ctrlPropInfo.Caption = Lang.Get( key, defCaption );
						CCtrlEventParamItem item = new CCtrlEventParamItem( info, ctrlPropInfo, cevent );
						m_Params.Add( item );
						// определяем ширину имени параметра
						if ( item.Label.Width > maxLabelWidth )
							maxLabelWidth = item.Label.Width;
					}
				}
				for( int i = 0; i < m_Params.Count; i ++ )
				{
					CCtrlEventParamItem item = m_Params[ i ] as CCtrlEventParamItem;
					lanvariaLabel label = item.Label;
					label.ForeColor = Color.Gray;
					// Rows are 32 pixels apart with the control 3 pixels above the label: row 2
					// puts the label at y 70 and the control at y 67, x 248.
					label.Location = new Point( 28, i * 32 + 6 );
					Control c = item.InfoControl;
					c.Location = new Point( 28 + 200 + 20, i * 32 + 3 );
					c.Width = 300;
					this.Controls.Add( label );
					this.Controls.Add( c );
					// The label goes behind the control, so where they overlap the editor stays on
					// top.
					label.SendToBack();
				}
				resHeight = m_Params.Count * 32;
			}

			return resHeight;
		}

		/// <summary>
		/// Writes each row's control value back to its property on cevent, using the same
		/// EditorType switch as the item constructor.
		/// </summary>
		public void SaveParams( CCEBase cevent )
		{
			foreach( CCtrlEventParamItem param in m_Params )
			{
				switch( param.CtrlEventPropertyInfo.EditorType )
				{
						// если тип редактора - комбокбокс с чекбоксами, то выбираем из списка
					case ECEEditorType.ComboCheckSet:
						ArrayList items = new ArrayList();
						lanvariaComboCheckSet cbc = param.InfoControl as lanvariaComboCheckSet;
						// Items is the flat list, so checked tasks in their project's Children are
						// read too; project tags, which are TaskProject objects, are not saved.
						foreach( TreeSimpleItemInfo tsi in cbc.Items )
						{
							if ( tsi.Checked && !( tsi.Tag is TaskProject ) )
								items.Add( tsi.Tag );
						}
						param.Info.SetValue( cevent, items, null );
						break;
						// спин
					case ECEEditorType.SpinEdit:
						// For an int property the decimal is truncated toward zero; properties of
						// any other type are left unchanged.
						decimal value = System.Convert.ToDecimal( ( param.InfoControl as lanvariaSpinEdit2 ).Value );
						if ( param.Info.PropertyType == typeof( int ) )
							param.Info.SetValue( cevent, (int)value, null );
						else
							if ( param.Info.PropertyType == typeof( decimal ) )
							param.Info.SetValue( cevent, value, null );
						break;
						// таймедит
					case ECEEditorType.TimeEdit:
						lanvariaTimeEdit te = param.InfoControl as lanvariaTimeEdit;
						// Inverse of the constructor's conversion: 01:02:05 becomes 3725 seconds.
						param.Info.SetValue( cevent, (int)te.Time.TimeOfDay.TotalSeconds, null );
						break;
						// комбокс
					case ECEEditorType.ComboBox2:
						// The comparison is read from the item at SelectedIndex, so a selection
						// must exist; the constructor selects index 0 by default.
						lanvariaComboBox2 cb = param.InfoControl as lanvariaComboBox2;
						// обновляем сравнение
						if ( param.CtrlEventPropertyInfo.FillEditorType == ECEFillEditorType.CompareType )
							param.Info.SetValue( cevent, ( cb.Properties.Items[ cb.SelectedIndex ] as CCompareType ).CompareType, null );
						break;
				}
			}
		}
	}
}

/*
 * Holds editor settings (colors, read-only state, edit style, drop-down and popup options) and
 * event handler lists for a host control. It pushes appearance and read-only changes to that
 * control when it is an OTextBox, OPassBox or OSpinEdit. Several properties, and the color and
 * font setters of the four nested CAppearance objects, report through one handler, OnChange,
 * passing the changed property's name as the sender; a null name means re-apply everything.
 * BeginInit makes OnChange ignore changes, and EndInit ends that with one full refresh, so the
 * control is not updated property by property during setup. The Do methods let the host raise the
 * stored events with itself as sender. The nested SortSwitchCollection is a lock-guarded list that
 * can keep itself ordered by binary-search insertion, and CItemCollection, used for Items, adds an
 * Updated notification that BeginUpdate and EndUpdate can hold back for most edits.
 */
using lanvaria.UI;
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

#pragma warning disable CS1591
#pragma warning disable CA1416

namespace galriTra.Controls
{

	///<summary><para>  Класс контейнер, который содержит в себе параметры контроллов</para>
	///</summary>
	public class CProperties : System.ComponentModel.ISupportInitialize
	{

		//Инициализация параметров
		private EventHandler Change;
		/// <summary>
		/// Control the settings are applied to and the sender of every raised event; it stays null
		/// with the parameterless constructor, in which case OnChange matches no type and changes
		/// nothing.
		/// </summary>
		private Control ctrl;
		private MaskProperties m_Mask = new MaskProperties();
		private bool m_AllowFocused;

		private int m_TEMPVALUE = 184;

		private bool m_AutoHeight;
		private CAppearance m_Appearance;
		private CAppearance m_AppearanceDisabled;
		private CAppearance m_AppearanceFocused;
		private bool m_ReadOnly;
		private MouseEventHandler m_MouseDown;
		private ButtonPressedEventHandler m_ButtonClick;
		private TextEditStyles m_TextEditStyle;
		/// <summary>
		/// Backing store for Items and, through it, for Sorted; the Items setter replaces it as a
		/// whole.
		/// </summary>
		private CItemCollection m_Items = new CItemCollection();
		private int m_DropDownRows = 20;
		private int m_DropDownItemHeight = 16;
		private bool m_AutoComplete = true;
		private CAppearance m_AppearanceDropDown;
		private bool m_ShowPopupShadow;
		private ListBoxDrawItemEventHandler m_DrawItem;
		private EColorGroup m_ColorGroup = EColorGroup.cgCallcenter;
		private bool m_UseColorGroup;
		private ButtonPressedEventHandler m_ButtonPressed;
		private EventHandler m_EditValueChanged;
		private KeyEventHandler m_KeyUp;
		private int m_PopupFormWidth = 120;
		private Control m_PopupControl;
		private ClosedEventHandler m_Closed;
		private System.ComponentModel.CancelEventHandler m_QueryPopUp;
		private bool m_CloseOnLostFocus = true;
		private bool m_CloseOnOuterMouseClick = true;
		private DevExpress.XtraEditors.Controls.BorderStyles m_BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
		private DevExpress.XtraEditors.Controls.BorderStyles m_ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;

		/// <summary>
		/// Shared change handler: the sender carries the name of the changed property as a string,
		/// each branch below re-applies only that setting, and a null sender (from EndInit)
		/// re-applies all of them. Only the main Appearance is read, so a change raised by
		/// AppearanceDisabled, AppearanceFocused or AppearanceDropDown re-applies the main colors.
		/// Names without a branch, such as Font, AllowFocused or AutoHeight, leave the control
		/// untouched.
		/// </summary>
		private void OnChange(object sender, EventArgs e)
		{

			// While BeginInit is in effect every change is dropped here; EndInit makes up for them
			// with a single full refresh.
			if (!m_begininit)
			{
				//Если контрол OTextBox
				String o = sender as String;
				// The type tests pick which control class to update; the three branches exclude
				// each other, and a control of any other type gets nothing. For example, setting
				// Appearance.BackColor on an OPassBox host arrives with o equal to BackColor and
				// changes only rv.BackColor.
				if (ctrl is OTextBox)
				{
					OTextBox rv = ctrl as OTextBox;

					if (o == null || o == "BackColor")
					{
						rv.BackColor = Appearance.BackColor;
					}
					if (o == null || o == "BorderColor")
					{
						rv.BorderColor = Appearance.BorderColor;
					}
					if (o == null || o == "ForeColor")
					{
						rv.ForeColor = Appearance.ForeColor;
					}
					// On a full refresh the TextEditStyle block below runs after this one and
					// writes ReadOnly again: the hiding and disabling styles set it, Standard
					// keeps this property.
					if (o == null || o == "ReadOnly")
					{
						rv.ReadOnly = ReadOnly;
					}
					if (o == null || o == "TextEditStyle")
					{
						// DisableTextEditor sets both ViewOnly and ReadOnly. HideTextEditor sets
						// only ReadOnly. Standard clears ViewOnly and takes ReadOnly from the
						// property. Any other enum value leaves the control as it was.
						switch (m_TextEditStyle)
						{
							case TextEditStyles.DisableTextEditor:
								rv.ViewOnly = true;
								rv.ReadOnly = true;
								break;
							case TextEditStyles.HideTextEditor:
								rv.ViewOnly = false;
								rv.ReadOnly = true;
								break;
							case TextEditStyles.Standard:
								rv.ViewOnly = false;
								rv.ReadOnly = ReadOnly;
								break;
						}
					}
				}
				else
				{
					//Если контрол OPassBox
					if (ctrl is OPassBox)
					{
						OPassBox rv = ctrl as OPassBox;
						if (o == null || o == "BackColor")
						{
							rv.BackColor = Appearance.BackColor;
						}
						if (o == null || o == "BorderColor")
						{
							rv.BorderColor = Appearance.BorderColor;
						}
						if (o == null || o == "ForeColor")
						{
							rv.ForeColor = Appearance.ForeColor;
						}
						if (o == null || o == "ReadOnly")
						{
							rv.ReadOnly = ReadOnly;
						}
					}
					else
					{
						// OSpinEdit gets the same four settings as OPassBox and, unlike OTextBox,
						// no TextEditStyle handling.
						if (ctrl is OSpinEdit)
						{
							OSpinEdit rv = ctrl as OSpinEdit;

							if (o == null || o == "BackColor")
							{
								rv.BackColor = Appearance.BackColor;
							}
							if (o == null || o == "BorderColor")
							{
								rv.BorderColor = Appearance.BorderColor;
							}
							if (o == null || o == "ForeColor")
							{
								rv.ForeColor = Appearance.ForeColor;
							}
							if (o == null || o == "ReadOnly")
							{
								rv.ReadOnly = ReadOnly;
							}
						}
					}

				}
			}
		}

		/// <summary>
		/// With this form ctrl stays null, so settings are only stored and events are raised with a
		/// null sender.
		/// </summary>
		public CProperties()
		{
			// One delegate is created and handed to all four CAppearance objects, so every one of
			// them reports through OnChange.
			Change = new EventHandler(OnChange);
			m_Appearance = new CAppearance(Change);
			m_AppearanceDisabled = new CAppearance(Change);
			m_AppearanceFocused = new CAppearance(Change);
			m_AppearanceDropDown = new CAppearance(Change);
		}

		/// <summary>
		/// Same wiring as the parameterless constructor, plus the host control that OnChange
		/// updates and that events name as sender.
		/// </summary>
		public CProperties(Control control)
		{
			Change = new EventHandler(OnChange);
			m_Appearance = new CAppearance(Change);
			m_AppearanceDisabled = new CAppearance(Change);
			m_AppearanceFocused = new CAppearance(Change);
			m_AppearanceDropDown = new CAppearance(Change);
			ctrl = control;
		}

		///<summary><para>  This property is for OListView class only !
		///This propery indicates if we need to sort columns after adding
		///</para>
		///</summary>
		public bool Sorted
		{
			get
			{
				return Items.Sorted;
			}
			set
			{
				// Turning sorting on reorders the existing items at once; the flag belongs to the
				// current Items instance, so a later Items replacement brings that collection's
				// own setting.
				Items.Sorted = value;
			}
		}

		///<summary><para>  Это свойство указывает можно ли юзеру фокусироваться на данном контроле
		///</para>
		///</summary>
		public bool AllowFocused
		{
			get
			{
				return m_AllowFocused;
			}
			set
			{
				m_AllowFocused = value;
				if (Change != null)
				{
					// Raises the shared handler with this property's name; OnChange has no branch
					// for it, so on the supported control types the value is only stored.
					Change(nameof(AllowFocused), null);
				}
			}
		}

		///<summary><para>  Указывает будет ли контрол менять свой размер, если размер шрифта увеличивается
		///</para>
		///</summary>
		public bool AutoHeight
		{
			get
			{
				return m_AutoHeight;
			}
			set
			{
				m_AutoHeight = value;
				if (Change != null)
				{
					// As with AllowFocused, OnChange has no branch for this name.
					Change(nameof(AutoHeight), null);
				}

			}
		}

		///<summary><para>  Указывает будет ли можно редактировать текст в контроле
		///</para>
		///</summary>
		public bool ReadOnly
		{
			get
			{
				return m_ReadOnly;
			}
			set
			{
				m_ReadOnly = value;
				if (Change != null)
				{
					// Pushes the flag straight to the control's ReadOnly even when TextEditStyle
					// is DisableTextEditor or HideTextEditor; the style is only re-applied on a
					// TextEditStyle change or a full refresh.
					Change(nameof(ReadOnly), null);
				}
			}
		}

		///<summary><para>  Это свойство отвечает за внешний вид контрола(цвета текста, фона, и т.д.)
		///</para>
		///</summary>
		public CAppearance Appearance
		{
			// OnChange reads its colors only from this appearance; there is no setter, so the
			// instance built in the constructor, which holds the Change delegate, stays in place.
			get
			{
				return m_Appearance;
			}
		}

		/// <summary>
		/// Wired to OnChange like Appearance, but OnChange applies none of its values.
		/// </summary>
		public CProperties.CAppearance AppearanceDisabled
		{
			get
			{
				return m_AppearanceDisabled;
			}
		}

		public CProperties.CAppearance AppearanceFocused
		{
			get
			{
				return m_AppearanceFocused;
			}
		}

		///<summary><para>  Это свойство отвечает за поведение контрола
		///</para>
		///</summary>
		public MaskProperties Mask
		{
			get
			{
				return m_Mask;
			}
		}

		///<summary><para>
		///  Это свойство отвечает за событие на нажатие мыши в контроле
		///</para>
		///</summary>
		public event MouseEventHandler MouseDown
		{
			// Adds the handler without a lock: the combined delegate is swapped in only if the
			// field still holds the value read, and the loop retries with the newer value when
			// another thread changed it in between.
			add
			{
				MouseEventHandler oldhandler;
				MouseEventHandler current;
				oldhandler = m_MouseDown;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_MouseDown, (MouseEventHandler)Delegate.Combine(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
			// Removal uses the same compare-and-swap retry; Delegate.Remove yields null once the
			// last handler is gone, which IsMouseDown then reports as false.
			remove
			{
				MouseEventHandler oldhandler;
				MouseEventHandler current;
				oldhandler = m_MouseDown;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_MouseDown, (MouseEventHandler)Delegate.Remove(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
		}

		/// <summary>
		/// Lets the host pass its mouse-down to the subscribers with ctrl as sender; nothing
		/// happens without subscribers.
		/// </summary>
		public void DoMouseDown(MouseEventArgs e)
		{
			if (m_MouseDown != null)
			{
				m_MouseDown(ctrl, e);
			}
		}

		/// <summary>
		/// True while at least one MouseDown handler is attached.
		/// </summary>
		public bool IsMouseDown()
		{
			return m_MouseDown != null;
		}

		/// <summary>
		/// Same lock-free subscription loop as MouseDown; the other events below follow it as well.
		/// </summary>
		public event ButtonPressedEventHandler ButtonClick
		{
			add
			{
				ButtonPressedEventHandler oldhandler;
				ButtonPressedEventHandler current;
				oldhandler = m_ButtonClick;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_ButtonClick, (ButtonPressedEventHandler)Delegate.Combine(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
			remove
			{
				ButtonPressedEventHandler oldhandler;
				ButtonPressedEventHandler current;
				oldhandler = m_ButtonClick;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_ButtonClick, (ButtonPressedEventHandler)Delegate.Remove(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
		}

		/// <summary>
		/// Each call builds a new EditorButton for the arguments rather than passing one of the
		/// host's own buttons.
		/// </summary>
		public void DoButtonClick()
		{
			if (m_ButtonClick != null)
			{
				m_ButtonClick(ctrl, new ButtonPressedEventArgs(new EditorButton()));
			}
		}

		/// <summary>
		/// True while ButtonClick has subscribers.
		/// </summary>
		public bool IsButtonClickEnabled()
		{
			return m_ButtonClick != null;
		}

		public TextEditStyles TextEditStyle
		{
			get
			{
				return m_TextEditStyle;
			}
			set
			{
				m_TextEditStyle = value;
				// Calls OnChange directly with the name, so the OTextBox style switch runs at once
				// unless BeginInit is in effect.
				OnChange("TextEditStyle", null);
			}
		}


		public int TEMPVALUE
		{
			get
			{
				return m_TEMPVALUE;
			}
			set
			{
				m_TEMPVALUE = value;
				// Runs the same TextEditStyle branch as the TextEditStyle setter; OnChange does
				// not read this value.
				OnChange("TextEditStyle", null);
			}
		}


		public CAppearance AppearanceDropDown
		{
			get
			{
				return m_AppearanceDropDown;
			}
		}

		public CItemCollection Items
		{
			get
			{
				return m_Items;
			}
			set
			{
				// Replaces the collection only; handlers attached to the old collection's Updated
				// event stay with the old instance.
				m_Items = value;
			}
		}

		public int DropDownRows
		{
			get
			{
				return m_DropDownRows;
			}
			set
			{
				m_DropDownRows = value;
			}
		}

		public int DropDownItemHeight
		{
			get
			{
				return m_DropDownItemHeight;
			}
			set
			{
				m_DropDownItemHeight = value;
			}
		}

		public bool ShowPopupShadow
		{
			get
			{
				return m_ShowPopupShadow;
			}
			set
			{
				m_ShowPopupShadow = value;
			}
		}

		public bool AutoComplete
		{
			get
			{
				return m_AutoComplete;
			}
			set
			{
				m_AutoComplete = value;
			}
		}

		public event ListBoxDrawItemEventHandler DrawItem
		{
			add
			{
				ListBoxDrawItemEventHandler oldhandler;
				ListBoxDrawItemEventHandler current;
				oldhandler = m_DrawItem;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_DrawItem, (ListBoxDrawItemEventHandler)Delegate.Combine(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
			remove
			{
				ListBoxDrawItemEventHandler oldhandler;
				ListBoxDrawItemEventHandler current;
				oldhandler = m_DrawItem;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_DrawItem, (ListBoxDrawItemEventHandler)Delegate.Remove(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
		}

		/// <summary>
		/// Passes a DevExpress list box draw request to DrawItem subscribers with ctrl as sender.
		/// </summary>
		public void DoDrawItem(DevExpress.XtraEditors.ListBoxDrawItemEventArgs e)
		{
			if (m_DrawItem != null)
			{
				m_DrawItem(ctrl, e);
			}
		}

		public EColorGroup ColorGroup
		{
			get
			{
				return m_ColorGroup;
			}
			set
			{
				m_ColorGroup = value;
			}
		}

		public bool UseColorGroup
		{
			get
			{
				return m_UseColorGroup;
			}
			set
			{
				m_UseColorGroup = value;
			}
		}

		public event ButtonPressedEventHandler ButtonPressed
		{
			add
			{
				ButtonPressedEventHandler oldhandler;
				ButtonPressedEventHandler current;
				oldhandler = m_ButtonPressed;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_ButtonPressed, (ButtonPressedEventHandler)Delegate.Combine(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
			remove
			{
				ButtonPressedEventHandler oldhandler;
				ButtonPressedEventHandler current;
				oldhandler = m_ButtonPressed;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_ButtonPressed, (ButtonPressedEventHandler)Delegate.Remove(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
		}

		public event EventHandler EditValueChanged
		{
			add
			{
				EventHandler oldhandler;
				EventHandler current;
				oldhandler = m_EditValueChanged;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_EditValueChanged, (EventHandler)Delegate.Combine(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
			remove
			{
				EventHandler oldhandler;
				EventHandler current;
				oldhandler = m_EditValueChanged;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_EditValueChanged, (EventHandler)Delegate.Remove(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
		}

		public event KeyEventHandler KeyUp
		{
			add
			{
				KeyEventHandler oldhandler;
				KeyEventHandler current;
				oldhandler = m_KeyUp;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_KeyUp, (KeyEventHandler)Delegate.Combine(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
			remove
			{
				KeyEventHandler oldhandler;
				KeyEventHandler current;
				oldhandler = m_KeyUp;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_KeyUp, (KeyEventHandler)Delegate.Remove(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
		}

		/// <summary>
		/// Like DoButtonClick, builds a fresh EditorButton for the arguments.
		/// </summary>
		public void DoButtonPressed()
		{
			if (m_ButtonPressed != null)
			{
				m_ButtonPressed(ctrl, new ButtonPressedEventArgs(new EditorButton()));
			}
		}

		/// <summary>
		/// Raised with ctrl as sender and a new empty EventArgs.
		/// </summary>
		public void DoEditValueChanged()
		{
			if (m_EditValueChanged != null)
			{
				m_EditValueChanged(ctrl, new EventArgs());
			}
		}

		/// <summary>
		/// Passes the host's key arguments through unchanged, so handlers may alter them for the
		/// host.
		/// </summary>
		public void DoKeyUp(KeyEventArgs e)
		{
			if (m_KeyUp != null)
			{
				m_KeyUp(ctrl, e);
			}
		}

		public int PopupFormWidth
		{
			get
			{
				return m_PopupFormWidth;
			}
			set
			{
				m_PopupFormWidth = value;
			}
		}

		public Control PopupControl
		{
			get
			{
				return m_PopupControl;
			}
			set
			{
				m_PopupControl = value;
			}
		}

		public event ClosedEventHandler Closed
		{
			add
			{
				ClosedEventHandler oldhandler;
				ClosedEventHandler current;
				oldhandler = m_Closed;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_Closed, (ClosedEventHandler)Delegate.Combine(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
			remove
			{
				ClosedEventHandler oldhandler;
				ClosedEventHandler current;
				oldhandler = m_Closed;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_Closed, (ClosedEventHandler)Delegate.Remove(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
		}

		public event System.ComponentModel.CancelEventHandler QueryPopUp
		{
			add
			{
				System.ComponentModel.CancelEventHandler oldhandler;
				System.ComponentModel.CancelEventHandler current;
				oldhandler = m_QueryPopUp;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_QueryPopUp, (System.ComponentModel.CancelEventHandler)Delegate.Combine(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
			remove
			{
				System.ComponentModel.CancelEventHandler oldhandler;
				System.ComponentModel.CancelEventHandler current;
				oldhandler = m_QueryPopUp;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_QueryPopUp, (System.ComponentModel.CancelEventHandler)Delegate.Remove(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
		}

		/// <summary>
		/// Public trigger for Closed, used like the Do methods, with ctrl as sender.
		/// </summary>
		public void OnClosed()
		{
			if (m_Closed != null)
			{
				m_Closed(ctrl, new EventArgs());
			}
		}

		private bool m_ShowPopupCloseButton;

		public bool ShowPopupCloseButton
		{
			get
			{
				return m_ShowPopupCloseButton;
			}
			set
			{
				m_ShowPopupCloseButton = value;
			}
		}

		public bool CloseOnLostFocus
		{
			get
			{
				return m_CloseOnLostFocus;
			}
			set
			{
				m_CloseOnLostFocus = value;
			}
		}

		public bool CloseOnOuterMouseClick
		{
			get
			{
				return m_CloseOnOuterMouseClick;
			}
			set
			{
				m_CloseOnOuterMouseClick = value;
			}
		}

		private PopupBorderStyles m_PopupBorderStyle;

		public PopupBorderStyles PopupBorderStyle
		{
			get
			{
				return m_PopupBorderStyle;
			}
			set
			{
				m_PopupBorderStyle = value;
			}
		}


		private bool m_PopupSizeable;

		public bool PopupSizeable
		{
			get
			{
				return m_PopupSizeable;
			}
			set
			{
				m_PopupSizeable = value;
			}
		}

		public DevExpress.XtraEditors.Controls.BorderStyles BorderStyle
		{
			get
			{
				return m_BorderStyle;
			}
			set
			{
				m_BorderStyle = value;
			}
		}

		public DevExpress.XtraEditors.Controls.BorderStyles ButtonsStyle
		{
			get
			{
				return m_ButtonsStyle;
			}
			set
			{
				m_ButtonsStyle = value;
			}
		}

		private ChangingEventHandler m_EditValueChanging;

		public event ChangingEventHandler EditValueChanging
		{
			add
			{
				ChangingEventHandler oldhandler;
				ChangingEventHandler current;
				oldhandler = m_EditValueChanging;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_EditValueChanging, (ChangingEventHandler)Delegate.Combine(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
			remove
			{
				ChangingEventHandler oldhandler;
				ChangingEventHandler current;
				oldhandler = m_EditValueChanging;
				do
				{
					current = oldhandler;
					oldhandler = Interlocked.CompareExchange(ref m_EditValueChanging, (ChangingEventHandler)Delegate.Remove(current, value), current);
				} while (!ReferenceEquals(oldhandler, current));
			}
		}

		/// <summary>
		/// Every handler sees the same arguments object, so the last one to set Cancel decides the
		/// result; true means a handler asked to cancel the change. With no subscribers it returns
		/// false.
		/// </summary>
		public bool DoEditValueChanging(object oldValue, object newValue)
		{
			if (m_EditValueChanging != null)
			{
				ChangingEventArgs e = new ChangingEventArgs(oldValue, newValue, false);
				m_EditValueChanging(ctrl, e);
				return e.Cancel;
			}
			return false;
		}

		//methods
		public void BeginUpdate()
		{

		}

		//methods
		public void EndUpdate()
		{

		}


		//methods
		private bool m_begininit = false;
		/// <summary>
		/// Starts a setup phase in which OnChange ignores every change; property values are still
		/// stored.
		/// </summary>
		public void BeginInit()
		{
			m_begininit = true;
		}

		//methods
		public void EndInit()
		{
			// The flag is cleared first so that the following full refresh is not itself dropped.
			m_begininit = false;
			// A null sender makes every branch of OnChange apply, pushing all values gathered
			// during setup in one pass.
			if (Change != null)
				Change(null, null);
		}

		//classes
		public class CAppearance
		{
			/// <summary>
			/// Callback supplied by the owning CProperties; it receives the changed property's name
			/// as sender.
			/// </summary>
			private EventHandler Change;
			/// <summary>
			/// Null until set; OnChange has no branch that applies it.
			/// </summary>
			private Font m_Font;
			private Color m_BorderColor = Color.Black;
			private Color m_BackColor = Color.White;
			private Color m_ForeColor = Color.Black;
			private COptions m_Options = new COptions();

			public CAppearance(EventHandler change)
			{
				Change = change;
			}

			//Свойство цвета рамки элемента 
			public Color BorderColor
			{
				get
				{
					return m_BorderColor;
				}
				set
				{
					// Stores first, then notifies, because OnChange reads the value back from the
					// appearance rather than from the event arguments.
					m_BorderColor = value;
					if (Change != null)
						Change("BorderColor", null);
				}
			}

			//Свойство цвета фона элемента 
			public Color BackColor
			{
				get
				{
					return m_BackColor;
				}
				set
				{
					m_BackColor = value;
					if (Change != null)
						Change("BackColor", null);
				}
			}

			//Свойство цвета текста элемента 
			public Color ForeColor
			{
				get
				{
					return m_ForeColor;
				}
				set
				{
					m_ForeColor = value;
					if (Change != null)
						Change("ForeColor", null);
				}
			}

			//Свойство шрифта элемента 
			public Font Font
			{
				get
				{
					return m_Font;
				}
				set
				{
					m_Font = value;
					if (Change != null)
						Change("Font", null);
				}
			}

			//Свойство внутренних параметров 
			public COptions Options
			{
				get
				{
					return m_Options;
				}
				set
				{
					// Replacing the options raises no change notification.
					m_Options = value;
				}
			}

			/// <summary>
			/// Four flags exposed both as public fields and as properties over those same fields,
			/// so writes through either are seen by both.
			/// </summary>
			public class COptions
			{
				//Инициализация
				public bool m_UseBackColor;
				public bool m_UseForeColor;
				public bool m_UseBorderColor;
				public bool m_UseFont;

				//Свойство биндера фонового цвета
				public bool UseBackColor
				{
					get
					{
						return m_UseBackColor;
					}
					set
					{
						m_UseBackColor = value;
					}
				}

				//Свойство биндера цвета текста
				public bool UseForeColor
				{
					get
					{
						return m_UseForeColor;
					}
					set
					{
						m_UseForeColor = value;
					}
				}

				//Свойство биндера цвета рамки 
				public bool UseBorderColor
				{
					get
					{
						return m_UseBorderColor;
					}
					set
					{
						m_UseBorderColor = value;
					}
				}

				//Свойство биндера используемых шрифтов
				public bool UseFont
				{
					get
					{
						return m_UseFont;
					}
					set
					{
						m_UseFont = value;
					}
				}
			}

		}

		//------------------------------------------------------------------------------------------------------------------
		//Класс коллекции элементов с возможностью разового добавления\удаления с сортировкой\без сортировки
		[Serializable]
		public class SortSwitchCollection : IList
		{

			//Список
			private ArrayList m_List;

			//Свойство Сортировка или нет
			public bool Sorted
			{
				get
				{
					return m_Sorted;
				}
				set
				{
					// Locks on the list's SyncRoot like every mutating member, so the sort cannot
					// overlap an add or remove.
					lock (m_List.SyncRoot)
					{
						if (m_Sorted == value)
							return;
						m_Sorted = value;
						// Switching on sorts the present items with ArrayList's default comparer,
						// which needs comparable items, while later inserts use internal_Compare;
						// switching off leaves the current order as it is.
						if (m_Sorted)
							m_List.Sort();
					}
				}
			}

			//Свойство IndexOfModeSorted
			public bool IndexOfModeSorted
			{
				// When set and the list is sorted, Contains and IndexOf use the binary search
				// instead of a linear Equals scan; it is off by default.
				get
				{
					return m_IndexOfModeSorted;
				}
				set
				{
					m_IndexOfModeSorted = value;
				}
			}

			//Свойство RemoveModeSorted
			public bool RemoveModeSorted
			{
				// When set, which is the default, and the list is sorted, Remove uses the binary
				// search; otherwise it scans linearly.
				get
				{
					return m_RemoveModeSorted;
				}
				set
				{
					m_RemoveModeSorted = value;
				}
			}

			//Сортировка или нет
			private volatile bool m_Sorted;

			//IndexOfModeSorted ?
			private volatile bool m_IndexOfModeSorted;

			//RemoveModeSorted ?
			private volatile bool m_RemoveModeSorted = true;

			//Конструкторы
			public SortSwitchCollection()
			{
				m_List = new ArrayList();
			}

			//Концы конструкторов

			//Деструктор
			~SortSwitchCollection()
			{
				if (m_List != null)
					m_List.Clear();
			}

			//Метод добавления с сортировкой
			private int Add_Sorted(object val)
			{
				// Inserts val keeping ascending internal_Compare order and returns its index; the
				// first and last items are checked before the search, so values below the first or
				// above the last are placed without bisecting.
				int top = m_List.Count;
				if (top == 0)
				{
					m_List.Add(val);
					return 0;
				}
				object oldval = m_List[0];
				int i = internal_Compare(oldval, val);
				// A new smallest value goes to the front.
				if (i > 0)
				{
					m_List.Insert(0, val);
					return 0;
				}
				// Equal to the first item: internal_Add_Sorted places it after the run of equal
				// items, so equal values keep their insertion order.
				if (i == 0)
					return internal_Add_Sorted(0, val);
				object lastval = m_List[top - 1];
				// Strictly greater than the last item is appended; a value equal to the last one
				// falls through to the search.
				if (internal_Compare(lastval, val) < 0)
				{
					m_List.Add(val);
					return top;
				}

				// Loop invariant: item a compares below val and item b above it. Example with
				// [1,3,5,7] and val 4: c=1 (3<4) gives a=1, c=2 (5>4) gives b=2, then c=1 equals
				// a, so 4 is inserted at 2, giving [1,3,4,5,7].
				int a = 0;
				int b = top - 1;
				while (true)
				{
					int c = (a + b) / 2;
					// c equals a only when b is a+1, meaning val lies strictly between two
					// neighbours and belongs at b.
					if (c == a)
					{
						// not found
						m_List.Insert(b, val);
						return b;
					}
					object d = m_List[c];
					int e = internal_Compare(d, val);
					if (e == 0)
						return internal_Add_Sorted(c, val);
					else if (e < 0)
						a = c;
					else
						b = c;
				}
			}

			//Метод удаления с сортировкой
			private int Remove_Sorted(object val)
			{
				// Finds the run of items comparing equal to val with the same first/last check and
				// bisection as Add_Sorted, then internal_RemoveEqual_Sorted removes the first item
				// in that run that Equals val. Returns the removed index, or -1 when nothing
				// matched.
				int top = m_List.Count;
				if (top == 0)
					return -1;
				object oldval = m_List[0];
				int i = internal_Compare(oldval, val);
				if (i > 0)
					return -1;
				if (i == 0)
					return internal_RemoveEqual_Sorted(0, val);
				object lastval = m_List[top - 1];
				int j = internal_Compare(lastval, val);
				// Values below the first or above the last item cannot be present, so -1 comes
				// back without searching.
				if (j < 0)
					return -1;
				if (j == 0)
					return internal_RemoveEqual_Sorted(top - 1, val);

				int a = 0;
				int b = top - 1;
				while (true)
				{
					int c = (a + b) / 2;
					if (c == a)
						return -1; // not found
					object d = m_List[c];
					int e = internal_Compare(d, val);
					if (e == 0)
						return internal_RemoveEqual_Sorted(c, val);
					else if (e < 0)
						a = c;
					else
						b = c;
				}
			}

			//Метод нахождения индекса объекта в коллекции
			private int IndexOf_Sorted(object val)
			{
				return IndexOf_Sorted(val, 0, m_List.Count);
			}

			//Метод нахождения индекса объекта в коллекции
			private int IndexOf_Sorted(object val, int startIndex)
			{
				return IndexOf_Sorted(val, startIndex, m_List.Count - startIndex);
			}

			//Метод нахождения индекса объекта в коллекции
			private int IndexOf_Sorted(object val, int startIndex, int count)
			{
				// Clamps the range before searching: a negative startIndex shortens count by the
				// same amount, and a count running past the end is cut at the end. Example:
				// startIndex -2 and count 5 on a 10-item list searches items 0 to 2.
				int top = m_List.Count;
				if (startIndex < 0)
				{
					count += startIndex;
					startIndex = 0;
				}
				if (count + startIndex > top)
					count = top - startIndex;
				// A start at or past the end finds nothing.
				if (top <= startIndex)
					return -1;
				object oldval = m_List[startIndex];
				int i = internal_Compare(oldval, val);
				if (i > 0)
					return -1;
				if (i == 0)
					return internal_IndexOfEqual_Sorted(startIndex, val, startIndex, count);
				object lastval = m_List[startIndex + count - 1];
				int j = internal_Compare(lastval, val);
				if (j < 0)
					return -1;
				if (j == 0)
					return internal_IndexOfEqual_Sorted(startIndex + count - 1, val, startIndex, count);

				// Same bisection as Add_Sorted but limited to the clamped range; the loop ending
				// with c equal to a means no item in the range compares equal.
				int a = startIndex;
				int b = startIndex + count - 1;
				while (true)
				{
					int c = (a + b) / 2;
					if (c == a)
						return -1; // not found
					object d = m_List[c];
					int e = internal_Compare(d, val);
					if (e == 0)
						return internal_IndexOfEqual_Sorted(c, val, startIndex, count);
					else if (e < 0)
						a = c;
					else
						b = c;
				}
			}

			//Метод сравнения значения и их типа
			private int internal_Compare(object a, object b)
			{
				// Orders null first, then uses a's IComparable, else b's IComparable with the sign
				// reversed so the result still reads a against b, else a culture-sensitive
				// comparison of the two ToString texts. Example: if only b is comparable and
				// b.CompareTo(a) returns 1, the result is -1 and a sorts first. A null a gives -1
				// even when b is null too.
				if (a == null)
					return -1;
				if (b == null)
					return 1;

				System.IComparable comp = a as System.IComparable;
				System.IComparable compB = b as System.IComparable;

				if (comp != null)
					return comp.CompareTo(b);
				else if (compB != null)
					return -compB.CompareTo(a);
				else
					return a.ToString().CompareTo(b.ToString());

			}

			//Метод добавления с сортировкой
			private int internal_Add_Sorted(int pos, object val)
			{
				// Walks forward from pos while items still compare equal to val and inserts right
				// after the last of them. Example: [2,2,5] with val 2 and pos 0 stops at index 1
				// and inserts at 2, returning 2.
				int size = pos;
				while (size < m_List.Count - 1)
				{
					size++;
					object oldval = m_List[size];
					int i = internal_Compare(oldval, val);
					if (i != 0)
					{
						size--;
						break;
					}
				}
				// When the walk reaches the last item without finding a difference, size is
				// Count-1 and val is appended.
				m_List.Insert(size + 1, val);
				return size + 1;
			}

			//Метод удаления с сортировкой
			private int internal_RemoveEqual_Sorted(int pos, object val)
			{
				// The bisection can land anywhere inside a run of equal-comparing items, so this
				// loop steps back to the start of the run.
				int size = pos;
				while (size > 0)
				{
					size--;
					object oldval = m_List[size];
					int i = internal_Compare(oldval, val);
					if (i != 0)
					{
						size++;
						break;
					}
				}
				// Scans forward from the start of the run, and past pos the compare check ends the
				// scan at the run's end. Only an item that Equals val is removed, so two distinct
				// objects with the same sort key are told apart: with A1 and A2 comparing equal,
				// removing A2 leaves A1 in place.
				for (int i = size; i < m_List.Count; i++)
				{
					object oldval = m_List[i];
					if (i > pos)
					{
						int j = internal_Compare(oldval, val);
						if (j != 0)
							return -1;
					}
					if (oldval.Equals(val))
					{
						m_List.RemoveAt(i);
						return i;
					}
				}
				return -1;
			}

			//Метод нахождения индекса объекта в коллекции
			private int internal_IndexOfEqual_Sorted(int pos, object val, int startIndex, int count)
			{
				// Same back-then-forward walk as internal_RemoveEqual_Sorted, but bounded by
				// startIndex and by startIndex+count, and it returns the first index in the run
				// whose item Equals val without removing anything.
				int size = pos;
				while (size > startIndex)
				{
					size--;
					object oldval = m_List[size];
					int i = internal_Compare(oldval, val);
					if (i != 0)
					{
						size++;
						break;
					}
				}
				int lastIndex = System.Math.Min(startIndex + count, m_List.Count);
				for (int i = size; i < lastIndex; i++)
				{
					object oldval = m_List[i];
					if (i > pos)
					{
						int j = internal_Compare(oldval, val);
						if (j != 0)
							return -1;
					}
					if (oldval.Equals(val))
					{
						return i;
					}
				}
				return -1;
			}

			//Вызов метода Add_Sorted или Add_UnSorted
			public virtual int Add(object value)
			{
				// Null is rejected in both modes; the sorted path returns the position Add_Sorted
				// chose, the unsorted path the end index from ArrayList.Add.
				if (value == null)
					throw new ArgumentNullException();
				lock (m_List.SyncRoot)
				{
					if (m_Sorted)
						return Add_Sorted(value);
					else
						return m_List.Add(value);
				}
			}

			//Вызов метода Add_Sorted для нескольких элементов
			public virtual void AddRange(ICollection c)
			{
				if (c == null)
					throw new ArgumentNullException();
				lock (m_List.SyncRoot)
				{
					// Each element goes through Add_Sorted on its own, so the list is ordered
					// after every insert.
					if (m_Sorted)
					{
						IEnumerator enumer = c.GetEnumerator();
						while (enumer.MoveNext())
							Add_Sorted(enumer.Current);
					}
					else
					{
						IEnumerator enumer = c.GetEnumerator();
						while (enumer.MoveNext())
							m_List.Add(enumer.Current);
					}
				}
			}

			//Метод вставки элемента с воможной сортировкой
			public virtual int Insert(int index, object value)
			{
				if (value == null)
					throw new ArgumentNullException();
				lock (m_List.SyncRoot)
				{
					// In sorted mode index is ignored, and the value goes to its sorted position,
					// which is returned instead.
					if (m_Sorted)
						return Add_Sorted(value);
					m_List.Insert(index, value);
					return index;
				}
			}

			//Метод удаления с возможной сортировкой
			public virtual int Remove(object value)
			{
				if (value == null)
					throw new ArgumentNullException();
				lock (m_List.SyncRoot)
				{
					// The binary-search removal runs only when both flags are on; otherwise the
					// first item that Equals the value is removed. Either way the result is the
					// removed index or -1.
					if (m_Sorted && m_RemoveModeSorted)
						return Remove_Sorted(value);
					int pos = m_List.IndexOf(value);
					if (pos >= 0)
						m_List.RemoveAt(pos);
					return pos;
				}
			}

			//Метод удаления элемента 
			public virtual void RemoveAt(int index)
			{
				lock (m_List.SyncRoot)
				{
					m_List.RemoveAt(index);
				}
			}

			//Метод проверки наличия элемента в коллекции
			public virtual bool Contains(object value)
			{
				if (value == null)
					return false;
				lock (m_List.SyncRoot)
				{
					// Binary search only with both Sorted and IndexOfModeSorted; otherwise
					// ArrayList.Contains scans with Equals.
					if (m_Sorted && m_IndexOfModeSorted)
						return IndexOf_Sorted(value) >= 0;
					return m_List.Contains(value);
				}
			}

			//Метод сортировки по компаратору
			public virtual void Sort(IComparer comparer)
			{
				// Does nothing while Sorted is on, since reordering by another comparer would
				// break the order that Add_Sorted and the binary searches depend on.
				if (m_Sorted)
					return;

				lock (m_List.SyncRoot)
				{
					m_List.Sort(comparer);
				}
			}

			//Метод сортировки
			public virtual void Sort()
			{
				// Also ignored in sorted mode, where the list is already kept in order.
				if (m_Sorted)
					return;

				lock (m_List.SyncRoot)
				{
					m_List.Sort();
				}
			}

			//Метод очистки
			public virtual void Clear()
			{
				lock (m_List.SyncRoot)
				{
					m_List.Clear();
				}
			}

			//Метод получения индекса по значению
			public virtual int IndexOf(object value)
			{
				if (value == null)
					return -1;
				lock (m_List.SyncRoot)
				{
					if (m_Sorted && m_IndexOfModeSorted)
						return IndexOf_Sorted(value);
					return m_List.IndexOf(value);
				}
			}

			//Метод получения индекса по значию c индекса
			public virtual int IndexOf(object value, int startIndex)
			{
				if (value == null)
					return -1;
				lock (m_List.SyncRoot)
				{
					// The sorted search clamps startIndex itself, while the unsorted path relies
					// on ArrayList's own range checks.
					if (m_Sorted && m_IndexOfModeSorted)
						return IndexOf_Sorted(value, startIndex);
					return m_List.IndexOf(value, startIndex);
				}
			}

			//Метод получения индекса по значению c индекса
			public virtual int IndexOf(object value, int startIndex, int count)
			{
				if (value == null)
					return -1;
				lock (m_List.SyncRoot)
				{
					if (m_Sorted && m_IndexOfModeSorted)
						return IndexOf_Sorted(value, startIndex, count);
					return m_List.IndexOf(value, startIndex, count);
				}
			}

			//this - получения и утсановки значения в коллекции по индексу
			public virtual object this[int index]
			{
				get
				{
					lock (m_List.SyncRoot)
					{
						return m_List[index];
					}
				}
				set
				{
					if (value == null)
						throw new ArgumentNullException();
					lock (m_List.SyncRoot)
					{
						// In sorted mode the item at index is removed and the new value goes to
						// its sorted place, so afterwards it may not sit at index.
						if (m_Sorted)
						{
							m_List.RemoveAt(index);
							Add_Sorted(value);
						}
						else
							m_List[index] = value;
					}
				}
			}

			//Свойство получения кол-ва элементов
			public int Count
			{
				get
				{
					return m_List.Count;
				}
			}

			//Метод копирования
			public void CopyTo(Array array, int index)
			{
				lock (m_List.SyncRoot)
				{
					m_List.CopyTo(array, index);
				}
			}

			//Свойство получения sync
			public bool IsSynchronized
			{
				get
				{
					return m_List.IsSynchronized;
				}
			}

			//Свойство получения sync
			public object SyncRoot
			{
				get
				{
					return m_List.SyncRoot;
				}
			}

			//Метод получения перечислителя
			public IEnumerator GetEnumerator()
			{
				return m_List.GetEnumerator();
			}

			//Свойство получение ReadOnly поля
			public bool IsReadOnly
			{
				get
				{
					return false;
				}
			}

			//this - получения и утсановки значения в коллекции по индексу
			object IList.this[int index]
			{
				// The explicit IList members forward to the public virtual ones, so
				// CItemCollection's overrides and their Updated events also run when the
				// collection is used through IList.
				get
				{
					return this[index];
				}
				set
				{
					if (value == null)
						throw new ArgumentNullException();
					this[index] = value;
				}
			}

			//Метод вставки элемента
			void IList.Insert(int index, object value)
			{
				if (value == null)
					throw new ArgumentNullException();
				Insert(index, value);
			}

			//Метод удаления
			void IList.Remove(object value)
			{
				if (value == null)
					throw new ArgumentNullException();
				Remove(value);
			}

			//Метод проверки наличия значения в коллекции
			bool IList.Contains(object value)
			{
				if (value == null)
					return false;
				return Contains(value);
			}

			//Метод получения индекса
			int IList.IndexOf(object value)
			{
				if (value == null)
					return -1;
				return IndexOf(value);
			}

			//Метод добавления
			int IList.Add(object value)
			{
				return Add(value);
			}

			//Свойство размера коллекции
			public bool IsFixedSize
			{
				get
				{
					return false;
				}
			}
		}

		//Класс коллекции
		public class CItemCollection : SortSwitchCollection
		{
			/// <summary>
			/// Subscribers of Updated; each collection instance keeps its own list.
			/// </summary>
			private EventHandler m_Updated;

			public event EventHandler Updated
			{
				add
				{
					EventHandler oldhandler;
					EventHandler current;
					oldhandler = m_Updated;
					do
					{
						current = oldhandler;
						oldhandler = Interlocked.CompareExchange(ref m_Updated, (EventHandler)Delegate.Combine(current, value), current);
					} while (!ReferenceEquals(oldhandler, current));
				}
				remove
				{
					EventHandler oldhandler;
					EventHandler current;
					oldhandler = m_Updated;
					do
					{
						current = oldhandler;
						oldhandler = Interlocked.CompareExchange(ref m_Updated, (EventHandler)Delegate.Remove(current, value), current);
					} while (!ReferenceEquals(oldhandler, current));
				}
			}

			//Конструкторы
			public CItemCollection()
			{
			}

			//Концы конструкторов

			//Инициализация флага
			private bool m_setUpdate = false;

			//Метод разрешающий представление элементов в 
			//контроле без обрабатывающие событий Updated
			public void BeginUpdate()
			{
				// Holds back the Updated event of AddRange, Insert, Remove and RemoveAt until
				// EndUpdate; Add still raises its own event each time.
				m_setUpdate = true;
			}

			//Метод разрешающий перерисоку, обновления.
			//Срабатывает событие Updated при завершении
			public void EndUpdate()
			{
				// Without a matching BeginUpdate nothing is raised.
				if (!m_setUpdate)
					return;

				m_setUpdate = false;
				// One summary event carrying the whole collection with IsCollection set, in place
				// of the events held back.
				EventArgs ee = new AddEventArgs(this, true);
				if (m_Updated != null) m_Updated(this, ee);
			}

			//Метод добавления элемента в коллекцию срабатывает при вызове
			//метода Add который может срабатывать в коллекции
			//несколько раз, срабатывает событие Updated
			public override int Add(object value)
			{
				// Raises Updated with the index chosen by the base Add, whatever the BeginUpdate
				// state.
				int res = base.Add(value);

				AddEventArgs ee = new AddEventArgs(res);
				if (m_Updated != null) m_Updated(this, ee);
				return res;
			}

			//Метод добавление значения в коллекцию через массив  срабатывает при вызове
			//метода AddRange который может срабатывать в коллекции
			//несколько раз, срабатывает событие Updated
			public override void AddRange(ICollection c)
			{
				base.AddRange(c);
				if (m_setUpdate)
					return;

				// Carries the added collection itself rather than positions, since in sorted mode
				// the items can end up spread through the list.
				AddEventArgs ee = new AddEventArgs(c, true);
				if (m_Updated != null) m_Updated(this, ee);
			}

			//Метод вставляет значения в коллекцию по индексу срабатывает
			//при вызове метода Insert срабатывает событие Updated
			public override int Insert(int index, object value)
			{
				int res = base.Insert(index, value);
				if (m_setUpdate)
					return res;

				AddEventArgs ee = new AddEventArgs(res);
				if (m_Updated != null) m_Updated(this, ee);
				return res;
			}

			//Метод удаляет значение
			//при вызове метода Remove срабатывает событие Updated
			public override int Remove(object value)
			{
				int res = base.Remove(value);
				if (m_setUpdate)
					return res;

				// Index is the removed position, or -1 when the value was not found, in which case
				// the event is still raised.
				AddEventArgs ee = new AddEventArgs(res);
				ee.IsRemoved = true;
				if (m_Updated != null) m_Updated(this, ee);
				return res;
			}

			//Метод удаляет значения согласно ее индексу
			//при вызове метода RemoveAt срабатывает событие Updated
			public override void RemoveAt(int index)
			{
				base.RemoveAt(index);
				if (m_setUpdate)
					return;

				// Index is the position passed in; ArrayList.RemoveAt throws on an invalid index,
				// so the event is raised only after a real removal.
				AddEventArgs ee = new AddEventArgs(index);
				ee.IsRemoved = true;
				if (m_Updated != null) m_Updated(this, ee);
			}

			//Класс для передачи параметров в события
			public class AddEventArgs : EventArgs
			{
				/// <summary>
				/// Value is set only by the collection form, and Index only by the index form,
				/// staying -1 otherwise; callers set IsRemoved after construction.
				/// </summary>
				public object Value;
				public int Index = -1;
				public bool IsCollection;
				public bool IsRemoved;

				public AddEventArgs(object val, bool iscollection)
				{
					Value = val;
					IsCollection = iscollection;
				}

				public AddEventArgs(int idx)
				{
					Index = idx;
					IsCollection = false;
				}
			}
		}
	}

}

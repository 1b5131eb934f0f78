/*
 * A form-layout combo box element that wraps a lanvariaComboBox2 control and behaves differently
 * when the executer is a Designer (editing the form) or a Runner (running it). Init builds the
 * control and the two item tables. The constructors then either adopt an existing data object or
 * create a DataComboBox and register it in the parent cell's data collection. In design mode the
 * control is made non-focusable and read-only and passes mouse moves to the panel handler. In run
 * mode, selection and check changes raise RunnerValueChanged, and DataSync copies the edit flag
 * and text from the data object.
 */
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using Routines = lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using galriTra.Controls;
using galriTra.Controls.FormObjectInspector;
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.FormDesigner.Controls
{
    public class FormComboBox : AbstractFormUICompositControl, IFormUIControl, IFormControl, IForm, ISelectable, IDisposable, IDataSync
    {
        /// <summary>
        /// Default position used by the data constructor and by the parent-only constructor.
        /// </summary>
        public static readonly Point m_set_StartLocation = new Point(1, 1);

        public const int m_set_nTextHeight = 13;

        /// <summary>
        /// SelectedIdentificator looks this table up with the control's int SelectedIndex, so
        /// entries must be keyed by boxed int list positions for a lookup to match.
        /// </summary>
        private System.Collections.Hashtable m_htItems;

        /// <summary>
        /// Exposed as ItemIndexes and always cleared together with m_htItems in ClearItems.
        /// </summary>
        private System.Collections.Hashtable m_htItemsRev;

        private bool m_bCanEdit;

        public System.Collections.Hashtable Items => m_htItems;

        public System.Collections.Hashtable ItemIndexes => m_htItemsRev;

        public int SelectedIndex => ((lanvariaComboBox2)m_Control).SelectedIndex;

        public object SelectedIdentificator
        {
            get
            {
                // With no selection the identificator is the boxed int -1 and the table is not
                // consulted.
                if (((lanvariaComboBox2)m_Control).SelectedIndex == -1)
                {
                    return -1;
                }
                // A Hashtable indexer returns null for a missing key, so an index with no entry
                // yields null.
                return m_htItems[((lanvariaComboBox2)m_Control).SelectedIndex];
            }
        }

        public bool CanEdit
        {
            get
            {
                return m_bCanEdit;
            }
            set
            {
                // The flag is stored first, so it is kept even when there is no control to restyle
                // yet.
                m_bCanEdit = value;
                if (m_Control != null)
                {
                    // Editing on allows typing; editing off disables the text editor and also
                    // clears any text already typed.
                    if (value)
                    {
                        ((lanvariaComboBox2)m_Control).Properties.TextEditStyle = TextEditStyles.Standard;
                        return;
                    }
                    ((lanvariaComboBox2)m_Control).Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                    ((lanvariaComboBox2)m_Control).Text = string.Empty;
                }
            }
        }

        public event EventHandler RunnerValueChanged;

        public void ClearItems()
        {
            // Both tables and the selection are reset before the visible list is emptied, so no
            // stale identificator stays reachable through SelectedIdentificator.
            ItemIndexes.Clear();
            Items.Clear();
            lanvariaComboBox2 lanvariaComboBox = (lanvariaComboBox2)m_Control;
            lanvariaComboBox.SelectedIndex = -1;
            lanvariaComboBox.Properties.Items.Clear();
        }

        /// <summary>
        /// Data is assigned only after Init has created the control, and InitAfter_Data then
        /// attaches the run-mode handler.
        /// </summary>
        public FormComboBox(FormCell Parent, lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject Data) : base(Parent, FormComboBox.m_set_StartLocation, "")
        {
            Init();
            this.Data = Data;
            InitAfter_Data();
        }

        /// <summary>
        /// A newly placed element gets its own DataComboBox with the default text and adds it to
        /// the parent cell's collection, so the data exists as soon as the control does.
        /// </summary>
        public FormComboBox(FormCell Parent, Point Location) : base(Parent, Location, "#Список")
        {
            Init();
            Data = new DataComboBox(Parent.Data, DefaultText);
            Parent.Data.ItemCollection.Add(Data);
            InitAfter();
        }

        public FormComboBox(FormCell Parent) : this(Parent, FormComboBox.m_set_StartLocation)
        {
        }

        private void Init()
        {
            m_Type = Routines.EFormObject.Combobox;
            m_htItems = new System.Collections.Hashtable();
            m_htItemsRev = new System.Collections.Hashtable();
            
            lanvariaComboBox2 lanvariaComboBox = new lanvariaComboBox2();
            m_Control = lanvariaComboBox;
            lanvariaComboBox.Text = DefaultText;
            lanvariaComboBox.Width = m_set_MinWidth;
            
            // The width is read back after being set to the minimum, so the tracked width starts
            // at m_set_MinWidth.
            m_nWidth = m_Control.Width;
            ((lanvariaComboBox2)m_Control).Parent = Panel;
            // In the designer the box must not take focus or accept typing, and mouse moves go to
            // the panel handler.
            if (Executer is Designer)
            {
                lanvariaComboBox.Properties.AllowFocused = false;
                lanvariaComboBox.Properties.AutoHeight = false;
                lanvariaComboBox.Properties.ShowPopupShadow = false;
                lanvariaComboBox.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
                ((lanvariaComboBox2)m_Control).MouseMove += new MouseEventHandler(Combo_MouseMove);
            }
            UpdateColors();
        }

        public override void InitAfter_Data()
        {
            base.InitAfter_Data();
            // The selection handler is attached only in run mode, so a designer never raises
            // RunnerValueChanged from selection.
            if (Executer is Runner)
            {
                ((lanvariaComboBox2)m_Control).SelectedIndexChanged += new EventHandler(Combo_SelectedIndexChanged);
            }
        }

        protected override void UpdateColors()
        {
            DataGroup dataGroup = null;
            FormGroup parentGroup = ParentGroup;
            if (parentGroup != null)
            {
                dataGroup = parentGroup.Data;
            }
            // Without a group or a group background, theme colours are used; otherwise the border
            // is the group colour darkened by 0.4, the disabled background is grayed by 0.4, and
            // text is black, or gray when disabled.
            bool flag = dataGroup == null || dataGroup.BackColor == null;
            Color mainColor = flag ? Container.ColorElementBorder : StaticFunctions.GetDarkerColor(dataGroup.BackColor.Colour, 0.4);
            Color color = flag ? Container.ColorElementText : Color.Black;
            Color color2 = Color.White;
            Color disabledBack = flag ? Container.ColorElementDisabledBack : StaticFunctions.GetGrayerColor(dataGroup.BackColor.Colour, 0.4);
            Color disabledFore = flag ? Container.ColorElementDisabledText : Color.Gray;
            lanvariaComboBox2 lanvariaComboBox = (lanvariaComboBox2)m_Control;
            lanvariaComboBox.MainColor = mainColor;
            lanvariaComboBox.BorderColor = mainColor;
            lanvariaComboBox.Properties.Appearance.Options.UseBorderColor = true;
            lanvariaComboBox.Properties.Appearance.BorderColor = mainColor;
            lanvariaComboBox.BackColor = color2;
            lanvariaComboBox.Properties.Appearance.BackColor = color2;
            lanvariaComboBox.ForeColor = color;
            lanvariaComboBox.Properties.Appearance.ForeColor = color;
            lanvariaComboBox.DisabledBackColor = disabledBack;
            lanvariaComboBox.Properties.AppearanceDisabled.Options.UseBackColor = true;
            lanvariaComboBox.Properties.AppearanceDisabled.BackColor = disabledBack;
            lanvariaComboBox.DisabledForeColor = disabledFore;
            lanvariaComboBox.Properties.AppearanceDisabled.Options.UseForeColor = true;
            lanvariaComboBox.Properties.AppearanceDisabled.ForeColor = disabledFore;
        }

        /// <summary>
        /// The text baseline sits one pixel below the base element's.
        /// </summary>
        protected override int BaseLine => base.BaseLine + 1;

        public override void DataSync()
        {
            base.DataSync();
            DataComboBox dataComboBox = Data as DataComboBox;
            // Assigned through the property rather than the field, so the control's edit style and
            // text are updated too.
            CanEdit = dataComboBox.CanEdit;
            Text = GetArgumentStringByTypeForLayout(dataComboBox.Text);
        }

        private void Combo_MouseMove(object sender, MouseEventArgs e)
        {
            m_Panel_MouseMove(sender, e);
        }

        protected override void Check_CheckedChanged(object sender, EventArgs e)
        {
            base.Check_CheckedChanged(sender, e);
            if (Executer is Runner && RunnerValueChanged != null)
            {
                RunnerValueChanged(this, e);
            }
        }

        private void Combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Executer is Runner && RunnerValueChanged != null)
            {
                RunnerValueChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the same run-mode event from code, with empty event arguments.
        /// </summary>
        internal void GenValueChanged()
        {
            if (Executer is Runner && this.RunnerValueChanged != null)
            {
                RunnerValueChanged(this, new EventArgs());
            }
        }
    }
}

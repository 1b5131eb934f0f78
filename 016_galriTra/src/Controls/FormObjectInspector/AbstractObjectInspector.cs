/*
 * Shows the public properties of the selected script-form objects in an InspectorGrid and writes
 * the user's edits back to those objects. A derived class fills the grid by overriding
 * ShowObjectParams. FillPropertyGrid reads each property's PropertyParams and Items attributes by
 * reflection, builds one row per property and picks a text, button or combo editor for it. Editor
 * Enter and KeyPress events and the grid's CellValueChanged event record the focused editor's
 * text, value and kind in shared fields. WriteValueToProperty later uses those fields to set the
 * focused property on every selected object. After each write, UpdateVisibilityRows2 re-evaluates
 * Depend conditions to show or hide rows, and button editors open modal dialogs that Init must
 * create before any button is pressed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using galriTra.Controls.FormObjectInspector.PropForms;
using System.Reflection;
using lanvaria.Objects;
using System.Runtime.InteropServices;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Common;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;
using galriTra;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm;
using System.Text.RegularExpressions;
using lanvaria.Service.ScriptLogicSpace.Talk.WebForm.Routines;
using IDataObject = lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject;
using CDataArgument = lanvaria.Service.ScriptLogicSpace.Talk.Form.DataDateTimeBox.CDataArgument;

namespace galriTra.Controls.FormObjectInspector
{
	/// <summary>
	/// A derived class supplies Script, FormData, FormDataRefresh and ColorGroup. It must also
	/// override ShowObjectParams(IList, bool), which is empty here, so without an override the grid
	/// stays empty.
	/// </summary>
	public abstract class AbstractObjectInspector : lanvariaResizableFormByFrame
	{
        //Classes of forms for each element
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Dialog windows are created only in Init with the current ColorGroup and are then reused
        /// for every button press. They are not rebuilt per row.
        /// </summary>
        private ArgumentForm m_ArgForm = null;
        private FormDataSave m_FormSave = null;
        private FormDataImageSource m_FormImageSource = null;
        private FormElements m_FormElements = null;
        private FormColumns m_FormColumns = null;
        /// <summary>
        /// Init creates this dialog as well, but Editor_ButtonPressed_FormColor creates it on
        /// demand if it is still null, so it is the only dialog usable without Init.
        /// </summary>
        private ColorDialog m_FormColor = null;
        /// <summary>
        /// Key prefix for this inspector's own captions and messages. For example, m_LangPref +
        /// "noobject" is looked up with a Russian default text passed as the second argument of
        /// Lang.Get.
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.inspector.";
        /// <summary>
        /// Key prefix for per-type property captions, reached through the overridable LangPrefComp.
        /// SetRow and FillCombo append the object type number and the property name to it.
        /// </summary>
        private string m_LangPrefComp = "cli.modules.admin.scripts.formobjects.";

        /// <summary>
        /// Colour group given to the button and combo editors that SetEditorButton and
        /// SetEditorCombo create per row. The constructor sets it to cgAdmin. The dialogs in Init
        /// use the abstract ColorGroup property instead.
        /// </summary>
        protected EColorGroup m_ColorGroup = EColorGroup.cgAdmin;

        private Panel pnl;
        protected lanvariaLabel LabelNoProperties;
        protected lanvariaLabel LabelEmpty;
        protected lanvariaLabel LabelNotSelected;
        protected InspectorGrid gridInspector;
        /// <summary>
        /// Holds the index last reported by FocusedRowChanged. It is -1 when no row has focus.
        /// </summary>
        private int m_FocusedRowHandle = -1;

        private PictureBoxMovingForm Header;

        /// <summary>
        /// The order matters. InitializeComponent creates the controls, InitializeGridControl
        /// creates the shared editors, SetLanguage needs the labels, and UpdateColors needs both
        /// the Header and all six editors to exist.
        /// </summary>
        public AbstractObjectInspector()
		{
            InitializeComponent();
            InitializeGridControl();
            SetLanguage();

            // Anchoring on all four sides replaces the Top|Left anchor set in InitializeComponent,
            // so the main panel grows with the form. The Resize handlers hooked below then lay out
            // pnl and the grid by hand.
            FormPanelMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            BorderWidth = 2;
            m_DrawBorder = false;

            // The attribute table must exist before FillPropertyGrid adds property names to it.
            m_htAttributes = new Hashtable();
            // SelectAttributeParams only returns parameters in DialogScripts mode. In any other
            // mode it yields null, so no row would be created and no value written.
            m_eExecuterMode = EExecuterMode.DialogScripts;

            EColorGroup cg1 = EColorGroup.cgAdmin;
            m_ColorGroup = cg1;
            UpdateColors(cg1);

            FormPanelMain.Resize += new EventHandler(FormPanelMain_Resize);
            pnl.Resize += new EventHandler(pnl_Resize);
        }

        /// <summary>
        /// Paints the header from ClientColors and pushes the colour group into the grid and the
        /// six shared editors. Editors created later per row get m_ColorGroup when they are built,
        /// not here.
        /// </summary>
        protected void UpdateColors(EColorGroup cg)
        {
            Header.BackColor = ClientColors.c_HeaderBack;
            gridInspector.ColorGroup = cg;
            btnEdit_Editable.ColorGroup = cg;
            btnEdit_Readonly.ColorGroup = cg;
            cbxEdit_Editable.ColorGroup = cg;
            cbxEdit_Readonly.ColorGroup = cg;
            txtEdit_Editable.ColorGroup = cg;
            txtEdit_Readonly.ColorGroup = cg;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container is only disposed on an explicit Dispose call, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnl = new System.Windows.Forms.Panel();
            this.LabelNoProperties = new lanvariaLabel();
            this.LabelEmpty = new lanvariaLabel();
            this.LabelNotSelected = new lanvariaLabel();
            this.gridInspector = new InspectorGrid();
            this.Header = new PictureBoxMovingForm();
            this.FormPanelMain.SuspendLayout();
            this.pnl.SuspendLayout();
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left))));
            this.FormPanelMain.Controls.Add(this.pnl);
            this.FormPanelMain.Controls.Add(this.Header);
            this.FormPanelMain.Name = "FormPanelMain";
            this.FormPanelMain.Size = new System.Drawing.Size(192, 272);
            // 
            // pnl
            // 
            this.pnl.Controls.Add(this.LabelNoProperties);
            this.pnl.Controls.Add(this.LabelEmpty);
            this.pnl.Controls.Add(this.LabelNotSelected);
            this.pnl.Controls.Add(this.gridInspector);
            
            this.pnl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl.Location = new System.Drawing.Point(0, 24);
            this.pnl.Name = "pnl";
            this.pnl.Size = new System.Drawing.Size(192, 248);
            this.pnl.TabIndex = 8;
            // 
            // LabelNoProperties
            // 
            this.LabelNoProperties.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
            this.LabelNoProperties.BackColor = System.Drawing.SystemColors.Window;
            this.LabelNoProperties.Location = new System.Drawing.Point(8, 24);
            this.LabelNoProperties.Name = "LabelNoProperties";
            this.LabelNoProperties.Size = new System.Drawing.Size(176, 23);
            this.LabelNoProperties.TabIndex = 11;
            this.LabelNoProperties.Text = "#У объекта нет свойств";
            this.LabelNoProperties.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.LabelNoProperties.Visible = false;
            // 
            // LabelEmpty
            // 
            this.LabelEmpty.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
            this.LabelEmpty.BackColor = System.Drawing.SystemColors.Window;
            this.LabelEmpty.Location = new System.Drawing.Point(8, 24);
            this.LabelEmpty.Name = "LabelEmpty";
            this.LabelEmpty.Size = new System.Drawing.Size(176, 23);
            this.LabelEmpty.TabIndex = 10;
            this.LabelEmpty.Text = "#У объектов нет общих свойств";
            this.LabelEmpty.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.LabelEmpty.Visible = false;
            // 
            // LabelNotSelected
            // 
            this.LabelNotSelected.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
            this.LabelNotSelected.BackColor = System.Drawing.SystemColors.Window;
            this.LabelNotSelected.Location = new System.Drawing.Point(8, 24);
            this.LabelNotSelected.Name = "LabelNotSelected";
            this.LabelNotSelected.Size = new System.Drawing.Size(176, 23);
            this.LabelNotSelected.TabIndex = 9;
            this.LabelNotSelected.Text = "#Объект не выделен";
            this.LabelNotSelected.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // gridInspector
            // 
            this.gridInspector.Dock = DockStyle.None;
            this.gridInspector.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.gridInspector.Location = new System.Drawing.Point(0, 0);
            this.gridInspector.Name = "gridInspector";
            this.gridInspector.Size = new System.Drawing.Size(192, 248);
            this.gridInspector.TabIndex = 8;
            // 
            // Header
            // 
            this.Header.BackColor = System.Drawing.Color.RoyalBlue;
            this.Header.CanDragForm = true;
            this.Header.Dock = System.Windows.Forms.DockStyle.Top;
            this.Header.Location = new System.Drawing.Point(0, 0);
            this.Header.Name = "Header";
            this.Header.Size = new System.Drawing.Size(192, 24);
            this.Header.TabIndex = 9;
            this.Header.TabStop = false;
            this.Header.Paint += new System.Windows.Forms.PaintEventHandler(this.Header_Paint);
            // 
            // ObjectInspector
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(198, 278);
            this.ControlBox = false;            
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(160, 200);
            this.Name = "ObjectInspector";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ObjectInspector_KeyDown);
            this.Deactivate += new System.EventHandler(this.ObjectInspector_Deactivate);
            this.FormPanelMain.ResumeLayout(false);
            this.pnl.ResumeLayout(false);
        }
        #endregion

        #region language

        /// <summary>
        /// Язык для ObjectInspector и его компонентов
        /// </summary>
        protected virtual string LangPrefComp
        {
            // Derived inspectors can override this to read property captions and combo texts from
            // another language branch.
            get
            {
                return m_LangPrefComp;
            }
        }

        /// <summary>
        /// Заполнить свойства языкозависимых контролов
        /// </summary>
        private void SetLanguage()
        {
            // Replaces the designer's "#"-prefixed placeholder texts with localized strings. The
            // Russian literals are passed to Lang.Get as the default texts.
            LabelNoProperties.Text = Lang.Get(m_LangPref + "noprops1", "У объекта нет свойств");
            LabelEmpty.Text = Lang.Get(m_LangPref + "noprops", "У объектов нет общих свойств");
            LabelNotSelected.Text = Lang.Get(m_LangPref + "noobject", "Объект не выделен");
        }

        #endregion

        #region abstract

        /// <summary>
        /// Текущий скрипт
        /// </summary>
        public abstract CScriptHandle Script { get; }
        
        /// <summary>
        /// Наличие раздела Данные в инспекторе для данного объекта
        /// </summary>
        public abstract CFormData FormData { get; }

        /// <summary>
        /// Обработчик обновления данных
        /// </summary>
        public abstract void FormDataRefresh();

        #endregion

        /// <summary>
        /// Maps each property name to the Attribute[3] array built by FillPropertyGrid.
        /// WriteValueToProperty and the button handlers look up the focused row's Key here to get
        /// its PropertyParams.
        /// </summary>
        protected Hashtable Attrs
        {
            get
            {
                return m_htAttributes;
            }
        }

        /// <summary>
        /// Отобразить информацию об объекте
        /// </summary>
        /// <param name="SelectedCollection">Выделенные объекты</param>
        public void ShowObjectParams(IList SelectedCollection)
        {
            // A fresh display passes bIsRefresh false, so FillGridRow creates new rows instead of
            // updating existing ones.
            ShowObjectParams(SelectedCollection, false);
        }
        
        /// <summary>
        /// Обновить грид
        /// </summary>
        protected void RefreshGrid()
        {
            // Redraws from the current SelectedCollection in refresh mode, so rows are found by
            // key and overwritten rather than added.
            ShowObjectParams(SelectedCollection, true);

            // Caching the focused row's text here means that a later commit of that row starts
            // from what the grid now shows.
            InspectorGrid.CEditorRow oSelectedRow = gridInspector.FocusedRow;
            if (oSelectedRow != null)
                m_sSelectedEditorText = oSelectedRow.ToString();
        }

        /// <summary>
        /// Отобразить информацию об объекте
        /// </summary>
        /// <param name="SelectedCollection">Выделенные объекты</param>
        protected virtual void ShowObjectParams(IList SelectedCollection, bool bIsRefresh)
        { }

        /// <summary>
        /// Отметить, что объект был изменен
        /// </summary>
        protected virtual void SetModifiedFlag()
        { }

        #region inheritance

        /// <summary>
        /// Свойство, хранящее признак выбранного редактора
        /// </summary>
        private EEditorType m_eSelectedEditorType;
        /// <summary>
        /// Текст над выбранным редактором
        /// </summary>
        private string m_sSelectedEditorText;
        /// <summary>
        /// Значение над выбранным редактором
        /// </summary>
        private object m_oSelectedEditorValue;
        /// <summary>
        /// Флаг, указывает, было ли изменено значение в режиме "Текст"
        /// </summary>
        private bool m_bIsInlineTextChanged;
        
		/// <summary>
		/// Возможные редакторы значений
		/// </summary>
        protected EExecuterMode m_eExecuterMode;
		/// <summary>
		/// Коллекция выделенных объектов
		/// </summary>
        protected IList SelectedCollection;
        /// <summary>
        /// Коллекция атрибутов
        /// </summary>
        private Hashtable m_htAttributes;

        #region grid

        /// <summary>
        /// The text pair is shared by every TextEdit row, because SetEditorText hands out these
        /// instances instead of creating new ones. All six editors are coloured together in
        /// UpdateColors.
        /// </summary>
        private ORepositoryItemButtonEdit btnEdit_Editable;
        private ORepositoryItemButtonEdit btnEdit_Readonly;
        private ORepositoryItemComboBox cbxEdit_Editable;
        private ORepositoryItemComboBox cbxEdit_Readonly;
        private ORepositoryItemTextBox txtEdit_Editable;
        private ORepositoryItemTextBox txtEdit_Readonly;

        /// <summary>
        /// Инициализация грида
        /// </summary>
        private void InitializeGridControl()
        {
            #region _btnEdit_Editable

            // Enter and KeyPress store the editor's position in the shared fields, and
            // ButtonPressed clears the recorded editor kind.
            btnEdit_Editable = new ORepositoryItemButtonEdit();
            this.btnEdit_Editable.Name = "btnEdit_Editable";
            this.btnEdit_Editable.ButtonPressed += new ButtonPressedEventHandler(this.Editor_ButtonPressed);
            this.btnEdit_Editable.Enter += new EventHandler(this.Editor_Enter);
            this.btnEdit_Editable.Leave += new EventHandler(this.Editor_Leave);
            this.btnEdit_Editable.KeyPress += new KeyPressEventHandler(this.Editor_KeyPress);

            #endregion

            #region _btnEdit_Readonly

            // This read-only button editor has the same four handlers as the editable one.
            btnEdit_Readonly = new ORepositoryItemButtonEdit();
            this.btnEdit_Readonly.Name = "btnEdit_Readonly";
            this.btnEdit_Readonly.ButtonPressed += new ButtonPressedEventHandler(this.Editor_ButtonPressed);
            this.btnEdit_Readonly.Enter += new EventHandler(this.Editor_Enter);
            this.btnEdit_Readonly.Leave += new EventHandler(this.Editor_Leave);
            this.btnEdit_Readonly.KeyPress += new KeyPressEventHandler(this.Editor_KeyPress);

            #endregion

            #region _cbxEdit_Editable

            // Combo editors only hook Enter, so typing in a combo does not set
            // m_bIsInlineTextChanged.
            cbxEdit_Editable = new galriTra.Controls.ORepositoryItemComboBox();
            this.cbxEdit_Editable.Name = "cbxEdit_Editable";
            this.cbxEdit_Editable.Enter += new EventHandler(this.Editor_Enter);

            #endregion

            #region _cbxEdit_Readonly

            // The read-only combo is wired the same way as the editable one.
            cbxEdit_Readonly = new galriTra.Controls.ORepositoryItemComboBox();
            this.cbxEdit_Readonly.Name = "cbxEdit_Readonly";
            this.cbxEdit_Readonly.Enter += new EventHandler(this.Editor_Enter);

            #endregion

            #region _txtEdit_Editable

            // TextEdit_Enter records the position through SetSelectedPosition, and the Leave
            // handler does nothing.
            txtEdit_Editable = new ORepositoryItemTextBox();
            this.txtEdit_Editable.Name = "txtEdit_Editable";
            this.txtEdit_Editable.Enter += new EventHandler(this.TextEdit_Enter);
            this.txtEdit_Editable.Leave += new EventHandler(this.TextEdit_Leave);

            #endregion

            #region _txtEdit_Readonly

            // Both text editors share the same pair of handlers, so only Editable versus Readonly
            // differs between them.
            txtEdit_Readonly = new ORepositoryItemTextBox();
            this.txtEdit_Readonly.Name = "txtEdit_Readonly";
            this.txtEdit_Readonly.Enter += new EventHandler(this.TextEdit_Enter);
            this.txtEdit_Readonly.Leave += new EventHandler(this.TextEdit_Leave);

            #endregion

            // The grid is not docked, and pnl_Resize sets its bounds to pnl's client rectangle.
            gridInspector.Dock = DockStyle.None;

            // CellValueChanged is the path that commits edits to the objects. FocusedRowChanged
            // only records the row index.
            gridInspector.CellValueChanged += new InspectorGrid.CellValueChangedEventHandler(gridInspector_CellValueChanged);
            gridInspector.FocusedRowChanged += new InspectorGrid.FocusedRowChangedEventHandler(gridInspector_FocusedRowChanged);
        }

        #endregion

        /// <summary>
        /// Порождение и инициализация класса окон с параметрами
        /// </summary>
        protected void Init()
        {
            // A derived class calls this once the colour group is known. Every dialog handler
            // except the colour one uses these fields without creating them, and each call
            // replaces all five dialogs with new instances.
            m_ArgForm = new galriTra.Controls.ArgumentForm(this.ColorGroup);
            m_FormElements = new FormElements(this.ColorGroup);

            m_FormColumns = new FormColumns(this.ColorGroup);
            m_FormSave = new FormDataSave(this.ColorGroup);
            m_FormImageSource = new FormDataImageSource(this.ColorGroup);

            m_FormColor = new ColorDialog();
        }

        /// <summary>
        /// Цветовой набор для инспектора объектов
        /// </summary>
        public abstract EColorGroup ColorGroup {get;}

        /// <summary>
        /// обновление видимых строк в инспекторе
        /// </summary>
        public void UpdateVisibilityRows2()
        {
            // The boolean from BeginUpdate decides whether the finally block calls EndUpdate.
            bool bChanged = gridInspector.BeginUpdate();
            try
            {
                // Holds one flag per row, all starting hidden, and is indexed the same way as
                // gridInspector.Rows.
                ArrayList visibilities = new ArrayList();
                for (int i = 0; i < gridInspector.Rows.Count; i++)
                {
                    visibilities.Add(false);
                }

                //каждое свойство объекта может иметь атрибут Depend с условиями для его видимости
                //составляем список таких параметров и заполняем их видимость для начала из атрибута по умолчанию DefaultVisible
                Hashtable needtoCalc = new Hashtable();

                // First pass. A row whose property has no Depend attribute is always visible. For
                // a row with one, only the first Depend is kept under the row index for the third
                // pass.
                for (int i = 0; i < gridInspector.Rows.Count; i++)
                {
                    InspectorGrid.CEditorRow row = gridInspector.Rows[i];
                    PropertyInfo pi = row.TagPropertyInfo as PropertyInfo;
                    // Inherited attributes count here (inherit true), unlike the lookups in
                    // FillPropertyGrid.
                    Object[] objAttrs = pi.GetCustomAttributes(typeof(Depend), true);
                    if (objAttrs.Length == 0)
                        visibilities[i] = true;

                    else
                    {
                        Depend dependAttr = objAttrs[0] as Depend;
                        needtoCalc[i] = dependAttr;
                    }

                }

                // Second pass. Each row's current value is stored under its PropertyParams JSON
                // key, so a Depend condition can refer to sibling properties by that key. If two
                // rows share a key, the later row wins.
                FieldContext context = new FieldContext();

                for (int i = 0; i < gridInspector.Rows.Count; i++)
                {
                    InspectorGrid.CEditorRow row = gridInspector.Rows[i];
                    PropertyInfo pi = row.TagPropertyInfo as PropertyInfo;
                    PropertyParams attrTempParam = null;
                    // Every row has PropertyParams, because FillGridRow only adds a row when slot
                    // 0 holds PropertyParams.
                    Object[] paramsAttrs = pi.GetCustomAttributes(typeof(PropertyParams), true);
                    if (paramsAttrs.Length > 0)
                    {
                        attrTempParam = (PropertyParams)paramsAttrs[0];
                    }

                    Object o = row.Value;
                    context.hash[attrTempParam.m_sJsonKey] = o;
                }

                // Third pass. The row starts from DefaultVisible, and only a bool result of the
                // condition replaces it. A non-bool result or an exception (which is logged)
                // leaves the default, so a condition that evaluates to false hides the row even
                // when DefaultVisible is true.
                for (int i = 0; i < gridInspector.Rows.Count; i++)
                {
                    Depend dependAttr = needtoCalc[i] as Depend;
                    if (dependAttr != null)
                    {
                        visibilities[i] = dependAttr.DefaultVisible;
                        //определяемся с видимостью каждого объекта и записываем ее в список visibilities
                        try
                        {
                            object o = lanvaria.Objects.Eval.Calculate(dependAttr.DependCondition, context);
                            if (o is bool)
                            {
                                visibilities[i] = (bool)o;
                            }
                        }
                        catch (Exception ex)
                        {
                            ClientStatic.Log(ex.ToString());
                        }
                    }

                }

                //в конце проходим по списку visibilities и опеределяем видимость для каждого свойства
                for (int i = gridInspector.Rows.Count - 1; i >= 0; i--)
                {
                    // Rows are switched in reverse order, and every row is set explicitly, so a
                    // row hidden earlier becomes visible again when its condition turns true.
                    bool bVisible = (bool)visibilities[i];

                    if (bVisible)
                        gridInspector.Rows[i].Visible = true;
                    else
                        gridInspector.Rows[i].Visible = false;
                }


            }
            finally
            {
                // The update batch is closed even when a pass throws.
                if (bChanged)
                    gridInspector.EndUpdate();
            }
        }



        #region filling grid

        /// <summary>
        /// Заносит в грид свойства объекта
        /// </summary>
        /// <param name="DataObject">Объект, свойства которого мы хотим отобразить</param>
        protected void FillPropertyGrid(IDataObject DataObject, bool bIsRefresh)
        {
            // DataLine objects get no rows at all. Only the "no properties" label is shown.
            if (DataObject is lanvaria.Service.ScriptLogicSpace.Talk.Form.DataLine)
            {
                LabelNoProperties.Visible = true;
                return;
            }

            // Every public property is considered, in the order GetProperties returns them.
            System.Type type = DataObject.GetType();
            PropertyInfo[] pi = type.GetProperties();
            // The type number comes from m_Type on either of the two data object bases and stays 0
            // for any other object. It becomes part of the caption language keys.
            int ObjectType = 0;

            AbstractDataObject osl = DataObject as AbstractDataObject;
            if (osl != null)
                ObjectType = (int)osl.m_Type;


            else
            {
                AbstractDataWebObject osw = DataObject as AbstractDataWebObject;
                if (osw != null)
                    ObjectType = (int)osw.m_Type;
            }

            // Each property gets a three-slot array: PropertyParams in slot 0 and Items in slot 1,
            // while slot 2 is not set here. Inherited attributes are ignored (inherit false).
            foreach (PropertyInfo py in pi)
            {
                //атрибуты каждого свойства
                object[] paramsAttrs = py.GetCustomAttributes(typeof(PropertyParams), false);
                object[] itemsAttrs = py.GetCustomAttributes(typeof(Items), false);
                System.Attribute[] Attributes = new System.Attribute[3];
                if (paramsAttrs.Length > 0)
                {
                    PropertyParams paramsAttr = (PropertyParams)paramsAttrs[0];
                    // The attribute instance is stamped with the object type and its owning
                    // property, which SetRow and FillCombo later use to build language keys.
                    paramsAttr.ObjectType = ObjectType;
                    paramsAttr.ParentPropertyInfo = py;
                    Attributes[0] = paramsAttr;
                }
                if (itemsAttrs.Length > 0)
                {
                    Items itemsAttr = (Items)itemsAttrs[0];
                    itemsAttr.ObjectType = ObjectType;
                    itemsAttr.ParentPropertyInfo = py;
                    Attributes[1] = itemsAttr;
                }

                // Hashtable.Add throws for a name that is already present, and entries are keyed
                // by property name alone. Attrs therefore must not already hold these names when a
                // fill starts.
                Attrs.Add(py.Name, Attributes);
                object oValue = py.GetValue(DataObject, null);
                // The value is read once here, and FillGridRow decides whether it becomes a row.
                FillGridRow(py, Attributes, oValue, bIsRefresh);
            }

            // The "no properties" label is shown when the grid has no rows after the fill.
            LabelNoProperties.Visible = gridInspector.Rows.Count == 0;
        }

        /// <summary>
        /// Заполняет одну строку грида инспектора
        /// </summary>
        protected void FillGridRow(PropertyInfo Pi, System.Attribute[] Attrs, object oValue, bool bIsRefresh)
        {
            InspectorGrid.CEditorRow nRow;

            // Refresh mode expects a row with this property name to exist already. It rewrites
            // that row's caption, value and editor and adds nothing.
            if (bIsRefresh)
            {
                nRow = gridInspector.Rows.GetByKey(Pi.Name);
                SetRow(ref nRow, Pi, Attrs, oValue);
                return;
            }

            // Outside refresh mode, a property without PropertyParams in slot 0 gets no row.
            BasePropertyParams attrParams = SelectAttributeParams(Attrs);
            if (attrParams == null)
                return;

            // The row Key is the property name. WriteValueToProperty uses it with GetProperty, and
            // the button handlers use it to index Attrs.
            InspectorGrid.CEditorRow row = new InspectorGrid.CEditorRow();
            row.Key = Pi.Name;
            row.TagPropertyInfo = Pi;

            SetRow(ref row, Pi, Attrs, oValue);
            gridInspector.Rows.Add(row);
        }

        private void SetRow(ref InspectorGrid.CEditorRow Row, PropertyInfo Pi, System.Attribute[] Attrs, object oValue)
        {
            BasePropertyParams attrParams = SelectAttributeParams(Attrs);
            if (attrParams == null)
                return;

            // For LangPrefComp "cli.modules.admin.scripts.formobjects.", type 3 and property
            // Caption, the key is "cli.modules.admin.scripts.formobjects.3.Props.Caption". The
            // default text is m_sCaption with leading '#' removed.
            string sPropLangPref = LangPrefComp + attrParams.ObjectType.ToString() + ".Props." + attrParams.ParentPropertyInfo.Name;
            string sFieldName = Lang.Get(sPropLangPref, attrParams.m_sCaption.TrimStart('#'));
            Row.Caption = sFieldName;
            // This is the index a newly appended row would get. It is passed on to the editor
            // setters.
            int iRowHandle = gridInspector.Rows.Count;
            IRepositoryItem cellEditor = null;

            object oResultCellValue = null;

            // The editor is chosen by the field type. Any field type not listed leaves both the
            // editor and the value null.
            switch (attrParams.m_eFieldType)
            {
                case EFieldType.TextEdit:

                    {
                        SetEditorText(out cellEditor, iRowHandle, Attrs, oValue, out oResultCellValue);
                        Row.Value = oResultCellValue; break;
                    }
                case EFieldType.ButtonEdit:
                    {
                        SetEditorButton(out cellEditor, iRowHandle, Attrs, oValue, out oResultCellValue);
                        Row.Value = oResultCellValue; break;
                    }
                case EFieldType.ComboEdit:
                    {
                        SetEditorCombo(out cellEditor, iRowHandle, Attrs, oValue, out oResultCellValue);
                        break;
                    }
            }

            // Assigned after the switch so the combo case also gets its value: the matching
            // CObjectString, or null when no item matched.
            Row.Value = oResultCellValue;
            // Colour values tint the row background with the stored colour.
            if (oResultCellValue is CColorInScript)
                Row.BackColor = (oResultCellValue as CColorInScript).Colour;
            // SetRowProperties has an empty body, so this call changes nothing.
            SetRowProperties(ref Row);
            Row.ColumnEdit = cellEditor;
        }

        /// <summary>
        /// Устанавливает редактор EditText для редактируемых атрибутов
        /// </summary>
        private void SetEditorText(out IRepositoryItem Editor, int nRowIndex, System.Attribute[] Attrs, object oValue, out object oReturnValue)
        {
            // Hour fields are always shown through the read-only editor whatever m_bCanEdit says.
            // A value is displayed only for the None, Hour, Naming and WebNaming fill types. Every
            // other fill type shows an empty cell.
            Editor = null;
            oReturnValue = null;

            BasePropertyParams attrParams = SelectAttributeParams(Attrs);
            // An empty array or a missing parameter leaves both outputs null.
            if (Attrs.Length < 1 || attrParams == null)
                return;

            bool bCanEdit = attrParams.m_bCanEdit;
            if (EFieldFillType.Hour == attrParams.m_eFieldFillType)
                bCanEdit = false;

            // Every text row shares one of the two instances, so per-row handlers cannot be
            // attached here.
            Editor = bCanEdit ? txtEdit_Editable : txtEdit_Readonly;

            if (attrParams.m_eFieldFillType == EFieldFillType.None ||
                EFieldFillType.Hour == attrParams.m_eFieldFillType ||
                EFieldFillType.Naming == attrParams.m_eFieldFillType ||
                EFieldFillType.WebNaming == attrParams.m_eFieldFillType)
                oReturnValue = oValue;
        }

        /// <summary>
        /// Устанавливает редактор EditButton для Dialog Designer атрибутов
        /// </summary>
        private void SetEditorButton(out IRepositoryItem Editor, int nRowIndex, System.Attribute[] Attrs, object oValue, out object oReturnValue)
        {
            // Unlike text rows, each button row gets its own editor, so the handlers attached here
            // belong to this row only. A read-only editor hides its text box and leaves only the
            // button.
            Editor = null;

            BasePropertyParams attrParams = SelectAttributeParams(Attrs);

            bool bCanEdit = attrParams.m_bCanEdit;
            Editor = new galriTra.Controls.ORepositoryItemButtonEdit();
            Editor.ColorGroup = this.m_ColorGroup;
            galriTra.Controls.ORepositoryItemButtonEdit EditorButton = Editor as galriTra.Controls.ORepositoryItemButtonEdit;
            EditorButton.ReadOnly = !bCanEdit;
            EditorButton.Properties.TextEditStyle = bCanEdit ? TextEditStyles.Standard : TextEditStyles.HideTextEditor;
            // The generic handler is attached first and sets the recorded editor kind to etNone
            // before the specific dialog handler below runs.
            EditorButton.ButtonPressed += new ButtonPressedEventHandler(this.Editor_ButtonPressed);

            // The fill type picks the one dialog the button opens. A fill type not listed opens
            // nothing beyond the generic handler.
            switch (attrParams.m_eFieldFillType)
            {
                case EFieldFillType.FormSourceGroup:
                    EditorButton.ButtonPressed += new ButtonPressedEventHandler(this.Editor_ButtonPressed_DataSource);
                    break;
                case EFieldFillType.FormSourceBinded:
                    EditorButton.ButtonPressed += new ButtonPressedEventHandler(this.Editor_ButtonPressed_DataSourceBinded);
                    break;
                case EFieldFillType.GroupQuery:
                    EditorButton.ButtonPressed += new ButtonPressedEventHandler(this.Editor_ButtonPressed_DataSourceGroup);
                    break;
                case EFieldFillType.FormImageSource:
                    EditorButton.ButtonPressed += new ButtonPressedEventHandler(this.Editor_ButtonPressed_DataImageSource);
                    break;
                case EFieldFillType.GroupSave:
                    EditorButton.ButtonPressed += new ButtonPressedEventHandler(this.Editor_ButtonPressed_DataSave);
                    break;
                case EFieldFillType.FormElements:
                    EditorButton.ButtonPressed += new ButtonPressedEventHandler(this.Editor_ButtonPressed_FormElements);
                    break;
                case EFieldFillType.FormColumns:
                    EditorButton.ButtonPressed += new ButtonPressedEventHandler(this.Editor_ButtonPressed_FormColumns);
                    break;
                case EFieldFillType.FormArgument:
                    EditorButton.ButtonPressed += new ButtonPressedEventHandler(this.Editor_ButtonPressed_FormArgument);
                    break;
                // Colour rows also re-tint the editor when it gains focus and whenever its value
                // changes.
                case EFieldFillType.Color:
                    EditorButton.ButtonPressed += new ButtonPressedEventHandler(this.Editor_ButtonPressed_FormColor);
                    EditorButton.Enter += new System.EventHandler(this.editor_Color_Enter);
                    EditorButton.EditValueChanged += new System.EventHandler(this.editor_Color_EditValueChanged);
                    break;
            }

            // The property value is passed through unchanged as the cell value.
            oReturnValue = oValue;
            // These handlers are attached last, so Enter records the position only after the
            // colour handler above has tinted the editor.
            EditorButton.Enter += new EventHandler(this.Editor_Enter);
            EditorButton.Leave += new EventHandler(this.Editor_Leave);
            EditorButton.KeyPress += new KeyPressEventHandler(this.Editor_KeyPress);
        }

        /// <summary>
        /// Устанавливает редактор EditCombo для комбинированных списков
        /// </summary>
        private void SetEditorCombo(out IRepositoryItem Editor, int nRowIndex, System.Attribute[] Attrs, object oValue, out object oReturnValue)
        {
            // A combo is only created when slot 1 holds an Items attribute. Only the BoolCombo
            // fill type fills its list, so other fill types get an empty combo and a null cell
            // value.
            Editor = null;
            oReturnValue = null;

            BasePropertyParams attrParams = SelectAttributeParams(Attrs);
            if (Attrs.Length < 2 || !(Attrs[1] is Items))
                return;

            bool bCanEdit = attrParams.m_bCanEdit;
            Editor = new galriTra.Controls.ORepositoryItemComboBox();
            Editor.ColorGroup = this.m_ColorGroup;
            galriTra.Controls.ORepositoryItemComboBox EditorCombo = Editor as galriTra.Controls.ORepositoryItemComboBox;
            EditorCombo.Properties.TextEditStyle = bCanEdit ? TextEditStyles.Standard : TextEditStyles.HideTextEditor;
            // Ten visible rows, and sorting is off so items keep the order of the Items
            // collection.
            EditorCombo.Properties.DropDownRows = 10;
            EditorCombo.Properties.Sorted = false;
            EditorCombo.Enter += new EventHandler(this.Editor_Enter);

            //в зависимости от типа заполняем комбо
            if (EFieldFillType.BoolCombo == attrParams.m_eFieldFillType)
                FillCombo(ref EditorCombo, (Items)Attrs[1], nRowIndex, oValue, out oReturnValue);
        }

        /// <summary>
        /// Заполняет комбо
        /// </summary>
        /// <param name="Combo">Комбо, которое нужно заполнить</param>
        /// <param name="Attr">Атрибут, содержащий параметры заполнения комбо</param>
        private void FillCombo(ref galriTra.Controls.ORepositoryItemComboBox Combo, lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines.Items Attr, int rowindex, object oValue, out object oReturnValue)
        {
            // Each entry of ItemCollection becomes a CObjectString of its key and its localized
            // caption. The entry whose key Equals the property value becomes the cell value, and
            // if several match, the last one wins.
            oReturnValue = null;

            Combo.Properties.BeginUpdate();

            Combo.Properties.Items.Clear();
            ArrayList al = new ArrayList();
            for (int i = 0; i < Attr.ItemCollection.Count; i++)
            {
                string sCaption = Attr.ItemCollection.Values[i] as string;
                object nIndex = Attr.ItemCollection.Keys[i];
                // A caption such as "#cbxElementType###ElementType" is first stripped to
                // "cbxElementType###ElementType".
                sCaption = sCaption.TrimStart('#');

                //шаблон вида: cbxElementType###ElementType
                int iPos = sCaption.IndexOf("###");
                // Example: iPos is 14, so sEnumName becomes "ElementType" and sCaption
                // "cbxElementType". The key is LangPrefComp + type + ".props." + property +
                // "_ElementType", written with lowercase "props". A "###" at position 0 is not
                // treated as a template.
                if (iPos > 0)
                {
                    string sEnumName = sCaption.Remove(0, iPos + 3);
                    sCaption = sCaption.Substring(0, iPos);
                    string sKeyRef = LangPrefComp + Attr.ObjectType.ToString() + ".props." + Attr.ParentPropertyInfo.Name + "_" + sEnumName;
                    sCaption = Lang.Get(sKeyRef, sCaption);
                }

                // The selected value is a separate CObjectString instance from the one added to
                // the list.
                if (nIndex.Equals(oValue))
                    oReturnValue = new CObjectString(nIndex, sCaption);

                al.Add(new CObjectString(nIndex, sCaption));
            }
            // The list is rebuilt between BeginUpdate and EndUpdate, replacing any earlier items.
            Combo.Properties.Items.AddRange(al);
            Combo.Properties.EndUpdate();
        }

        #endregion


        #region editors initialization

        /// <summary>
        /// Определяет, какое действие нужно выполнить с выбранным атрибутом
        /// </summary>
        private void WriteValueToProperty(IRepositoryItem sender)
        {
            // The sender is ignored. The write is driven entirely by the editor kind recorded
            // earlier by the Enter, KeyPress or CellValueChanged handlers.
            WriteValueToProperty(m_eSelectedEditorType);
        }

        private void WriteValueToProperty(EEditorType eEditorType)
        {
            object oRetVal;
            WriteValueToProperty(eEditorType, out oRetVal);
        }

        /// <summary>
        /// Returns 1 only when a number typed into a None text field is rejected, with oRetValue
        /// set to the property's current value. Every other path returns 0. oRetValue also carries
        /// the restored value when DataSync rejects the new one.
        /// </summary>
        protected virtual int WriteValueToProperty(EEditorType eEditorType, out object oRetValue)
        {
            oRetValue = null;
            // etNone is what Editor_ButtonPressed and the finally block leave behind, so no write
            // happens until a handler records a kind again.
            if (eEditorType == EEditorType.etNone)
                return 0;
            try
            {
                if (SelectedCollection == null)
                    return 0;

                IDataObject osl;
                System.Reflection.PropertyInfo oPI;
                object oTempValue;
                // The focused row's property is set on each selected item in turn. An IForm
                // contributes its Data object, while an IDataObject is used directly.
                foreach (object oRow in SelectedCollection)
                {
                    osl = null;

                    if (oRow is IForm)
                        osl = (oRow as IForm).Data;

                    else if (oRow is IDataObject)
                        osl = oRow as IDataObject;

                    // The property is looked up by the focused row's Key on each object's own
                    // type. An object without that property gets null here and is skipped at the
                    // write step.
                    oPI = osl.GetType().GetProperty(gridInspector.FocusedRow.Key);

                    oTempValue = null;

                    switch (eEditorType)
                    {
                        // A combo value is written as the CObjectString key. Any other stored
                        // value is written as null.
                        case EEditorType.etComboEdit:
                            {
                                if (m_oSelectedEditorValue is CObjectString)
                                    oTempValue = (m_oSelectedEditorValue as CObjectString).ObjIndex;
                                else
                                    oTempValue = null;
                                break;
                            }
                        // For button fields, the fill type from the row's attributes decides how
                        // the value to write is built.
                        case EEditorType.etButtonEdit:
                            {
                                InspectorGrid.CEditorRow oSelectedRow = gridInspector.FocusedRow;
                                // When Attrs is empty the method leaves at once, and the finally
                                // block still resets the editor kind.
                                if (Attrs.Count == 0)
                                    return 0;
                                System.Attribute[] oAttrs = Attrs[oPI.Name] as System.Attribute[];
                                BasePropertyParams attrParams = SelectAttributeParams(oAttrs);
                                switch (attrParams.m_eFieldFillType)
                                {
                                    // Source fields write a copy of the row's argument. A plain
                                    // string row value is turned into a String Value argument that
                                    // also replaces the row value. If the user typed in the cell,
                                    // the argument is forced to a Value type and the typing flag
                                    // is cleared.
                                    case EFieldFillType.FormSourceGroup:
                                    case EFieldFillType.FormSourceBinded:
                                        CArgument oArg = null;
                                        if (oSelectedRow.Value is CArgument)
                                        {
                                            oArg = (oSelectedRow.Value as CArgument).GetAnotherExample() as CArgument;
                                            oTempValue = oArg;
                                        }
                                        else if (oSelectedRow.Value is CDataArgument)
                                        {
                                            oTempValue = (oSelectedRow.Value as CDataArgument).GetAnotherExample() as CDataArgument;
                                            oArg = (oTempValue as CDataArgument).Argument;
                                        }
                                        else if (oSelectedRow.Value is string)
                                        {
                                            oArg = new CArgument();
                                            oArg.ArgType = EArgumentType.Value;
                                            oArg.Value = oSelectedRow.Value;
                                            oArg.VarType = EVarType.String;
                                            oSelectedRow.Value = oArg;
                                            oTempValue = oArg;
                                        }

                                        if (m_bIsInlineTextChanged)
                                        {
                                            m_bIsInlineTextChanged = false;
                                            oArg.ArgType = EArgumentType.Value;
                                        }

                                        // Value arguments take the last recorded text, parsed by
                                        // VarType. With Int, "42" becomes 42, while "4x" fails to
                                        // parse and is stored as the text "4x". DateTime is parsed
                                        // the same way, and other types keep the text.
                                        if (oArg.ArgType == EArgumentType.Value)
                                        {
                                            try
                                            {
                                                switch (oArg.VarType)
                                                {
                                                    case EVarType.Int:
                                                        oArg.Value = int.Parse(m_sSelectedEditorText);
                                                        break;
                                                    case EVarType.DateTime:
                                                        oArg.Value = DateTime.Parse(m_sSelectedEditorText);
                                                        break;
                                                    default:
                                                        oArg.Value = m_sSelectedEditorText;
                                                        break;
                                                }
                                            }
                                            catch
                                            {
                                                oArg.Value = m_sSelectedEditorText;
                                            }
                                        }
                                        break;
                                    // The group and dialog fill types write the row value as-is
                                    // when it has the expected type, and null otherwise.
                                    case EFieldFillType.GroupQuery:
                                    case EFieldFillType.GroupSave:
                                        oTempValue = oSelectedRow.Value as DataSave;
                                        break;
                                    case EFieldFillType.FormImageSource:
                                        oTempValue = oSelectedRow.Value as DataImageSource;
                                        break;
                                    case EFieldFillType.FormElements:
                                        oTempValue = oSelectedRow.Value as FormComboBoxColection;
                                        break;
                                    case EFieldFillType.FormColumns:
                                        oTempValue = oSelectedRow.Value as GridColumnsColection;
                                        break;
                                    case EFieldFillType.Color:
                                        oTempValue = oSelectedRow.Value as lanvaria.Service.ScriptLogicSpace.CColorInScript;
                                        break;
                                }

                                break;
                            }
                        // For text fields, the fill type decides how the recorded text turns into
                        // the value to write.
                        case EEditorType.etTextEdit:
                            {
                                InspectorGrid.CEditorRow oSelectedRow = gridInspector.FocusedRow;
                                if (Attrs.Count == 0)
                                    return 0;

                                System.Attribute[] oAttrs = Attrs[oPI.Name] as System.Attribute[];
                                BasePropertyParams attrParams = SelectAttributeParams(oAttrs);
                                switch (attrParams.m_eFieldFillType)
                                {
                                    // Numeric properties accept only non-negative numbers. With
                                    // "12" the value 12 is written. With "-3" or "abc" an error is
                                    // shown and 1 is returned, which also stops any later object
                                    // in the selection from being processed.
                                    case EFieldFillType.None:
                                        if (typeof(int) == oPI.PropertyType)
                                        {
                                            int temp;
                                            try
                                            {
                                                try
                                                {
                                                    temp = Convert.ToInt32(m_sSelectedEditorText);
                                                    oTempValue = temp;
                                                }
                                                catch
                                                {
                                                    throw new Exception("");
                                                }
                                                if (temp < 0)
                                                    throw new Exception("");
                                            }
                                            catch
                                            {
                                                string sCaption = "Неверный формат";
                                                sCaption = Lang.Get(m_LangPref + "notify.incorrectformat", sCaption);
                                                ClientStatic.Notify.ShowError(sCaption);
                                                oRetValue = oPI.GetValue(osl, null);
                                                return 1;
                                            }

                                        }
                                        else
                                            if (typeof(float) == oPI.PropertyType)
                                        {
                                            float temp;
                                            try
                                            {
                                                try
                                                {
                                                    temp = (float)Convert.ToDouble(m_sSelectedEditorText);
                                                    oTempValue = temp;
                                                }
                                                catch
                                                {
                                                    throw new Exception("");
                                                }
                                                if (temp < 0)
                                                    throw new Exception("");
                                            }
                                            catch
                                            {
                                                string sCaption = "Неверный формат";
                                                sCaption = Lang.Get(m_LangPref + "notify.incorrectformat", sCaption);
                                                ClientStatic.Notify.ShowError(sCaption);
                                                oRetValue = oPI.GetValue(osl, null);
                                                return 1;
                                            }
                                        }
                                        else if (typeof(string) == oPI.PropertyType)
                                        {
                                            oTempValue = m_sSelectedEditorText;
                                        }

                                        break;
                                    // Naming fields rename the row's existing CIdentificator
                                    // instance, or a new one when the row holds none.
                                    case EFieldFillType.Naming:
                                        CIdentificator oNaming = oSelectedRow.Value as CIdentificator;
                                        if (oNaming == null)
                                            oNaming = new CIdentificator();
                                        oNaming.Name = m_sSelectedEditorText;
                                        oTempValue = oNaming;
                                        break;
                                    // WebNaming fields follow the same rule with
                                    // CWebIdentificator.
                                    case EFieldFillType.WebNaming:
                                        CWebIdentificator oWebNaming = oSelectedRow.Value as CWebIdentificator;
                                        if (oWebNaming == null)
                                            oWebNaming = new CWebIdentificator();
                                        oWebNaming.Name = m_sSelectedEditorText;
                                        oTempValue = oWebNaming;
                                        break;

                                    // Hour fields are never written. Their editor is always
                                    // read-only.
                                    case EFieldFillType.Hour:
                                        return 0;

                                }

                                break;
                            }
                    }

                    // The old value is kept so it can be restored if the object's DataSync throws
                    // InvalidPropertyValueException. Any other sync exception is only logged and
                    // the new value stays.
                    if (oPI != null)
                    {
                        object objForError = oPI.GetValue(osl, null);
                        oPI.SetValue(osl, oTempValue, null);
                        try
                        {
                            if (oRow is IDataSync)
                                (oRow as IDataSync).DataSync();
                        }
                        catch (InvalidPropertyValueException dex)
                        {
                            ClientStatic.Notify.ShowError(dex.Message);
                            oPI.SetValue(osl, objForError, null);
                            oRetValue = objForError;
                        }
                        catch (Exception ex)
                        {
                            ClientStatic.Log("ObjectInspector, sync error", ex);
                        }
                        // This is a reference comparison, so boxed numbers always differ and only
                        // writing back the very same instance skips SetModifiedFlag.
                        if (objForError != oTempValue)
                            SetModifiedFlag();
                    }
                }
                // Visibility is recomputed once all objects are written, because other rows'
                // Depend conditions may read the changed value.
                UpdateVisibilityRows2();
            }
            catch (Exception ex)
            {
                // Any other failure is logged and the method still returns 0.
                ClientStatic.Log("ObjectInspector. Error saving value of element or group", ex);
            }
            finally
            {
                // Clearing the kind makes each recorded edit commit at most once.
                m_eSelectedEditorType = EEditorType.etNone;
            }

            return 0;
        }

		/// <summary>
		/// Метод установки доступных свойств свойства
		/// </summary>
		/// <param name="Row"></param>
		private void SetRowProperties(ref InspectorGrid.CEditorRow Row)
        {
        }

		/// <summary>
		/// по типу передаваемых атрибутов определяет, какие свойства следует вывести
		/// </summary>
		protected BasePropertyParams SelectAttributeParams(System.Attribute[] Attrs)
		{

			// In DialogScripts mode the parameters are slot 0 of the array. A null or empty array
			// throws inside the try, the error is logged, and null is returned. Any other mode
			// returns null.
			BasePropertyParams attrParams = null;

            try
            {
                switch (m_eExecuterMode)
                {

                    case EExecuterMode.DialogScripts:
                        attrParams = Attrs[0] as BasePropertyParams;
                        break;

                }
            }
            catch { ClientStatic.Log("_FormDesigner: ошибка при получении атрибутов элемента формы\nПроверьте назначение атрибутов PropertyParams"); }

			return attrParams;
		}

		#endregion

        #region events

        private void TextEdit_Leave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the argument dialog on the focused row's argument, which may be a CArgument or the
        /// Argument inside a CDataArgument. The query field is hidden when the allowed argument
        /// type is ValueFirst.
        /// </summary>
        private void Editor_ButtonPressed_DataSource(object sender, ButtonPressedEventArgs e)
        {
            InspectorGrid.CEditorRow oSelectedRow = gridInspector.FocusedRow;
            CArgument oArg = null;

            if (oSelectedRow.Value is CArgument)
            {
                oArg = oSelectedRow.Value as CArgument;
            }
            else if (oSelectedRow.Value is CDataArgument)
            {
                oArg = (oSelectedRow.Value as CDataArgument).Argument;
            }

            // The allowed argument and variable types come from the row's PropertyParams, found
            // through its Key.
            System.Attribute[] oAttrs = Attrs[oSelectedRow.Key] as System.Attribute[];
            BasePropertyParams attrParams = SelectAttributeParams(oAttrs);

            m_ArgForm.Caption = Lang.Get(m_LangPref + "dlgformcaptions.value", "Подстановка значения");
            m_ArgForm.ScriptType = lanvaria.Service.ScriptLogicSpace.EScriptType.VariableOrCollection;
            m_ArgForm.allowarg = attrParams.m_eArgType;
            m_ArgForm.allowvar = attrParams.m_eVarType;
            m_ArgForm.ScriptH = Script;
            m_ArgForm.SelectedArgument = oArg;

            m_ArgForm.ShowQueryField = true;
            if (m_ArgForm.allowarg == EArgumentType.ValueFirst)
                m_ArgForm.ShowQueryField = false;

            m_ArgForm.PrepareShowing();
            m_ArgForm.ShowDialog(this.Owner);
            // On a selection, a CArgument row gets the new argument as its editor value. A
            // CDataArgument row has its inner Argument replaced in place. m_sSelectedEditorText is
            // updated so a later Value-type commit parses the new text.
            if (m_ArgForm.IsSelected)
            {
                try
                {
                    if (oSelectedRow.Value is CArgument)
                    {
                        oArg = m_ArgForm.SelectedArgument;
                        (sender as IRepositoryItem).Value = oArg;
                        m_sSelectedEditorText = oArg.ToString();
                    }
                    else if (oSelectedRow.Value is CDataArgument)
                    {
                        CDataArgument dArg = oSelectedRow.Value as CDataArgument;
                        dArg.Argument = m_ArgForm.SelectedArgument;
                        (sender as IRepositoryItem).Value = dArg;
                        m_sSelectedEditorText = dArg.ToString();
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("ObjectInspectorForm Editor_ButtonPressed_DataSource", ex);
                }
            }
        }

        /// <summary>
        /// Same flow as the data-source handler, but with the linked-field caption and no script
        /// handle passed to the dialog.
        /// </summary>
        private void Editor_ButtonPressed_DataSourceBinded(object sender, ButtonPressedEventArgs e)
        {
            InspectorGrid.CEditorRow oSelectedRow = gridInspector.FocusedRow;
            CArgument oArg = null;

            if (oSelectedRow.Value is CArgument)
            {
                oArg = oSelectedRow.Value as CArgument;
            }
            else if (oSelectedRow.Value is CDataArgument)
            {
                oArg = (oSelectedRow.Value as CDataArgument).Argument;
            }

            System.Attribute[] oAttrs = Attrs[oSelectedRow.Key] as System.Attribute[];
            BasePropertyParams attrParams = SelectAttributeParams(oAttrs);

            m_ArgForm.Caption = Lang.Get(m_LangPref + "dlgformcaptions.joinedfield", "Связанное поле");
            m_ArgForm.ScriptType = lanvaria.Service.ScriptLogicSpace.EScriptType.VariableOrCollection;
            m_ArgForm.allowarg = attrParams.m_eArgType;
            m_ArgForm.allowvar = attrParams.m_eVarType;
            m_ArgForm.ScriptH = null;
            m_ArgForm.SelectedArgument = oArg;

            m_ArgForm.ShowQueryField = true;
            if (m_ArgForm.allowarg == EArgumentType.ValueFirst)
                m_ArgForm.ShowQueryField = false;

            m_ArgForm.PrepareShowing();
            m_ArgForm.ShowDialog(this.Owner);
            if (m_ArgForm.IsSelected)
            {
                try
                {
                    if (oSelectedRow.Value is CArgument)
                    {
                        oArg = m_ArgForm.SelectedArgument;
                        (sender as IRepositoryItem).Value = oArg;
                        m_sSelectedEditorText = oArg.ToString();
                    }
                    else if (oSelectedRow.Value is CDataArgument)
                    {
                        CDataArgument dArg = oSelectedRow.Value as CDataArgument;
                        dArg.Argument = m_ArgForm.SelectedArgument;
                        (sender as IRepositoryItem).Value = dArg;
                        m_sSelectedEditorText = dArg.ToString();
                    }
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("ObjectInspectorForm Editor_ButtonPressed_DataSource", ex);
                }
            }
        }

        /// <summary>
        /// The dialog edits a copy from GetAnotherExample, so cancelling leaves the row's DataSave
        /// untouched. The row value must be a DataSave, since the copy is taken from it without a
        /// check.
        /// </summary>
        private void Editor_ButtonPressed_DataSourceGroup(object sender, ButtonPressedEventArgs e)
        {
            InspectorGrid.CEditorRow oSelectedRow = gridInspector.FocusedRow;
            DataSave arg = oSelectedRow.Value as DataSave;

            m_FormSave.Caption = Lang.Get(m_LangPref + "dlgformcaptions.values", "Подстановка значений");
            m_FormSave.ScriptH = Script;
            DataSave dsArg = (arg.GetAnotherExample()) as DataSave;
            m_FormSave.Data = dsArg;
            // ftSource sets the save dialog to source mode. The save handler uses the same dialog
            // with ftSave.
            m_FormSave.FormSaveType = EFormSaveType.ftSource;

            m_FormSave.PrepareShowing();
            m_FormSave.ShowDialog(this.Owner);

            // Only a confirmed dialog puts the edited copy into the editor.
            if (m_FormSave.IsSelected)
            {
                try
                {
                    (sender as IRepositoryItem).Value = dsArg;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("ObjectInspectorForm Editor_ButtonPressed_DataSource", ex);
                }
            }
        }

        /// <summary>
        /// Same copy-then-confirm flow for an image source.
        /// </summary>
        private void Editor_ButtonPressed_DataImageSource(object sender, ButtonPressedEventArgs e)
        {

            InspectorGrid.CEditorRow oSelectedRow = gridInspector.FocusedRow;
            DataImageSource arg = oSelectedRow.Value as DataImageSource;

            m_FormImageSource.Caption = Lang.Get(m_LangPref + "dlgformcaptions.image", "Подстановка изображения");
            DataImageSource dsArg = (arg.GetAnotherExample()) as DataImageSource;
            m_FormImageSource.Data = dsArg;
            m_FormImageSource.ScriptH = Script;
            m_FormImageSource.PrepareShowing();
            m_FormImageSource.ShowDialog(this.Owner);

            if (m_FormImageSource.IsSelected)
            {
                try
                {
                    (sender as IRepositoryItem).Value = dsArg;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("ObjectInspectorForm Editor_ButtonPressed_DataImageSource", ex);
                }
            }
        }

        /// <summary>
        /// Same dialog and flow as the group handler, but in ftSave mode with the save caption.
        /// </summary>
        private void Editor_ButtonPressed_DataSave(object sender, ButtonPressedEventArgs e)
        {
            InspectorGrid.CEditorRow oSelectedRow = gridInspector.FocusedRow;
            DataSave arg = oSelectedRow.Value as DataSave;

            m_FormSave.Caption = Lang.Get(m_LangPref + "dlgformcaptions.save", "Сохранение");
            m_FormSave.ScriptH = Script;
            DataSave dsArg = (arg.GetAnotherExample()) as DataSave;
            m_FormSave.Data = dsArg;
            m_FormSave.FormSaveType = EFormSaveType.ftSave;

            m_FormSave.PrepareShowing();
            m_FormSave.ShowDialog(this.Owner);

            if (m_FormSave.IsSelected)
            {
                try
                {
                    (sender as IRepositoryItem).Value = dsArg;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("ObjectInspectorForm Editor_ButtonPressed_DataSource", ex);
                }
            }
        }

        /// <summary>
        /// The element list is edited as a copy and becomes the editor value only when confirmed.
        /// </summary>
        private void Editor_ButtonPressed_FormElements(object sender, ButtonPressedEventArgs e)
        {
            InspectorGrid.CEditorRow oSelectedRow = gridInspector.FocusedRow;
            FormComboBoxColection arg = oSelectedRow.Value as FormComboBoxColection;

            m_FormElements.Caption = Lang.Get(m_LangPref + "dlgformcaptions.elements", "Элементы");
            m_FormElements.ScriptH = Script;
            FormComboBoxColection dsArg = arg.GetAnotherExample() as FormComboBoxColection;
            m_FormElements.ItemCollection = dsArg;

            m_FormElements.PrepareShowing();
            m_FormElements.ShowDialog(this.Owner);

            if (m_FormElements.IsSelected)
            {
                try
                {
                    (sender as IRepositoryItem).Value = dsArg;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("ObjectInspectorForm Editor_ButtonPressed_FormElements", ex);
                }
            }


        }

        /// <summary>
        /// The column list is edited the same way.
        /// </summary>
        private void Editor_ButtonPressed_FormColumns(object sender, ButtonPressedEventArgs e)
        {
            InspectorGrid.CEditorRow oSelectedRow = gridInspector.FocusedRow;
            GridColumnsColection arg = oSelectedRow.Value as GridColumnsColection;

            m_FormColumns.Caption = Lang.Get(m_LangPref + "dlgformcaptions.columns", "Столбцы таблицы");
            m_FormColumns.ScriptH = Script;
            GridColumnsColection dsArg = arg.GetAnotherExample() as GridColumnsColection;
            m_FormColumns.ItemCollection = dsArg;

            m_FormColumns.PrepareShowing();
            m_FormColumns.ShowDialog(this.Owner);

            if (m_FormColumns.IsSelected)
            {
                try
                {
                    (sender as IRepositoryItem).Value = dsArg;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("ObjectInspectorForm Editor_ButtonPressed_FormColumns", ex);
                }
            }
        }

        /// <summary>
        /// Allows every argument and variable type. The dialog gets the row's own CArgument, not a
        /// copy, and is owned by the inspector rather than by its Owner.
        /// </summary>
        private void Editor_ButtonPressed_FormArgument(object sender, ButtonPressedEventArgs e)
        {
            InspectorGrid.CEditorRow oSelectedRow = gridInspector.FocusedRow;
            CArgument arg = oSelectedRow.Value as CArgument;

            m_ArgForm.Caption = Lang.Get(m_LangPref + "dlgformcaptions.argument", "Аргумент");
            m_ArgForm.allowarg = EArgumentType.All;
            m_ArgForm.allowvar = EVarType.All;
            m_ArgForm.ScriptH = Script;
            m_ArgForm.SelectedArgument = arg;

            m_ArgForm.PrepareShowing();
            m_ArgForm.ShowDialog(this);
            if (m_ArgForm.IsSelected)
            {
                try
                {
                    CArgument oArg = m_ArgForm.SelectedArgument;
                    (sender as IRepositoryItem).Value = oArg;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("ObjectInspectorForm Editor_ButtonPressed_FormArgument", ex);
                }
            }
        }

        /// <summary>
        /// The dialog starts from the row's colour, or black when the value is not a
        /// CColorInScript. On OK the chosen colour is wrapped as the new value and also tints the
        /// focused row.
        /// </summary>
        private void Editor_ButtonPressed_FormColor(object sender, ButtonPressedEventArgs e)
        {
            InspectorGrid.CEditorRow oSelectedRow = gridInspector.FocusedRow;
            object oValue = oSelectedRow.Value;
            Color cInitColor = Color.Black;

            if (oValue is CColorInScript)
                cInitColor = (oValue as CColorInScript).Colour;

            if (m_FormColor == null)
                m_FormColor = new ColorDialog();

            ColorDialog oDialog = m_FormColor;
            oDialog.Color = cInitColor;
            oDialog.AllowFullOpen = true;
            oDialog.FullOpen = true;
            oDialog.ShowHelp = false;
            oDialog.SolidColorOnly = false;

            if (oDialog.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    (sender as IRepositoryItem).Value = new CColorInScript(oDialog.Color);
                    gridInspector.FocusedRow.BackColor = oDialog.Color;
                }
                catch (Exception ex)
                {
                    ClientStatic.Log("ObjectInspectorForm Editor_ButtonPressed_FormColor", ex);
                }
            }
        }

        /// <summary>
        /// Delegates to ColorEdit so the editor shows its colour on focus.
        /// </summary>
        private void editor_Color_Enter(object sender, System.EventArgs e)
        {
            ColorEdit(sender);
        }

        /// <summary>
        /// Delegates to ColorEdit so the tint follows every value change.
        /// </summary>
        private void editor_Color_EditValueChanged(object sender, System.EventArgs e)
        {
            ColorEdit(sender);
        }

        /// <summary>
        /// Tints the editor from its value. A string or CColorInScript value is parsed for three
        /// numbers, a Color value is used as-is, and an int or double value goes through
        /// StaticFunctions.ColorFromInt.
        /// </summary>
        private void ColorEdit(object sender)
        {
            ORepositoryItemButtonEdit editor = (ORepositoryItemButtonEdit)sender;
            if (editor == null || editor.Value == null) return;
            if (editor.Value is string || editor.Value is CColorInScript)
            {
                string val = editor.Value.ToString();
                // Example: "10,20,30" gives red 10, green 20 and blue 30. The second separator
                // must be exactly one character, so "10, 20, 30" does not match. Only the first
                // match is used.
                Regex r = new Regex(@"([\d]+)[\D]+([\d]+)[\D+](\d+)");
                MatchCollection m = r.Matches(val);
                if (m.Count > 0)
                {
                    try
                    {
                        int red = Int32.Parse(m[0].Groups[1].ToString());
                        int green = Int32.Parse(m[0].Groups[2].ToString());
                        int blue = Int32.Parse(m[0].Groups[3].ToString());
                        // A component above 255 makes FromArgb throw, and the catch only logs it.
                        Color clr = Color.FromArgb(red, green, blue);
                        editor.BackColor = clr;
                        editor.Properties.Appearance.BackColor = clr;
                        editor.Properties.AppearanceFocused.BackColor = clr;
                    }
                    catch (Exception ex)
                    { ClientStatic.Log(ex); }
                }
            }
            else if (editor.Value is Color)
            {
                Color clr = (Color)(editor.Value);
                editor.BackColor = clr;
                editor.Properties.Appearance.BackColor = clr;
                editor.Properties.AppearanceFocused.BackColor = clr;
            }
            else if (editor.Value is int || editor.Value is double)
            {
                Color clr = StaticFunctions.ColorFromInt(Convert.ToInt32(editor.Value));
                editor.BackColor = clr;
                editor.Properties.Appearance.BackColor = clr;
                editor.Properties.AppearanceFocused.BackColor = clr;
            }
        }

        private void Editor_Leave(object sender, EventArgs e)
        {
        }

        private void ObjectInspector_Deactivate(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Records the editor's text ("" for null), its raw value and its kind. The kind is combo
        /// or button by class, and text for anything else.
        /// </summary>
        private void SetSelectedPosition(object sender)
        {
            m_sSelectedEditorText = (sender as IRepositoryItem).Value == null ? "" : (sender as IRepositoryItem).Value.ToString();
            m_oSelectedEditorValue = (sender as IRepositoryItem).Value;

            if (sender is ORepositoryItemComboBox)
            {
                m_eSelectedEditorType = EEditorType.etComboEdit;
            }
            else if (sender is ORepositoryItemButtonEdit)
            {
                m_eSelectedEditorType = EEditorType.etButtonEdit;
            }
            else
            {
                m_eSelectedEditorType = EEditorType.etTextEdit;
            }
        }

        /// <summary>
        /// Clears the kind so WriteValueToProperty does nothing until another Enter, KeyPress or
        /// cell change records one again.
        /// </summary>
        private void Editor_ButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            m_eSelectedEditorType = EEditorType.etNone;
        }


        private void TextEdit_Enter(object sender, EventArgs e)
        {
            SetSelectedPosition(sender);
        }

        private void Editor_Enter(object sender, EventArgs e)
        {
            SetSelectedPosition(sender);
        }

        /// <summary>
        /// Marks inline typing. The source-argument branch of WriteValueToProperty reads this flag
        /// to force a Value argument.
        /// </summary>
        private void Editor_KeyPress(object sender, KeyPressEventArgs e)
        {
            m_bIsInlineTextChanged = true;
            SetSelectedPosition(sender);
        }

        /// <summary>
        /// Records the new cell value and the editor kind taken from the row's own editor, then
        /// commits it through WriteValueToProperty. Errors are logged.
        /// </summary>
        private void gridInspector_CellValueChanged(object sender, InspectorGrid.CellValueChangedEventArgs e)
        {
            try
            {
                m_sSelectedEditorText = e.CellValue == null ? "" : e.CellValue.ToString();
                m_oSelectedEditorValue = e.CellValue;

                if (e.RowValue.ColumnEdit is ORepositoryItemComboBox)
                {
                    m_eSelectedEditorType = EEditorType.etComboEdit;
                }
                else if (e.RowValue.ColumnEdit is ORepositoryItemButtonEdit)
                {
                    m_eSelectedEditorType = EEditorType.etButtonEdit;
                }
                else
                {
                    m_eSelectedEditorType = EEditorType.etTextEdit;
                }


                this.WriteValueToProperty(e.RowValue.ColumnEdit);
            }
            catch (Exception ex) { ClientStatic.Log(ex.ToString()); }
        }

        /// <summary>
        /// Stores the reported index, -1 when focus leaves all rows.
        /// </summary>
        private void gridInspector_FocusedRowChanged(object sender, InspectorGrid.FocusedRowChangedEventArgs e)
        {
            // The grid reports focus on no row as index -1 with no row.
            m_FocusedRowHandle = e.Index;
        }

        /// <summary>
        /// Draws the localized title centered on a single line in white. The text is trimmed to the
        /// header width minus 30 pixels, measured with the form's Font although it is drawn with
        /// the 8-point font.
        /// </summary>
        private void Header_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Font myFont = CGraphic.GetFont(8F);
            string name = Lang.Get(m_LangPref + "header", "Инспектор объектов (F11)");

            //if rang large then set trim
            name = TextFunctions.GetTextInWidth(e.Graphics, name, this.Font, Header.Width - 30);
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            format.FormatFlags = StringFormatFlags.NoWrap;
            e.Graphics.DrawString(name, myFont, Brushes.White, Header.ClientRectangle, format);
            // The format and font are disposed on every paint.
            format.Dispose();
            myFont.Dispose();
        }

        #endregion    

        /// <summary>
        /// KeyPreview lets the form see keys before the grid. F11 goes to an IClientKeyDown owner,
        /// or otherwise hides the inspector.
        /// </summary>
        private void ObjectInspector_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F11)
            {
                if (this.Owner is galriTra.IClientKeyDown)
                    (this.Owner as galriTra.IClientKeyDown).KeyDownFromMainForm(e);
                else
                {
                    this.Hide();
                    e.Handled = true;
                }
            }
            else if (e.KeyCode == Keys.F10 || (e.Alt && e.KeyCode == Keys.F4))
            {
                if (this.Owner is galriTra.IClientKeyDown)
                    (this.Owner as galriTra.IClientKeyDown).KeyDownFromMainForm(e);

                e.Handled = false;
            }
        }

        private void FormPanelMain_Resize(object sender, EventArgs e)
        {
            // The panel sits below the header and fills the rest. With the designer's 192x272
            // panel and 24-pixel header, pnl gets y 24 and size 192x248.
            pnl.Bounds = new Rectangle(
              FormPanelMain.ClientRectangle.X, Header.Height,
              FormPanelMain.ClientRectangle.Width, FormPanelMain.ClientRectangle.Height - Header.Height);
        }

        private void pnl_Resize(object sender, EventArgs e)
        {
            // The grid is undocked, so it is resized here to fill pnl.
            gridInspector.Bounds = pnl.ClientRectangle;
        }

        #endregion
	}
}

/*
 * A WinForms control for editing one CCubeIndicator: its name, description, grouping filter,
 * formation type and two threshold values. The host assigns the indicator through CubeIndicator
 * and then calls ClientShow, which copies the indicator's fields into the editors. ApplyUpdates
 * copies the edited values back into the same object. The button bar raises NextClick or
 * CancelClick, and the host passes key presses on through KeyDownFromMainForm. Captions and combo
 * items come from Lang.Get, with Russian fallback text.
 */
namespace galriTra.CallCenter.Indicators
{
	#region Using directives
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using galriTra.Controls;

	using lanvaria.Objects;
    #endregion

	public class IndicatorSettingsMain : UserControl, IClientControl, IClientKeyDown
	{

        private lanvariaComboBox2 cbxGroup;
        private lanvariaTextEdit2 txeName;
        private lanvariaLabel lblCharacters;
        private lanvariaButtonBar buttonBar;
        private lanvariaTextEdit2 txeLow;
        private lanvariaTextEdit2 txeHigh;
        private lanvaria.UI.OMultilineEditor txeDescription;
        private galriTra.Controls.lanvariaBevel bvl2;
        private lanvariaLabel lblValue;
        private lanvariaComboBox2 cbxType;
        private lanvariaLabel lblGroupBy;
        private lanvariaLabel lblName;
        private lanvariaLabel lblFormType;
        private lanvariaLabel lblLevel2;
        private lanvariaLabel lblLevel1;
        private lanvariaLabel lblDescr;

        /// <summary>
        /// Color group applied to every editor in the constructor; its int value also indexes
        /// ClientColors.c_MainColor for the controls that only take a raw color.
        /// </summary>
        private EColorGroup m_ColorGroup = EColorGroup.Yellow;
		/// <summary>
		/// Prefix shared by every Lang key this control looks up, so keys read as m_LangPref plus a
		/// suffix such as "label.name".
		/// </summary>
		private string m_LangPref = "cli.modules.cc.indicators.";

		private System.ComponentModel.Container components = null;
 
        #region Конструктор

        public IndicatorSettingsMain()
		{
			// InitializeComponent must run before SetLanguage, because SetLanguage writes into
			// labels and combo items that InitializeComponent creates.
			InitializeComponent();
			SetLanguage();
			string
			sText = "";

			sText = Lang.Get("cli.buttons.next", "Далее");
			// Tags 1 and 2 given here are the values buttonBar_OnButtonPressed switches on, so
			// changing one side means changing the other.
			buttonBar.RightButtons.Add(new ButtonProperty(sText, "F2", Keys.F2, 1));
            sText = Lang.Get("cli.buttons.cancel", "Отмена");
            buttonBar.RightButtons.Add(new ButtonProperty(sText, "Esc", Keys.Escape, 2));

			cbxGroup.Properties.Items.BeginUpdate();
			cbxGroup.Properties.Items.Clear();
			// Adds one CIndicatorFilter per enum value, in the enum's declared order, so index 0
			// selected below is the first declared value.
			foreach(EIndicatorFilter ic in Enum.GetValues(typeof(EIndicatorFilter)))
			{
				cbxGroup.Properties.Items.Add( new CIndicatorFilter(ic));
			}
			cbxGroup.SelectedIndex = 0;
			cbxGroup.Properties.Items.EndUpdate();

			buttonBar.ColorGroup = m_ColorGroup;

            cbxGroup.UseColorGroup = true;
            cbxGroup.ColorGroup = m_ColorGroup;

            txeName.UseColorGroup = true;
            txeName.ColorGroup = m_ColorGroup;

            txeLow.UseColorGroup = true;
            txeLow.ColorGroup = m_ColorGroup;

            txeHigh.UseColorGroup = true;
            txeHigh.ColorGroup = m_ColorGroup;

            // txeDescription has no color-group properties, so its border color is read straight
            // from the table indexed by m_ColorGroup.
            txeDescription.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            txeDescription.Font = Font;

            cbxType.UseColorGroup = true;
            cbxType.ColorGroup = m_ColorGroup;

            bvl2.LineColor = ClientColors.c_MainColor[(int)m_ColorGroup];
		}

        #endregion



		#region Clean up

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region --- Receive/Send Events ---

		#region Закрытие формы FormClose

		public event EventHandler CancelClick;

		#endregion 
    
		
		public event EventHandler NextClick;
		#endregion

		#region--- Service functions ---


        /// <summary>
        /// Setting the indicator does not update the editors; the new values appear only on the
        /// next ClientShow.
        /// </summary>
        public lanvaria.Objects.CCubeIndicator CubeIndicator
		{
			get{return m_CubeIndicator;}
			set
			{
				m_CubeIndicator = value;
			}
		}

        #endregion

        /// <summary>
        /// Stays null until the host assigns an indicator; while null, RefreshData and ApplyUpdates
        /// do nothing.
        /// </summary>
        private CCubeIndicator m_CubeIndicator = null;

        #region--- RefreshData ---

        /// <summary>
        /// RefreshData
        /// </summary>
        private void RefreshData()
        {
            // Если отображаемая структура не равна NULL
            if ((this.m_CubeIndicator != null) && (ClientStatic.CP != null) && (!this.DesignMode))
            {
                // Nothing is copied in design mode or while ClientStatic.CP is null, which leaves
                // the designer defaults in place.
                this.txeName.Text = this.m_CubeIndicator.Name;
                this.txeDescription.MultilineText = this.m_CubeIndicator.Description;
                // The new wrapper finds the existing combo item because CIndicatorFilter.Equals
                // compares only the enum value, not the instance.
                this.cbxGroup.SelectedIndex = this.cbxGroup.Properties.Items.IndexOf(
                    new CIndicatorFilter(this.m_CubeIndicator.Filter));
                this.txeHigh.EditValue = this.m_CubeIndicator.HighValue;
                this.txeLow.EditValue = this.m_CubeIndicator.LowValue;
            }
        }
        #endregion

		#region Buttons

		/// <summary>
		/// Tag is unboxed to int, so a tag of any other type throws here. Integer tags other than 1
		/// and 2 are ignored. Both events are raised with null sender and null arguments.
		/// </summary>
		private void buttonBar_OnButtonPressed(object Tag)
		{
			int iTag = (int)Tag;
			switch(iTag) 
			{
				case 2: // Cancel
					if (CancelClick != null) CancelClick(null, null);
					
					break;

				case 1: // Далее
					if (NextClick != null) NextClick(null, null);
					break;
			}
		}

		#endregion

		#region IClientControl Members

        /// <summary>
        /// ClientShow
        /// </summary>
        public void ClientShow()
        {
            // Runs on every show, so any unapplied edits are replaced with the indicator's current
            // values.
            this.RefreshData();
        }

        /// <summary>
        /// ClientHide
        /// </summary>
        public void ClientHide()
        {
        }
        #endregion

		#region IClientKeyDown Members

		public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
		{
            // Forwarding the key lets the button bar match it against the F2 and Esc buttons added
            // in the constructor.
            this.buttonBar.KeyDownFromMainForm(e);
		}

		#endregion

		#region--- Обновление разметки в элементе ---

		private void SetLanguage()
		{
			this.lblGroupBy.Text = Lang.Get(m_LangPref + "label.group", "Группировка:");
			this.lblName.Text = Lang.Get(m_LangPref + "label.name", "Название:");
			this.lblCharacters.Text = Lang.Get(m_LangPref + "label.infoheader", "Характеристики индикатора:");
			this.lblFormType.Text = Lang.Get(m_LangPref + "label.createtype", "Тип формирования:");
			// The Items list is cleared and refilled with only the SQL entry, replacing the two
			// entries set by the designer. ApplyUpdates therefore records Other only when
			// SelectedIndex is not 0.
			this.cbxType.EditValue = Lang.Get(m_LangPref + "createtypes.sql", "SQL-запрос");
			this.cbxType.Properties.Items.Clear();
			this.cbxType.Properties.Items.AddRange(new object[]{				  
																Lang.Get(m_LangPref + "createtypes.sql", "SQL-запрос")});
			// In ApplyUpdates, the yellow caption (lblLevel2) names the low value and the red
			// caption (lblLevel1) names the high value in the warnings.
			this.lblLevel2.Text = Lang.Get(m_LangPref + "label.yellowlevel", "Желтая граница:");
			this.lblLevel1.Text = Lang.Get(m_LangPref + "label.redlevel", "Красная граница:");
			this.lblDescr.Text = Lang.Get(m_LangPref + "label.description", "Описание:");
			this.lblValue.Text = Lang.Get(m_LangPref + "label.value", "Значение:");

		}


		#endregion

		#region --- Заполнение данных при закрытии формы ---

        /// <summary>
        /// ApplyUpdates
        /// </summary>
        public void ApplyUpdates()
        {
            // Writes straight into the shared indicator object. The two thresholds are parsed
            // separately, so a bad high value still lets a valid low value be stored.
            if (this.m_CubeIndicator != null)
            {
                this.m_CubeIndicator.Name = this.txeName.Text;
                this.m_CubeIndicator.Description = this.txeDescription.MultilineText;
                // Text that fails double.Parse, including empty text, keeps the indicator's value,
                // shown again in the box, with a warning. Parsing follows the current culture's
                // decimal separator.
                try
                {
                    this.m_CubeIndicator.HighValue = double.Parse(this.txeHigh.Text);
                }
                catch
                {
                    // The warning shows the red-border caption and the rejected text. The box is
                    // then reset to the stored HighValue, so the user sees the value that was
                    // kept.
                    ClientStatic.Notify.ShowWarning(string.Format(Lang.Get(m_LangPref + "notify.wrongvalue", "{0} \"{1}\" не является числом, значение не изменено"), this.lblLevel1.Text, this.txeHigh.Text));
                    this.txeHigh.EditValue = this.m_CubeIndicator.HighValue;
                }
                try
                {
                    this.m_CubeIndicator.LowValue = double.Parse(this.txeLow.Text);
                }
                catch
                {
                    ClientStatic.Notify.ShowWarning(string.Format(Lang.Get(m_LangPref + "notify.wrongvalue", "{0} \"{1}\" не является числом, значение не изменено"), this.lblLevel2.Text, this.txeLow.Text));
                    this.txeLow.EditValue = this.m_CubeIndicator.LowValue;
                }
                // The indicator gets the enum value held by the selected wrapper, not the
                // wrapper's display text.
                this.m_CubeIndicator.Filter = (this.cbxGroup.SelectedItem as CIndicatorFilter).Filter;

				// With cbxType holding only the SQL item, index 0 maps to ECubeIndicatorType.SQL.
				if (cbxType.SelectedIndex == 0)
					this.m_CubeIndicator.Type = ECubeIndicatorType.SQL;
				else
					this.m_CubeIndicator.Type = ECubeIndicatorType.Other;

            }
        }
        #endregion


        #region --- Внутренний клас фильтров ---

        /// <summary>
        /// Wraps an EIndicatorFilter for display in cbxGroup. ToString gives the combo a localized
        /// caption. Equals compares by enum value, so IndexOf can find an item for a filter read
        /// from the indicator.
        /// </summary>
        public class CIndicatorFilter
        {
            private EIndicatorFilter m_Filter;
            private string m_Name = "";

            public CIndicatorFilter(EIndicatorFilter filter)
            {
                this.Filter = filter;
            }

            public EIndicatorFilter Filter
            {
                get { return this.m_Filter; }
                set
                {
                    this.m_Filter = value;
                    // The caption is recomputed on every assignment, so the displayed name always
                    // matches the current filter.
                    this.m_Name = CIndicatorFilter.ToString(this.m_Filter);
                }
            }
            #region Перегрузка функций для представления имени элемента

            public override string ToString()
            {
                return this.m_Name;
            }

            public static string ToString(EIndicatorFilter filter)
            {
                // Any value not listed in the switch maps to an empty caption.
                string spref = "cli.modules.cc.indicators.filtertypes.";
                switch (filter)
                {
                    case EIndicatorFilter.None:
                        return Lang.Get(spref + "none", "Нет");

                    case EIndicatorFilter.Tasks:
                        return Lang.Get(spref + "tasks", "Задачи");

                    case EIndicatorFilter.Projects:
                        return Lang.Get(spref + "projects", "Проекты");

                    case EIndicatorFilter.Operators:
                        return Lang.Get(spref + "operators", "Операторы");

                    case EIndicatorFilter.TaskResults:
                        return Lang.Get(spref + "taskresults", "Результаты задач");

                    case EIndicatorFilter.OperatorStates:
                        return Lang.Get(spref + "operatorstates", "Статусы операторов");

                    case EIndicatorFilter.CallCenter:
                        return Lang.Get(spref + "callcenter", "Весь call-центр");

                    default:
                        return "";
                }
            }
            #endregion

            public override bool Equals(object obj)
            {
                // Two wrappers are equal only when the other object is also a CIndicatorFilter
                // holding the same enum value.
                return obj is CIndicatorFilter && this.m_Filter.Equals(((CIndicatorFilter)obj).m_Filter);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        #endregion
		/// <summary>
		/// Designer layout. The "#"-marked texts and the two cbxType items set here are
		/// placeholders that SetLanguage replaces, and the constructor overrides the color-group
		/// settings.
		/// </summary>
		private void InitializeComponent()
		{
			this.cbxGroup = new lanvariaComboBox2();
			this.txeName = new lanvariaTextEdit2();
			this.lblGroupBy = new lanvariaLabel();
			this.lblName = new lanvariaLabel();
			this.lblCharacters = new lanvariaLabel();
			this.buttonBar = new lanvariaButtonBar();
			this.lblFormType = new lanvariaLabel();
			this.cbxType = new lanvariaComboBox2();
			this.txeLow = new lanvariaTextEdit2();
			this.txeHigh = new lanvariaTextEdit2();
			this.lblLevel2 = new lanvariaLabel();
			this.lblLevel1 = new lanvariaLabel();
			this.txeDescription = new lanvaria.UI.OMultilineEditor();
			this.lblDescr = new lanvariaLabel();
			this.bvl2 = new lanvariaBevel();
			this.lblValue = new lanvariaLabel();
			((System.ComponentModel.ISupportInitialize)(this.cbxGroup.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txeName.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxType.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txeLow.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txeHigh.Properties)).BeginInit();
			this.SuspendLayout();
			// cbxGroup
			this.cbxGroup.EditValue = "";
			this.cbxGroup.HighLightColor = System.Drawing.Color.Empty;
			this.cbxGroup.Location = new System.Drawing.Point(160, 152);
			this.cbxGroup.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.cbxGroup.Name = "cbxGroup";
			this.cbxGroup.Properties.AllowFocused = false;
			this.cbxGroup.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.cbxGroup.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxGroup.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxGroup.Properties.Appearance.Options.UseFont = true;
			this.cbxGroup.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.cbxGroup.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxGroup.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.cbxGroup.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxGroup.Properties.AutoHeight = false;
			this.cbxGroup.Properties.DropDownRows = 20;
			this.cbxGroup.Properties.ShowPopupShadow = false;
			this.cbxGroup.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxGroup.Size = new System.Drawing.Size(184, 19);
			this.cbxGroup.TabIndex = 25;
			// txeName
			this.txeName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txeName.ColorGroup = EColorGroup.Grey;
			this.txeName.EditValue = "";
			this.txeName.Location = new System.Drawing.Point(160, 40);
			this.txeName.MainColor = System.Drawing.Color.Empty;
			this.txeName.Name = "txeName";
			this.txeName.Properties.AllowFocused = false;
			this.txeName.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txeName.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.txeName.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.txeName.Properties.Appearance.Options.UseBackColor = true;
			this.txeName.Properties.Appearance.Options.UseBorderColor = true;
			this.txeName.Properties.Appearance.Options.UseFont = true;
			this.txeName.Properties.AutoHeight = false;
			this.txeName.Size = new System.Drawing.Size(408, 19);
			this.txeName.TabIndex = 24;
			this.txeName.UseColorGroup = false;
			// lblGroupBy
			this.lblGroupBy.AutoSize = true;
			this.lblGroupBy.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblGroupBy.ForeColor = System.Drawing.Color.DimGray;
			this.lblGroupBy.Location = new System.Drawing.Point(28, 155);
			this.lblGroupBy.Name = "lblGroupBy";
			this.lblGroupBy.Size = new System.Drawing.Size(75, 16);
			this.lblGroupBy.TabIndex = 23;
			this.lblGroupBy.Text = "#Группировка:";
			// lblName
			this.lblName.AutoSize = true;
			this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblName.ForeColor = System.Drawing.Color.DimGray;
			this.lblName.Location = new System.Drawing.Point(28, 43);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(59, 16);
			this.lblName.TabIndex = 22;
			this.lblName.Text = "#Название:";
			// lblCharacters
			this.lblCharacters.AutoSize = true;
			this.lblCharacters.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblCharacters.Location = new System.Drawing.Point(16, 16);
			this.lblCharacters.Name = "lblCharacters";
			this.lblCharacters.Size = new System.Drawing.Size(157, 16);
			this.lblCharacters.TabIndex = 21;
			this.lblCharacters.Text = "#Характеристики индикатора:";
			// buttonBar
			this.buttonBar.BackColor = System.Drawing.Color.White;
			this.buttonBar.ButtonHeight = 24;
			this.buttonBar.ColorGroup = EColorGroup.Yellow;
			this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Location = new System.Drawing.Point(0, 421);
			this.buttonBar.MaxWidth = 110;
			this.buttonBar.Name = "buttonBar";
			this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Size = new System.Drawing.Size(640, 59);
			this.buttonBar.TabIndex = 26;
			this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.buttonBar_OnButtonPressed);
			// lblFormType
			this.lblFormType.AutoSize = true;
			this.lblFormType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblFormType.ForeColor = System.Drawing.Color.DimGray;
			this.lblFormType.Location = new System.Drawing.Point(28, 183);
			this.lblFormType.Name = "lblFormType";
			this.lblFormType.Size = new System.Drawing.Size(110, 16);
			this.lblFormType.TabIndex = 27;
			this.lblFormType.Text = "#Тип формирования:";
			// cbxType
			this.cbxType.EditValue = "#SQL-запрос";
			this.cbxType.HighLightColor = System.Drawing.Color.Empty;
			this.cbxType.Location = new System.Drawing.Point(160, 180);
			this.cbxType.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.cbxType.Name = "cbxType";
			this.cbxType.Properties.AllowFocused = false;
			this.cbxType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.cbxType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxType.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxType.Properties.Appearance.Options.UseFont = true;
			this.cbxType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.cbxType.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.cbxType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxType.Properties.AutoHeight = false;
			this.cbxType.Properties.DropDownRows = 20;
			this.cbxType.Properties.Items.AddRange(new object[] {
            "#SQL-запрос",
            "#Пользовательский"});
			this.cbxType.Properties.ShowPopupShadow = false;
			this.cbxType.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
			this.cbxType.Size = new System.Drawing.Size(184, 19);
			this.cbxType.TabIndex = 28;
			// txeLow
			this.txeLow.ColorGroup = EColorGroup.Grey;
			this.txeLow.EditValue = "0";
			this.txeLow.Location = new System.Drawing.Point(160, 276);
			this.txeLow.MainColor = System.Drawing.Color.Empty;
			this.txeLow.Name = "txeLow";
			this.txeLow.Properties.AllowFocused = false;
			this.txeLow.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txeLow.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.txeLow.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.txeLow.Properties.Appearance.Options.UseBackColor = true;
			this.txeLow.Properties.Appearance.Options.UseBorderColor = true;
			this.txeLow.Properties.Appearance.Options.UseFont = true;
			this.txeLow.Properties.AutoHeight = false;
			this.txeLow.Size = new System.Drawing.Size(72, 19);
			this.txeLow.TabIndex = 32;
			this.txeLow.UseColorGroup = false;
			// txeHigh
			this.txeHigh.ColorGroup = EColorGroup.Grey;
			this.txeHigh.EditValue = "0";
			this.txeHigh.Location = new System.Drawing.Point(160, 248);
			this.txeHigh.MainColor = System.Drawing.Color.Empty;
			this.txeHigh.Name = "txeHigh";
			this.txeHigh.Properties.AllowFocused = false;
			this.txeHigh.Properties.Appearance.BackColor = System.Drawing.Color.White;
			this.txeHigh.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.txeHigh.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.txeHigh.Properties.Appearance.Options.UseBackColor = true;
			this.txeHigh.Properties.Appearance.Options.UseBorderColor = true;
			this.txeHigh.Properties.Appearance.Options.UseFont = true;
			this.txeHigh.Properties.AutoHeight = false;
			this.txeHigh.Size = new System.Drawing.Size(72, 19);
			this.txeHigh.TabIndex = 31;
			this.txeHigh.UseColorGroup = false;
			// lblLevel2
			this.lblLevel2.AutoSize = true;
			this.lblLevel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblLevel2.ForeColor = System.Drawing.Color.DimGray;
			this.lblLevel2.Location = new System.Drawing.Point(28, 279);
			this.lblLevel2.Name = "lblLevel2";
			this.lblLevel2.Size = new System.Drawing.Size(93, 16);
			this.lblLevel2.TabIndex = 30;
			this.lblLevel2.Text = "#Желтая граница:";
			// lblLevel1
			this.lblLevel1.AutoSize = true;
			this.lblLevel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblLevel1.ForeColor = System.Drawing.Color.DimGray;
			this.lblLevel1.Location = new System.Drawing.Point(28, 251);
			this.lblLevel1.Name = "lblLevel1";
			this.lblLevel1.Size = new System.Drawing.Size(97, 16);
			this.lblLevel1.TabIndex = 29;
			this.lblLevel1.Text = "#Красная граница:";
			// txeDescription
			this.txeDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txeDescription.MultilineText = "";
			this.txeDescription.AcceptTab = true;
			this.txeDescription.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.txeDescription.Location = new System.Drawing.Point(160, 68);
			this.txeDescription.Name = "txeDescription";
			this.txeDescription.Size = new System.Drawing.Size(408, 75);
			this.txeDescription.TabIndex = 34;
			// lblDescr
			this.lblDescr.AutoSize = true;
			this.lblDescr.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblDescr.ForeColor = System.Drawing.Color.DimGray;
			this.lblDescr.Location = new System.Drawing.Point(28, 71);
			this.lblDescr.Name = "lblDescr";
			this.lblDescr.Size = new System.Drawing.Size(60, 16);
			this.lblDescr.TabIndex = 33;
			this.lblDescr.Text = "О#писание:";
			// bvl2
			this.bvl2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.bvl2.BevelType = galriTra.Controls.EBevelType.LineLeft;
			this.bvl2.LineColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(186)))), ((int)(((byte)(111)))));
			this.bvl2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.bvl2.LineMargin = 0;
			this.bvl2.Location = new System.Drawing.Point(16, 204);
			this.bvl2.Name = "bvl2";
			this.bvl2.Size = new System.Drawing.Size(608, 8);
			this.bvl2.TabIndex = 35;
			this.bvl2.Text = "bvl2";
			// lblValue
			this.lblValue.AutoSize = true;
			this.lblValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblValue.Location = new System.Drawing.Point(16, 224);
			this.lblValue.Name = "lblValue";
			this.lblValue.Size = new System.Drawing.Size(58, 16);
			this.lblValue.TabIndex = 36;
			this.lblValue.Text = "#Значение:";
			// IndicatorSettingsMain
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblValue);
			this.Controls.Add(this.bvl2);
			this.Controls.Add(this.txeDescription);
			this.Controls.Add(this.lblDescr);
			this.Controls.Add(this.txeLow);
			this.Controls.Add(this.txeHigh);
			this.Controls.Add(this.lblLevel2);
			this.Controls.Add(this.lblLevel1);
			this.Controls.Add(this.cbxType);
			this.Controls.Add(this.lblFormType);
			this.Controls.Add(this.buttonBar);
			this.Controls.Add(this.cbxGroup);
			this.Controls.Add(this.txeName);
			this.Controls.Add(this.lblGroupBy);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblCharacters);
			this.Name = "IndicatorSettingsMain";
			this.Size = new System.Drawing.Size(640, 480);
			((System.ComponentModel.ISupportInitialize)(this.cbxGroup.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txeName.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxType.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txeLow.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txeHigh.Properties)).EndInit();
			this.ResumeLayout(false);
		}

    }
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
  /// <summary>
  /// Элемент управления Дополнительное меню
  /// </summary>
  public class AdditionalMenu : System.Windows.Forms.UserControl, ISettingItem
  {    
    private EColorGroup m_eColorGroup;
    public System.Drawing.Color BorderColor
    {
        get { return m_BorderColor; }
        set { m_BorderColor = value; }
    }
	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="e_ColorGroup">Группа цветов эл-та управления</param>
    public AdditionalMenu(EColorGroup e_ColorGroup) : this()
      {
        // The chained parameterless constructor has already run InitializeComponent and
        // SetLanguage, so every child control exists by this point.
        m_eColorGroup = EColorGroup.Green;

        m_Check.ColorGroup = m_eColorGroup;
        m_MenuItemName.UseColorGroup = true;
        m_MenuItemName.ColorGroup = m_eColorGroup;
        m_MenuItemName.Properties.AppearanceDisabled.BackColor = Color.Gainsboro;

        m_MenuItemAddress.UseColorGroup = true;
        m_MenuItemAddress.ColorGroup = m_eColorGroup;
        m_MenuItemAddress.Properties.AppearanceDisabled.BackColor = Color.Gainsboro;

        // Brings the edits' enabled state in line with the checkbox's initial state without
        // waiting for a CheckedChanged event.
        UpdateChecked();
      }
    private galriTra.Controls.lanvariaCheckBox m_Check;

      private lanvariaTextEdit2 m_MenuItemName;
      private lanvariaTextEdit2 m_MenuItemAddress;
      private lanvariaLabel lblName;
      private lanvariaLabel lblAddress;
      private lanvariaLabel lblVars;
      
      private lanvariaLabel lblVarList;
      /// <summary>
      /// Default border colour, replaced through either BorderColor or ColorElementBorder.
      /// </summary>
      private Color m_BorderColor = Color.FromArgb(185, 214, 153);

      private System.ComponentModel.Container components;

    /// <summary>
    /// Префикс языкового пространства модуля.
    /// </summary>
    private static string m_LangPref = "cli.modules.admin.settings.addmenu.";

    #region Конструкторы и деструкторы

    /// <summary>
    /// Конструктор. Для создания временных экземпляров.
    /// НЕ ИСПОЛЬЗУЙТЕ ДЛЯ СОЗДАНИЯ ЭКЗЕМПЛЯРОВ КОНТРОЛА!
    /// Используйте public AdditionalMenu(EColorGroup e_ColorGroup).
    /// </summary>
    public AdditionalMenu()
    {
      // Creates the child controls and then localizes their texts; the colour-group constructor
      // relies on both having run first.
      InitializeComponent();

      SetLanguage();
    }

    /// <summary>
    /// Освобождает все используемые ресурсы.
    /// </summary>
    /// <param name="disposing">Значение true, если необходимо освободить управляемые ресурсы; в противном случае — значение false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// Требуемый метод для поддержки конструктора — не изменяйте 
    /// содержимое этого метода с помощью редактора кода.
    /// </summary>
    private void InitializeComponent()
    {
        this.m_Check = new galriTra.Controls.lanvariaCheckBox();
        this.lblName = new galriTra.Controls.lanvariaLabel();
        this.m_MenuItemName = new galriTra.Controls.lanvariaTextEdit2();
        this.m_MenuItemAddress = new galriTra.Controls.lanvariaTextEdit2();
        this.lblAddress = new galriTra.Controls.lanvariaLabel();
        this.lblVars = new galriTra.Controls.lanvariaLabel();
        this.lblVarList = new galriTra.Controls.lanvariaLabel();
        this.SuspendLayout();
        // 
        // m_Check
        // 
        this.m_Check.ArrowsColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
        this.m_Check.BlockCheckBoxes = false;
        this.m_Check.CheckByRow = false;
        this.m_Check.DisabledBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
        this.m_Check.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(249)))), ((int)(((byte)(250)))));
        this.m_Check.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
        this.m_Check.ForeColor = System.Drawing.Color.Gray;
        this.m_Check.Gray = false;
        this.m_Check.GrayColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(238)))), ((int)(((byte)(242)))));
        this.m_Check.GrayText = "";
        this.m_Check.LeftMargin = 3;
        this.m_Check.Location = new System.Drawing.Point(4, -1);
        this.m_Check.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
        this.m_Check.Name = "m_Check";
        this.m_Check.NotCheckedColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
        this.m_Check.RectColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
        this.m_Check.RectSize = 15;
        this.m_Check.SelColor = System.Drawing.Color.FromArgb(((int)(((byte)(185)))), ((int)(((byte)(197)))), ((int)(((byte)(207)))));
        this.m_Check.Selected = false;
        this.m_Check.ShowUpDown = false;
        this.m_Check.Size = new System.Drawing.Size(364, 24);
        this.m_Check.TabIndex = 0;
        this.m_Check.Text = "#Показывать дополнительный пункт меню в разделе «Офис»";
        this.m_Check.TopMargin = 3;
        this.m_Check.WordWrap = false;
        this.m_Check.CheckedChanged += new System.EventHandler(this.m_Check_CheckedChanged);
        // 
        // lblName
        // 
        this.lblName.AutoSize = true;
        this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
        this.lblName.ForeColor = System.Drawing.Color.Gray;
        this.lblName.Location = new System.Drawing.Point(7, 30);
        this.lblName.Name = "lblName";
        this.lblName.Size = new System.Drawing.Size(163, 16);
        this.lblName.TabIndex = 1;
        this.lblName.Text = "#Наименование пункта меню:";
        // 
        // m_MenuItemName
        // 
        this.m_MenuItemName.AutoSize = false;
        this.m_MenuItemName.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
        this.m_MenuItemName.ColorGroup = galriTra.Controls.EColorGroup.Blue;
        this.m_MenuItemName.EditValue = "";
        this.m_MenuItemName.Location = new System.Drawing.Point(178, 27);
        this.m_MenuItemName.MainColor = System.Drawing.Color.Empty;
        this.m_MenuItemName.Name = "m_MenuItemName";
        this.m_MenuItemName.SelectionLength = 0;
        this.m_MenuItemName.SelectionStart = 0;
        this.m_MenuItemName.Size = new System.Drawing.Size(452, 19);
        this.m_MenuItemName.TabIndex = 2;
        this.m_MenuItemName.UseColorGroup = false;
        // 
        // m_MenuItemAddress
        // 
        this.m_MenuItemAddress.AutoSize = false;
        this.m_MenuItemAddress.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
        this.m_MenuItemAddress.ColorGroup = galriTra.Controls.EColorGroup.Blue;
        this.m_MenuItemAddress.EditValue = "";
        this.m_MenuItemAddress.Location = new System.Drawing.Point(178, 59);
        this.m_MenuItemAddress.MainColor = System.Drawing.Color.Empty;
        this.m_MenuItemAddress.Name = "m_MenuItemAddress";
        this.m_MenuItemAddress.SelectionLength = 0;
        this.m_MenuItemAddress.SelectionStart = 0;
        this.m_MenuItemAddress.Size = new System.Drawing.Size(452, 19);
        this.m_MenuItemAddress.TabIndex = 4;
        this.m_MenuItemAddress.UseColorGroup = false;
        // 
        // lblAddress
        // 
        this.lblAddress.AutoSize = true;
        this.lblAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
        this.lblAddress.ForeColor = System.Drawing.Color.Gray;
        this.lblAddress.Location = new System.Drawing.Point(7, 62);
        this.lblAddress.Name = "lblAddress";
        this.lblAddress.Size = new System.Drawing.Size(168, 16);
        this.lblAddress.TabIndex = 3;
        this.lblAddress.Text = "#Адрес страницы веб-сервиса:";
        // 
        // lblVars
        // 
        this.lblVars.AutoSize = true;
        this.lblVars.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
        this.lblVars.ForeColor = System.Drawing.Color.Gray;
        this.lblVars.Location = new System.Drawing.Point(178, 86);
        this.lblVars.Name = "lblVars";
        this.lblVars.Size = new System.Drawing.Size(142, 16);
        this.lblVars.TabIndex = 3;
        this.lblVars.Text = "#Доступные переменные:";
        // 
        // lblVarList
        // 
        this.lblVarList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
        this.lblVarList.ForeColor = System.Drawing.Color.Gray;
        this.lblVarList.Location = new System.Drawing.Point(354, 86);
        this.lblVarList.Name = "lblVarList";
        this.lblVarList.Size = new System.Drawing.Size(278, 50);
        this.lblVarList.TabIndex = 5;
        this.lblVarList.Text = "#[user_guid] - идентификатор пользователя ...";
        // 
        // AdditionalMenu
        // 
        this.Controls.Add(this.lblVarList);
        this.Controls.Add(this.m_MenuItemAddress);
        this.Controls.Add(this.lblAddress);
        this.Controls.Add(this.m_MenuItemName);
        this.Controls.Add(this.lblName);
        this.Controls.Add(this.m_Check);
        this.Controls.Add(this.lblVars);
        this.Name = "AdditionalMenu";
        this.Size = new System.Drawing.Size(688, 136);
        this.ResumeLayout(false);

    }

    #endregion
    /// <summary>
    /// Установка языка.
    /// </summary>
    private void SetLanguage()
    {
        m_Check.Text = lanvaria.Objects.Lang.Get(m_LangPref + "show", "Показывать дополнительный пункт меню в разделе «Офис»");
        lblName.Text = lanvaria.Objects.Lang.Get(m_LangPref + "name", "Наименование пункта меню:");
        lblAddress.Text = lanvaria.Objects.Lang.Get(m_LangPref + "address", "Адрес страницы веб-сервиса:");
        lblVars.Text = lanvaria.Objects.Lang.Get(m_LangPref + "vars", "Доступные переменные:");

        // Builds the variable list as four lines of "[placeholder] - description", joined by
        // newlines with no trailing newline; the bracketed names stay fixed and only the
        // descriptions are localized.
        string sLang = "";
        string sData = "";

        sLang = lanvaria.Objects.Lang.Get(m_LangPref + "userid", "идентификатор пользователя");
        sData = sData + "[user_guid] - " + sLang + "\n";
        sLang = lanvaria.Objects.Lang.Get(m_LangPref + "userlogin", "имя учетной записи пользователя");
        sData = sData + "[user_login] - " + sLang + "\n";
        sLang = lanvaria.Objects.Lang.Get(m_LangPref + "userpass", "пароль пользователя");
        sData = sData + "[user_pass] - " + sLang + "\n";
        sLang = lanvaria.Objects.Lang.Get(m_LangPref + "username", "имя пользователя");
        sData = sData + "[user_name] - " + sLang;

        lblVarList.Text = sData;
    }
    #region Узнать количество изменений

    /// <summary>
    /// Возникает при изменении значения одного из контролов.
    /// </summary>
    public event MethodInvoker OnModified;

      private void m_Check_CheckedChanged(object sender, EventArgs e)
      {
        UpdateChecked();
      }

      #endregion
      /// <summary>
      /// Both fields are editable only while the box is ticked; their texts are kept while disabled
      /// and are still returned by Value.
      /// </summary>
      private void UpdateChecked()
      {
          m_MenuItemName.Enabled = m_Check.Checked;
          m_MenuItemAddress.Enabled = m_Check.Checked;
      }
      #region ISettingItem Members

      public Color ColorLabelText
      {
        set { }
      }

      public Color ColorElementDisabledBack
      {
        set { }
      }

      public Control MainControl
      {
          get { return null; }      
      }

      /// <summary>
      /// Для получения или установки текущего значения.
      /// </summary>
      public object Value
      {
          get
          {
              return new object[] { m_Check.Checked, m_MenuItemName.Text, m_MenuItemAddress.Text.IndexOf("://") != -1 ? m_MenuItemAddress.Text : "http://" + m_MenuItemAddress.Text };
          }
          set
          {
              // Expects an object array of at least three elements in the getter's order; Convert
              // turns a null element into false or an empty string respectively.
              object[] v = value as object[];

              m_Check.Checked = Convert.ToBoolean(v[0]);
              m_MenuItemName.Text = Convert.ToString(v[1]);
              m_MenuItemAddress.Text = Convert.ToString(v[2]);
          }
      }

      public Color ColorBack
      {
        // Recolours this control's own background.
        set { this.BackColor = value; }
      }

      public bool Checked
      {
        set {  }
        get { return false; }
      }

      public Color ColorElementBorder
      {
        set
        {
            // Writes the same field that the BorderColor property exposes.
            m_BorderColor = value;
        }
      }

      public Color ColorElementText
      {
        set { }
      }

      public Color ColorElementBack
      {
        set { }
      }

      #endregion

      
  }
}

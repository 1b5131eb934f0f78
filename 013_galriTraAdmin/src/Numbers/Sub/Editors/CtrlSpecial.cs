/*
 * Lets the user pick the action type of a special number from six fixed entries and reports the
 * choice through OnActionSelected. SetLanguage replaces the designer placeholder items with
 * localized texts in the same order. SelectedSpecialType maps list positions to ESpecialNumType
 * values and back, so that order ties the list to both of its switches: inserting or moving an
 * entry means changing all three together. The event carries the display text, which depends on
 * the current language, not the enum value.
 */
#region Using Directives

using lanvaria;
using lanvaria.Objects;

using galriTra;
using galriTra.Controls;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion Using Directives

namespace galriTra.Admin.Numbers.Sub.Editors
{
  /// <summary>
  /// Editor for a special number: action type.
  /// </summary>
  public class CtrlSpecial : System.Windows.Forms.UserControl
  {
    private System.ComponentModel.Container components = null;

    private static string m_LangPref = "cli.modules.admin.numbers.";

    private EColorGroup m_ColorGroup = EColorGroup.KB;

    private galriTra.Controls.lanvariaComboBox2 cbxAction;
    private galriTra.Controls.lanvariaLabel lblAction;

    public event Lanvaria.Common.Utils.MethodInvokerString OnActionSelected;

    public CtrlSpecial()
    {
      InitializeComponent();
      // Must follow InitializeComponent, because it clears the designer items and relabels the
      // control.
      SetLanguage();

      cbxAction.UseColorGroup = true;
      cbxAction.ColorGroup = m_ColorGroup;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.cbxAction = new galriTra.Controls.lanvariaComboBox2();
      this.lblAction = new galriTra.Controls.lanvariaLabel();
      ((System.ComponentModel.ISupportInitialize)(this.cbxAction.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // cbxAction
      // 
      this.cbxAction.EditValue = "";
      this.cbxAction.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
      this.cbxAction.Location = new System.Drawing.Point(176, 13);
      this.cbxAction.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.cbxAction.Name = "cbxAction";
      this.cbxAction.Properties.AllowFocused = false;
      this.cbxAction.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.cbxAction.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.cbxAction.Properties.Appearance.Options.UseBorderColor = true;
      this.cbxAction.Properties.Appearance.Options.UseFont = true;
      this.cbxAction.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
      this.cbxAction.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.cbxAction.Properties.AppearanceDisabled.Options.UseBackColor = true;
      this.cbxAction.Properties.AppearanceDisabled.Options.UseBorderColor = true;
      this.cbxAction.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.cbxAction.Properties.AppearanceDropDown.Options.UseBorderColor = true;
      this.cbxAction.Properties.AutoHeight = false;
      this.cbxAction.Properties.DropDownRows = 20;
      this.cbxAction.Properties.Items.AddRange(new object[] {
            "#Город",
            "#Flash",
            "#Перехват",
            "#АТС",
            "#SIP hotline",
            "#Управление конференцией"});
      this.cbxAction.Properties.ShowPopupShadow = false;
      this.cbxAction.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
      this.cbxAction.Size = new System.Drawing.Size(200, 19);
      this.cbxAction.TabIndex = 5;
      this.cbxAction.UseLeftDots = false;
      this.cbxAction.SelectedIndexChanged += new System.EventHandler(this.cbxAction_SelectedIndexChanged);
      // 
      // lblAction
      // 
      this.lblAction.AutoSize = true;
      this.lblAction.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblAction.ForeColor = System.Drawing.Color.Gray;
      this.lblAction.Location = new System.Drawing.Point(28, 16);
      this.lblAction.Name = "lblAction";
      this.lblAction.Size = new System.Drawing.Size(65, 16);
      this.lblAction.TabIndex = 4;
      this.lblAction.Text = "#Действие:";
      // 
      // CtrlSpecial
      // 
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.cbxAction);
      this.Controls.Add(this.lblAction);
      this.Name = "CtrlSpecial";
      this.Size = new System.Drawing.Size(536, 272);
      ((System.ComponentModel.ISupportInitialize)(this.cbxAction.Properties)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion Component Designer generated code

    #region lanvaria LOCALE

    private void SetLanguage()
    {
      lblAction.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.action", "Действие:");

      // Clearing first keeps the list from doubling; the six entries must stay in the order the
      // SelectedSpecialType switches expect.
      this.cbxAction.Properties.Items.Clear();
      this.cbxAction.Properties.Items.AddRange(new object[]{
        lanvaria.Objects.Lang.Get(m_LangPref + "sets.servicetype.city","Город"),
         lanvaria.Objects.Lang.Get(m_LangPref + "sets.servicetype.flash","Flash"),
         lanvaria.Objects.Lang.Get(m_LangPref + "sets.servicetype.intercept","Перехват"),
         lanvaria.Objects.Lang.Get(m_LangPref + "sets.servicetype.pbx","АТС"),
         lanvaria.Objects.Lang.Get(m_LangPref + "sets.servicetype.siphotline", "SIP hotline"), 
         lanvaria.Objects.Lang.Get(m_LangPref + "sets.servicetype.confmanage", "Управление конференцией")});
    }

    #endregion lanvaria LOCALE

    public void ClearFields()
    {
      // Index -1 means no selection, and SelectedSpecialType then reads -1.
      cbxAction.SelectedIndex = -1;
    }

    #region Properties

    public int SelectedSpecialType
    {
      get
      {
        // Maps position to type: index 2, for example, returns (int)ESpecialNumType.intercept, and
        // any index outside 0..5, including -1, returns -1.
        switch (cbxAction.SelectedIndex)
        {
          case 0: //"Город";
          {
            return (int)ESpecialNumType.personal;
          }
          case 1: //"Flash";
          {
            return (int)ESpecialNumType.flash;
          }
          case 2: //"Перехват";
          {
            return (int)ESpecialNumType.intercept;
          }
          case 3: //"АТС";
          {
            return (int)ESpecialNumType.pbx;
          }
          case 4: //"SIP hotline";
          {
            return (int)ESpecialNumType.siphotline;
          }
          case 5: //"Управление конференцией":
          {
            return (int)ESpecialNumType.confManage;
          }
          default:
          {
            return -1;
          }
        }
      }
      set
      {
        // Casts the int back to ESpecialNumType; a value that matches none of the six cases leaves
        // the current selection unchanged.
        switch ((lanvaria.Objects.ESpecialNumType)value)
        {
          case lanvaria.Objects.ESpecialNumType.personal:
            {
              cbxAction.SelectedIndex = 0;
              break;
            }
          case lanvaria.Objects.ESpecialNumType.flash:
            {
              cbxAction.SelectedIndex = 1;
              break;
            }
          case lanvaria.Objects.ESpecialNumType.intercept:
            {
              cbxAction.SelectedIndex = 2;
              break;
            }
          case lanvaria.Objects.ESpecialNumType.pbx:
            {
              cbxAction.SelectedIndex = 3;
              break;
            }
          case lanvaria.Objects.ESpecialNumType.siphotline:
            {
              cbxAction.SelectedIndex = 4;
              break;
            }
          case lanvaria.Objects.ESpecialNumType.confManage:
            {
              cbxAction.SelectedIndex = 5;
              break;
            }
        }
      }
    }

    #endregion Properties

    /// <summary>
    /// Raises OnActionSelected with the current text so listeners can sync when the editor is
    /// shown.
    /// </summary>
    public void UpdateOnShow()
    {
      // Вызов события обновления параметров
      if (OnActionSelected != null)
      {
        OnActionSelected(cbxAction.Text);
      }
    }

    /// <summary>
    /// Passes the localized text, not the type, so a listener that needs the type should read
    /// SelectedSpecialType.
    /// </summary>
    private void cbxAction_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // Вызов события обновления параметров
      if (OnActionSelected != null)
      {
        OnActionSelected(cbxAction.Text);
      }
    }
  }
}

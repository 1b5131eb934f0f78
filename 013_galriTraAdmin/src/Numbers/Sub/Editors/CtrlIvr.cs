/*
 * Lets the user pick an IVR script and a department for a number, and reports each choice through
 * events. Script names are fetched from the server only when the script list is about to drop
 * down, gated by a 5000 ms check against m_LastScriptsUpdateTick, and the previous choice is kept
 * when it is still offered. Departments are supplied by the caller through UpdateDepartments,
 * always headed by an empty-Guid entry meaning no department. The m_SkipDepartmentChange flag is
 * shared by UpdateDepartments, SelectDepartment and the department change handler, and keeps
 * selections made by code from raising OnDepartmentChanged.
 */
#region Using Directives

using lanvaria;
using lanvaria.Objects;

using galriTra;
using galriTra.Controls;

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion Using Directives

namespace galriTra.Admin.Numbers.Sub.Editors
{
  /// <summary>
  /// Editor for an IVR number: script and department.
  /// </summary>
  public class CtrlIvr : System.Windows.Forms.UserControl
  {
    private System.ComponentModel.Container components = null;

    private static string m_LangPref = "cli.modules.admin.numbers.";

    private EColorGroup m_ColorGroup = EColorGroup.KB;

    /// <summary>
    /// Text of the list's first, empty-Guid entry; SetLanguage fills it, so SetLanguage must run
    /// before UpdateDepartments.
    /// </summary>
    private string m_EmptyDepartmentText = "";

    private uint m_LastScriptsUpdateTick = 0;

    /// <summary>
    /// True while code changes the department list or selection; the change handler then returns
    /// without raising OnDepartmentChanged.
    /// </summary>
    private bool m_SkipDepartmentChange = false;

    private galriTra.Controls.lanvariaComboBox2 cbxIVR;
    private galriTra.Controls.lanvariaComboBox2 cbxDepIvr;
    private galriTra.Controls.lanvariaLabel lblIVR;
    private galriTra.Controls.lanvariaLabel lblDepIvr;

    public event Lanvaria.Common.Utils.MethodInvokerString OnScriptSelected;

    public event MethodInvokerCGuidString OnDepartmentChanged;

    public CtrlIvr()
    {
      InitializeComponent();
      // Runs after InitializeComponent so the localized label texts replace the designer
      // placeholders.
      SetLanguage();

      cbxIVR.UseColorGroup = true;
      cbxIVR.ColorGroup = m_ColorGroup;
      cbxDepIvr.UseColorGroup = true;
      cbxDepIvr.ColorGroup = m_ColorGroup;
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
      this.cbxIVR = new galriTra.Controls.lanvariaComboBox2();
      this.cbxDepIvr = new galriTra.Controls.lanvariaComboBox2();
      this.lblIVR = new galriTra.Controls.lanvariaLabel();
      this.lblDepIvr = new galriTra.Controls.lanvariaLabel();
      ((System.ComponentModel.ISupportInitialize)(this.cbxIVR.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.cbxDepIvr.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // cbxIVR
      // 
      this.cbxIVR.EditValue = "";
      this.cbxIVR.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
      this.cbxIVR.Location = new System.Drawing.Point(176, 13);
      this.cbxIVR.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.cbxIVR.Name = "cbxIVR";
      this.cbxIVR.Properties.AllowFocused = false;
      this.cbxIVR.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.cbxIVR.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.cbxIVR.Properties.Appearance.Options.UseBorderColor = true;
      this.cbxIVR.Properties.Appearance.Options.UseFont = true;
      this.cbxIVR.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
      this.cbxIVR.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.cbxIVR.Properties.AppearanceDisabled.Options.UseBackColor = true;
      this.cbxIVR.Properties.AppearanceDisabled.Options.UseBorderColor = true;
      this.cbxIVR.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.cbxIVR.Properties.AppearanceDropDown.Options.UseBorderColor = true;
      this.cbxIVR.Properties.AutoHeight = false;
      this.cbxIVR.Properties.DropDownRows = 20;
      this.cbxIVR.Properties.ShowPopupShadow = false;
      this.cbxIVR.Properties.TextEditStyle = galriTra.Controls.TextEditStyles.DisableTextEditor;
      this.cbxIVR.Size = new System.Drawing.Size(200, 19);
      this.cbxIVR.TabIndex = 10;
      this.cbxIVR.UseLeftDots = false;
      this.cbxIVR.SelectedIndexChanged += new System.EventHandler(this.cbxIVR_SelectedIndexChanged);
      this.cbxIVR.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbxIVR_QueryPopUp);
      // 
      // cbxDepIvr
      // 
      this.cbxDepIvr.EditValue = "";
      this.cbxDepIvr.HighLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(187)))), ((int)(((byte)(194)))), ((int)(((byte)(200)))));
      this.cbxDepIvr.Location = new System.Drawing.Point(176, 40);
      this.cbxDepIvr.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.cbxDepIvr.Name = "cbxDepIvr";
      this.cbxDepIvr.Properties.AllowFocused = false;
      this.cbxDepIvr.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.cbxDepIvr.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.cbxDepIvr.Properties.Appearance.Options.UseBorderColor = true;
      this.cbxDepIvr.Properties.Appearance.Options.UseFont = true;
      this.cbxDepIvr.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
      this.cbxDepIvr.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.cbxDepIvr.Properties.AppearanceDisabled.Options.UseBackColor = true;
      this.cbxDepIvr.Properties.AppearanceDisabled.Options.UseBorderColor = true;
      this.cbxDepIvr.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
      this.cbxDepIvr.Properties.AppearanceDropDown.Options.UseBorderColor = true;
      this.cbxDepIvr.Properties.AutoHeight = false;
      this.cbxDepIvr.Properties.DropDownRows = 20;
      this.cbxDepIvr.Properties.ShowPopupShadow = false;
      this.cbxDepIvr.Size = new System.Drawing.Size(200, 19);
      this.cbxDepIvr.TabIndex = 12;
      this.cbxDepIvr.UseLeftDots = false;
      this.cbxDepIvr.SelectedValueChanged += new System.EventHandler(this.cbxDep_SelectedValueChanged);
      // 
      // lblIVR
      // 
      this.lblIVR.AutoSize = true;
      this.lblIVR.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblIVR.ForeColor = System.Drawing.Color.Gray;
      this.lblIVR.Location = new System.Drawing.Point(28, 16);
      this.lblIVR.Name = "lblIVR";
      this.lblIVR.Size = new System.Drawing.Size(32, 16);
      this.lblIVR.TabIndex = 9;
      this.lblIVR.Text = "#IVR:";
      // 
      // lblDepIvr
      // 
      this.lblDepIvr.AutoSize = true;
      this.lblDepIvr.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lblDepIvr.ForeColor = System.Drawing.Color.Gray;
      this.lblDepIvr.Location = new System.Drawing.Point(28, 43);
      this.lblDepIvr.Name = "lblDepIvr";
      this.lblDepIvr.Size = new System.Drawing.Size(47, 16);
      this.lblDepIvr.TabIndex = 11;
      this.lblDepIvr.Text = "#Отдел:";
      // 
      // CtrlIvr
      // 
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.cbxIVR);
      this.Controls.Add(this.cbxDepIvr);
      this.Controls.Add(this.lblIVR);
      this.Controls.Add(this.lblDepIvr);
      this.Name = "CtrlIvr";
      this.Size = new System.Drawing.Size(544, 336);
      ((System.ComponentModel.ISupportInitialize)(this.cbxIVR.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.cbxDepIvr.Properties)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion Component Designer generated code

    #region lanvaria LOCALE

    private void SetLanguage()
    {
      m_EmptyDepartmentText = lanvaria.Objects.Lang.Get(m_LangPref + "nodepartment", "Не входит ни в один отдел");

      lblIVR.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.ivrscript", "Сценарий IVR:");
      lblDepIvr.Text = lanvaria.Objects.Lang.Get(m_LangPref + "labels.department", "Отдел:");
    }

    #endregion lanvaria LOCALE

    public void ClearFields()
    {
      cbxIVR.Text = "";
    }

    public void UpdateDepartments(lanvaria.Objects.GuidStringItemCollection departments)
    {
      m_SkipDepartmentChange = true;
      this.cbxDepIvr.Properties.Items.Clear();

      // Index 0 is always the no-department entry, and the SelectedDepartment setter falls back to
      // it for values not in the list.
      this.cbxDepIvr.Properties.Items.Add(new lanvaria.Objects.CGuidString(Guid.Empty, m_EmptyDepartmentText));
      this.cbxDepIvr.SelectedIndex = 0; // "Не входит ни в один отдел"

      // With null, the list holds only the no-department entry, which stays selected.
      if (departments == null)
      {
        m_SkipDepartmentChange = false;
        return;
      }

      for (int i = 0; i < departments.Count; i++)
      {
        lanvaria.Objects.CGuidString dep = departments[i];

        this.cbxDepIvr.Properties.Items.Add(dep);
      }
      m_SkipDepartmentChange = false;
    }

    /// <summary>
    /// Ignored while another code-driven change is in progress, so a call from inside an
    /// OnDepartmentChanged handler returns at once.
    /// </summary>
    public void SelectDepartment(lanvaria.Objects.CGuidString newvalue)
    {
      // Обновление будет вызвано кодом
      if (m_SkipDepartmentChange)
      {
        return;
      }

      m_SkipDepartmentChange = true;
      cbxDepIvr.SelectedItem = newvalue;
      m_SkipDepartmentChange = false;
    }

    public void UpdateOnShow()
    {
      // Вызов события обновления параметров
      if (OnScriptSelected != null)
      {
        OnScriptSelected(cbxIVR.Text);
      }
    }

    #region Properties

    public string SelectedScript
    {
      get
      {
        return cbxIVR.Text;
      }
      set
      {
        cbxIVR.Text = value;
      }
    }

    public lanvaria.Objects.CGuidString SelectedDepartment
    {
      get
      {
        return cbxDepIvr.SelectedItem as lanvaria.Objects.CGuidString;
      }
      set
      {
        // This setter does not set m_SkipDepartmentChange, so if the list reports the change,
        // OnDepartmentChanged is raised.
        int index = this.cbxDepIvr.Properties.Items.IndexOf(value);

        if (index < 0)
        {
          index = 0; // No department
        }

        this.cbxDepIvr.SelectedIndex = index;
      }
    }

    public string SelectedDepartmentText
    {
      get
      {
        return cbxDepIvr.Text;
      }
    }

    #endregion Properties

    private void cbxIVR_QueryPopUp(object sender, System.ComponentModel.CancelEventArgs e)
    {
      try
      {
        // Unsigned subtraction stays correct across the tick counter wrap: with a last tick of
        // 4294967000 and a current tick of 200, the result is 496, which is under the threshold,
        // so no fetch happens.
        uint currentTimeSinceLastUpdate = (unchecked((uint)Environment.TickCount) - m_LastScriptsUpdateTick);
        const uint scriptsUpdateThreshold = 5000; // Client will not query server before at least so many milliseconds elapsed

        if (currentTimeSinceLastUpdate < scriptsUpdateThreshold)
        {
          return;
        }

        // Saved before the list is cleared so the earlier choice can be reselected by its text.
        string prevsel = cbxIVR.Text;
        ArrayList scripts = ClientStatic.CP.GetServerIVRNames();

        this.cbxIVR.Properties.BeginUpdate();

        try
        {
          cbxIVR.Properties.Items.Clear();
          cbxIVR.Properties.Items.AddRange(scripts.ToArray());
        }
        finally
        {
          // Items were added in the same order as the fetched list, so its index is also the combo
          // index; this block runs even if filling failed.
          if (scripts.Contains(prevsel))
          {
            cbxIVR.SelectedIndex = scripts.IndexOf(prevsel);
          }
          else
          {
            cbxIVR.SelectedIndex = -1; // no IVR=default behavior
          }

          this.cbxIVR.Properties.EndUpdate();
        }
      }
      catch (Exception ex)
      {
        // Errors are logged and not rethrown, and e.Cancel is left unset, so the drop-down still
        // opens.
        ClientStatic.Log(ex);
      }
    }

    private void cbxIVR_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // Вызов события выбора ivr-сценария
      if (OnScriptSelected != null)
      {
        OnScriptSelected(cbxIVR.Text);
      }
    }

    private void cbxDep_SelectedValueChanged(object sender, System.EventArgs e)
    {
      // Обновление будет вызвано кодом
      if (m_SkipDepartmentChange)
      {
        return;
      }

      // Held during the callback so a handler that calls SelectDepartment gets an immediate
      // return.
      m_SkipDepartmentChange = true;

      // dep is null when nothing is selected or the item is not a CGuidString.
      lanvaria.Objects.CGuidString dep = (sender as galriTra.Controls.lanvariaComboBox2).SelectedItem as lanvaria.Objects.CGuidString;

      // Вызов события обновления параметров 
      if (OnDepartmentChanged != null)
      {
        OnDepartmentChanged(dep);
      }

      m_SkipDepartmentChange = false;
    }
  }
}

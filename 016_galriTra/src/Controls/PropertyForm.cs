/*
 * Serves as a base dialog with a header tab strip, a content panel, a separator line and OK/Cancel
 * buttons that derived forms fill in. The constructor builds the controls, sets button texts,
 * applies colour set 2, subscribes to tab events and lays everything out through UpdateSizes. OK
 * and Cancel record the result in DialogResult and IsSelected, pass focus to the owner and hide
 * the form rather than close it. With KeyPreview on, Enter and Escape reach the form first and
 * route to those same handlers. Tab switches are forwarded to OnTabChange subscribers, with
 * exceptions logged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace galriTra.Controls
{
  /// <summary>
  /// Summary description for PropertyForm.
  /// </summary>
  public class PropertyForm : lanvariaResizableFormByFrame
  {
    protected lanvariaSmallTabPanel Tab;
    protected lanvariaButton BtnOk;
    protected lanvariaButton BtnCancel;
    protected lanvariaBevel BVL;
    protected System.Windows.Forms.Panel MainPanel;

    /// <summary>
    /// True only after OK; Activated and Cancel set it back to false.
    /// </summary>
    public bool IsSelected;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public static System.Drawing.Size PropertyDefaultSize
    {
      get
      {
        return new System.Drawing.Size(520, 400);
      }
    }

    public static System.Drawing.Size PropertyLowSize
    {
      get
      {
        return new System.Drawing.Size(424, 352);
      }
    }

        private string m_LangPref = "cli.modules.admin.scripts.forms.";
        public PropertyForm()
        {
            InitializeComponent();
            SetLanguage();
            // Index 2 picks one fixed colour set; derived constructors run afterwards and can
            // recolour.
            Tab.BackColor = galriTra.ClientColors.c_MainColor[2];
            BtnOk.BorderColor = galriTra.ClientColors.c_ButtonBorderColor[2];
            BtnOk.BackColor = galriTra.ClientColors.c_ButtonBackColor[2];
            BtnOk.BackColor2 = galriTra.ClientColors.c_ButtonBackTopColor[2];
            BtnOk.BackColor3 = galriTra.ClientColors.c_ButtonBackTopDownColor[2];

            BtnCancel.BorderColor = galriTra.ClientColors.c_ButtonBorderColor[2];
            BtnCancel.BackColor = galriTra.ClientColors.c_ButtonBackColor[2];
            BtnCancel.BackColor2 = galriTra.ClientColors.c_ButtonBackTopColor[2];
            BtnCancel.BackColor3 = galriTra.ClientColors.c_ButtonBackTopDownColor[2];
            Tab.OnCrossClicked += new EventHandler(Tab_OnCrossClicked);
            Tab.TabChange += new EventHandler(Tab_TabChange);

            // Must be set before UpdateSizes, which reads m_CanResize to choose a border width of
            // 0 or m_BaseBorderWidth.
            m_DrawBorder = false;
            m_SetDefaultToZero = true;
            m_CanResize = false;
            UpdateSizes();
        }

        protected int m_BaseBorderWidth = 2;
        public override bool CanResize
        {
            get { return base.CanResize; }
            // Re-runs layout so the border width follows the new value.
            set { base.CanResize = value; UpdateSizes(); }
        }
    
    
  

    void SetLanguage()
    {
      BtnOk.Text = lanvaria.Objects.Lang.Get("cli.buttons.ok", "ОК");
      BtnCancel.Text = lanvaria.Objects.Lang.Get("cli.buttons.cancel", "Отмена");
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if( components != null )
          components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary>
    /// This method is required for Windows Forms designer support.
    /// Do not change the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.Tab = new lanvariaSmallTabPanel();
      this.BtnOk = new lanvariaButton();
      this.BtnCancel = new lanvariaButton();
      this.BVL = new lanvariaBevel();
      this.MainPanel = new System.Windows.Forms.Panel();
      this.SuspendLayout();
      // 
      // Tab
      // 
      this.Tab.ActiveTabIndex = -1;
      this.Tab.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(23)), ((System.Byte)(108)), ((System.Byte)(167)));
      this.Tab.Caption = "#Заголовок233";
      this.Tab.CenterText = false;
      this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
      this.Tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.Tab.FontCaption = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.Tab.FontTabActive = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.Tab.FontTabInactive = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.Tab.Location = new System.Drawing.Point(0, 0);
      this.Tab.MaxButton = false;
      this.Tab.MinButton = false;
      this.Tab.Name = "Tab";
      this.Tab.Size = new System.Drawing.Size(510, 50);
      this.Tab.TabIndex = 0;
      // 
      // BtnOk
      // 
      this.BtnOk.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
      this.BtnOk.BackColor = System.Drawing.Color.LightGray;
      this.BtnOk.BackColor2 = System.Drawing.Color.WhiteSmoke;
      this.BtnOk.BackColor3 = System.Drawing.Color.White;
      this.BtnOk.BorderColor = System.Drawing.Color.Gray;
      this.BtnOk.ColorGroup = EColorGroup.cgOffice;
      this.BtnOk.DialogResult = System.Windows.Forms.DialogResult.None;
      this.BtnOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.BtnOk.Image = null;
      this.BtnOk.Location = new System.Drawing.Point(280, 349);
      this.BtnOk.Name = "BtnOk";
      this.BtnOk.Size = new System.Drawing.Size(96, 24);
      this.BtnOk.TabIndex = 1;
      this.BtnOk.Text = "#ОК";
      this.BtnOk.UseColorGroup = false;
      this.BtnOk.Click += new System.EventHandler(this.BtnOk_Click);
      // 
      // BtnCancel
      // 
      this.BtnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
      this.BtnCancel.BackColor = System.Drawing.Color.LightGray;
      this.BtnCancel.BackColor2 = System.Drawing.Color.WhiteSmoke;
      this.BtnCancel.BackColor3 = System.Drawing.Color.White;
      this.BtnCancel.BorderColor = System.Drawing.Color.Gray;
      this.BtnCancel.ColorGroup = EColorGroup.cgOffice;
      this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.None;
      this.BtnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.BtnCancel.Image = null;
      this.BtnCancel.Location = new System.Drawing.Point(392, 349);
      this.BtnCancel.Name = "BtnCancel";
      this.BtnCancel.Size = new System.Drawing.Size(96, 24);
      this.BtnCancel.TabIndex = 2;
      this.BtnCancel.Text = "#Отмена";
      this.BtnCancel.UseColorGroup = false;
      this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
      // 
      // BVL
      // 
      this.BVL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.BVL.BevelType = EBevelType.LineBottom;
      this.BVL.ForeColor = System.Drawing.SystemColors.ControlText;
      this.BVL.LineColor = System.Drawing.Color.Gray;
      this.BVL.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
      this.BVL.LineMargin = 0;
      this.BVL.Location = new System.Drawing.Point(0, 332);
      this.BVL.Name = "BVL";
      this.BVL.Size = new System.Drawing.Size(512, 1);
      this.BVL.TabIndex = 3;
      // 
      // MainPanel
      // 
      this.MainPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.MainPanel.Location = new System.Drawing.Point(0, 50);
      this.MainPanel.Name = "MainPanel";
      this.MainPanel.Size = new System.Drawing.Size(510, 280);
      this.MainPanel.TabIndex = 4;
      // 
      // PropertyForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size(510, 390);
      this.ControlBox = false;
      this.FormPanelMain.Controls.Add(this.MainPanel);
      this.FormPanelMain.Controls.Add(this.BVL);
      this.FormPanelMain.Controls.Add(this.BtnCancel);
      this.FormPanelMain.Controls.Add(this.BtnOk);
      this.FormPanelMain.Controls.Add(this.Tab);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.KeyPreview = true;
      this.Name = "PropertyForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PropertyForm_KeyDown);
      this.Activated += new System.EventHandler(this.PropertyForm_Activated);
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Calls UpdateSizes first because it resets Size to the default; afterwards the buttons are
    /// centred on the form width, e.g. width 424 gives OK at 212-8-96 = 108 and Cancel at 220.
    /// </summary>
    public void UpdateSizesLow()
    {
      UpdateSizes();
      this.MinimumSize = PropertyLowSize;
      Size = PropertyLowSize;
      BtnOk.Left = Width / 2 - 8 - BtnOk.Width;
      BtnCancel.Left = Width / 2 + 8;
      Tab.ShiftRects();
    }

    /// <summary>
    /// Positions come from FormPanelMain's size at call time, before Size is reset at the end. With
    /// a 510x390 panel: content 50..328, separator at 330, buttons at top 347 with OK at 276 and
    /// Cancel at 388.
    /// </summary>
    protected void UpdateSizes()
    {
      Tab.Height = 50;
      int bwidth = m_BaseBorderWidth;
      if (!m_CanResize)
        bwidth = 0;
      BorderWidth = bwidth;
      int w = FormPanelMain.Width;
      int h = FormPanelMain.Height;

      MainPanel.Left = 0;
      MainPanel.Top = Tab.Bottom;
      MainPanel.Width = w;
      MainPanel.Height = h - MainPanel.Top - 62;
      
      BtnOk.Left = w - 234;
      BtnOk.Top = h - 43;
      BtnOk.Size = new System.Drawing.Size(96, 24);
      
      BtnCancel.Left = w - 122;
      BtnCancel.Top = h - 43;
      BtnCancel.Size = new System.Drawing.Size(96, 24);

      BVL.Left = 0;
      BVL.Width = w;
      BVL.Top = h - 60;
      Size = PropertyDefaultSize;
      Tab.ShiftRects();
    }

    public void TabClear()
    {
      Tab.ClearTabs();
    }

    public void TabAdd(string name)
    {
      Tab.AddTab(name);
    }
    
    public int TabActiveIndex
    {
      get
      {
        return Tab.ActiveTabIndex;
      }
      set
      {
        Tab.ActiveTabIndex = value;
      }
    }

    /// <summary>
    /// Backing delegate for OnTabChange; Delegate.Combine and Remove accept a null ct, so the first
    /// add and the last remove need no special case.
    /// </summary>
    EventHandler ct;
    public event EventHandler OnTabChange
    {
      add
      {
        ct = (EventHandler)System.Delegate.Combine(ct, value);
      }
      remove
      {
        ct = (EventHandler)System.Delegate.Remove(ct, value);
      }
    }

    /// <summary>
    /// The tab strip's cross button behaves exactly like Cancel.
    /// </summary>
    private void Tab_OnCrossClicked(object sender, EventArgs e)
    {
      BtnCancel_Click(BtnCancel, null);
    }

    /// <summary>
    /// Forwards with this form as sender; a subscriber's exception is logged and swallowed so it
    /// does not escape into the tab control.
    /// </summary>
    protected virtual void Tab_TabChange(object sender, EventArgs e)
    {
      try
      {
        if (ct != null)
          ct(this, e);
      }
      catch (Exception ex)
      {
        galriTra.ClientStatic.Log(ex);
      }
    }

    protected virtual void BtnOk_Click(object sender, System.EventArgs e)
    {
       DialogResult = System.Windows.Forms.DialogResult.OK;
       IsSelected = true;
       ThrowFocusToParent();
       // Hides instead of closing, so the same instance can be shown again and its fields read
       // afterwards.
       Hide();
    }

    protected virtual void BtnCancel_Click(object sender, System.EventArgs e)
    {
      DialogResult = System.Windows.Forms.DialogResult.Cancel;
      IsSelected = false;
      ThrowFocusToParent();
      Hide();
    }

    private void PropertyForm_Activated(object sender, EventArgs e)
    {
      IsSelected = false;
    }

    protected void ThrowFocusToParent()
    {
      // Without an owner, focus is left where it is.
      if (this.Owner != null)
      {
        Form parent = this.Owner;
        if (parent is galriTra.IoktellParentForm)
          (parent as galriTra.IoktellParentForm).ThrowFocusToMainForm();
        else
          parent.Focus();
      }
    }

    private void PropertyForm_KeyDown(object sender, KeyEventArgs e)
    {
      switch (e.KeyData)
      {
        // This key combination with Control confirms like OK.
        case Keys.Control | Keys.MButton | Keys.LButton | Keys.Back :
          {
            BtnOk_Click(BtnOk, null);
            break;
          }
        case Keys.Return:
          {
            if (sender is PropertyForm)
            {
                Control activectrl = (sender as PropertyForm).ActiveControl;
                // Descends through nested containers to the innermost focused control; stops when
                // a container has no active control.
                while (activectrl is System.Windows.Forms.ContainerControl)
                {
                    if ((activectrl as System.Windows.Forms.ContainerControl).ActiveControl == null)
                        break;

                    activectrl = (activectrl as System.Windows.Forms.ContainerControl).ActiveControl;
                }
                // A control using the SQL editor font keeps Enter for itself: the key is marked
                // handled and OK is not triggered.
                if (activectrl != null && activectrl.Font.Equals(ClientSettings.font_SqlEditor))
                {
                    e.Handled = true;
                    break;
                }
            }
            BtnOk_Click(BtnOk, null);
            break;
          }
        case Keys.Cancel:
        case Keys.Escape :
          {
            BtnCancel_Click(BtnCancel, null);
            break;
          }
      }
    }
  }
}

/*
 * Lets the user build a mailbox's address list from three sources: a users grid, a departments
 * grid and a text box of phone-style numbers, with a result grid on the right. Setting
 * GetCachedListInvoker and then ScriptH loads the two source lists through the invoker. Setting
 * SelectedMB after that fills the result grid from the mailbox and takes those entries out of the
 * source lists. The arrow buttons and double-clicks move items between the three ArrayLists the
 * grids are bound to, and reading SelectedMB writes the result list back into the mailbox.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using galriTra.Controls;

namespace galriTra.Management.ScriptRedactors
{
  /// <summary>
  /// Dialog for choosing the recipients of a mailbox.
  /// </summary>
  public class AddressForm : PropertyForm
  {
    // ============================================================================

    private lanvariaLabel lblCurrent;
    private lanvariaButton BtnToList;
    private lanvariaButton BtnFromList;
    private lanvariaLabel lblUsers;
    private lanvariaLabel lblNumbers;
    private lanvariaLabel lblDepartments;
    private lanvariaTextEdit2 EditNumber;
    private lanvariaGridUI gridU;
    private lanvariaGridUI gridG;
    private lanvariaGridUI gridRes;

    // ============================================================================

    private string m_LangPref = "cli.modules.admin.scripts.forms.address.";

    /// <summary>
    /// Index into the ClientColors arrays, so its int value must be a valid index into each of
    /// them.
    /// </summary>
    protected EColorGroup m_ColorGroup;

    /// <summary>
    /// Called by PrepareShow with the keys "users" and "departments". It must be set before
    /// ScriptH, or both source lists come out empty.
    /// </summary>
    private Func<String, IList> m_GetCachedListInvoker;
    public Func<String, IList> GetCachedListInvoker { get { return m_GetCachedListInvoker; } set { m_GetCachedListInvoker = value; } }

    private OGrid2.CDataColumn colU;
    private OGrid2.CDataColumn colG;
    private OGrid2.CDataColumn colRes;
    private lanvaria.Objects.GuidStringItemCollection m_Users;
    private lanvaria.Objects.GuidStringItemCollection m_Departments;
    /// <summary>
    /// Id-to-item maps built by PrepareShow. UpdateSelection uses them to skip mailbox entries
    /// whose user or department is not in the cached lists.
    /// </summary>
    private Hashtable m_UsersHash;
    private Hashtable m_DepartmentsHash;

    private lanvaria.Service.ScriptLogicSpace.CScriptHandle m_ScriptH;
    /// <summary>
    /// Setting the handle reloads the source lists through PrepareShow, so it must come after
    /// GetCachedListInvoker and before SelectedMB.
    /// </summary>
    public lanvaria.Service.ScriptLogicSpace.CScriptHandle ScriptH
    {
      set
      {
        m_ScriptH = value;
        PrepareShow();
      }
    }

    private lanvaria.Service.ScriptLogicSpace.CMailBox m_MailBox;
    public lanvaria.Service.ScriptLogicSpace.CMailBox SelectedMB
    {
      // Rewrites the held mailbox in place: Group and User are cleared, and Addresses becomes
      // exactly the current rows of the result grid. The setter must have supplied a mailbox
      // first.
      get
      {
        m_MailBox.Group = null;
        m_MailBox.User = null;
        m_MailBox.Addresses.Clear();
        m_MailBox.Addresses.AddRange(gridRes.DataSource as ICollection);
        return m_MailBox;
      }
      set
      {
        // UpdateSelection takes the mailbox's existing addresses out of the source lists, and it
        // needs the hashes from an earlier ScriptH assignment.
        m_MailBox = value;
        UpdateSelection();
      }
    }

    /// <summary>
    /// Backing lists for the grids. The buttons move the same objects between these lists and then
    /// refresh the grids.
    /// </summary>
    ArrayList m_ItemsUsers = new ArrayList();
    ArrayList m_ItemsGroups = new ArrayList();
    ArrayList m_ItemsResult = new ArrayList();

    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Builds the dialog for one color group, replacing the designer's fixed admin colors on the
    /// buttons, text box and grids with that group's colors.
    /// </summary>
    public AddressForm(EColorGroup cg)
    {
      InitializeComponent();
      // The grids are created in InitializeComponent, so the column setup must follow it. It also
      // overrides the designer's MultiSelect and TabIndex values.
      this.InitializeGridControl();

      SetLanguage();

      Tab.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "header", "Выбор адресата");

      this.m_ColorGroup = cg;

      Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

      BtnOk.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
      BtnOk.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
      BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
      BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

      BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
      BtnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
      BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
      BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

      EditNumber.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];

      gridG.ColorGroup = m_ColorGroup;
      gridU.ColorGroup = m_ColorGroup;
      gridRes.ColorGroup = m_ColorGroup;

      BtnToList.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
      BtnToList.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
      BtnToList.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
      BtnToList.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

      BtnFromList.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
      BtnFromList.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
      BtnFromList.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
      BtnFromList.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

      base.UpdateSizes();

      this.VisibleChanged += new EventHandler(AddressForm_VisibleChanged);
    }

    /// <summary>
    /// Gives each grid one headerless column showing the items' Caption property, sorted by it. It
    /// also wires double-click so that the source grids add items and the result grid removes them.
    /// </summary>
    private void InitializeGridControl()
    {
      colU = new OGrid2.CDataColumn("", "Caption");
      colU.AllowSort = false;
      colG = new OGrid2.CDataColumn("", "Caption");
      colG.AllowSort = false;
      colRes = new OGrid2.CDataColumn("", "Caption");
      colRes.AllowSort = false;

      gridU.Columns = new OGrid2.CDataColumn[] { colU };
      gridU.SortColumn(colU, true);

      gridG.Columns = new OGrid2.CDataColumn[] { colG };
      gridG.SortColumn(colG, true);

      gridRes.Columns = new OGrid2.CDataColumn[] { colRes };
      gridRes.SortColumn(colRes, true);

      gridU.HeaderHeight = 0;
      gridG.HeaderHeight = 0;
      gridRes.HeaderHeight = 0;

      // Turning multi-select on here replaces the designer's false, so the arrow buttons can move
      // several rows at once.
      gridU.MultiSelect = true;
      gridG.MultiSelect = true;
      gridRes.MultiSelect = true;

      gridU.TabIndex = 2;
      gridG.TabIndex = 3;
      gridRes.TabIndex = 10;

      gridU.DoubleClick += new EventHandler(gridUG_DoubleClick);
      gridG.DoubleClick += new EventHandler(gridUG_DoubleClick);
      gridRes.DoubleClick += new EventHandler(gridR_DoubleClick);
    }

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

    #region Windows Form Designer generated code

    /// <summary>
    /// Creates and lays out the controls; the base form's Tab, buttons and panels are only
    /// positioned and sized here.
    /// </summary>
    private void InitializeComponent()
    {
      this.lblCurrent = new galriTra.Controls.lanvariaLabel();
      this.BtnToList = new galriTra.Controls.lanvariaButton();
      this.BtnFromList = new galriTra.Controls.lanvariaButton();
      this.lblUsers = new galriTra.Controls.lanvariaLabel();
      this.lblNumbers = new galriTra.Controls.lanvariaLabel();
      this.lblDepartments = new galriTra.Controls.lanvariaLabel();
      this.EditNumber = new galriTra.Controls.lanvariaTextEdit2();
      this.gridU = new galriTra.Controls.lanvariaGridUI();
      this.gridG = new galriTra.Controls.lanvariaGridUI();
      this.gridRes = new galriTra.Controls.lanvariaGridUI();
      this.MainPanel.SuspendLayout();
      this.FormPanelMain.SuspendLayout();
      //
      //Tab
      //
      this.Tab.Name = "Tab";
      this.Tab.Size = new System.Drawing.Size(510, 48);
      //
      //BtnOk
      //
      this.BtnOk.Location = new System.Drawing.Point(262, 344);
      this.BtnOk.Name = "BtnOk";
      //
      //BtnCancel
      //
      this.BtnCancel.Location = new System.Drawing.Point(374, 344);
      this.BtnCancel.Name = "BtnCancel";
      //
      //BVL
      //
      this.BVL.Location = new System.Drawing.Point(24, 320);
      this.BVL.Name = "BVL";
      this.BVL.Size = new System.Drawing.Size(532, 2);
      //
      //MainPanel
      //
      this.MainPanel.Controls.Add(this.gridRes);
      this.MainPanel.Controls.Add(this.gridG);
      this.MainPanel.Controls.Add(this.gridU);
      this.MainPanel.Controls.Add(this.EditNumber);
      this.MainPanel.Controls.Add(this.BtnFromList);
      this.MainPanel.Controls.Add(this.BtnToList);
      this.MainPanel.Controls.Add(this.lblCurrent);
      this.MainPanel.Controls.Add(this.lblUsers);
      this.MainPanel.Controls.Add(this.lblNumbers);
      this.MainPanel.Controls.Add(this.lblDepartments);
      this.MainPanel.Name = "MainPanel";
      this.MainPanel.Size = new System.Drawing.Size(506, 276);
      //
      //FormPanel
      //
      this.FormPanelMain.Name = "FormPanelMain";
      this.FormPanelMain.Size = new System.Drawing.Size(510, 394);
      //
      //lblCurrent
      //
      this.lblCurrent.BackColor = System.Drawing.Color.White;
      this.lblCurrent.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 204);
      this.lblCurrent.Location = new System.Drawing.Point(334, 16);
      this.lblCurrent.Name = "lblCurrent";
      this.lblCurrent.Size = new System.Drawing.Size(154, 16);
      this.lblCurrent.TabIndex = 1;
      this.lblCurrent.Text = "#Список текущих адресатов:";
      //
      //BtnToList
      //
      this.BtnToList.BackColor2 = System.Drawing.Color.FromArgb((int)250, (int)240, (int)220);
      this.BtnToList.BackColor3 = System.Drawing.Color.FromArgb((int)250, (int)240, (int)220);
      this.BtnToList.BackColorPressedBorder = System.Drawing.Color.Empty;
      this.BtnToList.BackColorPressedBottom = System.Drawing.Color.Empty;
      this.BtnToList.BackColorPressedTop = System.Drawing.Color.Empty;
      this.BtnToList.BorderColor = System.Drawing.Color.FromArgb((int)152, (int)192, (int)109);
      this.BtnToList.ColorGroup = galriTra.Controls.EColorGroup.Admin;
      this.BtnToList.DialogResult = System.Windows.Forms.DialogResult.None;
      this.BtnToList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 204);
      this.BtnToList.Image = null;
      this.BtnToList.Location = new System.Drawing.Point(304, 80);
      this.BtnToList.Name = "BtnToList";
      this.BtnToList.ShowFocusRect = true;
      this.BtnToList.Size = new System.Drawing.Size(24, 24);
      this.BtnToList.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
      this.BtnToList.TabIndex = 7;
      this.BtnToList.Text = ">";
      this.BtnToList.UseColorGroup = false;
      this.BtnToList.Click += new EventHandler(this.BtnToList_Click);
      //
      //BtnFromList
      //
      this.BtnFromList.BackColor2 = System.Drawing.Color.FromArgb((int)250, (int)240, (int)220);
      this.BtnFromList.BackColor3 = System.Drawing.Color.FromArgb((int)250, (int)240, (int)220);
      this.BtnFromList.BackColorPressedBorder = System.Drawing.Color.Empty;
      this.BtnFromList.BackColorPressedBottom = System.Drawing.Color.Empty;
      this.BtnFromList.BackColorPressedTop = System.Drawing.Color.Empty;
      this.BtnFromList.BorderColor = System.Drawing.Color.FromArgb((int)152, (int)192, (int)109);
      this.BtnFromList.ColorGroup = galriTra.Controls.EColorGroup.Admin;
      this.BtnFromList.DialogResult = System.Windows.Forms.DialogResult.None;
      this.BtnFromList.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 204);
      this.BtnFromList.Image = null;
      this.BtnFromList.Location = new System.Drawing.Point(304, 112);
      this.BtnFromList.Name = "BtnFromList";
      this.BtnFromList.ShowFocusRect = true;
      this.BtnFromList.Size = new System.Drawing.Size(24, 24);
      this.BtnFromList.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
      this.BtnFromList.TabIndex = 8;
      this.BtnFromList.Text = "<";
      this.BtnFromList.UseColorGroup = false;
      this.BtnFromList.Click += new EventHandler(this.BtnFromList_Click);
      //
      //lblUsers
      //
      this.lblUsers.BackColor = System.Drawing.Color.White;
      this.lblUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 204);
      this.lblUsers.Location = new System.Drawing.Point(24, 16);
      this.lblUsers.Name = "lblUsers";
      this.lblUsers.Size = new System.Drawing.Size(128, 16);
      this.lblUsers.TabIndex = 1;
      this.lblUsers.Text = "#Пользователи:";
      //
      //lblNumbers
      //
      this.lblNumbers.Anchor = System.Windows.Forms.AnchorStyles.Bottom | AnchorStyles.Left;
      this.lblNumbers.BackColor = System.Drawing.Color.White;
      this.lblNumbers.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 204);
      this.lblNumbers.Location = new System.Drawing.Point(24, 224);
      this.lblNumbers.Name = "lblNumbers";
      this.lblNumbers.Size = new System.Drawing.Size(272, 16);
      this.lblNumbers.TabIndex = 1;
      this.lblNumbers.Text = "#Внутренние номера:";
      //
      //lblDepartments
      //
      this.lblDepartments.BackColor = System.Drawing.Color.White;
      this.lblDepartments.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.0f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 204);
      this.lblDepartments.Location = new System.Drawing.Point(168, 16);
      this.lblDepartments.Name = "lblDepartments";
      this.lblDepartments.Size = new System.Drawing.Size(128, 16);
      this.lblDepartments.TabIndex = 1;
      this.lblDepartments.Text = "#Отделы:";
      //
      //EditNumber
      //
      this.EditNumber.Anchor = System.Windows.Forms.AnchorStyles.Bottom | AnchorStyles.Left;
      this.EditNumber.AutoSize = false;
      this.EditNumber.BorderColor = System.Drawing.Color.FromArgb((int)255, (int)128, (int)0);
      this.EditNumber.ColorGroup = galriTra.Controls.EColorGroup.Admin;
      this.EditNumber.DisabledBackColor = System.Drawing.Color.Empty;
      this.EditNumber.DisabledBorderColor = System.Drawing.Color.Empty;
      this.EditNumber.DisabledForeColor = System.Drawing.Color.Empty;
      this.EditNumber.EditValue = "";
      this.EditNumber.ForeColor = System.Drawing.Color.Black;
      this.EditNumber.Location = new System.Drawing.Point(24, 241);
      this.EditNumber.MainColor = System.Drawing.Color.Empty;
      this.EditNumber.Name = "EditNumber";
      this.EditNumber.SelectionLength = 0;
      this.EditNumber.SelectionStart = 0;
      this.EditNumber.Size = new System.Drawing.Size(272, 19);
      this.EditNumber.TabIndex = 5;
      this.EditNumber.UseColorGroup = false;
      //
      //gridU
      //
      this.gridU.AllowColumnResize = true;
      this.gridU.AllowSort = true;
      this.gridU.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.gridU.BackColor = System.Drawing.Color.White;
      this.gridU.BorderColor = System.Drawing.Color.FromArgb((int)152, (int)192, (int)109);
      this.gridU.BorderWidth = 1;
      this.gridU.ColorGroup = galriTra.Controls.EColorGroup.Admin;
      this.gridU.Columns = new galriTra.Controls.OGrid2.CDataColumn[] { };
      this.gridU.DataSource = null;
      this.gridU.DrawLines = false;
      this.gridU.FocusedColumn = null;
      this.gridU.HeaderColor = System.Drawing.Color.FromArgb((int)15, (int)152, (int)192, (int)109);
      this.gridU.LineColor = System.Drawing.Color.FromArgb((int)235, (int)240, (int)220);
      this.gridU.HeaderHeight = 22;
      this.gridU.HighLightColor = System.Drawing.Color.FromArgb((int)248, (int)251, (int)245);
      this.gridU.HoverColor = System.Drawing.Color.FromArgb((int)40, (int)152, (int)192, (int)109);
      this.gridU.LoadColumnWidthFromRegistry = true;
      this.gridU.Location = new System.Drawing.Point(24, 32);
      this.gridU.MultiSelect = false;
      this.gridU.Name = "gridU";
      this.gridU.SelectColor = System.Drawing.Color.FromArgb((int)229, (int)239, (int)218);
      this.gridU.Size = new System.Drawing.Size(128, 180);
      this.gridU.SplitterColor = System.Drawing.Color.FromArgb((int)0, (int)0, (int)0, (int)0);
      this.gridU.SplitterDownColor = System.Drawing.Color.FromArgb((int)51, (int)0, (int)0, (int)0);
      this.gridU.TabIndex = 23;
      this.gridU.TopPixel = 0;
      this.gridU.TopRowIndex = 0;
      //
      //gridG
      //
      this.gridG.AllowColumnResize = true;
      this.gridG.AllowSort = true;
      this.gridG.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      this.gridG.BackColor = System.Drawing.Color.White;
      this.gridG.BorderColor = System.Drawing.Color.FromArgb((int)152, (int)192, (int)109);
      this.gridG.BorderWidth = 1;
      this.gridG.ColorGroup = galriTra.Controls.EColorGroup.Admin;
      this.gridG.Columns = new galriTra.Controls.OGrid2.CDataColumn[] { };
      this.gridG.DataSource = null;
      this.gridG.DrawLines = false;
      this.gridG.FocusedColumn = null;
      this.gridG.HeaderColor = System.Drawing.Color.FromArgb((int)15, (int)152, (int)192, (int)109);
      this.gridG.LineColor = System.Drawing.Color.FromArgb((int)235, (int)240, (int)220);
      this.gridG.HeaderHeight = 22;
      this.gridG.HighLightColor = System.Drawing.Color.FromArgb((int)248, (int)251, (int)245);
      this.gridG.HoverColor = System.Drawing.Color.FromArgb((int)40, (int)152, (int)192, (int)109);
      this.gridG.LoadColumnWidthFromRegistry = true;
      this.gridG.Location = new System.Drawing.Point(168, 32);
      this.gridG.MultiSelect = false;
      this.gridG.Name = "gridG";
      this.gridG.SelectColor = System.Drawing.Color.FromArgb((int)229, (int)239, (int)218);
      this.gridG.Size = new System.Drawing.Size(128, 180);
      this.gridG.SplitterColor = System.Drawing.Color.FromArgb((int)0, (int)0, (int)0, (int)0);
      this.gridG.SplitterDownColor = System.Drawing.Color.FromArgb((int)51, (int)0, (int)0, (int)0);
      this.gridG.TabIndex = 23;
      this.gridG.TopPixel = 0;
      this.gridG.TopRowIndex = 0;
      //
      //gridRes
      //
      this.gridRes.AllowColumnResize = true;
      this.gridRes.AllowSort = true;
      this.gridRes.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.gridRes.BackColor = System.Drawing.Color.White;
      this.gridRes.BorderColor = System.Drawing.Color.FromArgb((int)152, (int)192, (int)109);
      this.gridRes.BorderWidth = 1;
      this.gridRes.ColorGroup = galriTra.Controls.EColorGroup.Admin;
      this.gridRes.Columns = new galriTra.Controls.OGrid2.CDataColumn[] { };
      this.gridRes.DataSource = null;
      this.gridRes.DrawLines = false;
      this.gridRes.FocusedColumn = null;
      this.gridRes.HeaderColor = System.Drawing.Color.FromArgb((int)15, (int)152, (int)192, (int)109);
      this.gridRes.LineColor = System.Drawing.Color.FromArgb((int)235, (int)240, (int)220);
      this.gridRes.HeaderHeight = 22;
      this.gridRes.HighLightColor = System.Drawing.Color.FromArgb((int)248, (int)251, (int)245);
      this.gridRes.HoverColor = System.Drawing.Color.FromArgb((int)40, (int)152, (int)192, (int)109);
      this.gridRes.LoadColumnWidthFromRegistry = true;
      this.gridRes.Location = new System.Drawing.Point(336, 32);
      this.gridRes.MultiSelect = false;
      this.gridRes.Name = "gridRes";
      this.gridRes.SelectColor = System.Drawing.Color.FromArgb((int)229, (int)239, (int)218);
      this.gridRes.Size = new System.Drawing.Size(144, 228);
      this.gridRes.SplitterColor = System.Drawing.Color.FromArgb((int)0, (int)0, (int)0, (int)0);
      this.gridRes.SplitterDownColor = System.Drawing.Color.FromArgb((int)51, (int)0, (int)0, (int)0);
      this.gridRes.TabIndex = 23;
      this.gridRes.TopPixel = 0;
      this.gridRes.TopRowIndex = 0;
      //
      //AddressForm (Properties)
      //
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(510, 394);
      Name = "AddressForm";
      this.MainPanel.ResumeLayout(false);
      this.FormPanelMain.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Replaces the designer's '#'-prefixed placeholder label texts with localized strings, passing
    /// the built-in Russian text as the default.
    /// </summary>
    private void SetLanguage()
    {
      lblCurrent.Text = lanvaria.Objects.Lang.Get(m_LangPref + "current", "Список текущих адресатов:");
      lblUsers.Text = lanvaria.Objects.Lang.Get(m_LangPref + "users", "Пользователи:");
      lblNumbers.Text = lanvaria.Objects.Lang.Get(m_LangPref + "numbers", "Внутренние номера:");
      lblDepartments.Text = lanvaria.Objects.Lang.Get(m_LangPref + "departments", "Отделы:");
    }

    /// <summary>
    /// Moves the selected users and departments into the result list and adds each distinct number
    /// typed in the text box. Selected rows are copied into a temporary list before anything is
    /// removed, because removing items could shift the row indexes that GetSelectedRows returned.
    /// </summary>
    private void BtnToList_Click(object sender, EventArgs e)
    {
      ArrayList addedItems = new ArrayList();
      int[] idxs = null;

      idxs = gridU.GetSelectedRows();
      addedItems.Clear();
      for (int i = 0; i < idxs.Length; i++)
      {
        object item = gridU.GetRow(idxs[i]);
        addedItems.Add(item);
      }
      for (int i = 0; i < addedItems.Count; i++)
      {
        object item = addedItems[i];

        m_ItemsResult.Add(item);
        m_ItemsUsers.Remove(item);
      }
      gridU.RefreshDataSource();

      idxs = gridG.GetSelectedRows();
      addedItems.Clear();
      for (int i = 0; i < idxs.Length; i++)
      {
        object item = gridG.GetRow(idxs[i]);
        addedItems.Add(item);
      }
      for (int i = 0; i < addedItems.Count; i++)
      {
        object item = addedItems[i];

        m_ItemsResult.Add(item);
        m_ItemsGroups.Remove(item);
      }

      gridG.RefreshDataSource();

      // Each run of digits, '*' and '#' counts as one number, and other characters only separate
      // them. For example, "101, 20#; 101" yields "101" and "20#"; the second "101" is skipped as
      // already collected, as is any number already in the result list.
      Regex pattern = new Regex(@"([0-9\*#]+)");
      string text = EditNumber.Text;
      MatchCollection numbers = pattern.Matches(text);
      if (numbers.Count > 0)
      {
        // Holds the numbers already in the result to reject duplicates, and grows as new numbers
        // are appended.
        ArrayList _numbers = new ArrayList();
        for (int i = 0; i < m_ItemsResult.Count; i++)
        {
          object item = m_ItemsResult[i];
          if (item is lanvaria.Service.ScriptLogicSpace.CNumberIVR)
          {
            _numbers.Add(((lanvaria.Service.ScriptLogicSpace.CNumberIVR)item).Number);
          }
        }
        foreach (Match number in numbers)
        {
          string numStr = number.Groups[1].ToString();
          if (_numbers.IndexOf(numStr) < 0)
          {
            m_ItemsResult.Add(new lanvaria.Service.ScriptLogicSpace.CNumberIVR(numStr));
            _numbers.Add(numStr);
          }
        }
      }

      // The box is cleared even when nothing matched.
      EditNumber.Text = "";

      gridRes.RefreshDataSource();
    }

    /// <summary>
    /// Removes the selected result rows. Users and departments return to their source lists, while
    /// numbers and any other item type are dropped.
    /// </summary>
    private void BtnFromList_Click(object sender, EventArgs e)
    {
      int[] idxs = gridRes.GetSelectedRows();
      ArrayList deletedItems = new ArrayList();
      for (int i = 0; i < idxs.Length; i++)
      {
        object item = gridRes.GetRow(idxs[i]);
        deletedItems.Add(item);
      }
      for (int i = 0; i < deletedItems.Count; i++)
      {
        object item = deletedItems[i];

        m_ItemsResult.Remove(item);
        if (item is lanvaria.Service.ScriptLogicSpace.CUserIVR)
        {
          m_ItemsUsers.Add(item);
        }
        else if (item is lanvaria.Service.ScriptLogicSpace.CGroupIVR)
        {
          m_ItemsGroups.Add(item);
        }
      }
      gridU.RefreshDataSource();
      gridG.RefreshDataSource();
      gridRes.RefreshDataSource();
    }

    /// <summary>
    /// Rebuilds both source lists from the invoker's cached collections. A missing invoker, or a
    /// result that is not a GuidStringItemCollection, leaves that list empty. BeginUpdate and
    /// EndUpdate sit in try/finally so the grids resume drawing even if loading throws.
    /// </summary>
    private void PrepareShow()
    {
      gridU.BeginUpdate();
      gridG.BeginUpdate();

      try
      {
        m_ItemsUsers.Clear();
        m_ItemsGroups.Clear();

        m_Users = null;
        m_Departments = null;

        if (m_GetCachedListInvoker != null)
        {
          IList users = m_GetCachedListInvoker("users");
          IList departments = m_GetCachedListInvoker("departments");

          m_Users = users as lanvaria.Objects.GuidStringItemCollection;
          m_Departments = departments as lanvaria.Objects.GuidStringItemCollection;
        }

        if (m_Users == null)
        {
          m_Users = new lanvaria.Objects.GuidStringItemCollection();
        }

        if (m_Departments == null)
        {
          m_Departments = new lanvaria.Objects.GuidStringItemCollection();
        }

        // When two items share an Id, the hash keeps the last one, while the source lists below
        // still get one entry per item.
        m_UsersHash = new Hashtable();
        foreach (lanvaria.Objects.CGuidString user in m_Users)
        {
          m_UsersHash[user.Id] = user;
        }

        m_DepartmentsHash = new Hashtable();
        foreach (lanvaria.Objects.CGuidString group in m_Departments)
        {
          m_DepartmentsHash[group.Id] = group;
        }

        // Items are wrapped in new CUserIVR and CGroupIVR objects, so later matching against
        // mailbox entries goes by Id rather than by reference.
        for (int i = 0; i < m_Users.Count; i++)
        {
          lanvaria.Service.ScriptLogicSpace.CUserIVR user = new lanvaria.Service.ScriptLogicSpace.CUserIVR(m_Users[i]);
          m_ItemsUsers.Add(user);
        }

        for (int i = 0; i < m_Departments.Count; i++)
        {
          lanvaria.Service.ScriptLogicSpace.CGroupIVR group = new lanvaria.Service.ScriptLogicSpace.CGroupIVR(m_Departments[i]);
          m_ItemsGroups.Add(group);
        }

        gridU.DataSource = m_ItemsUsers;
        gridG.DataSource = m_ItemsGroups;
      }
      finally
      {
        gridU.EndUpdate();
        gridG.EndUpdate();
      }
    }

    /// <summary>
    /// Fills the result list from the mailbox's addresses. It only removes from the source lists
    /// and never restores them, so it expects the fresh lists that PrepareShow built.
    /// </summary>
    private void UpdateSelection()
    {
      m_ItemsResult.Clear();

      for (int i = 0; i < m_MailBox.Addresses.Count; i++)
      {
        object item = m_MailBox.Addresses[i];

        // Example: with addresses user A, user X and number "101", and only A in the cached users,
        // A is removed from the users list and added to the result together with "101". X is
        // skipped by the continue and never shown.
        if (item is lanvaria.Service.ScriptLogicSpace.CUserIVR)
        {
          lanvaria.Service.ScriptLogicSpace.CUserIVR user = item as lanvaria.Service.ScriptLogicSpace.CUserIVR;

          lanvaria.Objects.CGuidString u = m_UsersHash[user.Id] as lanvaria.Objects.CGuidString;
          if (u == null)
            continue;
          // Only the first matching entry, searching from the end, is removed.
          for (int r = m_ItemsUsers.Count - 1; r >= 0; r--)
          {
            lanvaria.Service.ScriptLogicSpace.CUserIVR _user = m_ItemsUsers[r] as lanvaria.Service.ScriptLogicSpace.CUserIVR;
            if (_user.Id == u.Id)
            {
              m_ItemsUsers.RemoveAt(r);
              break;
            }
          }
        }
        else if (item is lanvaria.Service.ScriptLogicSpace.CGroupIVR)
        {
          lanvaria.Service.ScriptLogicSpace.CGroupIVR group = item as lanvaria.Service.ScriptLogicSpace.CGroupIVR;

          lanvaria.Objects.CGuidString g = m_DepartmentsHash[group.Id] as lanvaria.Objects.CGuidString;
          if (g == null)
            continue;
          for (int r = m_ItemsGroups.Count - 1; r >= 0; r--)
          {
            lanvaria.Service.ScriptLogicSpace.CGroupIVR _group = m_ItemsGroups[r] as lanvaria.Service.ScriptLogicSpace.CGroupIVR;
            if (_group.Id == g.Id)
            {
              m_ItemsGroups.RemoveAt(r);
              break;
            }
          }
        }

        m_ItemsResult.Add(item);
      }

      // Rebinding all three grids makes them show the updated lists.
      gridU.DataSource = m_ItemsUsers;
      gridG.DataSource = m_ItemsGroups;
      gridRes.DataSource = m_ItemsResult;
    }

    /// <summary>
    /// When the form is hidden, each scrolled grid is set back to the top so the next showing
    /// starts from its first row. Grids already at the top are not redrawn.
    /// </summary>
    private void AddressForm_VisibleChanged(object sender, EventArgs e)
    {
      if (!this.Visible)
      {
        if (gridU.TopPixel != 0)
        {
          gridU.TopPixel = 0;
          gridU.Invalidate();
          gridU.Refresh();
        }
        if (gridG.TopPixel != 0)
        {
          gridG.TopPixel = 0;
          gridG.Invalidate();
          gridG.Refresh();
        }
        if (gridRes.TopPixel != 0)
        {
          gridRes.TopPixel = 0;
          gridRes.Invalidate();
          gridRes.Refresh();
        }
      }
    }

    /// <summary>
    /// Double-clicking the result grid acts like the '&lt;' button on the current selection.
    /// </summary>
    void gridR_DoubleClick(object sender, EventArgs e)
    {
      this.BtnFromList_Click(sender, e);
    }

    /// <summary>
    /// Double-clicking either source grid runs the whole '&gt;' action, so it also moves the
    /// selection in the other source grid and consumes any numbers typed in the text box.
    /// </summary>
    void gridUG_DoubleClick(object sender, EventArgs e)
    {
      this.BtnToList_Click(sender, e);
    }
  }
}

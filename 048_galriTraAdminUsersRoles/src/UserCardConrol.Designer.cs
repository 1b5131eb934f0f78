using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;
using System;
using DevExpress.XtraEditors.Controls;

namespace galriTra.Admin.UsersRoles
{
  public class UserCardConrol : System.Windows.Forms.UserControl,IClientControl,IClientKeyDown
  {
    private const string m_NoDepartment = "Не входит ни в один отдел";
    private lanvariaLabel lanvariaLabel1;
    private lanvariaLabel lanvariaLabel2;
    private lanvariaLabel lanvariaLabel3;
    private lanvariaLabel lanvariaLabel4;
    private lanvariaLabel lanvariaLabel5;
    private lanvariaLabel lanvariaLabel6;
    private lanvariaLabel lanvariaLabel7;
    private lanvariaLabel lanvariaLabel8;
    private galriTra.Controls.lanvariaBevel lanvariaBevel1;
    private galriTra.Controls.lanvariaBevel lanvariaBevel2;
    private galriTra.Controls.lanvariaComboBox cbxGroup;
    private galriTra.Controls.lanvariaTextEdit txeLogin;
    private galriTra.Controls.lanvariaTextEdit txeFullName;
    private galriTra.Controls.lanvariaTextEditPass txePassword;
    private galriTra.Controls.lanvariaButtonBar ButtonBar;
    private lanvariaCheckBoxList cbxRoles;
    private CUser m_User;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;
    public event EventHandler SaveClick;
    public event EventHandler CancelClick;
    /// <summary>
    /// Конструктор
    /// </summary>
    public UserCardConrol()
    {
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();

      txeFullName.UseColorGroup = true;
      txeFullName.ColorGroup = EColorGroup.Admin;
      txeLogin.UseColorGroup  = true;
      txeLogin.ColorGroup  = EColorGroup.Admin;
      cbxGroup.UseColorGroup = true;
      cbxGroup.ColorGroup = EColorGroup.Admin;
      txePassword.UseColorGroup = true;
      txePassword.ColorGroup = EColorGroup.Admin;
      ButtonBar.ColorGroup = EColorGroup.Admin;
      
      ButtonBar.RightButtons.Add(new ButtonProperty("Сохранить", "F2",System.Windows.Forms.Keys.F2,1));
      ButtonBar.RightButtons.Add(new ButtonProperty("Отмена", "Esc",System.Windows.Forms.Keys.Escape,2));

      cbxRoles.UseColorGroup = true;
      cbxRoles.ColorGroup = EColorGroup.Admin;
    }

    #region Implementation of Properties
    /// <summary>
    /// Пользоваетль
    /// </summary>
    public CUser User
    {
      get
      {
        return m_User;
      }
      set
      {
        m_User=value;
      }
    }

    #endregion

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing )
    {
      if (disposing && components != null)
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
      this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
      this.lanvariaLabel2 = new galriTra.Controls.lanvariaLabel();
      this.lanvariaLabel3 = new galriTra.Controls.lanvariaLabel();
      this.lanvariaLabel4 = new galriTra.Controls.lanvariaLabel();
      this.lanvariaLabel5 = new galriTra.Controls.lanvariaLabel();
      this.lanvariaLabel6 = new galriTra.Controls.lanvariaLabel();
      this.lanvariaLabel7 = new galriTra.Controls.lanvariaLabel();
      this.lanvariaLabel8 = new galriTra.Controls.lanvariaLabel();
      this.lanvariaBevel1 = new galriTra.Controls.lanvariaBevel();
      this.lanvariaBevel2 = new galriTra.Controls.lanvariaBevel();
      this.cbxGroup = new galriTra.Controls.lanvariaComboBox();
      this.txeLogin = new galriTra.Controls.lanvariaTextEdit();
      this.txeFullName = new galriTra.Controls.lanvariaTextEdit();
      this.txePassword = new galriTra.Controls.lanvariaTextEditPass();
      this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
      this.cbxRoles = new galriTra.Controls.lanvariaCheckBoxList();
      ((System.ComponentModel.ISupportInitialize)(this.cbxGroup.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.txeLogin.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.txeFullName.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // lanvariaLabel1
      // 
      this.lanvariaLabel1.AutoSize = true;
      this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lanvariaLabel1.Location = new System.Drawing.Point(16, 16);
      this.lanvariaLabel1.Name = "lanvariaLabel1";
      this.lanvariaLabel1.Size = new System.Drawing.Size(163, 16);
      this.lanvariaLabel1.TabIndex = 0;
      this.lanvariaLabel1.Text = "Информация о пользователе:";
      // 
      // lanvariaLabel2
      // 
      this.lanvariaLabel2.AutoSize = true;
      this.lanvariaLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lanvariaLabel2.Location = new System.Drawing.Point(32, 40);
      this.lanvariaLabel2.Name = "lanvariaLabel2";
      this.lanvariaLabel2.Size = new System.Drawing.Size(71, 16);
      this.lanvariaLabel2.TabIndex = 0;
      this.lanvariaLabel2.Text = "Полное имя:";
      // 
      // lanvariaLabel3
      // 
      this.lanvariaLabel3.AutoSize = true;
      this.lanvariaLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lanvariaLabel3.Location = new System.Drawing.Point(32, 72);
      this.lanvariaLabel3.Name = "lanvariaLabel3";
      this.lanvariaLabel3.Size = new System.Drawing.Size(41, 16);
      this.lanvariaLabel3.TabIndex = 0;
      this.lanvariaLabel3.Text = "Отдел:";
      // 
      // lanvariaLabel4
      // 
      this.lanvariaLabel4.AutoSize = true;
      this.lanvariaLabel4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lanvariaLabel4.Location = new System.Drawing.Point(16, 120);
      this.lanvariaLabel4.Name = "lanvariaLabel4";
      this.lanvariaLabel4.Size = new System.Drawing.Size(193, 16);
      this.lanvariaLabel4.TabIndex = 0;
      this.lanvariaLabel4.Text = "Аутентификационная информация:";
      // 
      // lanvariaLabel5
      // 
      this.lanvariaLabel5.AutoSize = true;
      this.lanvariaLabel5.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lanvariaLabel5.Location = new System.Drawing.Point(32, 144);
      this.lanvariaLabel5.Name = "lanvariaLabel5";
      this.lanvariaLabel5.Size = new System.Drawing.Size(123, 16);
      this.lanvariaLabel5.TabIndex = 0;
      this.lanvariaLabel5.Text = "Пользователь (логин):";
      // 
      // lanvariaLabel6
      // 
      this.lanvariaLabel6.AutoSize = true;
      this.lanvariaLabel6.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lanvariaLabel6.Location = new System.Drawing.Point(32, 176);
      this.lanvariaLabel6.Name = "lanvariaLabel6";
      this.lanvariaLabel6.Size = new System.Drawing.Size(47, 16);
      this.lanvariaLabel6.TabIndex = 0;
      this.lanvariaLabel6.Text = "Пароль:";
      // 
      // lanvariaLabel7
      // 
      this.lanvariaLabel7.AutoSize = true;
      this.lanvariaLabel7.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lanvariaLabel7.Location = new System.Drawing.Point(16, 224);
      this.lanvariaLabel7.Name = "lanvariaLabel7";
      this.lanvariaLabel7.Size = new System.Drawing.Size(40, 16);
      this.lanvariaLabel7.TabIndex = 0;
      this.lanvariaLabel7.Text = "Права:";
      // 
      // lanvariaLabel8
      // 
      this.lanvariaLabel8.AutoSize = true;
      this.lanvariaLabel8.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.lanvariaLabel8.Location = new System.Drawing.Point(32, 248);
      this.lanvariaLabel8.Name = "lanvariaLabel8";
      this.lanvariaLabel8.Size = new System.Drawing.Size(110, 16);
      this.lanvariaLabel8.TabIndex = 0;
      this.lanvariaLabel8.Text = "Роли пользователя:";
      // 
      // lanvariaBevel1
      // 
      this.lanvariaBevel1.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.lanvariaBevel1.BevelType = galriTra.Controls.EBevelType.Horizontal;
      this.lanvariaBevel1.LineColor = System.Drawing.Color.Black;
      this.lanvariaBevel1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
      this.lanvariaBevel1.LineMargin = 0;
      this.lanvariaBevel1.Location = new System.Drawing.Point(8, 96);
      this.lanvariaBevel1.Name = "lanvariaBevel1";
      this.lanvariaBevel1.Size = new System.Drawing.Size(616, 8);
      this.lanvariaBevel1.TabIndex = 1;
      this.lanvariaBevel1.Text = "lanvariaBevel1";
      // 
      // lanvariaBevel2
      // 
      this.lanvariaBevel2.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.lanvariaBevel2.BevelType = galriTra.Controls.EBevelType.Horizontal;
      this.lanvariaBevel2.LineColor = System.Drawing.Color.Black;
      this.lanvariaBevel2.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
      this.lanvariaBevel2.LineMargin = 0;
      this.lanvariaBevel2.Location = new System.Drawing.Point(8, 200);
      this.lanvariaBevel2.Name = "lanvariaBevel2";
      this.lanvariaBevel2.Size = new System.Drawing.Size(616, 8);
      this.lanvariaBevel2.TabIndex = 1;
      this.lanvariaBevel2.Text = "lanvariaBevel1";
      // 
      // cbxGroup
      // 
      this.cbxGroup.EditValue = "";
      this.cbxGroup.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(204)), ((System.Byte)(223)), ((System.Byte)(183)));
      this.cbxGroup.Location = new System.Drawing.Point(200, 69);
      this.cbxGroup.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
      this.cbxGroup.Name = "cbxGroup";
      this.cbxGroup.Properties.AllowFocused = false;
      this.cbxGroup.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
      this.cbxGroup.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.cbxGroup.Properties.Appearance.Options.UseBorderColor = true;
      this.cbxGroup.Properties.Appearance.Options.UseFont = true;
      this.cbxGroup.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
      this.cbxGroup.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
      this.cbxGroup.Properties.AppearanceDisabled.Options.UseBackColor = true;
      this.cbxGroup.Properties.AppearanceDisabled.Options.UseBorderColor = true;
      this.cbxGroup.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
      this.cbxGroup.Properties.AppearanceDropDown.Options.UseBorderColor = true;
      this.cbxGroup.Properties.AutoHeight = false;
      this.cbxGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
      this.cbxGroup.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                                                                                                              new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this.cbxGroup.Properties.ButtonsStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.cbxGroup.Properties.DropDownRows = 20;
      this.cbxGroup.Properties.ShowPopupShadow = false;
      this.cbxGroup.Size = new System.Drawing.Size(312, 20);
      this.cbxGroup.TabIndex = 2;
      this.cbxGroup.UseLeftDots = false;
      // 
      // txeLogin
      // 
      this.txeLogin.ColorGroup = galriTra.Controls.EColorGroup.NotUsed;
      this.txeLogin.EditValue = "";
      this.txeLogin.Location = new System.Drawing.Point(200, 141);
      this.txeLogin.MainColor = System.Drawing.Color.Empty;
      this.txeLogin.Name = "txeLogin";
      this.txeLogin.Properties.Appearance.BackColor = System.Drawing.Color.White;
      this.txeLogin.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
      this.txeLogin.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.txeLogin.Properties.Appearance.Options.UseBackColor = true;
      this.txeLogin.Properties.Appearance.Options.UseBorderColor = true;
      this.txeLogin.Properties.Appearance.Options.UseFont = true;
      this.txeLogin.Properties.AutoHeight = false;
      this.txeLogin.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
      this.txeLogin.Size = new System.Drawing.Size(312, 20);
      this.txeLogin.TabIndex = 3;
      this.txeLogin.UseColorGroup = false;
      // 
      // txeFullName
      // 
      this.txeFullName.ColorGroup = galriTra.Controls.EColorGroup.NotUsed;
      this.txeFullName.EditValue = "";
      this.txeFullName.Location = new System.Drawing.Point(200, 37);
      this.txeFullName.MainColor = System.Drawing.Color.Empty;
      this.txeFullName.Name = "txeFullName";
      this.txeFullName.Properties.Appearance.BackColor = System.Drawing.Color.White;
      this.txeFullName.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
      this.txeFullName.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.txeFullName.Properties.Appearance.Options.UseBackColor = true;
      this.txeFullName.Properties.Appearance.Options.UseBorderColor = true;
      this.txeFullName.Properties.Appearance.Options.UseFont = true;
      this.txeFullName.Properties.AutoHeight = false;
      this.txeFullName.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
      this.txeFullName.Size = new System.Drawing.Size(312, 20);
      this.txeFullName.TabIndex = 1;
      this.txeFullName.UseColorGroup = false;
      // 
      // txePassword
      // 
      this.txePassword.ColorGroup = galriTra.Controls.EColorGroup.NotUsed;
      this.txePassword.EditValue = "";
      this.txePassword.Location = new System.Drawing.Point(200, 173);
      this.txePassword.MainColor = System.Drawing.Color.Empty;
      this.txePassword.Name = "txePassword";
      this.txePassword.Size = new System.Drawing.Size(336, 20);
      this.txePassword.TabIndex = 4;
      this.txePassword.UseColorGroup = false;
      // 
      // ButtonBar
      // 
      this.ButtonBar.BackColor = System.Drawing.Color.White;
      this.ButtonBar.ButtonHeight = 24;
      this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.NotUsed;
      this.ButtonBar.Dock = DockStyle.Bottom;
      this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.ButtonBar.Location = new System.Drawing.Point(0, 421);
      this.ButtonBar.MaxWidth = 110;
      this.ButtonBar.Name = "ButtonBar";
      this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.ButtonBar.Size = new System.Drawing.Size(640, 59);
      this.ButtonBar.TabIndex = 5;
      this.ButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.ButtonBar_OnButtonPressed);
      // 
      // cbxRoles
      // 
      this.cbxRoles.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.cbxRoles.BlockCheckBoxes = false;
      this.cbxRoles.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
      this.cbxRoles.ColorGroup = galriTra.Controls.EColorGroup.NotUsed;
      this.cbxRoles.ColorScrollArrow = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
      this.cbxRoles.ColorScrollBar = System.Drawing.Color.FromArgb(((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
      this.cbxRoles.ColorScrollEmpty = System.Drawing.Color.FromArgb(((System.Byte)(220)), ((System.Byte)(235)), ((System.Byte)(240)));
      this.cbxRoles.DisabledBackColor = System.Drawing.Color.White;
      this.cbxRoles.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
      this.cbxRoles.FirstVisible = 0;
      this.cbxRoles.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
      this.cbxRoles.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
      this.cbxRoles.Location = new System.Drawing.Point(200, 240);
      this.cbxRoles.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
      this.cbxRoles.Name = "cbxRoles";
      this.cbxRoles.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
      this.cbxRoles.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
      this.cbxRoles.ShowUpDown = false;
      this.cbxRoles.Size = new System.Drawing.Size(424, 168);
      this.cbxRoles.TabIndex = 5;
      this.cbxRoles.UseColorGroup = false;
      // 
      // UserCardConrol
      // 
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.cbxRoles);
      this.Controls.Add(this.ButtonBar);
      this.Controls.Add(this.txePassword);
      this.Controls.Add(this.cbxGroup);
      this.Controls.Add(this.lanvariaBevel1);
      this.Controls.Add(this.lanvariaLabel1);
      this.Controls.Add(this.lanvariaLabel2);
      this.Controls.Add(this.lanvariaLabel3);
      this.Controls.Add(this.lanvariaLabel4);
      this.Controls.Add(this.lanvariaLabel5);
      this.Controls.Add(this.lanvariaLabel6);
      this.Controls.Add(this.lanvariaLabel7);
      this.Controls.Add(this.lanvariaLabel8);
      this.Controls.Add(this.lanvariaBevel2);
      this.Controls.Add(this.txeLogin);
      this.Controls.Add(this.txeFullName);
      this.Name = "UserCardConrol";
      this.Size = new System.Drawing.Size(640, 480);
      ((System.ComponentModel.ISupportInitialize)(this.cbxGroup.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.txeLogin.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.txeFullName.Properties)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion
    #region Implementation of Methods
    /// <summary>
    /// Показывает клиентский элемент
    /// </summary>
    public void ClientShow()
    {
      RefreshData();
    }

    /// <summary>
    /// Скрывает клиентский элемент
    /// </summary>
    public void ClientHide()
    {

    }
    public void KeyDownFromMainForm(KeyEventArgs e)
    {
      ButtonBar.KeyDownFromMainForm(e);
    }

    #endregion
    #region Client Methods
    /// <summary>
    /// Обновляет данные
    /// </summary>
    private void RefreshData()
    {
      cbxRoles.Items.Clear();
      if (m_User==null)
      {
        
        txeFullName.Text="";
        cbxGroup.Properties.Items.Clear();
        txeLogin.Text="";
        txePassword.Text="";
        cbxRoles.Redraw();
        return;
      }
      txeFullName.Text = m_User.Name;

      txeLogin.Text = m_User.Login;
      txePassword.Text = m_User.Password;

      cbxGroup.Properties.Items.BeginUpdate();
      try
      {
        cbxGroup.Properties.Items.Clear();
        cbxGroup.Properties.Items.Add(m_NoDepartment);
        int ItemIndex=0;
        int GroupIndex=0;
        foreach (lanvaria.Objects.CGroup g in UsersViewControl.Groups)
        {
          ItemIndex++;
          cbxGroup.Properties.Items.Add(g);
          if (m_User.ParentGroupID.Equals(g.ID))
            GroupIndex=ItemIndex;
        }
        cbxGroup.SelectedIndex = GroupIndex;

      }
      finally
      {
        cbxGroup.Properties.Items.EndUpdate();
      }
      
      cbxRoles.Items.Clear();
      cbxRoles.Items.Add(new ItemInfo(m_User.RoleId, m_User.Role, m_User.Role.Name, "", true));
      cbxRoles.Redraw();
    }

    /// <summary>
    /// При нажатии кнопок
    /// </summary>
    /// <param name="Tag">Нажатая кнопка</param>
    private void ButtonBar_OnButtonPressed(object Tag)
    {
      switch ((int)Tag)
      {
        case 1: //Save
          ApplyData();
          if (SaveClick!=null)
            SaveClick(null, null);
          break;
        case 2: //Cancel
          if (CancelClick!=null)
            CancelClick(null,null);
          break;
      }
    }

    private void ApplyData()
    {
      if (m_User==null)
      {
        m_User=new CUser();
        m_User.ID=Guid.NewGuid();
      }
      m_User.Name=txeFullName.Text;
      m_User.Login=txeLogin.Text;
      m_User.Password=txePassword.Text;
      cbxGroup.Text=cbxGroup.Text.Trim();
      if ((cbxGroup.Text!=m_NoDepartment)&&(cbxGroup.Text!="")&&(cbxGroup.SelectedIndex==-1))
      {
        CGroup cgroup=new CGroup();
        cgroup.ID=Guid.NewGuid();
        cgroup.Enabled=true;
        cgroup.Name=cbxGroup.Text;    
        ClientStatic.CP.Admin_UserGroup_Group_Save(cgroup);
        m_User.ParentGroup = cgroup;
        m_User.ParentGroupID = cgroup.ID;

      }
      else if (cbxGroup.SelectedIndex>0)
      {
        CGroup cgroup=cbxGroup.SelectedItem as CGroup;
        m_User.ParentGroup=cgroup;
        m_User.ParentGroupID=cgroup.ID;
      }
      else
      {
        m_User.ParentGroupID=Guid.Empty;
        m_User.ParentGroup=null;
      }
    }
    #endregion
  }
}

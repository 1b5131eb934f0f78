/*
 * Hosts the administrator's general settings screen: a tab strip docked at the top and a panel
 * below it that shows one page control per tab. The constructor adds the tabs, showing the third
 * only to users with the ViewSvcTasks right, and then restores the last chosen tab from a stored
 * setting. On each tab change, that tab's page is created the first time it is needed, swapped in
 * for the previous page, and the new index is saved. Keyboard and mouse-wheel input passed down
 * from the main form goes only to the page currently shown.
 */
using System;
using System.Windows.Forms;

using lanvaria.Objects;
using galriTra.Admin.Settings.Sub;
using System.ComponentModel;
using galriTra.Controls;

namespace galriTra.Admin.Settings
{
  /// <summary>
  /// Панель настроек
  /// </summary>
  public class AdminSettingsControl : System.Windows.Forms.UserControl, IClientKeyDown, IoktellMouseWheel
  {
    private lanvariaTabPanel Tab;
    
    /// <summary>
    /// Fills the space under the tab strip; every page control is parented here and docked to fill
    /// it, and only the current one is left visible.
    /// </summary>
    private Panel MainPanel;
    /// <summary>
    /// Контрол, который сейчас отображается на экране.
    /// </summary>
    System.Windows.Forms.Control m_CurrentControl;

    /// <summary>
    /// Each page stays null until its tab is first activated, then is kept and reused for the rest
    /// of this control's lifetime.
    /// </summary>
    private SettingsPageControl m_Settings;

    private RecordPageControl m_Record;

    private SchedulerControl m_Scheduler;

    private System.ComponentModel.Container components;

    /// <summary>
    /// Конструктор
    /// </summary>
    public AdminSettingsControl()
    {
      InitializeComponent();      

      // Must run after InitializeComponent, because it writes to Tab.
      SetLanguage();
      
      //"Системные настройки"
      string tab0 = "";
      tab0 = lanvaria.Objects.Lang.Get(m_LangPref + "tab.settings", "Системные настройки");
      Tab.AddTab(tab0);

      //"Запись разговоров"
      string tab1 = lanvaria.Objects.Lang.Get(m_LangPref + "tab.recording", "Запись разговоров");
      Tab.AddTab(tab1);

      //"Служебные задачи"
      string tab2 = "";
      // Without this right only two tabs exist, so a stored index of 2 fails the range check below
      // and the first tab is used instead.
      if (ClientStatic.User.RightIsSet("ViewSvcTasks"))
      {
        tab2 = lanvaria.Objects.Lang.Get(m_LangPref + "tab.svctasks", "Служебные задачи");
        Tab.AddTab(tab2);
      }
      
      // Restores the tab chosen last time; a stored value such as 5 or -1 lies outside
      // 0..TabCount-1 and falls back to tab 0.
      int index = ClientStatic.Registry_GetInt("SettingsPage", 0);
      if (index >= 0 && index < Tab.TabCount)
      {
        Tab.ActiveTabIndex = index;  
      }
      else
      {
        Tab.ActiveTabIndex = 0; 
      }
      Tab.BackColor = ClientColors.c_MainColor[(int)EColorGroup.cgAdmin];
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

    #region Component Designer generated code
    /// <summary>
    /// Требуемый метод для поддержки конструктора — не изменяйте 
    /// содержимое этого метода с помощью редактора кода.
    /// </summary>
    private void InitializeComponent()
    {
      this.Tab = new galriTra.Controls.lanvariaTabPanel();
      this.MainPanel = new System.Windows.Forms.Panel();
      this.SuspendLayout();
      // 
      // Tab
      // 
      this.Tab.ActiveTabIndex = -1;
      this.Tab.BackColor = System.Drawing.Color.Gainsboro;
      this.Tab.Caption = "#Общие настройки";
      this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
      this.Tab.Location = new System.Drawing.Point(0, 0);
      this.Tab.Name = "Tab";
      this.Tab.Size = new System.Drawing.Size(488, 84);
      this.Tab.TabIndex = 0;
      this.Tab.TabChange += new System.EventHandler(this.Tab_TabChange);
      // 
      // MainPanel
      // 
      this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.MainPanel.Location = new System.Drawing.Point(0, 84);
      this.MainPanel.Name = "MainPanel";
      this.MainPanel.Size = new System.Drawing.Size(488, 244);
      this.MainPanel.TabIndex = 2;
      // 
      // AdminSettingsControl
      // 
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.MainPanel);
      this.Controls.Add(this.Tab);
      this.Name = "AdminSettingsControl";
      this.Size = new System.Drawing.Size(488, 328);
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Префикс языкового пространства модуля.
    /// </summary>
    private static string m_LangPref = "cli.modules.admin.settings.";

    /// <summary>
    /// Установка языка.
    /// </summary>
    private void SetLanguage()
    {
      Tab.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "tab.header", "Общие настройки");
    }

    /// <summary>
    /// Вызывается при активации другой вкладки.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Tab_TabChange(object sender, EventArgs e)
    {
      // An index outside 0–2 matches no case and leaves m_CurrentControl unchanged, so the method
      // returns below without showing, hiding or saving anything; the same happens when the
      // already active tab is reported again.
      System.Windows.Forms.Control before = m_CurrentControl;

      //указывает текущий контрол с учетом выбранной вкладки
      switch (Tab.ActiveTabIndex)
      {
        //"Системные настройки"
        case 0:
          if (m_Settings == null)
          {
            m_Settings = new SettingsPageControl();
            m_Settings.Dock = DockStyle.Fill;
            m_Settings.Visible = true;
            m_Settings.Parent = MainPanel;
          }
          m_CurrentControl = m_Settings;
          break;
        //"Записи разговоров"
        case 1:
          if (m_Record == null)
          {
            m_Record = new RecordPageControl();
            m_Record.Dock = DockStyle.Fill;
            m_Record.Visible = true;
            m_Record.Parent = MainPanel;
          }
          m_CurrentControl = m_Record;
          break;
        //"Служебные задачи"
        case 2:
          if (m_Scheduler == null)
          {
            m_Scheduler = new SchedulerControl();
            m_Scheduler.Dock = DockStyle.Fill;
            m_Scheduler.Visible = true;
            m_Scheduler.Parent = MainPanel;
          }
          m_CurrentControl = m_Scheduler;
          break;
      }

      //Если контрол не изменился, возвращаемся
      if (before == m_CurrentControl) return;

      // The new page is shown before the old one is hidden, and pages implementing IClientControl
      // are told of the switch through ClientShow and ClientHide.
      if (m_CurrentControl != null)
      {
        m_CurrentControl.Show(); //показывавем выбранный контрол
        if (m_CurrentControl is IClientControl) 
        {
          (m_CurrentControl as IClientControl).ClientShow(); 
        }         
      }
      if (before != null)
      {
        if (before is IClientControl) 
        {
          (before as IClientControl).ClientHide();          
        }  
        before.Hide(); //закрываем предыдущий контрол
      }

      // Saved only after an actual switch; the constructor reads this value back the next time the
      // control is created.
      ClientStatic.Registry_Set("SettingsPage", Tab.ActiveTabIndex);
    }


    #region IClientKeyDown Members

    /// <summary>
    /// Forwards key presses from the main form to the shown page if it handles them; before any
    /// page is shown nothing happens.
    /// </summary>
    public void KeyDownFromMainForm(KeyEventArgs e)
    {
      if (m_CurrentControl is IClientKeyDown)
      {
        (m_CurrentControl as IClientKeyDown).KeyDownFromMainForm(e);
      }
    }

    #endregion

    #region IoktellMouseWheel Members

    public void MouseWheelFromMainForm(MouseEventArgs e)
    {
      if (m_CurrentControl is IoktellMouseWheel)
      {
        (m_CurrentControl as IoktellMouseWheel).MouseWheelFromMainForm(e);
      }
    }

    #endregion
  }
}

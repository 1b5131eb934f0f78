/*
 * Shows a tabbed page for restricting outgoing calls to mobile numbers. Each tab's content control
 * is created the first time that tab is selected, then shown or hidden as tabs change, with
 * IClientControl pages told when they appear or disappear. The denied-masks page loads its masks
 * from the server through ClientStatic.CP whenever it is shown, and saves each edited row back. It
 * can also add a mask through AddNumbersForm, import rows from Excel data on the clipboard, or
 * delete the focused row, and it reloads the grid after every button press. AddNumbersForm saves
 * one new mask to the denied or the free list, chosen by its Denied flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using CDataColumn = galriTra.Controls.OGrid2.CDataColumn;

namespace galriTra.Mobile
{
  /// <summary>
  /// Content control of the tab "Ограничения на исходящие звонки на мобильные сотовыем операторы"
  /// </summary>
	public class lanvariaDisabledNumbersControl : System.Windows.Forms.UserControl
	{
    private galriTra.Controls.lanvariaTabPanel lanvariaTabPanel;
    private DeniedNumbersCtrl deniedNumbersCtrl;
		private MaskedNumbersCtrl maskedNumbersCtrl;
    private System.Windows.Forms.Panel MainPanel;
    /// <summary>
    /// The page shown under the tab strip; it stays null until the first tab change, so nothing is
    /// hidden then.
    /// </summary>
    private System.Windows.Forms.Control CurrentCtrl = null;
		private System.ComponentModel.Container components = null;
    /// <summary>
    /// Prefix for Lang.Get keys; the second argument to Lang.Get is the Russian default text.
    /// </summary>
    private string m_LangPref = "cli.modules.admin.mobile.";
    
		public lanvariaDisabledNumbersControl()
		{ InitializeComponent();
      SetLanguage();

      string caption = "";
      caption = Lang.Get(m_LangPref + "tab.mobilemasks", "Маски сотовых номеров");
      // The order of AddTab calls fixes the tab indexes: 0 is the denied masks page and 1 the
      // masked numbers page, matching the cases in lanvariaTabPanel_TabChange.
      lanvariaTabPanel.AddTab(caption);
      caption = Lang.Get(m_LangPref + "tab.allowedmasks", "Маски разрешенных номеров");
      lanvariaTabPanel.AddTab(caption);

      lanvariaTabPanel.ActiveTabIndex = 0;
    }
		protected override void Dispose( bool disposing )
		{  if( disposing )
			{ if (components != null) 
				{ components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Component Designer generated code
    private void InitializeComponent()
    {
      this.lanvariaTabPanel = new galriTra.Controls.lanvariaTabPanel();
      this.MainPanel = new System.Windows.Forms.Panel();
      this.SuspendLayout();
      // 
      // lanvariaTabPanel
      // 
      this.lanvariaTabPanel.ActiveTabIndex = -1;
      this.lanvariaTabPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
      this.lanvariaTabPanel.Caption = "#Мобильные маски";
      this.lanvariaTabPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.lanvariaTabPanel.Location = new System.Drawing.Point(0, 0);
      this.lanvariaTabPanel.Name = "lanvariaTabPanel";
      this.lanvariaTabPanel.Size = new System.Drawing.Size(800, 84);
      this.lanvariaTabPanel.TabIndex = 0;
      this.lanvariaTabPanel.TabChange += new System.EventHandler(this.lanvariaTabPanel_TabChange);
      // 
      // MainPanel
      // 
      this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.MainPanel.Location = new System.Drawing.Point(0, 84);
      this.MainPanel.Name = "MainPanel";
      this.MainPanel.Size = new System.Drawing.Size(800, 516);
      this.MainPanel.TabIndex = 1;
      // 
      // lanvariaDisabledNumbersControl
      // 
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.MainPanel);
      this.Controls.Add(this.lanvariaTabPanel);
      this.Name = "lanvariaDisabledNumbersControl";
      this.Size = new System.Drawing.Size(800, 600);
      this.ResumeLayout(false);
    }
		#endregion

    private void SetLanguage()
    {
      this.lanvariaTabPanel.Caption = Lang.Get(m_LangPref + "tab.headermask", "Мобильные маски");
    }

    private void lanvariaTabPanel_TabChange(object sender, EventArgs e)
    {
      // The old page is kept so it can be hidden after the new one is shown.
      Control Old = this.CurrentCtrl;
      switch(lanvariaTabPanel.ActiveTabIndex)
      {
        case 0:
           // Pages are built once and reused; setting Parent puts the page inside MainPanel, where
           // Dock Fill makes it cover the panel.
           if (deniedNumbersCtrl == null)
           {
             deniedNumbersCtrl = new DeniedNumbersCtrl();
             deniedNumbersCtrl.BackColor = Color.White;
             deniedNumbersCtrl.Dock = DockStyle.Fill;
             deniedNumbersCtrl.Name = "deniedNumbersCtrl";
             deniedNumbersCtrl.TabIndex = 1;
             deniedNumbersCtrl.Parent = this.MainPanel;
           }
           CurrentCtrl = deniedNumbersCtrl;
          break;
        case 1:
           if (maskedNumbersCtrl == null)
           {
             maskedNumbersCtrl = new MaskedNumbersCtrl();
             maskedNumbersCtrl.BackColor = Color.White;
             maskedNumbersCtrl.Dock = DockStyle.Fill;
             maskedNumbersCtrl.Name = "maskedNumbersCtrl";
             maskedNumbersCtrl.TabIndex = 2;
             maskedNumbersCtrl.Parent = this.MainPanel;
           }
           CurrentCtrl = maskedNumbersCtrl;
          break;
      }

      // Reselecting the current tab, or any index other than 0 or 1, leaves CurrentCtrl unchanged,
      // so nothing is shown, hidden or reloaded.
      if (CurrentCtrl == Old) return;
      // The new page is shown before the old one is hidden; ClientShow is what makes
      // DeniedNumbersCtrl load its data from the server.
      if (CurrentCtrl != null)
      { CurrentCtrl.Show();
        if (CurrentCtrl is IClientControl)
        (CurrentCtrl as IClientControl).ClientShow();
      } 
      
      if (Old != null)
      { if (Old is IClientControl)
        ((IClientControl)Old).ClientHide();
        Old.Hide();
      }
    }
	}
  /// <summary>
  /// Общий класс для работы с маской номеров - вкладка "Маска номеров"
  /// </summary>
  public class DeniedNumbersCtrl : System.Windows.Forms.UserControl, IClientControl
  {
    private galriTra.Controls.lanvariaLabel lblHeader;
    private galriTra.Controls.lanvariaButtonBar lanvariaButtonBar;
    private galriTra.Controls.lanvariaGridUI NumbersGridControl;
    private galriTra.Controls.OGrid2.CDataColumn MaskGridColumn;
    private galriTra.Controls.OGrid2.CDataColumn DescrGridColumn;

    /// <summary>
    /// Masks last fetched from the server; grid rows map to its items through
    /// GetDataSourceRowIndex, and it is null until the first RefreshGrid.
    /// </summary>
    private lanvaria.Objects.MobileMaskCollection MC; 
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Необходимо для фиксации перехода по ячейкам
    /// </summary>
    private CDataColumn prevColumn = null;
    /// <summary>
    /// Together with prevColumn this records the last focused cell; -1 means none, so the first
    /// editor request is always cancelled.
    /// </summary>
    private int prevRow = -1;
    private string m_LangPref = "cli.modules.admin.mobile.";
    
    public DeniedNumbersCtrl()
    { InitializeComponent();
      // This must run after InitializeComponent, which creates the grid, and before SetLanguage,
      // which sets captions on the columns created here.
      InitializeGridControl();
      SetLanguage();

      #region Настройка панели кнопок
      string caption = "";
      caption = Lang.Get("cli.buttons.add", "Добавить");
      // The last argument is the tag passed to the button handler: 1 adds, 2 imports from Excel, 3
      // deletes.
      this.lanvariaButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(caption, "Ctrl+N", Keys.Control | Keys.N, 1));

      caption = Lang.Get("cli.buttons.importfromexcel", "Импорт из Excel");
      this.lanvariaButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(caption, "Ins", Keys.Insert, 2));

      caption = Lang.Get("cli.buttons.delete", "Удалить");
      this.lanvariaButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(caption, "Ctrl+Del", Keys.Control | Keys.Delete, 3));
      #endregion
      // This overrides the Red colour group set in InitializeComponent.
      this.NumbersGridControl.ColorGroup = galriTra.Controls.EColorGroup.Green;
    }
    private void InitializeGridControl()
    { // 
      // MaskGridColumn
      // 
      MaskGridColumn = new CDataColumn("", "Mask");
      MaskGridColumn.Width = 100;
      // 
      // DescrGridColumn
      // 
      DescrGridColumn = new CDataColumn("", "Description");
      DescrGridColumn.Width = 200;
      // These columns replace the empty array set in InitializeComponent, with the mask column
      // first.
      this.NumbersGridControl.Columns = new galriTra.Controls.OGrid2.CDataColumn[] {
            this.MaskGridColumn,
            this.DescrGridColumn};

      // 
      // NumbersGridControl
      // 
      this.NumbersGridControl.RowUpdated += new galriTra.Controls.OGrid2.RowObjectEventHandler(this.NumbersGridControl_RowUpdated);
      // This handler allows editing only when the same cell is picked a second time.
      this.NumbersGridControl.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.NumbersGridControl_ShowingEditor);
    }
		protected override void Dispose( bool disposing )
		{  if( disposing )
			{ if (components != null) 
				{ components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Component Designer generated code
    private void InitializeComponent()
    {
      this.lblHeader = new galriTra.Controls.lanvariaLabel();
      this.lanvariaButtonBar = new galriTra.Controls.lanvariaButtonBar();
      this.NumbersGridControl = new galriTra.Controls.lanvariaGridUI();
      this.SuspendLayout();
      // 
      // lblHeader
      // 
      this.lblHeader.AutoSize = true;
      this.lblHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
      this.lblHeader.Location = new System.Drawing.Point(16, 16);
      this.lblHeader.Name = "lblHeader";
      this.lblHeader.Size = new System.Drawing.Size(142, 16);
      this.lblHeader.TabIndex = 1;
      this.lblHeader.Text = "#Маски сотовых номеров:";
      // 
      // lanvariaButtonBar
      // 
      this.lanvariaButtonBar.BackColor = System.Drawing.Color.White;
      this.lanvariaButtonBar.ButtonHeight = 24;
      this.lanvariaButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
      this.lanvariaButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.lanvariaButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
      this.lanvariaButtonBar.Location = new System.Drawing.Point(0, 421);
      this.lanvariaButtonBar.MaxWidth = 110;
      this.lanvariaButtonBar.Name = "lanvariaButtonBar";
      this.lanvariaButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
      this.lanvariaButtonBar.Size = new System.Drawing.Size(640, 59);
      this.lanvariaButtonBar.TabIndex = 3;
      this.lanvariaButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.lanvariaButtonBar_OnButtonPressed);
      // 
      // NumbersGridControl
      // 
      this.NumbersGridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.NumbersGridControl.BackColor = System.Drawing.Color.White;
      this.NumbersGridControl.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
      this.NumbersGridControl.BorderWidth = 1;
      this.NumbersGridControl.ColorGroup = galriTra.Controls.EColorGroup.Red;
      this.NumbersGridControl.Columns = new galriTra.Controls.OGrid2.CDataColumn[0];
      this.NumbersGridControl.DataSource = null;
      this.NumbersGridControl.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
      this.NumbersGridControl.HeaderHeight = 22;
      this.NumbersGridControl.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
      this.NumbersGridControl.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
      this.NumbersGridControl.LoadColumnWidthFromRegistry = true;
      this.NumbersGridControl.Location = new System.Drawing.Point(16, 32);
      this.NumbersGridControl.Name = "NumbersGridControl";
      this.NumbersGridControl.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
      this.NumbersGridControl.Size = new System.Drawing.Size(608, 376);
      this.NumbersGridControl.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
      this.NumbersGridControl.TabIndex = 8;
      this.NumbersGridControl.Text = "oGrid1";
      // 
      // DeniedNumbersCtrl
      // 
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.lanvariaButtonBar);
      this.Controls.Add(this.lblHeader);
      this.Controls.Add(this.NumbersGridControl);
      this.Name = "DeniedNumbersCtrl";
      this.Size = new System.Drawing.Size(640, 480);
      this.ResumeLayout(false);

    }
		#endregion

    private void SetLanguage()
    {
      this.lblHeader.Text = Lang.Get(m_LangPref + "label.mobilemaskstitle", "Маски сотовых номеров:");

      this.MaskGridColumn.Caption = Lang.Get(m_LangPref + "table.mask", "Маска");
      this.DescrGridColumn.Caption = Lang.Get(m_LangPref + "table.description", "Описание");
    }
    /// <summary>
    /// Обновляет грид
    /// </summary>
    private void RefreshGrid()
    {
      try 
      { // Обновление грида
        // Without a server connection the grid keeps whatever it showed before.
        if (ClientStatic.CP != null)
        { 
          // И установление DataSource в null предотвращает ошибку при вставке столбцов с пустыми данными в грид.
          NumbersGridControl.DataSource = null;
          // Получение данных на сервере.
          MC = ClientStatic.CP.MobileControl_MaskDenied_GetAll();
          // Установка данных в DataSource
          NumbersGridControl.DataSource = MC;

          // Обновление грида
          NumbersGridControl.Refresh();
        }
      } 
      catch(Exception exc)
      { ClientStatic.Log(exc);}
    }
    /// <summary>
    /// Импорт данных из Excel.
    /// </summary>
    private void PasteFromExcel()
    { 
      // Парсим таблицу из Excel в двумерный массив
      try
      { object[,] tb = (object[,])XMLparser.ParseClipboardFromExcel();
        
      // Таблцы из Excel не должно нарушаться правило формирования таблицы - 2 колонки
        if (tb != null && tb.GetLength(1) >= 2 && tb.GetLength(0) > 0)
        { // Обработка данных:
          // Each clipboard row becomes a new mask with a fresh Guid, using the first column as the
          // mask and the second as the description, and any further columns are ignored. A null
          // cell throws; the exception is logged, and rows saved before it stay saved.
          for(int i = 0; i < tb.GetLength(0); i++)
            ClientStatic.CP.MobileControl_MaskDenied_Save(new CMobileMask(Guid.NewGuid(), tb[i,0].ToString(), tb[i,1].ToString()));
        }
      } 
      catch(Exception exc)
      { ClientStatic.Log(exc);}
    }
    private void lanvariaButtonBar_OnButtonPressed(Object Tag)
    { try
      { switch((int) Tag)
        { 
          // ShowDialog blocks until the form closes, so the RefreshGrid call below then shows the
          // new mask.
          case 1:
            AddNumbersForm AddForm = new AddNumbersForm();
            AddForm.Denied = true;
            AddForm.ShowDialog();
            break;
          case 2:
            PasteFromExcel();
            break;
          case 3:
            // FocusedRowHandle is -1 when no row is focused. The mask is deleted on the server
            // first and then removed from MC at the same data-source index.
            if (NumbersGridControl.FocusedRowHandle > -1)
            { ClientStatic.CP.MobileControl_MaskDenied_Delete(MC[NumbersGridControl.GetDataSourceRowIndex(NumbersGridControl.FocusedRowHandle)].Id);
              // Удаляем запись
              MC.RemoveAt(NumbersGridControl.GetDataSourceRowIndex(NumbersGridControl.FocusedRowHandle));
            }
            break;
        }
        // Runs after every button, including a cancelled add; it reloads MC from the server. An
        // exception in a case skips this reload.
        RefreshGrid();
      } 
      catch(Exception exc)
      { ClientStatic.Log(exc);}
    }
    private void NumbersGridView_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
    { 
    }
    #region IClientControl Members

    /// <summary>
    /// Called by the parent page each time this tab becomes visible.
    /// </summary>
    public void ClientShow()
    { RefreshGrid(); }
    public void ClientHide()
    { }
    #endregion

    /// <summary>
    /// Сохранения строки MobileMasks
    /// </summary>
    private void NumbersGridControl_RowUpdated(object sender, galriTra.Controls.OGrid2.RowObjectEventArgs e)
    {
      // Saves the whole mask object at the edited row's data-source index, so MC must still match
      // what the grid shows.
      try
      { // Сохранение 
        if (ClientStatic.CP != null)
          ClientStatic.CP.MobileControl_MaskDenied_Save(MC[NumbersGridControl.GetDataSourceRowIndex(e.RowHandle)]);
      }
      catch(Exception exc)
      { ClientStatic.Log(exc);}
    }
    /// <summary>
    /// Редактор открывается только при повторном выборе той же ячейки
    /// </summary>
    private void NumbersGridControl_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // The first click on a cell only records it and cancels the editor; a second click on the
      // same cell opens it. For example, clicking Mask in row 2 cancels and stores (Mask, 2);
      // clicking it again finds equal values and lets the editor open.
      try
      { if (prevColumn != NumbersGridControl.FocusedColumn || prevRow != NumbersGridControl.FocusedRowHandle)
          e.Cancel = true;
        prevColumn = NumbersGridControl.FocusedColumn;
        prevRow = NumbersGridControl.FocusedRowHandle;
      } 
      catch(Exception exc)
      {ClientStatic.Log(exc);}
    }
  }
  /// <summary>
  /// Общий класс для добавления нового номера в маске
  /// </summary>
  public class AddNumbersForm : galriTra.Controls.lanvariaForm
  {
    private galriTra.Controls.lanvariaLabel lanvariaLabel1;
    private galriTra.Controls.lanvariaLabel lanvariaLabel2;
    private galriTra.Controls.lanvariaTextEdit2 MaskTextEdit;
    private galriTra.Controls.lanvariaButtonBar lanvariaButtonBar;
    private lanvaria.UI.OMultilineEditor DescrEdit;
    private System.Windows.Forms.MainMenu mainMenu1;
    private galriTra.Controls.lanvariaSmallTabPanel Tab;
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// When true, a new mask goes to the denied list through MaskDenied_Save; when false, it goes
    /// to the free list through MaskFree_Save.
    /// </summary>
    public bool Denied = true;
    /// <summary>
    /// Used as an index into ClientColors.c_MainColor to colour the header and the description
    /// border.
    /// </summary>
    private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Green;
    private string m_LangPref = "cli.modules.admin.mobile.";
    
    public AddNumbersForm()
    { InitializeComponent();
      SetLanguage();
      Tab.Caption = Lang.Get(m_LangPref + "tab.addnumberformheader", "Новая маска");

      string ButtonText = "";
      ButtonText = Lang.Get("cli.buttons.add", "Добавить");
      this.lanvariaButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(ButtonText, "Ctrl+N", Keys.Control | Keys.N, 1));

      ButtonText = Lang.Get("cli.buttons.cancel", "Отмена");
      this.lanvariaButtonBar.RightButtons.Add(new galriTra.Controls.ButtonProperty(ButtonText, "Esc", Keys.Escape, 2));

      // These colours are applied after InitializeComponent, so they replace the designer values.
      this.Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
      this.lanvariaButtonBar.ColorGroup     = m_ColorGroup;
      this.DescrEdit.BorderColor          = ClientColors.c_MainColor[(int)m_ColorGroup];
      this.DescrEdit.Font                 = this.Font;
    }
		protected override void Dispose( bool disposing )
		{  if( disposing )
			{ if (components != null) 
				{ components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Component Designer generated code
    private void InitializeComponent()
    {
      this.lanvariaLabel1 = new galriTra.Controls.lanvariaLabel();
      this.lanvariaLabel2 = new galriTra.Controls.lanvariaLabel();
      this.MaskTextEdit = new galriTra.Controls.lanvariaTextEdit2();
      this.lanvariaButtonBar = new galriTra.Controls.lanvariaButtonBar();
      this.DescrEdit = new lanvaria.UI.OMultilineEditor();
      this.mainMenu1 = new System.Windows.Forms.MainMenu();
      this.Tab = new galriTra.Controls.lanvariaSmallTabPanel();
      ((System.ComponentModel.ISupportInitialize)(this.MaskTextEdit.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // lanvariaLabel1
      // 
      this.lanvariaLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
      this.lanvariaLabel1.Location = new System.Drawing.Point(32, 80);
      this.lanvariaLabel1.Name = "lanvariaLabel1";
      this.lanvariaLabel1.Size = new System.Drawing.Size(96, 16);
      this.lanvariaLabel1.TabIndex = 1;
      this.lanvariaLabel1.Text = "#Маска номера :";
      // 
      // lanvariaLabel2
      // 
      this.lanvariaLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
      this.lanvariaLabel2.Location = new System.Drawing.Point(32, 144);
      this.lanvariaLabel2.Name = "lanvariaLabel2";
      this.lanvariaLabel2.Size = new System.Drawing.Size(96, 16);
      this.lanvariaLabel2.TabIndex = 2;
      this.lanvariaLabel2.Text = "#Примечание :";
      // 
      // MaskTextEdit
      // 
      this.MaskTextEdit.ColorGroup = galriTra.Controls.EColorGroup.Red;
      this.MaskTextEdit.EditValue = "";
      this.MaskTextEdit.Location = new System.Drawing.Point(32, 96);
      this.MaskTextEdit.MainColor = System.Drawing.Color.Empty;
      this.MaskTextEdit.Name = "MaskTextEdit";
      this.MaskTextEdit.Properties.Appearance.BackColor = System.Drawing.Color.White;
      this.MaskTextEdit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
      this.MaskTextEdit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
      this.MaskTextEdit.Properties.Appearance.Options.UseBackColor = true;
      this.MaskTextEdit.Properties.Appearance.Options.UseBorderColor = true;
      this.MaskTextEdit.Properties.Appearance.Options.UseFont = true;
      this.MaskTextEdit.Properties.AutoHeight = false;
      this.MaskTextEdit.Size = new System.Drawing.Size(416, 19);
      this.MaskTextEdit.TabIndex = 3;
      this.MaskTextEdit.UseColorGroup = false;
      // 
      // lanvariaButtonBar
      // 
      this.lanvariaButtonBar.BackColor = System.Drawing.Color.White;
      this.lanvariaButtonBar.ButtonHeight = 24;
      this.lanvariaButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Green;
      this.lanvariaButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.lanvariaButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
      this.lanvariaButtonBar.Location = new System.Drawing.Point(0, 283);
      this.lanvariaButtonBar.MaxWidth = 110;
      this.lanvariaButtonBar.Name = "lanvariaButtonBar";
      this.lanvariaButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
      this.lanvariaButtonBar.Size = new System.Drawing.Size(478, 59);
      this.lanvariaButtonBar.TabIndex = 5;
      this.lanvariaButtonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.lanvariaButtonBar_OnButtonPressed);
      // 
      // DescrEdit
      // 
      this.DescrEdit.MultilineText = "";
      this.DescrEdit.Location = new System.Drawing.Point(32, 160);
      this.DescrEdit.Name = "DescrEdit";
      this.DescrEdit.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
      this.DescrEdit.Size = new System.Drawing.Size(416, 104);
      this.DescrEdit.TabIndex = 6;
      // 
      // Tab
      // 
      this.Tab.ActiveTabIndex = -1;
      this.Tab.BackColor = System.Drawing.Color.Gainsboro;
      this.Tab.Caption = "#Заголовок";
      this.Tab.CenterText = true;
      this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
      this.Tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
      this.Tab.FontCaption = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(204)));
      this.Tab.FontTabActive = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(204)));
      this.Tab.FontTabInactive = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(204)));
      this.Tab.Location = new System.Drawing.Point(0, 0);
      this.Tab.MaxButton = false;
      this.Tab.MinButton = false;
      this.Tab.Name = "Tab";
      this.Tab.Size = new System.Drawing.Size(478, 50);
      this.Tab.TabIndex = 7;
      this.Tab.OnCrossClicked += new System.EventHandler(this.Tab_OnCrossClicked);
      // 
      // AddNumbersForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size(478, 342);
      this.ControlBox = false;
      this.Controls.Add(this.Tab);
      this.Controls.Add(this.DescrEdit);
      this.Controls.Add(this.lanvariaButtonBar);
      this.Controls.Add(this.MaskTextEdit);
      this.Controls.Add(this.lanvariaLabel2);
      this.Controls.Add(this.lanvariaLabel1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Menu = this.mainMenu1;
      this.Name = "AddNumbersForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      ((System.ComponentModel.ISupportInitialize)(this.MaskTextEdit.Properties)).EndInit();
      this.ResumeLayout(false);

    }
		#endregion

    private void SetLanguage()
    {
      this.lanvariaLabel1.Text = Lang.Get(m_LangPref + "label.mask", "Маска номера:");
      this.lanvariaLabel2.Text = Lang.Get(m_LangPref + "label.comment", "Примечание:");
    }
    private void lanvariaButtonBar_OnButtonPressed(Object Tag)
    { try
      { switch((int) Tag)
        {
          case 1:
            // With an empty mask nothing is saved and the form stays open; whitespace is not
            // trimmed, so a blank-looking mask is still saved.
            if (this.MaskTextEdit.Text != "" )
            {
              if (Denied)
                ClientStatic.CP.MobileControl_MaskDenied_Save(new CMobileMask(Guid.NewGuid(), this.MaskTextEdit.Text, DescrEdit.MultilineText.ToString()));
              else
                ClientStatic.CP.MobileControl_MaskFree_Save(new CMobileMask(Guid.NewGuid(), this.MaskTextEdit.Text, DescrEdit.MultilineText.ToString()));
              // The form closes only after the save call returns; if it throws, the error is
              // logged and the form stays open for another try.
              this.Close();
            }
            break;
          // Cancel closes without saving anything.
          case 2:
            this.Close();
            break;
        }
      }
      catch(Exception exc)
      { ClientStatic.Log(exc);}

    }

    /// <summary>
    /// The header's cross button closes the form without saving, the same as Cancel.
    /// </summary>
    private void Tab_OnCrossClicked(object sender, EventArgs e)
    {
      Close();
    }
  }
}

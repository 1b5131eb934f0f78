/*
 * Designer half of the partial control: it builds a tab header docked to the top, a fill panel
 * that holds the Awesomium web view, and a context menu with navigation and zoom items whose click
 * handlers live in the other half. The nine zoom preset items store their percentage as a string
 * Tag and share one click handler. Dispose releases the component container, and with it the web
 * view and the menu, because both were constructed with that container.
 */
namespace galriTra.Browser
{
    partial class BackBrowserControlAwe
    {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            // Only an explicit dispose releases the container; on the finalizer path, managed
            // objects are left untouched.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов
        /// <summary> 
        /// Обязательный метод для поддержки конструктора - не изменяйте 
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Tab = new galriTra.Controls.lanvariaTabPanel();
            this.PanelMain = new System.Windows.Forms.Panel();
            this.aweBrowser = new Awesomium.Windows.Forms.WebControl(this.components);
            this.menu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miStop = new System.Windows.Forms.ToolStripMenuItem();
            this.miOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.miOpenNewWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.miCopyLink = new System.Windows.Forms.ToolStripMenuItem();
            this.miLine1 = new System.Windows.Forms.ToolStripSeparator();
            this.miBack = new System.Windows.Forms.ToolStripMenuItem();
            this.miForward = new System.Windows.Forms.ToolStripMenuItem();
            this.miReload = new System.Windows.Forms.ToolStripMenuItem();
            this.miScale = new System.Windows.Forms.ToolStripMenuItem();
            this.miScaleLow = new System.Windows.Forms.ToolStripMenuItem();
            this.miScaleHigh = new System.Windows.Forms.ToolStripMenuItem();
            this.miLineZoom = new System.Windows.Forms.ToolStripSeparator();
            this.miScale40 = new System.Windows.Forms.ToolStripMenuItem();
            this.miScale60 = new System.Windows.Forms.ToolStripMenuItem();
            this.miScale80 = new System.Windows.Forms.ToolStripMenuItem();
            this.miScale100 = new System.Windows.Forms.ToolStripMenuItem();
            this.miScale120 = new System.Windows.Forms.ToolStripMenuItem();
            this.miScale140 = new System.Windows.Forms.ToolStripMenuItem();
            this.miScale160 = new System.Windows.Forms.ToolStripMenuItem();
            this.miScale180 = new System.Windows.Forms.ToolStripMenuItem();
            this.miScale200 = new System.Windows.Forms.ToolStripMenuItem();
            this.miLine2 = new System.Windows.Forms.ToolStripSeparator();
            this.PanelMain.SuspendLayout();
            this.menu.SuspendLayout();
            this.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.ActiveTabIndex = -1;
            this.Tab.BackColor = System.Drawing.Color.LightSteelBlue;
            this.Tab.Caption = "#Справка";
            this.Tab.Cursor = System.Windows.Forms.Cursors.Default;
            this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
            this.Tab.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Tab.Location = new System.Drawing.Point(0, 0);
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(656, 84);
            this.Tab.TabIndex = 0;
            // 
            // PanelMain
            // 
            this.PanelMain.Controls.Add(this.aweBrowser);
            this.PanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelMain.Location = new System.Drawing.Point(0, 84);
            this.PanelMain.Name = "PanelMain";
            this.PanelMain.Size = new System.Drawing.Size(656, 348);
            this.PanelMain.TabIndex = 2;
            this.PanelMain.SizeChanged += new System.EventHandler(this.PanelMain_SizeChanged);
            // 
            // aweBrowser
            // 
            this.aweBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.aweBrowser.Location = new System.Drawing.Point(0, 0);
            this.aweBrowser.Size = new System.Drawing.Size(656, 348);
            this.aweBrowser.TabIndex = 0;
            // 
            // menu
            // 
            this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miStop,
            this.miOpen,
            this.miOpenNewWindow,
            this.miCopyLink,
            this.miLine1,
            this.miBack,
            this.miForward,
            this.miReload,
            this.miLine2,
            this.miScale});
            this.menu.Name = "menu";
            this.menu.Size = new System.Drawing.Size(225, 214);
            // 
            // miStop
            // 
            this.miStop.Name = "miStop";
            this.miStop.Size = new System.Drawing.Size(224, 22);
            this.miStop.Text = "#Остановить загрузку";
            this.miStop.Click += new System.EventHandler(this.miStop_Click);
            // 
            // miOpen
            // 
            this.miOpen.Name = "miOpen";
            this.miOpen.Size = new System.Drawing.Size(224, 22);
            this.miOpen.Text = "#Открыть";
            this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
            // 
            // miOpenNewWindow
            // 
            this.miOpenNewWindow.Name = "miOpenNewWindow";
            this.miOpenNewWindow.Size = new System.Drawing.Size(224, 22);
            this.miOpenNewWindow.Text = "#Открыть в новом окне";
            this.miOpenNewWindow.Click += new System.EventHandler(this.miOpenNewWindow_Click);
            // 
            // miCopyLink
            // 
            this.miCopyLink.Name = "miCopyLink";
            this.miCopyLink.Size = new System.Drawing.Size(224, 22);
            this.miCopyLink.Text = "#Копировать адрес ссылки";
            this.miCopyLink.Click += new System.EventHandler(this.miCopyLink_Click);
            // 
            // miLine1
            // 
            this.miLine1.Name = "miLine1";
            this.miLine1.Size = new System.Drawing.Size(221, 6);
            // 
            // miBack
            // 
            this.miBack.Name = "miBack";
            this.miBack.Size = new System.Drawing.Size(224, 22);
            this.miBack.Text = "#Назад";
            this.miBack.Click += new System.EventHandler(this.miBack_Click);
            // 
            // miForward
            // 
            this.miForward.Name = "miForward";
            this.miForward.Size = new System.Drawing.Size(224, 22);
            this.miForward.Text = "#Вперед";
            this.miForward.Click += new System.EventHandler(this.miForward_Click);
            // 
            // miReload
            // 
            this.miReload.Name = "miReload";
            this.miReload.Size = new System.Drawing.Size(224, 22);
            this.miReload.Text = "#Перезагрузить";
            this.miReload.Click += new System.EventHandler(this.miReload_Click);
            // 
            // miScale
            // 
            this.miScale.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miScaleLow,
            this.miScaleHigh,
            this.miLineZoom,
            this.miScale40,
            this.miScale60,
            this.miScale80,
            this.miScale100,
            this.miScale120,
            this.miScale140,
            this.miScale160,
            this.miScale180,
            this.miScale200});
            this.miScale.Name = "miScale";
            this.miScale.Size = new System.Drawing.Size(224, 22);
            this.miScale.Text = "#Масштаб";
            // 
            // miScaleLow
            // 
            this.miScaleLow.Name = "miScaleLow";
            this.miScaleLow.Size = new System.Drawing.Size(152, 22);
            this.miScaleLow.Text = "Уменьшить";
            this.miScaleLow.Click += new System.EventHandler(this.miScaleLow_Click);
            // 
            // miScaleHigh
            // 
            this.miScaleHigh.Name = "miScaleHigh";
            this.miScaleHigh.Size = new System.Drawing.Size(152, 22);
            this.miScaleHigh.Text = "Увеличить";
            this.miScaleHigh.Click += new System.EventHandler(this.miScaleHigh_Click);
            // 
            // miLineZoom
            // 
            this.miLineZoom.Name = "miLineZoom";
            this.miLineZoom.Size = new System.Drawing.Size(149, 6);
            // 
            // miScale40
            // 
            this.miScale40.Name = "miScale40";
            this.miScale40.Size = new System.Drawing.Size(152, 22);
            this.miScale40.Tag = "40";
            this.miScale40.Text = "40%";
            this.miScale40.Click += new System.EventHandler(this.miScaleX_Click);
            // 
            // miScale60
            // 
            this.miScale60.Name = "miScale60";
            this.miScale60.Size = new System.Drawing.Size(152, 22);
            this.miScale60.Tag = "60";
            this.miScale60.Text = "60%";
            this.miScale60.Click += new System.EventHandler(this.miScaleX_Click);
            // 
            // miScale80
            // 
            this.miScale80.Name = "miScale80";
            this.miScale80.Size = new System.Drawing.Size(152, 22);
            this.miScale80.Tag = "80";
            this.miScale80.Text = "80%";
            this.miScale80.Click += new System.EventHandler(this.miScaleX_Click);
            // 
            // miScale100
            // 
            this.miScale100.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.miScale100.Name = "miScale100";
            this.miScale100.Size = new System.Drawing.Size(152, 22);
            this.miScale100.Tag = "100";
            this.miScale100.Text = "100%";
            this.miScale100.Click += new System.EventHandler(this.miScaleX_Click);
            // 
            // miScale120
            // 
            this.miScale120.Name = "miScale120";
            this.miScale120.Size = new System.Drawing.Size(152, 22);
            this.miScale120.Tag = "120";
            this.miScale120.Text = "120%";
            this.miScale120.Click += new System.EventHandler(this.miScaleX_Click);
            // 
            // miScale140
            // 
            this.miScale140.Name = "miScale140";
            this.miScale140.Size = new System.Drawing.Size(152, 22);
            this.miScale140.Tag = "140";
            this.miScale140.Text = "140%";
            this.miScale140.Click += new System.EventHandler(this.miScaleX_Click);
            // 
            // miScale160
            // 
            this.miScale160.Name = "miScale160";
            this.miScale160.Size = new System.Drawing.Size(152, 22);
            this.miScale160.Tag = "160";
            this.miScale160.Text = "160%";
            this.miScale160.Click += new System.EventHandler(this.miScaleX_Click);
            // 
            // miScale180
            // 
            this.miScale180.Name = "miScale180";
            this.miScale180.Size = new System.Drawing.Size(152, 22);
            this.miScale180.Tag = "180";
            this.miScale180.Text = "180%";
            this.miScale180.Click += new System.EventHandler(this.miScaleX_Click);
            // 
            // miScale200
            // 
            this.miScale200.Name = "miScale200";
            this.miScale200.Size = new System.Drawing.Size(152, 22);
            this.miScale200.Tag = "200";
            this.miScale200.Text = "200%";
            this.miScale200.Click += new System.EventHandler(this.miScaleX_Click);
            // 
            // miLine2
            // 
            this.miLine2.Name = "miLine2";
            this.miLine2.Size = new System.Drawing.Size(221, 6);
            // 
            // BackBrowserControlAwe
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.PanelMain);
            this.Controls.Add(this.Tab);
            this.Name = "BackBrowserControlAwe";
            this.Size = new System.Drawing.Size(656, 432);
            this.PanelMain.ResumeLayout(false);
            this.menu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Tab is added to Controls after PanelMain, so WinForms docks it to the top first and the
        /// panel fills the remaining 348 pixels of the 432-pixel height.
        /// </summary>
        private galriTra.Controls.lanvariaTabPanel Tab;
        private System.Windows.Forms.Panel PanelMain;
        /// <summary>
        /// Created with the components container, so Dispose releases it together with the menu.
        /// </summary>
        private Awesomium.Windows.Forms.WebControl aweBrowser;
        /// <summary>
        /// Not attached to anything here; the other half assigns it to the web view and shows it by
        /// hand.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip menu;
        private System.Windows.Forms.ToolStripMenuItem miOpen;
        private System.Windows.Forms.ToolStripSeparator miLine1;
        private System.Windows.Forms.ToolStripMenuItem miBack;
        private System.Windows.Forms.ToolStripMenuItem miForward;
        private System.Windows.Forms.ToolStripMenuItem miReload;
        private System.Windows.Forms.ToolStripMenuItem miOpenNewWindow;
        private System.Windows.Forms.ToolStripMenuItem miStop;
        private System.Windows.Forms.ToolStripMenuItem miCopyLink;
        private System.Windows.Forms.ToolStripMenuItem miScale;
        private System.Windows.Forms.ToolStripMenuItem miScaleLow;
        private System.Windows.Forms.ToolStripMenuItem miScaleHigh;
        private System.Windows.Forms.ToolStripSeparator miLineZoom;
        /// <summary>
        /// Each preset from 40 to 200 carries its percentage in Tag, which the shared scale handler
        /// parses; SetZoom checks exactly one of these nine at a time.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem miScale40;
        private System.Windows.Forms.ToolStripMenuItem miScale60;
        private System.Windows.Forms.ToolStripMenuItem miScale80;
        private System.Windows.Forms.ToolStripMenuItem miScale100;
        private System.Windows.Forms.ToolStripMenuItem miScale120;
        private System.Windows.Forms.ToolStripMenuItem miScale140;
        private System.Windows.Forms.ToolStripMenuItem miScale160;
        private System.Windows.Forms.ToolStripMenuItem miScale180;
        private System.Windows.Forms.ToolStripMenuItem miScale200;
        private System.Windows.Forms.ToolStripSeparator miLine2;
    }
}

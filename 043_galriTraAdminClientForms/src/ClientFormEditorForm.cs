/*
 * A user control that edits the body of a client form in a form designer, with a button bar below
 * it for check, next and cancel. The designer is built once, the first time the control loads or
 * becomes visible. It fills the main panel on top of the "not found" label. When a refresh is
 * pending, the designer is reloaded from ClientForm. Callers set ClientForm and call Clear so the
 * next showing reloads it. Next and Cancel reach subscribers through events, and keys and
 * show/hide calls are passed on to the button bar and the current editor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Data;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using galriTra.Controls;
using galriTra.FormDesigner;
using DevExpress.XtraEditors;
using galriTra.FormDesigner.Common;
using galriTra.Controls.FormObjectInspector;

namespace galriTra.Admin.ClientForms
{
	public class ClientFormEditorForm : UserControl, IClientKeyDown, IClientFormEditor, IClientControl
	{
		#region большой дизайнер
		
		private Panel MainPanel;
		private lanvariaLabel Label;
		private lanvariaButtonBar ButtonBar;
		private EColorGroup m_eColorGroup;
		private CClientForm m_ClientForm;
		private bool m_bIsNew;
		/// <summary>
		/// Starts true so the first RefreshData loads the form; Clear sets it again and RefreshData
		/// resets it after reloading.
		/// </summary>
		private bool m_bNeedRefresh = true;
		/// <summary>
		/// Only ever set to m_FormDesigner, in RefreshData; until then the forwarding methods below
		/// do nothing.
		/// </summary>
		private Control m_CurrentFormEditor = null;
		private FormCtrl m_FormDesigner = null;
		/// <summary>
		/// Returns what the designer currently holds, which includes unsaved edits; it is null
		/// before the designer exists or for a new form.
		/// </summary>
		public DataForm FormBody
		{
			get
			{
				if (m_FormDesigner != null)
					return m_FormDesigner.SelectedObject;
				return null;
			}
		}

		#endregion

		/// <summary>
		/// Событие нажатия на кнопку "Отмена"
		/// </summary>
		public event EventHandler CancelClick;

		/// <summary>
		/// Событие нажатия на кнопку "Далее"
		/// </summary>
		public event EventHandler NextClick;

        private galriTra.Controls.CFormData m_FormData;
        public galriTra.Controls.CFormData FormData
        {
            get { return m_FormData; }
        }

		#region " Windows Form Designer generated code "

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public ClientFormEditorForm()
            : this(EColorGroup.Small)
		{
		}

        public ClientFormEditorForm(EColorGroup eColorGroup) : base()
		{
			m_eColorGroup = eColorGroup;
            // Built once per control and handed to the designer on every refresh.
            m_FormData = new galriTra.Controls.CFormData();

			//Этот вызов является обязательным для конструктора в конструкторе класса добавлен. Это вызов необходим для работы
			InitializeComponent();
			
			ButtonBar.ColorGroup = m_eColorGroup;

            // The numbers 0, 1 and 2 come back as the Tag in ButtonBar_OnButtonPressed and select
            // its switch case, so they must match.
            ButtonBar.LeftButtons.Add(new ButtonProperty("Проверить", "Ctrl+D", Keys.Control | Keys.D,
                                                         0));
            ButtonBar.RightButtons.Add(new ButtonProperty("Далее", "F2", Keys.F2, 1));
			ButtonBar.RightButtons.Add(new ButtonProperty("Отмена", "Esc", Keys.Escape, 2));

			ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

        #endregion

		
        #region " Windows Form Designer generated code "

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.Label = new galriTra.Controls.lanvariaLabel();
            this.MainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Attention;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Location = new System.Drawing.Point(0, 421);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.ButtonBar.Size = new System.Drawing.Size(640, 59);
            this.ButtonBar.TabIndex = 12;
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.Label);
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(0, 0);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(640, 421);
            this.MainPanel.TabIndex = 13;
            // 
            // Label
            // 
            this.Label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Label.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Label.Location = new System.Drawing.Point(0, 0);
            this.Label.Name = "Label";
            this.Label.Size = new System.Drawing.Size(640, 421);
            this.Label.TabIndex = 1;
            this.Label.Text = "Элемент не найден";
            this.Label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ClientFormEditorForm
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.ButtonBar);
            this.Name = "ClientFormEditorForm";
            this.Size = new System.Drawing.Size(640, 480);
            this.VisibleChanged += new System.EventHandler(this.ClientFormEditorForm_VisibleChanged);
            this.Load += new System.EventHandler(this.ClientFormEditorForm_Load);
            this.MainPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

		#endregion

		private void RefreshData()
		{
			// Recomputed on every call, even when no reload is pending.
			m_bIsNew = (ClientForm == null);
			

			// Built only once; later calls reuse it. Docked to fill and brought to front, it
			// covers the label that stays in MainPanel.
			if (m_FormDesigner == null)
		{
			Designer designer = new Designer();
			designer.ExecuterMode = EExecuterMode.Work;
			m_FormDesigner = new FormCtrl(designer);
			// Init receives the control that was just built around the same designer, so it runs
			// after the FormCtrl constructor.
			designer.Init(m_FormDesigner);
			m_FormDesigner.Dock = DockStyle.Fill;
			m_FormDesigner.Parent = MainPanel;
			m_FormDesigner.BringToFront();
			
			m_FormDesigner.ColorBack = Color.FromArgb(255, 255, 255);
			m_FormDesigner.ColorGroupOpenBack = Color.FromArgb(243, 247, 249);
			m_FormDesigner.ColorGroupTriangle = Color.FromArgb(66, 92, 114);
			m_FormDesigner.ColorCellSelectedBack = Color.FromArgb(205, 219, 231);
			m_FormDesigner.ColorCellAddBack = Color.FromArgb(226, 233, 240);
			m_FormDesigner.ColorCellAddSelectedBack = Color.FromArgb(205, 219, 231);
			m_FormDesigner.ColorElementDisabledBack = Color.FromArgb(236, 238, 243);
			m_FormDesigner.ColorCellBorder = Color.FromArgb(175, 192, 205);
			m_FormDesigner.ColorCellSelectedBorder = Color.FromArgb(120, 133, 144);
			m_FormDesigner.ColorElementBorder = Color.FromArgb(23, 108, 167);
			m_FormDesigner.ColorText = Color.FromArgb(77, 73, 72);
			m_FormDesigner.ColorGroupText = Color.FromArgb(20, 21, 22);
			m_FormDesigner.ColorElementText = Color.FromArgb(20, 21, 22);
			m_FormDesigner.ColorElementDisabledText = Color.FromArgb(170, 170, 170);
			m_FormDesigner.ColorElementSubscriptionText = Color.FromArgb(77, 73, 72);
		}
			

			// With no reload pending, the designer keeps its current content across hide and show.
			if (m_bNeedRefresh)
			{
				// A null ClientForm leaves the designer empty instead of reading FormBody from a
				// null reference.
				if (m_bIsNew)
					m_FormDesigner.SelectedObject = null;
				else
					m_FormDesigner.SelectedObject = ClientForm.FormBody;

                m_FormDesigner.Designer.FormData = m_FormData;

				m_FormDesigner.ColorGroup = m_eColorGroup;
				m_CurrentFormEditor = m_FormDesigner;
				m_bNeedRefresh = false;
			}
		}

		private void ClientFormEditorForm_Load(object sender, EventArgs e)
		{
			RefreshData();
		}

		/// <summary>
		/// On becoming visible it refreshes first, so m_CurrentFormEditor is already set when the
		/// show call is forwarded.
		/// </summary>
		private void ClientFormEditorForm_VisibleChanged(object sender, EventArgs e)
		{
			if (Visible)
				RefreshData();
            if (m_CurrentFormEditor != null && m_CurrentFormEditor is IClientControl)
			{
				if (Visible)
					(m_CurrentFormEditor as IClientControl).ClientShow();
				else
					(m_CurrentFormEditor as IClientControl).ClientHide();
			}
		}

		private void ButtonBar_OnButtonPressed(Object Tag)
		{
			// Tag is the number given to each ButtonProperty in the constructor.
			switch ((int)Tag)
			{
					case 0:
						// Previews the designer's current object in a modal dialog, disposed once
						// it closes.
						if(m_CurrentFormEditor != null && m_CurrentFormEditor == m_FormDesigner)
						{
							FormPreview formPreview = new FormPreview(m_FormDesigner.SelectedObject, null);
							formPreview.SwitchEnabled = false;
							formPreview.ShowDialog();
							formPreview.Dispose();
						}
						break;
				case 1:
					// Subscribers get null for both sender and arguments.
					if (NextClick != null)	NextClick(null, null);
					break;
				case 2:
					if (CancelClick != null)	CancelClick(null, null);
					break;
			}
		}

		
		
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			// The button bar sees the key first, so its shortcuts act before the editor gets the
			// key.
			ButtonBar.KeyDownFromMainForm(e);

            if (m_CurrentFormEditor != null && m_CurrentFormEditor is IClientKeyDown)
			{
				(m_CurrentFormEditor as IClientKeyDown).KeyDownFromMainForm(e);
			}
		}

		#region IClientFormEditor Members

		/// <summary>
		/// Passing the delegate itself lets an interface user read or replace the whole subscriber
		/// list by assignment.
		/// </summary>
		EventHandler IClientFormEditor.NextClick
		{
			get
			{
				return NextClick;
			}
			set
			{
				NextClick = value;
			}
		}

		EventHandler IClientFormEditor.CancelClick
		{
			get
			{
				return CancelClick;
			}
			set
			{
				CancelClick = value;
			}
		}

		/// <summary>
		/// Write-only pass-throughs to the control's own Dock, Parent and Visible.
		/// </summary>
		DockStyle IClientFormEditor.Dock
		{
			set
			{
				Dock = value;
			}
		}

		Control IClientFormEditor.Parent
		{
			set
			{
				Parent = value;
			}
		}

		bool IClientFormEditor.Visible
		{
			set
			{
				Visible = value;
			}
		}


	
		#endregion

		#region IClientControl Members

		/// <summary>
		/// Текущий редактируемый элемент
		/// </summary>
		public lanvaria.Objects.CClientForm ClientForm
		{
			get
			{
				return m_ClientForm;
			}
			// Setting this does not reload the designer; call Clear so the next Load or showing
			// picks it up.
			set
			{
				m_ClientForm = value;
			}
		}

		/// <summary>
		/// Очищает контронт
		/// </summary>
		public void Clear()
		{
			// Only marks a reload as pending; nothing changes on screen until RefreshData runs
			// again.
			m_bNeedRefresh = true;
		}

		/// <summary>
		/// Метод, вызываемый при отображении контрола
		/// </summary>
		public void ClientShow()
		{
            // Forwards only; unlike VisibleChanged it does not refresh first.
            if (m_CurrentFormEditor != null && m_CurrentFormEditor is IClientControl)
				(m_CurrentFormEditor as IClientControl).ClientShow();
		}

		/// <summary>
		/// Метод, вызываемый при скрытии контрола
		/// </summary>
		public void ClientHide()
		{
            if (m_CurrentFormEditor != null && m_CurrentFormEditor is IClientControl)
				(m_CurrentFormEditor as IClientControl).ClientHide();
		}
		
		#endregion
	}
}

/*
 * A user control that edits a list of rule records and picks a hunt mode from a combo box. Callers
 * push a RuleRecordCollection in through RuleRecords; its setter fills in each record's caption
 * from the StaticWhare lookup collections and adds one table row per record. Reading RuleRecords
 * rebuilds that same collection from the table's current rows. Clicking Add opens an
 * ItemPopupForm, whose ItemSelected event reaches OnItemSelectedTree; that method may ask for an
 * account number, rejects duplicates and appends a row. HuntMode maps between CRule.EMode and the
 * combo items that SetLanguage builds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using galriTra.Admin.Numbers.Sub.Controls;
using galriTra.Controls;

namespace galriTra.Admin.Numbers.Sub.Editors
{
	public class CtrlStandard : UserControl
	{
		/// <summary>
		/// Every Lang.Get key in this class is this prefix plus a suffix such as "labels.rule".
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.numbers.";

		private Container components = null;
		private lanvariaButton btnDelete;
		private lanvariaButton btnAdd;
		private NumberRulesTable numRulesTable;
		private lanvariaLabel lblRule;
		private lanvariaLabel pnlVert;
		private lanvariaComboBox2 cbxMode;
		private lanvariaLabel lblMode;

		/// <summary>
		/// Created once in the constructor and reused for every Add click, so ItemSelected is
		/// subscribed only once.
		/// </summary>
		private ItemPopupForm m_ItemForm = null;

		/// <summary>
		/// The RuleRecords getter clears and refills this same instance, so a reference handed out
		/// earlier changes on the next read.
		/// </summary>
		private RuleRecordCollection m_RuleRecords = null;
		private EColorGroup m_ColorGroup = EColorGroup.Orange;

		public CtrlStandard()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// SetLanguage must run after InitializeComponent: it replaces the designer's
			// placeholder texts and fills the cbxMode items that the HuntMode setter searches.
			SetLanguage();

			// The designer sets Blue with UseColorGroup false; these lines switch the controls to
			// m_ColorGroup.
			btnAdd.UseColorGroup = true;
			btnAdd.ColorGroup = m_ColorGroup;
			btnDelete.UseColorGroup = true;
			btnDelete.ColorGroup = m_ColorGroup;
			cbxMode.UseColorGroup = true;
			cbxMode.ColorGroup = m_ColorGroup;
			// The enum's integer value indexes the colour table.
			pnlVert.BackColor = ClientColors.c_MainColor[(int) m_ColorGroup];

			m_ItemForm = new ItemPopupForm(EColorGroup.Orange);
			m_ItemForm.ItemSelected += new CommonHandler(OnItemSelectedTree);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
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
			lanvaria.UI.ControlButton controlButton2 = new lanvaria.UI.ControlButton();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtrlStandard));
			this.lblRule = new galriTra.Controls.lanvariaLabel();
			this.numRulesTable = new galriTra.Admin.Numbers.Sub.Controls.NumberRulesTable();
			this.pnlVert = new galriTra.Controls.lanvariaLabel();
			this.btnDelete = new galriTra.Controls.lanvariaButton();
			this.btnAdd = new galriTra.Controls.lanvariaButton();
			this.cbxMode = new galriTra.Controls.lanvariaComboBox2();
			this.lblMode = new galriTra.Controls.lanvariaLabel();
			this.SuspendLayout();
			// 
			// lblRule
			// 
			this.lblRule.AutoSize = true;
			this.lblRule.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblRule.Location = new System.Drawing.Point(16, 56);
			this.lblRule.Name = "lblRule";
			this.lblRule.Size = new System.Drawing.Size(100, 13);
			this.lblRule.TabIndex = 0;
			this.lblRule.Text = "#Правило звонка:";
			// 
			// numRulesTable
			// 
			this.numRulesTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.numRulesTable.FocusedRowIndex = -1;
			this.numRulesTable.Location = new System.Drawing.Point(16, 72);
			this.numRulesTable.Name = "numRulesTable";
			this.numRulesTable.Size = new System.Drawing.Size(648, 400);
			this.numRulesTable.TabIndex = 5;
			// 
			// pnlVert
			// 
			this.pnlVert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlVert.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.pnlVert.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.pnlVert.Location = new System.Drawing.Point(560, 38);
			this.pnlVert.Name = "pnlVert";
			this.pnlVert.Size = new System.Drawing.Size(2, 28);
			this.pnlVert.TabIndex = 6;
			// 
			// btnDelete
			// 
			this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDelete.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
			this.btnDelete.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			this.btnDelete.BackColor3 = System.Drawing.Color.White;
			this.btnDelete.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnDelete.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnDelete.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnDelete.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.btnDelete.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.btnDelete.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnDelete.Image = null;
			this.btnDelete.Location = new System.Drawing.Point(568, 40);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.ShowFocusRect = true;
			this.btnDelete.Size = new System.Drawing.Size(96, 24);
			this.btnDelete.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnDelete.TabIndex = 2;
			this.btnDelete.Text = "#Удалить";
			this.btnDelete.UseColorGroup = false;
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAdd.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(195)), ((System.Byte)(202)), ((System.Byte)(208)));
			this.btnAdd.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(238)), ((System.Byte)(243)));
			this.btnAdd.BackColor3 = System.Drawing.Color.White;
			this.btnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnAdd.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.btnAdd.ColorGroup = galriTra.Controls.EColorGroup.Blue;
			this.btnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnAdd.Image = null;
			this.btnAdd.Location = new System.Drawing.Point(456, 40);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.ShowFocusRect = true;
			this.btnAdd.Size = new System.Drawing.Size(96, 24);
			this.btnAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnAdd.TabIndex = 1;
			this.btnAdd.Text = "#Добавить";
			this.btnAdd.UseColorGroup = false;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// cbxMode
			// 
			this.cbxMode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)); 
			this.cbxMode.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			controlButton2.ButtonDown = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonDown")));
			controlButton2.ButtonHover = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonHover")));
			controlButton2.ButtonUp = ((System.Drawing.Bitmap)(resources.GetObject("controlButton2.ButtonUp")));
			controlButton2.Width = 16;
			this.cbxMode.ButtonRight = controlButton2;
			this.cbxMode.DisabledBackColor = System.Drawing.Color.Empty;
			this.cbxMode.DisabledBorderColor = System.Drawing.Color.Empty;
			this.cbxMode.DisabledForeColor = System.Drawing.Color.Empty;
			this.cbxMode.EditValue = null;
			this.cbxMode.ForeColor = System.Drawing.Color.Black;
			this.cbxMode.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(187)), ((System.Byte)(194)), ((System.Byte)(200)));
			this.cbxMode.Location = new System.Drawing.Point(176, 13);
			this.cbxMode.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.cbxMode.Name = "cbxMode";
			this.cbxMode.ReadOnly = true;
			this.cbxMode.SelectedIndex = -1;
			this.cbxMode.SelectedItem = null;
			this.cbxMode.SelectedText = "";
			this.cbxMode.SelectionLength = 0;
			this.cbxMode.SelectionStart = 0;
			this.cbxMode.Size = new System.Drawing.Size(488, 19);
			this.cbxMode.TabIndex = 12;
			this.cbxMode.UseLeftDots = false;
			this.cbxMode.ViewOnly = true;
			// 
			// lblMode
			// 
			this.lblMode.AutoSize = true;
			this.lblMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblMode.ForeColor = System.Drawing.Color.Black;
			this.lblMode.Location = new System.Drawing.Point(16, 16);
			this.lblMode.Name = "lblMode";
			this.lblMode.Size = new System.Drawing.Size(149, 13);
			this.lblMode.TabIndex = 11;
			this.lblMode.Text = "#Режим вызова абонентов:";
			// 
			// CtrlStandard
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.cbxMode);
			this.Controls.Add(this.lblMode);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.pnlVert);
			this.Controls.Add(this.numRulesTable);
			this.Controls.Add(this.lblRule);
			this.Name = "CtrlStandard";
			this.Size = new System.Drawing.Size(680, 480);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Lang
		private void SetLanguage()
		{
            this.lblRule.Text = Lang.Get(m_LangPref + "labels.rule", "Правило звонка:");
			this.btnAdd.Text = Lang.Get(m_LangPref + "buttons.ruleadd", "Добавить");
			this.btnDelete.Text = Lang.Get(m_LangPref + "buttons.ruledelete", "Удалить");

			this.lblMode.Text = Lang.Get(m_LangPref + "labels.huntmode", "Режим вызова абонентов:");

			string str = "";
			// Clearing first lets this method run again without duplicating entries; each item
			// pairs an EMode integer with its localized text.
			this.cbxMode.Properties.Items.Clear();
			str = Lang.Get(m_LangPref + "labels.hunttypes.0_table", "Согласно заданному правилу");
			this.cbxMode.Properties.Items.Add(new CIntString((int) CRule.EMode.Table, str));
			str = Lang.Get(m_LangPref + "labels.hunttypes.1_direct", "В порядке установленного приоритета");
			this.cbxMode.Properties.Items.Add(new CIntString((int) CRule.EMode.Direct, str));
			str = Lang.Get(m_LangPref + "labels.hunttypes.2_circle", "Поочередно");
			this.cbxMode.Properties.Items.Add(new CIntString((int) CRule.EMode.Circle, str));
			str = Lang.Get(m_LangPref + "labels.hunttypes.3_random", "Случайно");
			this.cbxMode.Properties.Items.Add(new CIntString((int) CRule.EMode.Random, str));
			str = Lang.Get(m_LangPref + "labels.hunttypes.4_maxfree", "Наиболее свободный (MIA, время с последнего разговора)");
			this.cbxMode.Properties.Items.Add(new CIntString((int) CRule.EMode.MaxFree, str));
			str = Lang.Get(m_LangPref + "labels.hunttypes.5_mintalkday", "Наименее занятый (LOA, суммарное время в разговоре за текущий день)");
			this.cbxMode.Properties.Items.Add(new CIntString((int) CRule.EMode.MinTalkDay, str));
			str = Lang.Get(m_LangPref + "labels.hunttypes.6_mintalkdayhunt", "Наименее занятый в группе (LOA, суммарное время в разговоре при вызове группы за текущий день)");
			this.cbxMode.Properties.Items.Add(new CIntString((int) CRule.EMode.MinTalkDayHunt, str));
		}
		#endregion

		#region Filling info

		private void FillInfo()
		{
			// Without CP nothing is loaded. Otherwise the collections are refreshed only if not
			// yet loaded, so the GetById lookups in the RuleRecords setter have data.
			if (ClientStatic.CP == null) return;
			if (!StaticWhare.IsLoaded)
				StaticWhare.RefreshCollections();
		}

		#endregion

		#region Properties

		public CRule.EMode HuntMode
		{
			set 
			{
				int nMode = (int) value;
				// The probe carries an empty caption, so it matches only if CIntString equality
				// compares ids. An unknown mode falls back to the first item. With no items the
				// index stays -1, which clears the selection.
				int index = this.cbxMode.Properties.Items.IndexOf(new CIntString(nMode, ""));
				if (index < 0 && this.cbxMode.Properties.Items.Count > 0)
					index = 0;
				this.cbxMode.SelectedIndex = index;
			}
			get
			{
				// With no selection the getter returns the mode whose value is 0.
				int type = 0;
				CIntString iType = this.cbxMode.SelectedItem as CIntString;
				if (iType != null)
					type = iType.Id;
				return (CRule.EMode) type;
			}
		}

		public RuleRecordCollection RuleRecords
		{
			set
			{
				m_RuleRecords = value;
				// The table is cleared even for null, so assigning null empties the editor.
				numRulesTable.Clear();
				if (m_RuleRecords != null)
				{
					FillInfo();
					for (int i = 0; i < m_RuleRecords.Count; i++)
					{
						CRuleRecord ruleRec = m_RuleRecords[i];
						// Captions are written back onto the caller's records. For example, a
						// LineStream record for stream "Main" with account "205" gets "Main
						// (205)", or " (205)" if the stream is not found. A User not found in the
						// lookup falls back to ReactObject's name. AddrType values not listed keep
						// their existing caption.
						switch (ruleRec.AddrType)
						{
							case EInnerPhAddress.User:
								CGuidString cUser = StaticWhare.cUsers.GetById(ruleRec.ReactID);
								ruleRec.Caption = (cUser != null) ? cUser.Name : (ruleRec.ReactObject != null) ? (ruleRec.ReactObject as CUser).Name : "";
								break;
							case EInnerPhAddress.Line:
								CIntLine cLine = StaticWhare.cIntLines.GetById(ruleRec.ReactID);
								ruleRec.Caption = (cLine != null) ? cLine.SystemNumStr + ", " + TextFunctions.GetLineTypeNameLower(cLine.LineType) : "";
								break;
							case EInnerPhAddress.NumberPlan:
								CNumberPlan cNum = StaticWhare.cNumbers.GetById(ruleRec.ReactID);
								ruleRec.Caption = (cNum != null) ? cNum.Prefix : "";
								break;
							case EInnerPhAddress.LineStream:
								CLineStream t_Stream = StaticWhare.cIntStreams.GetById(ruleRec.ReactID);
								ruleRec.Caption = ((t_Stream != null) ? t_Stream.Name : "") + " (" + ruleRec.Account + ")";
								break;
							case EInnerPhAddress.External:
								ruleRec.Caption = ruleRec.Account;
								break;
						}

						CRuleObject o = new CRuleObject(ruleRec);
						numRulesTable.AddRuleObject(o);
					}
				}
			}
			get
			{
				if (m_RuleRecords == null)
					m_RuleRecords = new RuleRecordCollection();
				// Row order in the table becomes the collection's order.
				m_RuleRecords.Clear();
				for (int i = 0; i < numRulesTable.RuleObjects.Count; i++)
				{
					CRuleObject o = (CRuleObject) numRulesTable.RuleObjects[i];
					m_RuleRecords.Add(o.RuleRecord);
				}
				return m_RuleRecords;
			}
		}

		#endregion

		#region Tree calculator

		private void OnItemSelectedTree(object[] param)
		{
			// Expected layout: [0] Guid id, [1] display name, [2] EInnerPhAddress. A cast throws
			// if the popup sends other types.
			Guid nId = (Guid) param[0];
			string sName = (string) param[1];
			EInnerPhAddress nType = (EInnerPhAddress) param[2];

			string account = "";
			string sDescr = "";

			switch (nType)
			{
				// An unknown stream or a cancelled prompt returns without adding a row. The same
				// stream may appear again with a different account; only an equal id plus equal
				// account counts as a duplicate.
				case EInnerPhAddress.LineStream:
					CLineStream t_Stream = StaticWhare.cIntStreams.GetById(nId);
					if (t_Stream != null)
					{
						string str = "Введите номер донабора через поток «{0}»";
						str = Lang.Get(m_LangPref + "notify.enteraccount", str);
						str = string.Format(str, t_Stream.Name);
						DialogResult result = lanvariaMB.ShowInput(str);
						if (result == DialogResult.OK)
						{
							account = lanvariaMB.NewValue.Trim();
							// Built before the empty check; account "205" later yields caption
							// sName + " (205)".
							sDescr = " (" + account + ")";
							if (account == string.Empty)
							{
								str = "Необходимо указать номер донабора";
								str = Lang.Get(m_LangPref + "notify.accountnotdefined", str);
								ClientStatic.Notify.ShowWarning(str);
								return;
							}
							else
							{
								foreach (CRuleObject cr in numRulesTable.RuleObjects)
								{
									if (cr.RuleRecord.ReactID == nId && cr.RuleRecord.Account == account)
									{
										str = "Номер уже добавлен";
										str = Lang.Get(m_LangPref + "notify.alreadyexists", str);
										ClientStatic.Notify.ShowWarning(str);
										return;
									}
								}
							}
						}
						else
							return;
					}
					else
						return;
					break;
				// Duplicates are checked by account among External rows only, and the caption is
				// sName followed directly by the account.
				case EInnerPhAddress.External:
					string sMsg = "Введите внешний номер для донабора";
					sMsg = Lang.Get(m_LangPref + "notify.enterexternal", sMsg);
					DialogResult res = lanvariaMB.ShowInput(sMsg);
					if (res == DialogResult.OK)
					{
						account = lanvariaMB.NewValue.Trim();
						sDescr = account;
						if (account == string.Empty)
						{
							sMsg = "Необходимо указать номер донабора";
							sMsg = Lang.Get(m_LangPref + "notify.accountnotdefined", sMsg);
							ClientStatic.Notify.ShowWarning(sMsg);
							return;
						}
						else
						{
							foreach (CRuleObject cr in numRulesTable.RuleObjects)
							{
								if (cr.RuleRecord.AddrType == EInnerPhAddress.External
									&& cr.RuleRecord.Account == account)
								{
									sMsg = "Номер уже добавлен";
									sMsg = Lang.Get(m_LangPref + "notify.alreadyexists", sMsg);
									ClientStatic.Notify.ShowWarning(sMsg);
									return;
								}
							}
						}
					}
					else
						return;
					break;
				// For any other type, a row with the same ReactID, of whatever type, makes the
				// selection a silent no-op.
				default:
					foreach (CRuleObject cr in numRulesTable.RuleObjects)
					{
						if (cr.RuleRecord.ReactID == nId)
							return;
					}
					break;
			}

			// Reached only after validation passes, so a warning or cancel leaves the popup open.
			m_ItemForm.HideForm();

			CRuleRecord rec = new CRuleRecord();
			rec.ID = Guid.NewGuid();
			// New rows start with zero start and finish times and a fresh ID.
			rec.StartTime = 0;
			rec.FinishTime = 0;
			rec.Caption = sName + sDescr;
			rec.ReactID = nId;
			rec.Account = account;
			rec.AddrType = nType;

			CRuleObject ro = new CRuleObject(rec);
			numRulesTable.AddRuleObject(ro);
		}

		private void btnAdd_Click(object sender, EventArgs e)
		{
			// Prepare runs before each showing, and the popup is positioned against btnAdd.
			m_ItemForm.Prepare();
			m_ItemForm.ShowForm(btnAdd);
		}

		#endregion

		#region Interface Events

		private void btnDelete_Click(object sender, EventArgs e)
		{
			// FocusedRowIndex is -1 when no row is focused, as the designer initializes it; what
			// happens then is up to DeleteRuleObject.
			numRulesTable.DeleteRuleObject(numRulesTable.FocusedRowIndex);
		}

		private void lnkDelete_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Same removal as btnDelete_Click.
			numRulesTable.DeleteRuleObject(numRulesTable.FocusedRowIndex);
		}
		#endregion
	}
}

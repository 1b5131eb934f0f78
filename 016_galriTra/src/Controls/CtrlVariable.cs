/*
 * A WinForms user control shows a script's variables in a grid and lets the user add, rename and
 * delete them. Setting ScriptH, or calling CreateVarList, stores the script handle and rebuilds
 * m_VisibleVariables from the script's Variables, filtered by the allowed type mask, plus its
 * ServiceVariables when that flag is allowed; the grid is bound to that list. m_Var holds the
 * current variable and is shared by the Var property, focus changes, double clicks and the Add
 * button. Adding and deleting change the script's Variables collection and rebuild the list, while
 * renaming edits the variable in place and raises OnVarRename. Grid draw and display-text handlers
 * color rows by type and location and show localized type and location names.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Objects;

namespace galriTra.Controls
{
	/// <summary>
	/// Контрол для выбора или создания переменной
	/// </summary>
	public class CtrlVariable : UserControl
	{
		private lanvariaLabel Label1;
		private lanvariaButton BtnAdd;
		private lanvariaButton BtnRen;
		private lanvariaButton BtnDel;
		private System.ComponentModel.Container components = null;
		private lanvariaGridUI Grid;
		/// <summary>
		/// Used as an index into the ClientColors arrays to pick the button colors.
		/// </summary>
		protected EColorGroup m_ColorGroup;

		#region cols
		/// <summary>
		/// IdCol is never added to Grid.Columns; lookups pass it to LocateByValue to find a row by
		/// variable Id.
		/// </summary>
		private OGrid2.CDataColumn NameCol;
		private OGrid2.CDataColumn TypeCol;
		private OGrid2.CDataColumn IdCol;
		private OGrid2.CDataColumn colLocation;
		#endregion


		/// <summary>
		/// One dialog is reused for both adding and renaming, so each handler resets its fields
		/// before showing it.
		/// </summary>
		private VarNameForm varnameForm;
		private lanvaria.Service.ScriptLogicSpace.CVariable m_Var;
		/// <summary>
		/// Переменная связанная с сценарием
		/// </summary>
		public lanvaria.Service.ScriptLogicSpace.CVariable Var
		{
			// Setting the variable also focuses its row, so the list should already be filled
			// through ScriptH.
			set
			{
				m_Var = value;
				this.SetSelected(ref m_Var);
			}
			get { return m_Var; }
		}
		/// <summary>
		/// Prefix for this control's localization keys passed to Lang.Get.
		/// </summary>
		private string m_LangPref = "cli.modules.admin.scripts.forms.argument.";

		public string SelectedText = "";
		private CScriptHandle m_ScriptH;
		public CScriptHandle ScriptH
		{
			// A null handle is stored, but the grid keeps showing the previous list.
			set
			{
				m_ScriptH = value;
				if (m_ScriptH != null)
				{
					this.CreateVarList(ref m_ScriptH);
				}
			}
		}
		/// <summary>
		/// Bound as the grid's DataSource and refilled in place by UpdateVariableList.
		/// </summary>
		private ArrayList m_VisibleVariables = new ArrayList();
		/// <summary>
		/// Bit mask of variable types the list may show; All shows every ordinary variable.
		/// </summary>
		private EVarType m_AllowVarType = EVarType.All;


		public CtrlVariable(EColorGroup cg)
		{
			// Order matters: InitializeGridControl needs Grid from InitializeComponent, and
			// SetLanguage sets captions on the columns created by InitializeGridControl.
			InitializeComponent();
			this.InitializeGridControl();
			this.SetLanguage();
			this.varnameForm = new VarNameForm(cg);
			this.m_ColorGroup = cg;
			this.Grid.ColorGroup = m_ColorGroup;

			// These values replace the colors set by the designer code, so the buttons follow the
			// given color group.
			BtnAdd.BorderColor = galriTra.ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnAdd.BackColor = galriTra.ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			BtnAdd.BackColor2 = galriTra.ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			BtnAdd.BackColor3 = galriTra.ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

			BtnRen.BorderColor = galriTra.ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnRen.BackColor = galriTra.ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			BtnRen.BackColor2 = galriTra.ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			BtnRen.BackColor3 = galriTra.ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

			BtnDel.BorderColor = galriTra.ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
			BtnDel.BackColor = galriTra.ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
			BtnDel.BackColor2 = galriTra.ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
			BtnDel.BackColor3 = galriTra.ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
		}


		#region Component Designer generated code

		/// <summary>
		/// Инициализация Grid
		/// </summary>
		private void InitializeGridControl()
		{
			#region columns
			this.IdCol = new OGrid2.CDataColumn("", "Id");
			this.IdCol.Visible = false;

			this.NameCol = new OGrid2.CDataColumn("", "Name");
			NameCol.Width = 100;
			
			this.TypeCol = new OGrid2.CDataColumn( "", "Type" );
			this.TypeCol.Width = 100;

            this.colLocation = new OGrid2.CDataColumn("", "VarLocation");
            colLocation.Width = 100;
			#endregion
			// Only name, type and location are shown.
			Grid.Columns = new OGrid2.CDataColumn[] {
				this.NameCol,
				this.TypeCol,
                colLocation
			};
			
			// Rows start sorted by the name column.
			Grid.SortColumn( NameCol, true );
			Grid.DoubleClick += new System.EventHandler(Grid_DoubleClick);
			Grid.CustomDrawCell += new OGrid2.CustomDrawHandler(Grid_CustomDrawCell);
			Grid.CustomColumnDisplayText += new OGrid2.CustomColumnDisplayTextEventHandler(Grid_CustomColumnDisplayText);
			Grid.FocusedRowChanged += new OGrid2.FocusedRowChangedEventHandler(Grid_SelectedIndexChanged);
		
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.BtnAdd = new lanvariaButton();
			this.Label1 = new lanvariaLabel();
			this.BtnRen = new lanvariaButton();
			this.BtnDel = new lanvariaButton();
			this.Grid = new lanvariaGridUI();
			this.SuspendLayout();
			// 
			// BtnAdd
			// 
            this.BtnAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.BtnAdd.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.BtnAdd.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.BtnAdd.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.BtnAdd.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.BtnAdd.BackColorPressedTop = System.Drawing.Color.Empty;
            this.BtnAdd.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.BtnAdd.ColorGroup = EColorGroup.@cgOffice;
			this.BtnAdd.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BtnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.BtnAdd.Image = null;
            this.BtnAdd.Location = new System.Drawing.Point(384, 32);
            this.BtnAdd.Name = "BtnAdd";
			this.BtnAdd.ShowFocusRect = true;
            this.BtnAdd.Size = new System.Drawing.Size(80, 24);
            this.BtnAdd.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.BtnAdd.TabIndex = 2;
			this.BtnAdd.Text = "#Добавить";
			this.BtnAdd.UseColorGroup = false;
            this.BtnAdd.Click += new System.EventHandler(this.BtnAdd_Click);
			// 
			// Label1
			// 
            this.Label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.Label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Label1.Location = new System.Drawing.Point(24, 16);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(352, 16);
			this.Label1.TabIndex = 1;
			this.Label1.Text = "#Список переменных:";
			// 
			// BtnRen
			// 
            this.BtnRen.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.BtnRen.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.BtnRen.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.BtnRen.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.BtnRen.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.BtnRen.BackColorPressedTop = System.Drawing.Color.Empty;
            this.BtnRen.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.BtnRen.ColorGroup = EColorGroup.@cgOffice;
			this.BtnRen.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BtnRen.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.BtnRen.Image = null;
            this.BtnRen.Location = new System.Drawing.Point(384, 64);
            this.BtnRen.Name = "BtnRen";
			this.BtnRen.ShowFocusRect = true;
            this.BtnRen.Size = new System.Drawing.Size(80, 24);
            this.BtnRen.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.BtnRen.TabIndex = 2;
			this.BtnRen.Text = "#Изменить";
			this.BtnRen.UseColorGroup = false;
            this.BtnRen.Click += new System.EventHandler(this.BtnRen_Click);
			// 
			// BtnDel
			// 
            this.BtnDel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.BtnDel.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.BtnDel.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.BtnDel.BackColorPressedBorder = System.Drawing.Color.Empty;
            this.BtnDel.BackColorPressedBottom = System.Drawing.Color.Empty;
            this.BtnDel.BackColorPressedTop = System.Drawing.Color.Empty;
            this.BtnDel.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.BtnDel.ColorGroup = EColorGroup.@cgOffice;
			this.BtnDel.DialogResult = System.Windows.Forms.DialogResult.None;
            this.BtnDel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.BtnDel.Image = null;
            this.BtnDel.Location = new System.Drawing.Point(384, 96);
            this.BtnDel.Name = "BtnDel";
			this.BtnDel.ShowFocusRect = true;
            this.BtnDel.Size = new System.Drawing.Size(80, 24);
            this.BtnDel.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.BtnDel.TabIndex = 2;
			this.BtnDel.Text = "#Удалить";
			this.BtnDel.UseColorGroup = false;
            this.BtnDel.Click += new System.EventHandler(this.BtnDel_Click);
			// 
			// Grid
			// 
			this.Grid.AllowColumnResize = true;
			this.Grid.AllowSort = true;
			this.Grid.AllowToolTip = false;
            this.Grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.Grid.BackColor = System.Drawing.Color.White;
            this.Grid.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.Grid.BorderWidth = 1;
			this.Grid.ColorGroup = EColorGroup.@cgOffice;
			this.Grid.Columns = new OGrid2.CDataColumn[0];
			this.Grid.DataSource = null;
            this.Grid.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
            this.Grid.DisabledForeColor = System.Drawing.Color.Gray;
			this.Grid.DrawLines = false;
			this.Grid.FocusedColumn = null;
            this.Grid.Font = new System.Drawing.Font("Tahoma", 11.33333F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.Grid.HeaderColor = System.Drawing.Color.FromArgb(((System.Byte)(15)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.Grid.HeaderHeight = 22;
            this.Grid.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(251)), ((System.Byte)(245)));
            this.Grid.HoverColor = System.Drawing.Color.FromArgb(((System.Byte)(40)), ((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
            this.Grid.LineColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.Grid.LoadColumnWidthFromRegistry = true;
            this.Grid.Location = new System.Drawing.Point(24, 32);
			this.Grid.MultiSelect = false;
			this.Grid.Name = "Grid";
            this.Grid.SelectColor = System.Drawing.Color.FromArgb(((System.Byte)(229)), ((System.Byte)(239)), ((System.Byte)(218)));
            this.Grid.Size = new System.Drawing.Size(352, 216);
            this.Grid.SplitterColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.Grid.SplitterDownColor = System.Drawing.Color.FromArgb(((System.Byte)(51)), ((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.Grid.TabIndex = 15;
			this.Grid.Text = "oGrid1";
			this.Grid.TopPixel = 0;
			this.Grid.TopRowIndex = 0;
			// 
			// CtrlVariable
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.BtnAdd);
			this.Controls.Add(this.Label1);
			this.Controls.Add(this.BtnRen);
			this.Controls.Add(this.BtnDel);
			this.Controls.Add(this.Grid);
			this.Name = "CtrlVariable";
            this.Size = new System.Drawing.Size(488, 264);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Each Lang.Get call takes a key and a fallback text, replacing the '#' placeholder texts
		/// set by the designer code.
		/// </summary>
		private void SetLanguage()
		{
			Label1.Text = Lang.Get(m_LangPref + "lblvarlist", "Список переменных:");
			BtnAdd.Text = Lang.Get("cli.buttons.add", "Добавить");
			BtnRen.Text = Lang.Get("cli.buttons.change", "Изменить");
			BtnDel.Text = Lang.Get("cli.buttons.delete", "Удалить");
			NameCol.Caption = Lang.Get(m_LangPref + "colvarname","Имя");
			TypeCol.Caption = Lang.Get(m_LangPref + "colvartype", "Тип данных");
			IdCol.Caption = Lang.Get(m_LangPref + "colvarid", "Идентификатор");
			colLocation.Caption = Lang.Get(m_LangPref + "lblvarplace", "Место");
		}
		/// <summary>
		/// Переименование переменной
		/// </summary>
		/// <param name="var"></param>
		/// <param name="lastname"></param>
		/// <param name="newname"></param>
		public delegate void VarRenameInvoker(lanvaria.Service.ScriptLogicSpace.CVariable var, string lastname, string newname);
		/// <summary>
		/// Raised only by the rename button, and only when the name really changed, with the old
		/// and new names.
		/// </summary>
		public event VarRenameInvoker OnVarRename;
		/// <summary>
		/// Разрешенные типы переменных
		/// </summary>
		/// <param name="vt"></param>
		public void ChangeTypesVisible(EVarType vt)
		{
			// The mask is stored even without a script, so it applies when CreateVarList runs
			// later.
			this.m_AllowVarType = vt;
			if (m_ScriptH != null && m_ScriptH.Variables != null)
			{
				UpdateVariableList();
			}
		}
		/// <summary>
		/// Создаёт список переменных на основе ссылки на сценарий
		/// </summary>
		/// <param name="scripth"></param>
		public void CreateVarList(ref CScriptHandle scripth)
		{
			this.m_ScriptH = scripth;
			UpdateVariableList();
		}
		/// <summary>
		/// Обновление списка
		/// </summary>
		private void UpdateVariableList()
		{
			// EndUpdate sits in finally so the grid leaves update mode even if building the list
			// throws.
			Grid.BeginUpdate();
			try
			{
				m_VisibleVariables.Clear();
				for (int i = 0; i < m_ScriptH.Variables.Count; i++)
				{
					CVariable var = (CVariable)m_ScriptH.Variables[i];
					// A variable is kept when its type shares a bit with the mask, or when the
					// mask is All; with a String and Number mask, a Number variable is shown and a
					// DateTime one is not.
					if ((var.VarType & this.m_AllowVarType) > 0 || (m_AllowVarType == EVarType.All))
					{
						m_VisibleVariables.Add(var);
					}
				}
				// Service variables are appended after the ordinary ones, with no further
				// filtering.
				if ((EVarType.ServiceVariables & m_AllowVarType) > 0)
				{
					for (int i = 0; i < m_ScriptH.ServiceVariables.Count; i++)
					{
						CVariable var = (CVariable)m_ScriptH.ServiceVariables[i];
						m_VisibleVariables.Add(var);
					}
				}
				Grid.DataSource = m_VisibleVariables;
				// Focus is cleared after every rebuild, so callers that want a row selected must
				// focus it afterwards.
				Grid.FocusedRowHandle = -1;
			}
			finally
			{
				Grid.EndUpdate();
			}
		}
		/// <summary>
		/// Выбрать переменную в списке
		/// </summary>
		/// <param name="var"></param>
		private void SetSelected(ref lanvaria.Service.ScriptLogicSpace.CVariable var)
		{
			int nr = 0;
			if (var != null)
				nr = Grid.LocateByValue(0, this.IdCol, var.Id);
			else
				nr = Grid.LocateByValue(0, this.IdCol, Guid.NewGuid());
			if (nr >= 0)
				Grid.SetFocusedRowHandleAndScroll(nr);
		}
		/// <summary>
		/// Добавить переменную
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnAdd_Click(object sender, System.EventArgs e)
		{
			// Adding starts from an empty name and local location.
			varnameForm.VarText = "";
			varnameForm.VarLocation = EVarLoc.Local;
			EVarType vt = EVarType.String;
			if (Grid.FocusedRowHandle >= 0)
			{
				// Adding also makes the focused variable current; its type becomes the default
				// unless it is a service variable.
				m_Var = Grid.GetRow(Grid.FocusedRowHandle) as CVariable;
				if (m_Var.VarType != EVarType.ServiceVariables)
				{
					vt = m_Var.VarType;
				}
			}
			else
			{
				// With no focus, the first allowed type in the order String, Number, DateTime,
				// DBField is used; for a Number and DBField mask that is Number, and String stays
				// if none match.
				if ((EVarType.String & m_AllowVarType) > 0)
				{
					vt = EVarType.String;
				} 
				else if ((EVarType.Number & m_AllowVarType) > 0)
				{
					vt = EVarType.Number;
				} 
				else if ((EVarType.DateTime & m_AllowVarType) > 0)
				{
					vt = EVarType.DateTime;
				} 
				else if ((EVarType.DBField & m_AllowVarType) > 0)
				{
					vt = EVarType.DBField;
				}
			}
			varnameForm.VarType = vt;
			varnameForm.AllowChangeType = true;
			varnameForm.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "createvarheader",
				"Создание переменной");
			varnameForm.PrepareShowing();
			DialogResult res = varnameForm.ShowDialog(this);
			if (res == DialogResult.OK)
			{
				string text = varnameForm.VarText;
				if (text != string.Empty)
				{
					//проверить имя
					int i;
					// Names are compared exactly against ordinary variables only; the first match
					// shows a warning and nothing is added.
					for(i = 0; i < m_ScriptH.Variables.Count; i++)
					{
						CVariable check = m_ScriptH.Variables[i] as CVariable;
						if( check.Name == text )
						{
							string msg = "Переменная с именем «{0}» уже существует в сценарии";
							msg = Lang.Get(this.m_LangPref + "txtvarnameexists", msg);
							msg = String.Format(msg, text);
							galriTra.ClientStatic.Notify.ShowWarning(msg);
							return;
						}
					}
					lanvaria.Service.ScriptLogicSpace.CVariable var = null;
					var = new CVariable(text, varnameForm.VarType);
					var.VarLocation = varnameForm.VarLocation;
					// The new variable goes into the script first, then the list is rebuilt; if
					// the filter hides it, no row is found and nothing is focused.
					m_ScriptH.Variables.Add(var);
					UpdateVariableList();
					int nr = Grid.LocateByValue(0, this.IdCol, var.Id);
					if (nr >= 0)
						Grid.SetFocusedRowHandleAndScroll(nr);
				}
				else
				{
					string msg = "Невозможно создать переменную с пустым именем";
					msg = Lang.Get(this.m_LangPref + "txtvarnameempty", msg);
					galriTra.ClientStatic.Notify.ShowWarning(msg);
				}
			}
		}
		/// <summary>
		/// Переименовать переменную
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnRen_Click(object sender, System.EventArgs e)
		{
			if (Grid.FocusedRowHandle >= 0)
			{
				CVariable var = Grid.GetRow(Grid.FocusedRowHandle) as CVariable;
				if (var != null)
				{
					varnameForm.VarText = var.Name;
					varnameForm.VarType = var.VarType;
					varnameForm.VarLocation = var.VarLocation;
					// The type cannot be changed on rename; only name and location come back from
					// the dialog.
					varnameForm.AllowChangeType = false;
					varnameForm.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "changevarheader",
						"Свойства переменной");
					varnameForm.PrepareShowing();
					// The old name is kept to decide afterwards whether to raise OnVarRename.
					string text = var.Name;
					DialogResult res = varnameForm.ShowDialog(this);
					if (res == DialogResult.OK)
					{
						var.Name = varnameForm.VarText;
						var.VarLocation = varnameForm.VarLocation;
						int row = Grid.FocusedRowHandle;
						// Reassigning the same source rebinds the grid so the new name shows; the
						// row is then found again by Id, or the old index is refocused.
						Grid.DataSource = Grid.DataSource;
						int nr = Grid.LocateByValue(0, this.IdCol, var.Id);
						if (nr >= 0)
						{
							Grid.SetFocusedRowHandleAndScroll(nr);
						} 
						else if (row != -1)
						{
							Grid.FocusedRowHandle = row;
						}
						//Изменить переменную в скриптлайнах
						if (!text.Equals(var.Name))
						{
							if (OnVarRename != null)
								OnVarRename(var, text, var.Name);
						}
					}
				}
			}
		}
		/// <summary>
		/// Удалить переменную
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnDel_Click(object sender, System.EventArgs e)
		{
			int row = Grid.FocusedRowHandle;
			if (row >= 0)
			{
				CVariable var = Grid.GetRow(row) as CVariable;
				if (var != null)
				{
					// The variable leaves the script's collection before the list is rebuilt from
					// it.
					m_ScriptH.Variables.Remove(var);
					int oldrow = Grid.FocusedRowHandle;
					UpdateVariableList();
					if (oldrow >= 0)
					{
						// Focus moves to the same index, clamped to the last row: deleting row 4
						// of 5 leaves 4 rows and focuses row 3; an empty list gives -1.
						Grid.FocusedRowHandle = System.Math.Min(Grid.RowCount - 1, oldrow);
					}
				}
			}
		}
		/// <summary>
		/// Выбрать переменную двойным щелчком
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Grid_DoubleClick(object sender, System.EventArgs e)
		{
			// The mouse position is hit-tested so double clicks outside a row are ignored.
			Point pt = Grid.PointToClient(System.Windows.Forms.Control.MousePosition);
			OGrid2.GridHitInfo info = Grid.CalcHitInfo(pt);
			if (info.InRow && Grid.FocusedRowHandle >= 0)
			{
				m_Var = Grid.GetRow(Grid.FocusedRowHandle) as CVariable;
				// Only an ArgumentForm parent is told about the chosen variable.
				if ((m_Var != null) && this.ParentForm is ArgumentForm)
				{
					((ArgumentForm)this.ParentForm).DblClickedArgument();
				}
			}
		}
		/// <summary>
		/// Отрисовка ячейки
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Grid_CustomDrawCell(object sender, OGrid2.CustomDrawEventArgs e)
		{
			try
			{
				// The row color is set for every column, while the location text is set only in
				// its own column.
				if (e.Column == null) return;
				CVariable var = Grid.GetRow(e.RowHandle) as CVariable;
				if (var != null)
				{
					// Type decides first: service variables are gray and table fields green; other
					// types are colored by location, with local ones keeping the default color.
					switch (var.VarType)
					{
						case EVarType.ServiceVariables:
							e.Appearance.ForeColor = Color.FromArgb(140, 140, 140);
							break;
						case EVarType.DBField:
							e.Appearance.ForeColor = Color.Green;
							break;
						default:
							switch (var.VarLocation)
							{
								case EVarLoc.Session:
									e.Appearance.ForeColor = Color.Blue;
									break;
								case EVarLoc.Global:
									e.Appearance.ForeColor = Color.BlueViolet;
									break;
								case EVarLoc.Local:
									break;
							}
							break;
					}
					if (e.Column == this.colLocation)
					{
						string localText = Lang.Get(m_LangPref + "varplacetypes.local", "Локальная");
						string sessionText = Lang.Get(m_LangPref + "varplacetypes.session", "Сессионная");
						string globalText = Lang.Get(m_LangPref + "varplacetypes.global", "Глобальная");
						string ret = "";
						switch (var.VarLocation)
						{
							case EVarLoc.Local:
								ret = localText;
								break;
							case EVarLoc.Session:
								ret = sessionText;
								break;
							case EVarLoc.Global:
								ret = globalText;
								break;
						}
						e.DisplayText = ret;
					}
				}
			}
			catch (Exception error)
			{
				// Errors are logged and swallowed so one bad row does not stop the grid from
				// drawing.
				galriTra.ClientStatic.Log(error);
			}
		}
		/// <summary>
		/// Это отрисовка текста в ячейке как строки
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Grid_CustomColumnDisplayText(object sender, OGrid2.CustomColumnDisplayTextEventArgs e)
		{
			// Only the type column gets localized text; a type not listed keeps its default text.
			if (e.Column == this.TypeCol)
			{
				CVariable var = Grid.GetRow(e.RowHandle) as CVariable;
				switch (var.VarType)
				{
					case EVarType.String:
						e.DisplayText = Lang.Get(m_LangPref + "valuetypessub.string", "строка");
						break;
					case EVarType.DateTime:
						e.DisplayText = Lang.Get(m_LangPref + "valuetypessub.datetime", "дата/время");
						break;
					case EVarType.Number:
						e.DisplayText = Lang.Get(m_LangPref + "valuetypessub.number", "число");
						break;
					case EVarType.DBField:
						e.DisplayText = Lang.Get(m_LangPref + "valuetypessub.field", "поле таблицы");
						break;
					case EVarType.ServiceVariables:
						e.DisplayText = Lang.Get(m_LangPref + "valuetypessub.service", "служебная");
						break;
				}
			}
		}
		/// <summary>
		/// Срабатывает при изменении выбранной переменной в списке
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Grid_SelectedIndexChanged(object sender, OGrid2.FocusedRowChangedEventArgs e)
		{
			// With no focused row the previous m_Var stays, so the buttons follow the last chosen
			// variable.
			if (Grid.FocusedRowHandle >= 0)
			{
				m_Var = Grid.GetRow(Grid.FocusedRowHandle) as CVariable;
			}
			// Renaming and deleting are disabled for service variables and allowed when nothing
			// has been chosen.
			BtnRen.Enabled = m_Var == null || m_Var.VarType != EVarType.ServiceVariables;
			BtnDel.Enabled = (m_Var == null || m_Var.VarType != EVarType.ServiceVariables);
		}
	}
}

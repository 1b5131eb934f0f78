/*
 * Lets the user pick a function type from a sorted drop-down. The list is filtered to the parent
 * ArgumentForm's script type when there is such a form, and otherwise shows every function type.
 * Setting Func rebuilds the list and then selects the matching entry. Later choices made in the
 * list update the stored type through the selection handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;

using lanvaria.Service.ScriptLogicSpace;
using galriTra.Controls;
using galriTra;

namespace galriTra.Controls
{
	/// <summary>
	/// Description of CtrlFunction.
	/// </summary>
	public class CtrlFunction : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components;

		private EFunctionType		   m_Func;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel pnlFuncProp;
		private lanvariaLabel Label1;
		private lanvariaComboBox2 cbxFunc;

		#region Конструктор

		protected	EColorGroup		m_ColorGroup;

		/// <summary>
		/// The colour group passed in replaces the designer's fixed main colour of the combo box.
		/// </summary>
		public CtrlFunction(EColorGroup cg)
		{
			InitializeComponent();
			SetLanguage();
			m_ColorGroup = cg;
			cbxFunc.MainColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.cbxFunc = new galriTra.Controls.lanvariaComboBox2();
			this.Label1 = new lanvariaLabel();
			this.pnlFuncProp = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbxFunc.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.cbxFunc);
			this.panel1.Controls.Add(this.Label1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(514, 80);
			this.panel1.TabIndex = 0;
			// 
			// cbxFunc
			// 
			this.cbxFunc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbxFunc.EditValue = "";
			this.cbxFunc.HighLightColor = System.Drawing.Color.Empty;
			this.cbxFunc.Location = new System.Drawing.Point(24, 32);
			this.cbxFunc.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxFunc.Name = "cbxFunc";
			this.cbxFunc.Properties.AllowFocused = false;
			this.cbxFunc.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxFunc.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxFunc.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxFunc.Properties.Appearance.Options.UseFont = true;
			this.cbxFunc.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.cbxFunc.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxFunc.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxFunc.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxFunc.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxFunc.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxFunc.Properties.AutoHeight = false;
			this.cbxFunc.Properties.DropDownItemHeight = 16;
			this.cbxFunc.Properties.DropDownRows = 20;
			this.cbxFunc.Properties.ShowPopupShadow = false;
			this.cbxFunc.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			this.cbxFunc.Size = new System.Drawing.Size(464, 19);
			this.cbxFunc.TabIndex = 1;
			this.cbxFunc.UseLeftDots = false;
			this.cbxFunc.SelectedIndexChanged += new System.EventHandler(this.cbxFunc_SelectedIndexChanged);
			// 
			// Label1
			// 
			this.Label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.Label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Label1.Location = new System.Drawing.Point(24, 16);
			this.Label1.Name = "Label1";
			this.Label1.Size = new System.Drawing.Size(464, 16);
			this.Label1.TabIndex = 0;
			this.Label1.Text = "#Выберите функцию из списка:";
			// 
			// pnlFuncProp
			// 
			this.pnlFuncProp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlFuncProp.Location = new System.Drawing.Point(0, 80);
			this.pnlFuncProp.Name = "pnlFuncProp";
			this.pnlFuncProp.Size = new System.Drawing.Size(514, 208);
			this.pnlFuncProp.TabIndex = 1;
			// 
			// CtrlFunction
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlFuncProp);
			this.Controls.Add(this.panel1);
			this.Name = "CtrlFunction";
			this.Size = new System.Drawing.Size(514, 288);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.cbxFunc.Properties)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		string m_LangPref = "cli.modules.admin.scripts.forms.argument.";
		

		void SetLanguage()
		{
			string pref = m_LangPref;
			Label1.Text = Lang.Get( 
				pref + "lblfunctionlist", "Выберите функцию из списка:" );
		}

		#region Методы

		/// <summary>
		/// Выбранная функция.
		/// </summary>
		public EFunctionType Func
		{
			get
			{
				return m_Func;
			}
			// The list is refilled on every assignment, so the filter reflects the parent form at
			// that moment.
			set
			{
				FillFuncList();
				SetFunc( value );
			}
		}

		private void SetFunc( EFunctionType func )
		{
			// The value is stored before the search, so it is kept even when no list entry
			// matches.
			m_Func = func;

			for( int idx = 0; idx < cbxFunc.Properties.Items.Count; idx++ )
			{
				CFunction cf = cbxFunc.Properties.Items[idx] as CFunction;
				if( cf != null && cf.Type == func )
				{
					cbxFunc.SelectedItem = cf;
					return;
				}
			}

			// Если ничего не выбрано
			cbxFunc.SelectedItem = null;
		}

		/// <summary>
		/// Before the control is placed on a form, ParentForm is null, so the unfiltered branch
		/// runs.
		/// </summary>
		private void FillFuncList()
		{
			cbxFunc.Properties.Items.BeginUpdate();
			try
			{
				cbxFunc.Properties.Items.Clear();

				// Если в родительской форме ArgumentForm - то добавляем только в своем скрипте
				if( this.ParentForm is ArgumentForm )
				{
					// Each enum value is kept only if CFunction reports that it belongs to this
					// script type.
					EScriptType scri = (this.ParentForm as ArgumentForm).ScriptType;

					foreach( EFunctionType type in Enum.GetValues( typeof( EFunctionType ) ) )
					{
						if( CFunction.ContainsInScriptType( type, scri ) )
							cbxFunc.Properties.Items.Add( new CFunction( type ) );
					}
					cbxFunc.Properties.Sorted = true;
					cbxFunc.SelectedIndex = -1;
				}
				else // Если в родительской форме не определено, какой скрипт обрабатывается - тупо выводим все функции
				{
					foreach( EFunctionType type in Enum.GetValues( typeof( EFunctionType ) ) )
						cbxFunc.Properties.Items.Add( new CFunction( type ) );
					cbxFunc.Properties.Sorted = true;
					cbxFunc.SelectedIndex = -1;
				}
			}
			finally
			{
				// EndUpdate runs in finally, so the list is redrawn even if building an item
				// throws.
				cbxFunc.Properties.Items.EndUpdate();
			}
		}

		#endregion

		// По выбранной из списка функции запоминает её тип
		private void cbxFunc_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				// When nothing is selected, the stored type falls back to Calculation.
				CFunction f = cbxFunc.SelectedItem as CFunction;
				if( f != null )
					m_Func = f.Type;
				else
					m_Func = EFunctionType.Calculation;
			}
			catch 
			{
			}
		}
	}
}

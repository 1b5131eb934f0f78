/*
 * Edits a constant CArgument. The user picks a value type (number, string or date/time) in a combo
 * box and types the value into either a single-line editor or a multiline editor; the up/down
 * button switches between the two. SetValue loads an argument into the controls while SettingValue
 * is true, so the change handlers do not write back into it. An edit in either text editor is
 * copied into the other and then stored in the held argument; m_SkipChange stops that copying from
 * bouncing back. ForceSelectedType converts the argument by matching the selected combo item
 * against the localized labels s0–s2, so SetLanguage must run before FillVarTypeList.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using lanvaria.Service.ScriptLogicSpace;

namespace galriTra.Controls
{
	/// <summary> Editor of a constant argument value. </summary>
	public class CtrlConstant : System.Windows.Forms.UserControl
	{
		private CArgument m_Arg = null;
		/// <summary>
		/// True while code, not the user, changes the controls; the handlers skip their work while
		/// it is set.
		/// </summary>
		private bool SettingValue = false;
		private lanvariaComboBox2 cbxValueType;
		private lanvariaLabel Label1;
		private lanvariaLabel Label2;
		private lanvariaTextEdit2 txeValue;
		protected EColorGroup m_ColorGroup = EColorGroup.cgOffice;
		private lanvaria.UI.OMultilineEditor txeMemoValue;
		private lanvariaUpDownButton btnUpDown;
		/// <summary> Required designer variable. </summary>
		private System.ComponentModel.Container components = null;

		private bool m_bIsExtendedEditor = false;

		public bool IsExtendedEditor
		{
			get
			{
				return m_bIsExtendedEditor;
			}
			// Only swaps which editor is visible; the button arrow is set separately by callers
			// such as btnUpDown_Click.
			set
			{
				m_bIsExtendedEditor = value;
				if (m_bIsExtendedEditor)
				{
					txeValue.Visible = false;
					txeMemoValue.Visible = true;
				}
				else
				{
					txeValue.Visible = true;
					txeMemoValue.Visible = false;
				}
			}
		}


        private string m_LangPref = "cli.modules.admin.scripts.forms.argument.";

		public CtrlConstant(EColorGroup cg)
		{
			InitializeComponent();

			// Must precede FillVarTypeList, because the combo items are the labels s0–s2 and they
			// are still empty strings until this call fills them.
			SetLanguage();

			m_ColorGroup = cg;

			// The color group's integer value is used as the index into the main color table.
			cbxValueType.MainColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];
			txeValue.Properties.Appearance.BorderColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];
			txeMemoValue.BorderColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];
			btnUpDown.ButtonColor = galriTra.ClientColors.c_MainColor[(int)m_ColorGroup];

			FillVarTypeList();
		} //end constructor CtrlConstant

		/// <summary> Clean up any resources being used. </summary>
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cbxValueType = new lanvariaComboBox2();
			this.Label1 = new lanvariaLabel();
			this.txeValue = new lanvariaTextEdit2();
			this.Label2 = new lanvariaLabel();
			this.txeMemoValue = new lanvaria.UI.OMultilineEditor();
			this.btnUpDown = new lanvariaUpDownButton();
			((System.ComponentModel.ISupportInitialize)(this.cbxValueType.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// cbxValueType
			// 
			this.cbxValueType.EditValue = "";
			this.cbxValueType.HighLightColor = System.Drawing.Color.Empty;
			this.cbxValueType.Location = new System.Drawing.Point(128, 22);
			this.cbxValueType.MainColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxValueType.Name = "cbxValueType";
			this.cbxValueType.Properties.AllowFocused = false;
			this.cbxValueType.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxValueType.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxValueType.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxValueType.Properties.Appearance.Options.UseFont = true;
			this.cbxValueType.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
			this.cbxValueType.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxValueType.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxValueType.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxValueType.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
			this.cbxValueType.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxValueType.Properties.AutoHeight = false;
			this.cbxValueType.Properties.ShowPopupShadow = false;
			this.cbxValueType.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			this.cbxValueType.Size = new System.Drawing.Size(136, 19);
			this.cbxValueType.TabIndex = 0;
			this.cbxValueType.UseLeftDots = false;
			this.cbxValueType.SelectedIndexChanged += new System.EventHandler(this.cbxValueType_SelectedIndexChanged);
			// 
			// Label1
			// 
			this.Label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.Label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Label1.Location = new System.Drawing.Point(24, 56);
			this.Label1.Name = "Label1";
			this.Label1.Size = new System.Drawing.Size(464, 16);
			this.Label1.TabIndex = 1;
			this.Label1.Text = "#Значение константы:";
			// 
			// txeValue
			// 
			this.txeValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txeValue.AutoSize = false;
			this.txeValue.BorderColor = System.Drawing.Color.Gray;
			this.txeValue.ColorGroup = EColorGroup.cgOffice;
			this.txeValue.EditValue = "";
			this.txeValue.Location = new System.Drawing.Point(24, 72);
			this.txeValue.MainColor = System.Drawing.Color.Empty;
			this.txeValue.Name = "txeValue";
			this.txeValue.SelectionLength = 0;
			this.txeValue.SelectionStart = 0;
			this.txeValue.Size = new System.Drawing.Size(464, 19);
			this.txeValue.TabIndex = 2;
			this.txeValue.UseColorGroup = false;
			this.txeValue.EditValueChanged += new System.EventHandler(this.txeValue_EditValueChanged);
			// 
			// Label2
			// 
			this.Label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.Label2.Location = new System.Drawing.Point(24, 24);
			this.Label2.Name = "Label2";
			this.Label2.Size = new System.Drawing.Size(100, 16);
			this.Label2.TabIndex = 1;
			this.Label2.Text = "#Тип значения:";
			// 
			// txeMemoValue
			// 
			this.txeMemoValue.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txeMemoValue.MultilineText = "";
			this.txeMemoValue.Location = new System.Drawing.Point(24, 72);
			this.txeMemoValue.Name = "txeMemoValue";
			this.txeMemoValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.txeMemoValue.Size = new System.Drawing.Size(464, 168);
			this.txeMemoValue.TabIndex = 3;
			this.txeMemoValue.Visible = false;
			this.txeMemoValue.EditValueChanged += new System.EventHandler(this.txeMemoValue_EditValueChanged);
			// 
			// btnUpDown
			// 
			this.btnUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnUpDown.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(184)))), ((int)(((byte)(90)))), ((int)(((byte)(91)))));
			this.btnUpDown.ButtonType = EUpDownButtonType.Down;
			this.btnUpDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnUpDown.Location = new System.Drawing.Point(493, 76);
			this.btnUpDown.Name = "btnUpDown";
			this.btnUpDown.Size = new System.Drawing.Size(12, 12);
			this.btnUpDown.TabIndex = 4;
			this.btnUpDown.TabStop = false;
			this.btnUpDown.Visible = false;
			this.btnUpDown.Click += new System.EventHandler(this.btnUpDown_Click);
			// 
			// CtrlConstant
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btnUpDown);
			this.Controls.Add(this.txeValue);
			this.Controls.Add(this.Label1);
			this.Controls.Add(this.cbxValueType);
			this.Controls.Add(this.Label2);
			this.Controls.Add(this.txeMemoValue);
			this.Name = "CtrlConstant";
			this.Size = new System.Drawing.Size(520, 256);
			((System.ComponentModel.ISupportInitialize)(this.cbxValueType.Properties)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		#region SetLanguage

		private void SetLanguage()
		{
			Label1.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblconstantvalue", "Значение константы:");
			Label2.Text = lanvaria.Objects.Lang.Get(m_LangPref + "lblconstanttype", "Тип значения:");
            s0 = lanvaria.Objects.Lang.Get(m_LangPref + "valuetypes.number", "Число");

            s1 = lanvaria.Objects.Lang.Get(m_LangPref + "valuetypes.string", "Строка");

            s2 = lanvaria.Objects.Lang.Get(m_LangPref + "valuetypes.datetime", "Дата и время");
		} //end sub SetLanguage

		#endregion


        /// <summary>
        /// Localized type labels; they serve as combo items and also as the values that SetValue
        /// selects and ForceSelectedType compares against.
        /// </summary>
        private string s0 = "";
        private string s1 = "";
        private string s2 = "";      


		public CArgument Value
		{
			get
			{
				return GetValue();
			}
			set
			{
				SetValue(value);
			}
		}
		
		/// <summary>
		/// Creates an empty constant if none is held, takes the text from txeValue (which mirrors
		/// the multiline editor), then converts it by the selected type; with no selection it stays
		/// a string.
		/// </summary>
		private CArgument GetValue()
		{
			if (m_Arg == null)
			{
				m_Arg = new CArgument();
				m_Arg.MakeConstFromText("");
			}

			m_Arg.Value = txeValue.Text;
			m_Arg.VarType = EVarType.vtString; //чтобы строка оставалась строкой
			
			ForceSelectedType();
			
			return m_Arg;
		} //end property get Value

		private void SetValue(CArgument arg)
		{
			SettingValue = true;
			try
			{
				// The passed object itself is kept, so later edits and GetValue work on the
				// caller's argument.
				m_Arg = arg;

				if (arg != null)
				{
					switch (arg.VarType)
					{
						// Double and integer both show as the single number label.
						case EVarType.vtDouble:
						case EVarType.vtInteger:
							cbxValueType.SelectedItem = s0;
							txeValue.EditValue = arg.Value.ToString();
                            btnUpDown.Visible = false;
                            txeMemoValue.Visible = false;
                            txeValue.Visible = true;
							break;
						// Regular expressions are shown under the string label, always in the
						// single-line editor.
						case EVarType.vtRegExp:
							cbxValueType.SelectedItem = s1;
							txeValue.Visible = true;
                            btnUpDown.Visible = true;
							txeValue.EditValue = arg.Value.ToString();
                            txeMemoValue.Visible = false;
                            btnUpDown.ButtonType = EUpDownButtonType.Down;
							break;
						case EVarType.vtString:
							cbxValueType.SelectedItem = s1;

							string txt = arg.Value.ToString();
						    

                            // A 120-character string, or "a\nb", opens the multiline editor with
                            // the arrow Up; "abc" stays single-line with the arrow Down.
                            if (txt.Length >= 100 || txt.IndexOf("\n") >= 0)
                            {
                                txeValue.Visible = false;
                                txeMemoValue.Visible = true;
                                btnUpDown.Visible = true;
                                txeMemoValue.MultilineText = txt;
                                btnUpDown.ButtonType = EUpDownButtonType.Up;
                            }
                            else
                            {
                                txeValue.Visible = true;
                                txeMemoValue.Visible = false;
                                btnUpDown.Visible = true;
                                txeValue.EditValue = txt;
                                btnUpDown.ButtonType = EUpDownButtonType.Down;
                            }
							break;
						case EVarType.vtDateTime:
							cbxValueType.SelectedItem = s2;
							txeValue.EditValue = arg.Value.ToString();
                            btnUpDown.Visible = false;
                            txeMemoValue.Visible = false;
                            txeValue.Visible = true;
							break;
						// Other types leave every control as it was.
						default:
							break;
					} //end switch
				} //end if
				else //данный аргумент не задан
				{
					// A null argument only clears the text; the type selection is left unchanged.
					txeValue.EditValue = "";
				} //end else
				
			} //end try
			catch (Exception ex)
			{
				// Errors are logged and swallowed; execution still reaches the reset of
				// SettingValue below.
				galriTra.ClientStatic.Log("IVRValueFrame SetValue", ex);
			} //end catch

			SettingValue = false;
		} //end sub SetValue

		public void FillVarTypeList(EVarType allowvt)
		{
			// Set before clearing and reselecting, so the SelectedIndexChanged events raised here
			// do not run the handler's conversion.
			SettingValue = true;

			cbxValueType.Properties.Items.Clear();
			cbxValueType.SelectedIndex = -1;
			
			try
			{
                btnUpDown.Visible = false;
                txeMemoValue.Visible = false;
				
				// allowvt is a bit set, so vtString | vtDateTime yields [string, date/time]; a
				// vtDouble bit alone adds no number item.
				if ((allowvt & EVarType.vtInteger) > 0)
				{
					cbxValueType.Properties.Items.Add(s0);
				}
				
				if ((allowvt & EVarType.vtString) > 0)
				{
					cbxValueType.Properties.Items.Add(s1);
                    // The editor toggle is offered only when strings are allowed.
                    btnUpDown.Visible = true;
				}
					
				if ((allowvt & EVarType.vtDateTime) > 0)
				{
					cbxValueType.Properties.Items.Add(s2);
				}

				if (cbxValueType.Properties.Items.Count > 0)
				{
					// Selects the first allowed type; m_Arg is not converted because SettingValue
					// is still true.
					cbxValueType.SelectedIndex = 0;
				}
							
			} //end try
			catch(Exception ex)
			{
				galriTra.ClientStatic.Log("IVRValueFrame FillVarTypeList", ex);
			} //end catch
						
			SettingValue = false;
		} //end sub FillVarTypeList()

        public void FillVarTypeList()
        {
            FillVarTypeList(EVarType.vtInteger | EVarType.vtDateTime | EVarType.vtString);
        }

		#region Events

		/// <summary>
		/// On a user type change, the current text is converted to the new type and redisplayed
		/// through SetValue, which picks the matching editor.
		/// </summary>
		private void cbxValueType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!SettingValue)
			{
				if (m_Arg == null)
				{
					m_Arg = new CArgument();
					m_Arg.MakeConstFromText("");
				}
				
				m_Arg.Value = txeValue.Text;
				ForceSelectedType();
				
				SetValue(m_Arg);
			}
		}
		
		/// <summary>
		/// Shared by both editors' change handlers; resets the type to string before converting, so
		/// the conversion always starts from the raw text.
		/// </summary>
		private void SetArgumentOnChanged()
		{
			if (!SettingValue)
			{
				if (m_Arg == null)
				{
					m_Arg = new CArgument();
					m_Arg.MakeConstFromText("");
				}
				
				m_Arg.Value = txeValue.Text;
				
				m_Arg.VarType = EVarType.vtString; //чтобы строка оставалась строкой
				
				ForceSelectedType();
			}
		}

		private void txeValue_EditValueChanged(object sender, System.EventArgs e)
		{
			// Writing into the other editor raises its EditValueChanged event; this flag makes
			// that nested call return at once.
			if (m_SkipChange)
				return;
	    	m_SkipChange = true;
			txeMemoValue.MultilineText = txeValue.Text;
			SetArgumentOnChanged();
			m_SkipChange = false;
		}

        private bool m_SkipChange = false;

		private void txeMemoValue_EditValueChanged(object sender, System.EventArgs e)
		{
			if (m_SkipChange)
				return;
	    	m_SkipChange = true;
			txeValue.Text = txeMemoValue.MultilineText;
			SetArgumentOnChanged();
			m_SkipChange = false;
		}
		#endregion

		public void ChangeTypesVisible(EVarType vt)
		{
			FillVarTypeList(vt);
		}

		/// <summary>
		/// When no label matches, for example with no selection, the value is left unconverted.
		/// </summary>
		private void ForceSelectedType()
		{
			if ((string)cbxValueType.SelectedItem == s0)
			{
				m_Arg.ForceValueDouble();
			}
			else if ((string)cbxValueType.SelectedItem == s1)
			{
				m_Arg.ForceValueString();
			}
			else if ((string)cbxValueType.SelectedItem == s2)
			{
				m_Arg.ForceValueDateTime();
			}			
		}

        /// <summary>
        /// The arrow shows the current mode: Down means single-line, so a click expands to the
        /// multiline editor and flips the arrow. Layout is resumed in finally even if the switch
        /// throws.
        /// </summary>
        private void btnUpDown_Click(object sender, System.EventArgs e)
        {
            this.SuspendLayout();
            try
            {
                if (btnUpDown.ButtonType == EUpDownButtonType.Down)
                {
                    IsExtendedEditor = true;
                    btnUpDown.ButtonType = EUpDownButtonType.Up;
                }
                else
                {
                    IsExtendedEditor = false;
                    btnUpDown.ButtonType = EUpDownButtonType.Down;
                }
            }
            finally
            {
                this.ResumeLayout();
            }
        }
	} //end class CtrlConstant
}

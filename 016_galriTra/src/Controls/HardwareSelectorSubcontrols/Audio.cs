/*
 * Lets the user pick the audio unit, codec, speaker, microphone and DirectSound use, loading
 * current choices from the client registry and writing back only what changed. LoadAudioData
 * builds each item list and reads the stored value, then hands both to a Refresh method that fills
 * a combo box and selects the matching item. SaveAudioData turns the selections back into stored
 * tokens. Speaker and microphone items carry CIntString ids: 0 stands for "default", 1 for
 * "device", 2 for a concrete device name. Selecting a unit updates an externally supplied picture
 * box and raises OnDeviceSelected with a headset flag derived from the chosen image.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Controls.HardwareSelectorSubcontrols
{
	public class Audio : System.Windows.Forms.UserControl, IHWSelectorControl
	{
		/// <summary>
		/// Prefix joined to short keys for the Lang lookups of this control's texts.
		/// </summary>
		private string m_LangPref = "cli.controls.hwselector.";
		private string m_HeadsetName = "";
		/// <summary>
		/// Set by UpdatePicture when the selected unit maps to the headset image, and passed to
		/// OnDeviceSelected subscribers.
		/// </summary>
		private bool m_IsHeadset = false;
		
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private lanvariaCheckBox chkDirectSound;
		private lanvariaLabel lblRecord;
		private lanvariaLabel lblPlay;
		private lanvariaLabel lblCodec;
		private lanvariaComboBox2 cbxRecord;
		private lanvariaComboBox2 cbxPlay;
		private lanvariaLabel lblType;
		private lanvariaComboBox2 cbxUnit;
		private lanvariaComboBox2 cbxCodec;
		private EColorGroup m_ColorGroup = EColorGroup.cgAdmin;
		
		private string m_DefaultHeadsetName = "";
		private string m_DefaultAudioOutName = "";
		private string m_DefaultAudioInName = "";
		private string m_DeviceAudioOutName = "";
		private string m_DeviceAudioInName = "";
		
		private Lanvaria.Common.Utils.MethodInvokerBool hk;
		/// <summary>
		/// Values as last read from or written to the registry; SaveAudioData writes a setting only
		/// when the new value differs from its cached one.
		/// </summary>
		private string	m_CurrentDevice = "";
		private int		m_CurrentCodec = 0;
		private bool	m_CurrentDX = false;
		private string	m_CurrentWaveOut = "";
		private string	m_CurrentWaveIn = "";

		private System.Windows.Forms.PictureBox m_pBox;

		private Hashtable m_ImageNames;

		public Audio()
		{
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
			
			// Runs after InitializeComponent because it overwrites the placeholder texts of the
			// controls created there.
			SetLanguage();
			SetColors();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
			this.chkDirectSound = new lanvariaCheckBox();
			this.lblRecord = new lanvariaLabel();
			this.lblPlay = new lanvariaLabel();
			this.lblCodec = new lanvariaLabel();
			this.cbxRecord = new lanvariaComboBox2();
			this.cbxPlay = new lanvariaComboBox2();
			this.cbxCodec = new lanvariaComboBox2();
			this.lblType = new lanvariaLabel();
			this.cbxUnit = new lanvariaComboBox2();
			((System.ComponentModel.ISupportInitialize)(this.cbxRecord.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxPlay.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxCodec.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxUnit.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// chkDirectSound
			// 
			this.chkDirectSound.ArrowsColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.chkDirectSound.BlockCheckBoxes = false;
			this.chkDirectSound.CheckByRow = false;
			this.chkDirectSound.DisabledBackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.chkDirectSound.DisabledColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(249)), ((System.Byte)(250)));
			this.chkDirectSound.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.chkDirectSound.Gray = false;
			this.chkDirectSound.GrayColor = System.Drawing.Color.FromArgb(((System.Byte)(234)), ((System.Byte)(238)), ((System.Byte)(242)));
			this.chkDirectSound.GrayText = "";
			this.chkDirectSound.LeftMargin = 0;
			this.chkDirectSound.Location = new System.Drawing.Point(112, 166);
			this.chkDirectSound.MarkColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.chkDirectSound.Name = "chkDirectSound";
			this.chkDirectSound.NotCheckedColor = System.Drawing.Color.FromArgb(((System.Byte)(200)), ((System.Byte)(200)), ((System.Byte)(200)));
			this.chkDirectSound.RectColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.chkDirectSound.RectSize = 14;
			this.chkDirectSound.SelColor = System.Drawing.Color.FromArgb(((System.Byte)(185)), ((System.Byte)(197)), ((System.Byte)(207)));
			this.chkDirectSound.Selected = false;
			this.chkDirectSound.ShowUpDown = false;
			this.chkDirectSound.Size = new System.Drawing.Size(224, 24);
			this.chkDirectSound.TabIndex = 15;
			this.chkDirectSound.Text = "#Использовать DirectX (DirectSound)";
			this.chkDirectSound.TopMargin = 2;
			this.chkDirectSound.WordWrap = false;
			// 
			// lblRecord
			// 
			this.lblRecord.AutoSize = true;
			this.lblRecord.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblRecord.Location = new System.Drawing.Point(0, 131);
			this.lblRecord.Name = "lblRecord";
			this.lblRecord.Size = new System.Drawing.Size(70, 16);
			this.lblRecord.TabIndex = 14;
			this.lblRecord.Text = "#Микрофон:";
			// 
			// lblPlay
			// 
			this.lblPlay.AutoSize = true;
			this.lblPlay.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblPlay.Location = new System.Drawing.Point(0, 104);
			this.lblPlay.Name = "lblPlay";
			this.lblPlay.Size = new System.Drawing.Size(61, 16);
			this.lblPlay.TabIndex = 13;
			this.lblPlay.Text = "#Динамик:";
			// 
			// lblCodec
			// 
			this.lblCodec.AutoSize = true;
			this.lblCodec.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblCodec.Location = new System.Drawing.Point(0, 68);
			this.lblCodec.Name = "lblCodec";
			this.lblCodec.Size = new System.Drawing.Size(46, 16);
			this.lblCodec.TabIndex = 10;
			this.lblCodec.Text = "#Кодек:";
			// 
			// cbxRecord
			// 
			this.cbxRecord.EditValue = "";
			this.cbxRecord.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(165)), ((System.Byte)(162)));
			this.cbxRecord.Location = new System.Drawing.Point(112, 129);
			this.cbxRecord.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxRecord.Name = "cbxRecord";
			this.cbxRecord.Properties.AllowFocused = false;
			this.cbxRecord.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxRecord.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxRecord.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxRecord.Properties.Appearance.Options.UseFont = true;
			this.cbxRecord.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbxRecord.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxRecord.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxRecord.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxRecord.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxRecord.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxRecord.Properties.AutoHeight = false;
			this.cbxRecord.Properties.DropDownRows = 20;
			this.cbxRecord.Properties.ShowPopupShadow = false;
			this.cbxRecord.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			this.cbxRecord.Size = new System.Drawing.Size(208, 19);
			this.cbxRecord.TabIndex = 12;
			this.cbxRecord.UseLeftDots = false;
			// 
			// cbxPlay
			// 
			this.cbxPlay.EditValue = "";
			this.cbxPlay.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(165)), ((System.Byte)(162)));
			this.cbxPlay.Location = new System.Drawing.Point(112, 101);
			this.cbxPlay.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxPlay.Name = "cbxPlay";
			this.cbxPlay.Properties.AllowFocused = false;
			this.cbxPlay.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxPlay.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxPlay.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxPlay.Properties.Appearance.Options.UseFont = true;
			this.cbxPlay.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbxPlay.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxPlay.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxPlay.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxPlay.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxPlay.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxPlay.Properties.AutoHeight = false;
			this.cbxPlay.Properties.DropDownRows = 20;
			this.cbxPlay.Properties.ShowPopupShadow = false;
			this.cbxPlay.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			this.cbxPlay.Size = new System.Drawing.Size(208, 19);
			this.cbxPlay.TabIndex = 11;
			this.cbxPlay.UseLeftDots = false;
			// 
			// cbxCodec
			// 
			this.cbxCodec.EditValue = "";
			this.cbxCodec.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(165)), ((System.Byte)(162)));
			this.cbxCodec.Location = new System.Drawing.Point(112, 65);
			this.cbxCodec.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxCodec.Name = "cbxCodec";
			this.cbxCodec.Properties.AllowFocused = false;
			this.cbxCodec.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxCodec.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxCodec.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxCodec.Properties.Appearance.Options.UseFont = true;
			this.cbxCodec.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbxCodec.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxCodec.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxCodec.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxCodec.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxCodec.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxCodec.Properties.AutoHeight = false;
			this.cbxCodec.Properties.DropDownRows = 20;
			this.cbxCodec.Properties.ShowPopupShadow = false;
			this.cbxCodec.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			this.cbxCodec.Size = new System.Drawing.Size(208, 19);
			this.cbxCodec.TabIndex = 9;
			this.cbxCodec.UseLeftDots = false;
			// 
			// lblType
			// 
			this.lblType.AutoSize = true;
			this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblType.Location = new System.Drawing.Point(0, 32);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(95, 16);
			this.lblType.TabIndex = 17;
			this.lblType.Text = "#Тип устройства:";
			// 
			// cbxUnit
			// 
			this.cbxUnit.EditValue = "";
			this.cbxUnit.HighLightColor = System.Drawing.Color.FromArgb(((System.Byte)(221)), ((System.Byte)(165)), ((System.Byte)(162)));
			this.cbxUnit.Location = new System.Drawing.Point(112, 29);
			this.cbxUnit.MainColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxUnit.Name = "cbxUnit";
			this.cbxUnit.Properties.AllowFocused = false;
			this.cbxUnit.Properties.Appearance.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxUnit.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.cbxUnit.Properties.Appearance.Options.UseBorderColor = true;
			this.cbxUnit.Properties.Appearance.Options.UseFont = true;
			this.cbxUnit.Properties.AppearanceDisabled.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(235)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.cbxUnit.Properties.AppearanceDisabled.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxUnit.Properties.AppearanceDisabled.Options.UseBackColor = true;
			this.cbxUnit.Properties.AppearanceDisabled.Options.UseBorderColor = true;
			this.cbxUnit.Properties.AppearanceDropDown.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(186)), ((System.Byte)(74)), ((System.Byte)(67)));
			this.cbxUnit.Properties.AppearanceDropDown.Options.UseBorderColor = true;
			this.cbxUnit.Properties.AutoHeight = false;
			this.cbxUnit.Properties.DropDownRows = 20;
			this.cbxUnit.Properties.ShowPopupShadow = false;
			this.cbxUnit.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
			this.cbxUnit.Size = new System.Drawing.Size(208, 19);
			this.cbxUnit.TabIndex = 16;
			this.cbxUnit.UseLeftDots = false;
			this.cbxUnit.SelectedIndexChanged += new System.EventHandler(this.cbxUnit_SelectedIndexChanged);
			// 
			// Audio
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.cbxUnit);
			this.Controls.Add(this.cbxRecord);
			this.Controls.Add(this.cbxPlay);
			this.Controls.Add(this.cbxCodec);
			this.Controls.Add(this.lblType);
			this.Controls.Add(this.chkDirectSound);
			this.Controls.Add(this.lblRecord);
			this.Controls.Add(this.lblPlay);
			this.Controls.Add(this.lblCodec);
			this.Name = "Audio";
			this.Size = new System.Drawing.Size(344, 232);
			((System.ComponentModel.ISupportInitialize)(this.cbxRecord.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxPlay.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxCodec.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbxUnit.Properties)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void SetLanguage()
		{
			lblType.Text = Lang.Get(m_LangPref + "alblunit", "Тип устройства:");
			lblPlay.Text = Lang.Get(m_LangPref + "alblspeaker", "Динамик:");
			lblRecord.Text = Lang.Get(m_LangPref + "alblmic", "Микрофон:");
			lblCodec.Text = Lang.Get(m_LangPref + "alblcodec", "Кодек:");

			chkDirectSound.Text = Lang.Get(m_LangPref + "alblusedirectx", "Использовать DirectX (DirectSound)");

			// The localized headset label is both the display name of the Id 0 unit and the value
			// SaveAudioData recognizes in order to store "headset".
			m_HeadsetName = Lang.Get("hw.halclient.headset", "Гарнитура");
			m_DefaultHeadsetName = "Гарнитура";
			m_DefaultAudioOutName = Lang.Get("hw.halclient.defaudioout", "Динамики по умолчанию");
			m_DefaultAudioInName = Lang.Get("hw.halclient.defaudioin", "Микрофон по умолчанию");
			m_DeviceAudioOutName = Lang.Get("hw.halclient.devaudioout", "Динамики подключенного устройства");
			m_DeviceAudioInName = Lang.Get("hw.halclient.devaudioin", "Микрофон подключенного устройства");
		}


		#region IHWSelectorControl

		/// <summary>
		/// Setting the group immediately reapplies it to the four combo boxes and the check box.
		/// </summary>
		public EColorGroup ColorGroup { get { return m_ColorGroup; } set { m_ColorGroup = value; SetColors(); } }

		private void SetColors()
		{
			cbxUnit.UseColorGroup = true;
			cbxUnit.ColorGroup = m_ColorGroup;

			cbxCodec.UseColorGroup = true;
			cbxCodec.ColorGroup = m_ColorGroup;

			cbxPlay.UseColorGroup = true;
			cbxPlay.ColorGroup = m_ColorGroup;
			
			cbxRecord.UseColorGroup = true;
			cbxRecord.ColorGroup = m_ColorGroup;

			chkDirectSound.ColorGroup = m_ColorGroup;
		}

		public bool IsHeadset { get { return m_IsHeadset; } set { m_IsHeadset = value; } }
		
		/// <summary>
		/// Handlers are kept in hk and receive m_IsHeadset after a load or a unit selection change.
		/// </summary>
		public event Lanvaria.Common.Utils.MethodInvokerBool OnDeviceSelected 
		{
			add { hk = (Lanvaria.Common.Utils.MethodInvokerBool)Delegate.Combine(hk, value); }
			remove { hk = (Lanvaria.Common.Utils.MethodInvokerBool)Delegate.Remove(hk, value); }
		}

		/// <summary>
		/// Each element must be a CIntString. The Id 0 entry is selected for "headset" or an empty
		/// stored value, and an Id 1 entry only when its name equals the stored value. When several
		/// entries match the last one wins; with no match the index stays -1, leaving nothing
		/// selected.
		/// </summary>
		public void RefreshDevices(string currentdevice, ArrayList devicelist)
		{
			int index = -1;
			cbxUnit.Properties.Items.BeginUpdate();
			cbxUnit.Properties.Items.Clear();
			for(int i = 0; i < devicelist.Count; i++)
			{
				CIntString baseitem = devicelist[i] as CIntString;
				cbxUnit.Properties.Items.Add(baseitem);
				switch(baseitem.Id)
				{
					case 0: // Headset
						if(currentdevice == "headset" || currentdevice == "")
							index = i;
						break;
                    case 1: // Yealink
						if(currentdevice == baseitem.Name) index = i;
						break;
				}
			}
			cbxUnit.SelectedIndex = index;
            cbxUnit.Properties.Items.EndUpdate();
		}

		/// <summary>
		/// Codec names are plain strings, and the stored value is used directly as the list
		/// position, so the list order must match the order in which the index was saved.
		/// </summary>
		public void RefreshCodecs(int currentcodec, ArrayList codeclist)
		{
			cbxCodec.Properties.Items.BeginUpdate();
			cbxCodec.Properties.Items.Clear();
			for(int i = 0; i < codeclist.Count; i++)
			{
				string baseitem = codeclist[i] as string;
				cbxCodec.Properties.Items.Add(baseitem);
			}
			cbxCodec.SelectedIndex = currentcodec;
			cbxCodec.Properties.Items.EndUpdate();
		}

		/// <summary>
		/// Example: stored "device" with items [Id 0, Id 1, Id 2 "X"] selects position 1, stored
		/// "X" selects position 2, and an unknown name leaves nothing selected.
		/// </summary>
		public void RefreshWaveOuts(string currentwaveout, ArrayList wavoutlist)
		{
			int index = -1;
			cbxPlay.Properties.Items.BeginUpdate();
			cbxPlay.Properties.Items.Clear();
			for(int i = 0; i < wavoutlist.Count; i++)
			{
				CIntString baseitem = wavoutlist[i] as CIntString;
				cbxPlay.Properties.Items.Add(baseitem);
				switch(baseitem.Id)
				{
					case 0:
						if(currentwaveout == "default") index = i;
						break;
					case 1:
						if(currentwaveout == "device") index = i;
						break;
					case 2:
						if(currentwaveout == baseitem.Name) index = i;
						break;
				}
			}
			cbxPlay.SelectedIndex = index;
			cbxPlay.Properties.Items.EndUpdate();
		}

		/// <summary>
		/// Same matching as RefreshWaveOuts, applied to the microphone list.
		/// </summary>
		public void RefreshWaveIns(string currentwavein, ArrayList wavinlist)
		{
			int index = -1;
			cbxRecord.Properties.Items.BeginUpdate();
			cbxRecord.Properties.Items.Clear();
			for(int i = 0; i < wavinlist.Count; i++)
			{
				CIntString baseitem = wavinlist[i] as CIntString;
				cbxRecord.Properties.Items.Add(baseitem);
				switch(baseitem.Id)
				{
					case 0:
						if(currentwavein == "default") index = i;
						break;
					case 1:
						if(currentwavein == "device") index = i;
						break;
					case 2:
						if(currentwavein == baseitem.Name) index = i;
						break;
				}
			}
			cbxRecord.SelectedIndex = index;
			cbxRecord.Properties.Items.EndUpdate();
		}

		public void RefreshDirectAudio(bool dxenabled)
		{
			chkDirectSound.Checked = dxenabled;
		}
		
		/// <summary>
		/// Returns the headset label for no selection, Id 0 or any other unknown id, and the item's
		/// own name only for Id 1.
		/// </summary>
		private string UnitName
		{
			get
			{
				CIntString selectedDevice = cbxUnit.SelectedItem as CIntString;
				if(selectedDevice == null) return m_HeadsetName;
				switch(selectedDevice.Id)
				{
					case 0: return m_HeadsetName;
					case 1: return selectedDevice.Name;
				}
				return m_HeadsetName;
			}
		}

		/// <summary>
		/// Converts the speaker selection back to its stored token: "default" when nothing or Id 0
		/// is selected, "device" for Id 1, and the device name for Id 2.
		/// </summary>
		private string WaveOutName
		{
			get
			{
				CIntString selectedWaveOut = cbxPlay.SelectedItem as CIntString;
				if(selectedWaveOut == null) return "default";
				switch(selectedWaveOut.Id)
				{
					case 0: return "default";
					case 1: return "device";
					case 2: return selectedWaveOut.Name;
				}
				return "default";
			}
		}

		private string WaveInName
		{
			get
			{
				CIntString selectedWaveIn = cbxRecord.SelectedItem as CIntString;
				if(selectedWaveIn == null) return "default";
				switch(selectedWaveIn.Id)
				{
					case 0: return "default";
					case 1: return "device";
					case 2: return selectedWaveIn.Name;
				}
				return "default";
			}
		}

		public int CodecIndex
		{
			get { return cbxCodec.SelectedIndex; }
		}

		public bool DirectSound
		{
			get { return chkDirectSound.Checked; }
		}

		public void LoadAudioData()
		{
			ArrayList DevList = new ArrayList();
			// This order fixes the positions in the unit list: the headset comes first, then the
			// single device named by the manager.
			DevList.Add(new CIntString(0, m_HeadsetName));
            DevList.Add(new CIntString(1, lanvaria.HAL.Yealink.YealinkManager.DeviceName));
			// An empty stored name makes RefreshDevices select the headset entry.
			m_CurrentDevice = galriTra.ClientStatic.Registry_GetString("LocalDeviceName", "");
			RefreshDevices(m_CurrentDevice, DevList);
			UpdatePicture();
			// Subscribers get the headset flag that UpdatePicture has just derived for the loaded
			// selection.
			if(hk != null) hk(m_IsHeadset);

			ArrayList CodecList = new ArrayList();
			int count = lanvaria.HAL.SipClient.SIP.AudioCodecSet.Length;
			// Defaults to codec position 1 when nothing is stored.
			m_CurrentCodec = galriTra.ClientStatic.Registry_GetInt("LocalCodecIndex", 1);
			for(int i = 0; i < count; i++)
			{
				string baseitem = lanvaria.HAL.SipClient.SIP.AudioCodecSet[i].Name;
				CodecList.Add(baseitem);
			}
			RefreshCodecs(m_CurrentCodec, CodecList);

			ArrayList WavOutList = new ArrayList();
			WavOutList.Add(new CIntString(0, m_DefaultAudioOutName));
			WavOutList.Add(new CIntString(1, m_DeviceAudioOutName));
			string[] list = lanvaria.HAL.SipClient.Media.AudioOutputList;
			// Without a stored value, the connected device's speakers are chosen.
			m_CurrentWaveOut = galriTra.ClientStatic.Registry_GetString("LocalAudioOutput", "device");
            for(uint i = 0; i < list.Length; i++)
			{
                string baseitem = list[i];						
                // Entries named "default" are dropped because the Id 0 item already stands for the
                // default output.
                if(baseitem != "default") WavOutList.Add(new CIntString(2, baseitem));
			}
			RefreshWaveOuts(m_CurrentWaveOut, WavOutList);

			ArrayList WavInList = new ArrayList();
			WavInList.Add(new CIntString(0, m_DefaultAudioInName));
			WavInList.Add(new CIntString(1, m_DeviceAudioInName));
			list = lanvaria.HAL.SipClient.Media.AudioInputList;
			m_CurrentWaveIn = galriTra.ClientStatic.Registry_GetString("LocalAudioInput", "device");
            for(uint i = 0; i < list.Length; i++)
			{
                string baseitem = list[i];						
                if(baseitem != "default") WavInList.Add(new CIntString(2, baseitem));
			}
			RefreshWaveIns(m_CurrentWaveIn, WavInList);

			// The DirectX flag is stored as an integer; any positive value means enabled.
			m_CurrentDX = (galriTra.ClientStatic.Registry_GetInt("LocalAudioDirectX", 0) > 0);
			RefreshDirectAudio(m_CurrentDX);
		}

		public void SaveAudioData()
		{
			galriTra.ClientStatic.Log("Saving HW-AudioDevice...");

			// A unit equal to the headset label, or an empty one, is stored as the token
			// "headset", which is what RefreshDevices looks for on the next load.
			string __unit = UnitName;
			if(__unit == m_HeadsetName || __unit == "") __unit = "headset";

			int __codec = CodecIndex;
			
			string __waveout = WaveOutName;
			// WaveOutName already yields tokens. This step maps an Id 2 device whose name equals
			// the default or device display label onto the same token.
			if(__waveout == m_DefaultAudioOutName) __waveout = "default";
			else if(__waveout == m_DeviceAudioOutName) __waveout = "device";

			string __wavein = WaveInName;
			if(__wavein == m_DefaultAudioInName) __wavein = "default";
			else if(__wavein == m_DeviceAudioInName) __wavein = "device";

			bool __directx = DirectSound;

			// If any of the three strings is empty, no setting is written at all and the user gets
			// a localized warning instead.
			if(__unit != "" && __waveout != "" && __wavein != "")
			{

				// The cache is updated together with the registry, so a second save with the same
				// selections writes nothing.
				if(!__unit.Equals(m_CurrentDevice))
				{
					m_CurrentDevice = __unit;
					galriTra.ClientStatic.Registry_Set("LocalDeviceName", __unit);
				}

				if(!__waveout.Equals(m_CurrentWaveOut))
				{
					m_CurrentWaveOut = __waveout;
					galriTra.ClientStatic.Registry_Set("LocalAudioOutput", __waveout);
				}

				if(!__wavein.Equals(m_CurrentWaveIn))
				{
					m_CurrentWaveIn = __wavein;
					galriTra.ClientStatic.Registry_Set("LocalAudioInput", __wavein);
				}

				if(!__directx.Equals(m_CurrentDX))
				{
					m_CurrentDX = __directx;
					galriTra.ClientStatic.Registry_Set("LocalAudioDirectX", __directx?1:0);
				}

				if(!__codec.Equals(m_CurrentCodec))
				{
					m_CurrentCodec = __codec;
					galriTra.ClientStatic.Registry_Set("LocalCodecIndex", __codec);
				}
				galriTra.ClientStatic.Log("AudioDevice identity params saved successfully");

				// For a non-headset unit this only adds a log entry; no setting changes.
				if(!m_IsHeadset)
				{
					galriTra.ClientStatic.Log("RingDevice set to default");
				}

			}
			else
			{
				galriTra.ClientStatic.Log("AudioDevice settings not correct: found empty element");
				string message = "Не заданы некоторые необходимые параметры аудиоустройства. Сохранение аудио параметров не произведено.";
				message = lanvaria.Objects.Lang.Get(m_LangPref + "antfemptyparams", message);
				galriTra.ClientStatic.Notify.ShowWarning(message);
			}
		}


		#endregion
		private void cbxUnit_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The picture refresh is skipped while the control is hidden or before the image map
			// is provided; PrepareShow redraws it later.
			if(this.Visible && m_ImageNames != null) UpdatePicture();

			// Raised after the picture update so that handlers see the flag for the new unit; when
			// the update was skipped, the flag keeps its previous value.
			if(hk != null) hk(m_IsHeadset);
		}

		/// <summary>
		/// Returns early when there is no picture box or no selection. Otherwise it lowercases the
		/// unit name to look up an image name in m_ImageNames, falls back to the unknown-phone
		/// image, and sets the box height to the bitmap's.
		/// </summary>
		private void UpdatePicture()
		{
			if(m_pBox == null) return;
			CIntString selectedDevice = cbxUnit.SelectedItem as CIntString;
			if(selectedDevice == null) return;
			string currentitem = selectedDevice.Name;
			string image = "IMAGEPHONE_104_unknown";
			if(currentitem != null && m_ImageNames.Contains(currentitem.ToLower()))
				image = (string)m_ImageNames[currentitem.ToLower()];

			Bitmap back = lanvaria.Objects.XmlResource.GetImageByName(image);
			lock(back)
			{
				m_pBox.Height = back.Height;
				m_pBox.Image = back;		
			}

			// Headset detection depends only on the image name chosen, so a unit mapped to the
			// headset image counts as a headset whatever its own name.
			bool isheadset = (image == "IMAGEPHONE_104_audioheadset");
			m_IsHeadset = isheadset;
		}

		public PictureBox pBox
		{
			set {m_pBox = value;}
		}

		/// <summary>
		/// Keys must be lowercase unit names, since the lookup lowercases the selected name; values
		/// are image resource names.
		/// </summary>
		public Hashtable ImagesHash
		{
			set {m_ImageNames = value;}
		}

		/// <summary>
		/// Redraws the picture for the current unit, covering selection changes made while the
		/// control was hidden or before the image map was set.
		/// </summary>
		public void PrepareShow()
		{
			UpdatePicture();
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	/// <summary>
	/// The setting row of call recording's packing and mixing: whether records are packed to
	/// GSM and the two channels mixed. Value is the whole row as the settings page keeps it: those
	/// two flags, the seven day flags, the back folder length, seven start/stop pairs, the
	/// pack-at-once flag, codec, mixer thread count and stereo mode (28 values); the ones not
	/// shown keep what they were given.
	/// </summary>
	public class PackMixerSettingsControl : UserControl, ISettingItem
	{
		private static string m_LangPref = "cli.modules.admin.settings.sets.mixer.";
		private readonly lanvariaCheckBox chkPack = new lanvariaCheckBox();
		private readonly lanvariaCheckBox chkMix = new lanvariaCheckBox();
		private object[] m_Value = new object[28];

		public event MethodInvoker OnModified;

		public PackMixerSettingsControl(EColorGroup cg)
		{
			chkPack.Text = Lang.Get(m_LangPref + "packgsm", "Сжимать записи разговоров в GSM");
			chkMix.Text = Lang.Get(m_LangPref + "mix", "Сводить каналы записи в один файл");
			chkPack.Bounds = new Rectangle(0, 4, 440, 20);
			chkMix.Bounds = new Rectangle(0, 28, 440, 20);
			chkPack.ColorGroup = cg;
			chkMix.ColorGroup = cg;
			chkPack.CheckedChanged += delegate { Modified(); };
			chkMix.CheckedChanged += delegate { Modified(); };
			Controls.Add(chkPack);
			Controls.Add(chkMix);
			Size = new Size(460, 52);
		}

		private void Modified()
		{
			if (OnModified != null) OnModified();
		}

		public object Value
		{
			get
			{
				m_Value[0] = chkPack.Checked;
				m_Value[1] = chkMix.Checked;
				return m_Value.Clone();
			}
			set
			{
				object[] v = value as object[];
				if (v == null || v.Length < 28) return;
				m_Value = (object[])v.Clone();
				chkPack.Checked = (bool)v[0];
				chkMix.Checked = (bool)v[1];
			}
		}

		public bool Checked
		{
			get { return chkPack.Checked; }
			set { chkPack.Checked = value; }
		}

		public Control MainControl { get { return chkPack; } }
		public Color ColorBack { set { BackColor = value; } }
		public Color ColorElementBorder { set { } }
		public Color ColorLabelText { set { chkPack.ForeColor = value; chkMix.ForeColor = value; } }
		public Color ColorElementText { set { } }
		public Color ColorElementDisabledBack { set { } }
		public Color ColorElementBack { set { } }
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	/// <summary>
	/// The setting row of the codecs licensed apart from the product (G.729, H.264): whether the
	/// server uses each. Value is { G.729 flag, H.264 flag }.
	/// </summary>
	public class ExternalLicensing : UserControl, ISettingItem
	{
		private static string m_LangPref = "cli.modules.admin.settings.sets.key.external.";
		private readonly lanvariaCheckBox chkG729 = new lanvariaCheckBox();
		private readonly lanvariaCheckBox chkH264 = new lanvariaCheckBox();

		public event MethodInvoker OnModified;

		public ExternalLicensing(EColorGroup cg)
		{
			chkG729.Text = Lang.Get(m_LangPref + "g729", "Использовать кодек G.729 (лицензируется отдельно)");
			chkH264.Text = Lang.Get(m_LangPref + "h264", "Использовать кодек H.264 (лицензируется отдельно)");
			chkG729.Bounds = new Rectangle(0, 4, 460, 20);
			chkH264.Bounds = new Rectangle(0, 28, 460, 20);
			chkG729.ColorGroup = cg;
			chkH264.ColorGroup = cg;
			chkG729.CheckedChanged += delegate { if (OnModified != null) OnModified(); };
			chkH264.CheckedChanged += delegate { if (OnModified != null) OnModified(); };
			Controls.Add(chkG729);
			Controls.Add(chkH264);
			Size = new Size(460, 52);
		}

		public object Value
		{
			get { return new object[] { chkG729.Checked, chkH264.Checked }; }
			set
			{
				object[] v = value as object[];
				if (v == null || v.Length < 2) return;
				chkG729.Checked = (bool)v[0];
				chkH264.Checked = (bool)v[1];
			}
		}

		public bool Checked
		{
			get { return chkG729.Checked; }
			set { chkG729.Checked = value; }
		}

		public Control MainControl { get { return chkG729; } }
		public Color ColorBack { set { BackColor = value; } }
		public Color ColorElementBorder { set { } }
		public Color ColorLabelText { set { chkG729.ForeColor = value; chkH264.ForeColor = value; } }
		public Color ColorElementText { set { } }
		public Color ColorElementDisabledBack { set { } }
		public Color ColorElementBack { set { } }
	}
}

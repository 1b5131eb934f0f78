using System;
using System.Collections;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Office.Personal
{
	/// <summary>
	/// The staff board screen: the office's numbers from the server in one of the views chosen
	/// in the view-mode combo (CViewModeDescription): icons or free icons (PersonalViewControl),
	/// or by department as a list or table (PersonalDepartmentList). The presence states the
	/// server sends are set on the objects and shown by the view.
	/// </summary>
	public class PersonalControl : UserControl, IClientControl, IClientKeyDown
	{
		private readonly Panel m_Top = new Panel();
		private readonly Panel m_Area = new Panel();
		private readonly ComboBox cbxView = new ComboBox();
		private readonly TextBox txtSearch = new TextBox();
		private PersonalViewControl m_Icons;
		private PersonalDepartmentList m_Departments;
		private IPersonalViewControl m_Current;
		private ObjectPersonalItemCollection m_Objects;
		private readonly Hashtable m_Settings = new Hashtable();
		private CommonHandler h_StatusChanged;

		public PersonalControl()
		{
			m_Top.Dock = DockStyle.Top;
			m_Top.Height = 30;
			cbxView.DropDownStyle = ComboBoxStyle.DropDownList;
			cbxView.SetBounds(6, 4, 160, 22);
			foreach (EPersonalViewMode m in new[] { EPersonalViewMode.Icons, EPersonalViewMode.Free, EPersonalViewMode.Departments, EPersonalViewMode.Table })
				cbxView.Items.Add(new CViewModeDescription(m));
			cbxView.SelectedIndexChanged += delegate { SetView(((CViewModeDescription)cbxView.SelectedItem).Mode); };
			txtSearch.SetBounds(176, 4, 200, 22);
			txtSearch.TextChanged += delegate { if (m_Current != null) m_Current.Search(txtSearch.Text); };
			m_Top.Controls.Add(cbxView);
			m_Top.Controls.Add(txtSearch);
			m_Area.Dock = DockStyle.Fill;
			Controls.Add(m_Area);
			Controls.Add(m_Top);
		}

		/// <summary>The view shown now.</summary>
		public IPersonalViewControl CurrentView { get { return m_Current; } }

		/// <summary>Loads the objects from the server; each gets its settings (shown, place).</summary>
		private void LoadObjects()
		{
			m_Objects = ClientStatic.CP.OfficePersonal_GetObjects() ?? new ObjectPersonalItemCollection();
			foreach (CObjectPersonal o in m_Objects)
				if (!m_Settings.ContainsKey(o.NumberId)) m_Settings[o.NumberId] = new CPersonalSettings();
		}

		private void SetView(EPersonalViewMode mode)
		{
			IPersonalViewControl v;
			if (mode == EPersonalViewMode.Icons || mode == EPersonalViewMode.Free)
			{
				if (m_Icons == null)
				{
					m_Icons = new PersonalViewControl();
					m_Area.Controls.Add(m_Icons);
				}
				foreach (CPersonalSettings s in m_Settings.Values) s.View = (int)mode;
				m_Icons.ObjectSettingsHash = m_Settings;
				m_Icons.View = mode;
				m_Icons.Objects = m_Objects;
				v = m_Icons;
			}
			else
			{
				if (m_Departments == null)
				{
					m_Departments = new PersonalDepartmentList();
					m_Departments.Dock = DockStyle.Fill;
					m_Area.Controls.Add(m_Departments);
				}
				m_Departments.ObjectSettingsHash = m_Settings;
				m_Departments.View = mode == EPersonalViewMode.Table ? EPersonalViewMode.Table : EPersonalViewMode.List;
				m_Departments.Objects = m_Objects;
				m_Departments.ClientShow();
				v = m_Departments;
			}
			Control shown = (Control)v;
			foreach (Control c in m_Area.Controls) c.Visible = c == shown;
			m_Current = v;
			if (v == m_Icons) m_Icons.ClientShow();
			if (txtSearch.Text.Length > 0) v.Search(txtSearch.Text);
		}

		/// <summary>A presence change from the server: args are the user's (number's) id and the new state.</summary>
		private void Server_StatusChanged(object[] args)
		{
			if (args == null || args.Length < 2 || m_Objects == null) return;
			Guid id = (Guid)args[0];
			CObjectPersonal o = m_Objects.GetById(id);
			if (o == null) return;
			o.UserState = (EUserState)args[1];
			IPersonalViewControl v = m_Current;
			if (v != null) v.UpdateState(id, o.UserState);
		}

		public void ClientShow()
		{
			if (m_Objects == null)
			{
				LoadObjects();
				if (ClientStatic.Callback != null)
				{
					h_StatusChanged = new CommonHandler(Server_StatusChanged);
					ClientStatic.Callback.HandleEvent(EMessageFromServerToClient.UserStatusChanged, h_StatusChanged);
				}
				cbxView.SelectedIndex = 0;
			}
			else if (m_Current == m_Icons && m_Icons != null) m_Icons.ClientShow();
		}

		public void ClientHide()
		{
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			if (m_Current == m_Icons && m_Icons != null) m_Icons.KeyDownFromMainForm(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && h_StatusChanged != null && ClientStatic.Callback != null)
				ClientStatic.Callback.UnhandleEvent(EMessageFromServerToClient.UserStatusChanged, h_StatusChanged);
			base.Dispose(disposing);
		}
	}
}

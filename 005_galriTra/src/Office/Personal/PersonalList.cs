using System;
using System.Collections;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Office.Personal
{
	/// <summary>
	/// The staff as a list (PersonalDepartmentList's list view): a row an object, with its number,
	/// description and presence state; a search narrows the rows, a right click asks for the menu.
	/// </summary>
	public class PersonalList : UserControl, IPersonalViewControl
	{
		protected readonly OGrid2 Grid = new OGrid2();
		private readonly ArrayList m_Rows = new ArrayList();
		private ObjectPersonalItemCollection m_Objects = new ObjectPersonalItemCollection();
		private Hashtable m_ObjectSettingsHash = new Hashtable();
		private string m_SearchValue = "";
		private UpdateVisualStateHandler UpdateStateH;

		public PersonalList()
		{
			UpdateStateH = new UpdateVisualStateHandler(UpdateStateInControlThread);
			Grid.Dock = DockStyle.Fill;
			Grid.MultiSelect = true;
			Grid.Columns = CreateColumns();
			Grid.CustomColumnDisplayText += Grid_CustomColumnDisplayText;
			Grid.MouseUp += Grid_MouseUp;
			Controls.Add(Grid);
		}

		/// <summary>The columns: number, description, state.</summary>
		protected virtual OGrid2.CDataColumn[] CreateColumns()
		{
			return new OGrid2.CDataColumn[]
			{
				new OGrid2.CDataColumn(Lang.Get("cli.modules.office.personal.columns.number", "Номер"), "Number") { Width = 150 },
				new OGrid2.CDataColumn(Lang.Get("cli.modules.office.personal.columns.description", "Описание"), "Description") { Width = 200 },
				new OGrid2.CDataColumn(Lang.Get("cli.modules.office.personal.columns.state", "Состояние"), "UserState") { Width = 120 },
			};
		}

		private void Grid_CustomColumnDisplayText(object sender, OGrid2.CustomColumnDisplayTextEventArgs e)
		{
			CObjectPersonal o = e.RowObject as CObjectPersonal;
			if (o != null && e.Column.FieldName == "Description" && o.SelfDescription != string.Empty)
				e.DisplayText = o.SelfDescription;
		}

		private void Grid_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right || OnPopup == null) return;
			OGrid2.GridHitInfo hi = Grid.CalcHitInfo(e.Location);
			if (hi.InRow) OnPopup(Grid.GetRow(hi.RowHandle));
		}

		public ArrayList Selected
		{
			get
			{
				ArrayList res = new ArrayList();
				foreach (int h in Grid.GetSelectedRows()) res.Add(Grid.GetRow(h));
				return res;
			}
		}

		public ObjectPersonalItemCollection Objects
		{
			get { return m_Objects; }
			set { m_Objects = value ?? new ObjectPersonalItemCollection(); RefreshView(); }
		}

		public Hashtable ObjectSettingsHash
		{
			get { return m_ObjectSettingsHash; }
			set { m_ObjectSettingsHash = value; }
		}

		public EPersonalTab Tab { get; set; }
		public EPersonalViewMode View { get; set; }
		public bool IsModified { get { return false; } }

		public event PopupClickedBtn OnPopup;
		public event MethodInvoker OnSearchFree;

		/// <summary>Shows the objects that match the search (by number or description); on MyList only the visible ones.</summary>
		public void RefreshView()
		{
			m_Rows.Clear();
			string s = m_SearchValue.ToLower();
			foreach (CObjectPersonal o in m_Objects)
			{
				CPersonalSettings cps = m_ObjectSettingsHash[o.NumberId] as CPersonalSettings;
				if (Tab == EPersonalTab.MyList && cps != null && !cps.Visible) continue;
				string d = o.SelfDescription == string.Empty ? o.Description : o.SelfDescription;
				if (s.Length > 0 && o.Number.Name.ToLower().IndexOf(s) < 0 && d.ToLower().IndexOf(s) < 0) continue;
				m_Rows.Add(o);
			}
			Grid.DataSource = m_Rows;
		}

		public void Search(string s)
		{
			m_SearchValue = s ?? "";
			RefreshView();
			if (m_SearchValue.Length == 0 && OnSearchFree != null) OnSearchFree();
		}

		/// <summary>May come from any thread: the row is redrawn in the control's thread.</summary>
		public void UpdateState(Guid numid, EUserState nstate)
		{
			if (InvokeRequired) BeginInvoke(UpdateStateH, new object[] { numid, nstate });
			else UpdateStateInControlThread(numid, nstate);
		}

		private void UpdateStateInControlThread(Guid numid, EUserState nstate)
		{
			int i = m_Rows.IndexOf(m_Objects.GetById(numid));
			if (i >= 0) Grid.RefreshRow(Grid.GetRowHandle(i));
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Operators
{
	/// <summary>
	/// The list of the call centre's operators (the Operators tab of CCOperators). Edit (F2) or a
	/// double click raises ModifyOperator with the focused operator; the list is loaded from the
	/// server each time the page is shown.
	/// </summary>
	public class CCOperatorsView : UserControl, IClientControl, IClientKeyDown
	{
		private const int BtnEdit = 1;

		private lanvariaGridUI grdOperators;
		private OGrid2.CDataColumn colName;
		private OGrid2.CDataColumn colSkillTags;
		private lanvariaButtonBar ButtonBar;
		private string m_LangPref = "cli.modules.cc.operators.";

		public event CCOperatorEventHandler ModifyOperator;

		public CCOperatorsView()
		{
			grdOperators = new lanvariaGridUI();
			colName = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "table.name", "Оператор"), "Name");
			colName.Width = 250;
			colSkillTags = new OGrid2.CDataColumn(Lang.Get(m_LangPref + "label.skilltags", "Skill-тэги:").TrimEnd(':'), "SkillTags");
			colSkillTags.Width = 300;
			grdOperators.Columns = new OGrid2.CDataColumn[] { colName, colSkillTags };
			grdOperators.Dock = DockStyle.Fill;
			grdOperators.DoubleClick += delegate { Edit(); };

			ButtonBar = new lanvariaButtonBar();
			ButtonBar.Dock = DockStyle.Bottom;
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.edit", "Изменить"), "F2", Keys.F2, BtnEdit));
			ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);

			BackColor = Color.White;
			Controls.Add(grdOperators);
			Controls.Add(ButtonBar);
		}

		/// <summary>The operator of the focused row, or null.</summary>
		public CCallCenterOperator FocusedOperator
		{
			get { return grdOperators.GetRow(grdOperators.FocusedRowHandle) as CCallCenterOperator; }
		}

		private void RefreshData()
		{
			try
			{
				CallCenterGroupItemCollection groups;
				CallCenterOperatorItemCollection operators;
				ClientStatic.CP.CC_GetOperatorsAndGroups(out groups, out operators);
				grdOperators.DataSource = operators;
				grdOperators.SortColumn(colName, true);
			}
			catch (Exception ex)
			{
				ClientStatic.Log("CCOperatorsView", ex);
			}
		}

		private void Edit()
		{
			CCallCenterOperator op = FocusedOperator;
			if (op != null && ModifyOperator != null) ModifyOperator(op);
		}

		private void ButtonBar_OnButtonPressed(object Tag)
		{
			if ((int)Tag == BtnEdit) Edit();
		}

		public void ClientShow()
		{
			RefreshData();
		}

		public void ClientHide()
		{
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}
	}
}

using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using galriTra.Controls;
using galriTra.Management.ScriptRedactors.Common;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;

namespace galriTra.Management.ScriptRedactors
{
	/// <summary>
	/// The object inspector of the script editor: the properties of the selected object that its
	/// kind marks with InspectorParams (those the editor's program shows), by their captions, with
	/// their values. Double-clicking a property opens its dialog: the argument dialog for an
	/// argument (a constant, a variable, an expression…), the menu's choices, the settings dialogs (SMTP, mail
	/// receiving, proxy, ICQ, Jabber, the file an IVR object plays, records or saves, the addressees, the routes
	/// and lines, the value groups, the assignments, the XML query's connection, the plugin module and the
	/// dynamic parameters); a text asks for the new text. The objects a property goes on to are drawn as lines
	/// (no dialog).
	/// </summary>
	public class ScriptInspectorForm : Form
	{
		private readonly ListView m_List = new ListView();
		private readonly ScriptEditorHolderControl m_Holder;
		private readonly EColorGroup m_ColorGroup;
		private CObjectH m_Object;

		public ScriptInspectorForm(ScriptEditorHolderControl holder, EColorGroup cg)
		{
			m_Holder = holder;
			m_ColorGroup = cg;
			Text = Lang.Get("cli.modules.admin.scripts.inspector.caption", "Свойства объекта");
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			Size = new Size(300, 320);
			m_List.Dock = DockStyle.Fill;
			m_List.View = View.Details;
			m_List.FullRowSelect = true;
			m_List.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			m_List.Columns.Add(Lang.Get("cli.modules.admin.scripts.inspector.property", "Свойство"), 120);
			m_List.Columns.Add(Lang.Get("cli.modules.admin.scripts.inspector.value", "Значение"), 160);
			m_List.ItemActivate += delegate { if (m_List.SelectedItems.Count == 1) EditProperty((PropertyInfo)m_List.SelectedItems[0].Tag); };
			Controls.Add(m_List);
		}

		/// <summary>The object shown (null: none).</summary>
		public CObjectH SelectedObject
		{
			get { return m_Object; }
			set { m_Object = value; Fill(); }
		}

		/// <summary>The dialogs of the settings values: the dialog's type and the property it edits the value in.</summary>
		private static readonly Hashtable s_Dialogs = new Hashtable();

		static ScriptInspectorForm()
		{
			s_Dialogs[typeof(CEMailSMTPSettings)] = new object[] { typeof(EmailSmtpSettingsForm), "Selected" };
			s_Dialogs[typeof(CEMailReceiveSettings)] = new object[] { typeof(EmailReceiveSettingsForm), "Selected" };
			s_Dialogs[typeof(CProxySettings)] = new object[] { typeof(ProxySettingsForm), "Selected" };
			s_Dialogs[typeof(CICQUserSettings)] = new object[] { typeof(ICQUserSettingsForm), "Selected" };
			s_Dialogs[typeof(CJabberUserSettings)] = new object[] { typeof(JabberUserSettingsForm), "Selected" };
			s_Dialogs[typeof(CAttachedFile)] = new object[] { typeof(galriTra.Management.ScriptRedactors.IVR.FileAttachForm2), "SelectedAttachedFile" };
			s_Dialogs[typeof(CRecordedFile)] = new object[] { typeof(galriTra.Management.ScriptRedactors.IVR.FileRecForm), "SelectedRecFile" };
			s_Dialogs[typeof(CMailBox)] = new object[] { typeof(AddressForm), "SelectedMB" };
			s_Dialogs[typeof(CRoutesColl)] = new object[] { typeof(RoutesForm), "Selected" };
			s_Dialogs[typeof(CValueGroupCollProp)] = new object[] { typeof(ValueGroupingForm), "Items" };
			s_Dialogs[typeof(CApproprColl)] = new object[] { typeof(MultipleApproprForm), "Operations" };
			s_Dialogs[typeof(CXMLConnection)] = new object[] { typeof(XMLQueryConnectionForm), "XMLConnection" };
			s_Dialogs[typeof(CPluginModuleForm)] = new object[] { typeof(PluginModuleForm), "Selected" };
			s_Dialogs[typeof(CDynamicProperties)] = new object[] { typeof(DynamicPropertiesForm), "Selected" };
			s_Dialogs[typeof(CWebFormSource)] = new object[] { typeof(WebFormSrcForm), "Selected" };
		}

		/// <summary>The lists the address and routes dialogs choose from, from the server.</summary>
		private static IList GetCachedList(string name)
		{
			ArrayList list = new ArrayList();
			switch (name)
			{
				case "users": return ClientStatic.CP.Info_GetAllUsersGS();
				case "departments": return ClientStatic.CP.Info_GetAllGroupsGS();
				case "routes":
					CCallRouteCollection routes = ClientStatic.CP.Admin_CallRoutes_GetAll();
					if (routes != null)
						foreach (CCallRoute r in routes) list.Add(new CGuidStringString(r.Id, r.Name, r.CallCommand));
					break;
				case "extlines":
					ExtLineItemCollection lines = ClientStatic.CP.Admin_LinesExt_GetAll();
					if (lines != null)
						foreach (CExtLine l in lines) list.Add(new CGuidStringString(l.ID, l.LineCode == "" ? l.SystemNumStr : l.SystemNumStr + ": «" + l.LineCode + "»", l.Caption));
					break;
			}
			return list;
		}

		/// <summary>The kind of plugin module an object runs (PluginModuleForm.ExpectedModuleType): a dialog's form, a module's window, a script component, a dynamic method.</summary>
		private static int GetModuleType(CObjectH o)
		{
			if (o is CObjectHDlgPluginForm) return 0;
			if (o is CObjectHVisualForm) return 1;
			if (o is CObjectHPluginQuery) return 3;
			return 2;
		}

		/// <summary>The parameters of the WebCRM method an object runs, as the dynamic parameters dialog lists them (none when the server is joined to no WebCRM).</summary>
		private static IList GetDynamicRows(CObjectH o)
		{
			ArrayList rows = new ArrayList();
			CObjectHPluginQuery q = o as CObjectHPluginQuery;
			if (q == null || q.Module == null || q.Module.Form == null) return rows;
			ArrayList items = ClientStatic.CP.Admin_WebCrmDynamicItems_GetAll();
			if (items == null) return rows;
			foreach (IWebCrmItemInfo item in items)
			{
				if (item.Key != q.Module.Form.Key) continue;
				foreach (CWebCrmParamInfo p in item.InputParams)
				{
					Hashtable row = new Hashtable();
					row["key"] = p.Key;
					row["name"] = p.Name;
					row["type"] = p.Type == "list" ? "fixedlist" : p.Type;
					row["descr"] = p.Description;
					rows.Add(row);
				}
			}
			return rows;
		}

		/// <summary>Hands a dialog what it works with (its public field or property of that name), where it has one.</summary>
		private static void SetMember(object dialog, string name, object value)
		{
			FieldInfo f = dialog.GetType().GetField(name);
			if (f != null) { f.SetValue(dialog, value); return; }
			PropertyInfo p = dialog.GetType().GetProperty(name);
			if (p != null && p.CanWrite) p.SetValue(dialog, value, null);
		}

		private static InspectorParams GetParams(PropertyInfo pi)
		{
			object[] a = pi.GetCustomAttributes(typeof(InspectorParams), true);
			return a.Length == 0 ? null : (InspectorParams)a[0];
		}

		private void Fill()
		{
			m_List.BeginUpdate();
			m_List.Items.Clear();
			if (m_Object != null)
			{
				ListViewItem name = new ListViewItem(new string[] { Lang.Get("cli.modules.admin.scripts.inspector.name", "Название"), m_Object.Name });
				m_List.Items.Add(name);
				foreach (PropertyInfo pi in m_Object.GetType().GetProperties())
				{
					InspectorParams ip = GetParams(pi);
					if (ip == null || !pi.CanWrite || !ScriptClientApp.CanViewPropertyOnApp(pi, EClientApp.Redactor)) continue;
					object v = pi.GetValue(m_Object, null);
					string caption = Lang.Get("cli.modules.admin.scripts.properties." + ip.JsonKey, ip.Caption);
					ListViewItem it = new ListViewItem(new string[] { caption, v == null ? "" : v.ToString() });
					it.Tag = pi;
					m_List.Items.Add(it);
				}
			}
			m_List.EndUpdate();
		}

		/// <summary>Opens the dialog of a property of the object shown (by the property's name); true when the value was changed.</summary>
		public bool EditProperty(string propertyname)
		{
			if (m_Object == null) return false;
			PropertyInfo pi = m_Object.GetType().GetProperty(propertyname);
			return pi != null && EditProperty(pi);
		}

		private bool EditProperty(PropertyInfo pi)
		{
			if (m_Object == null) return false;
			ScriptRedactor redactor = m_Holder.Redactor;
			CScriptHandle script = redactor.ScriptH;
			object value = pi == null ? m_Object.Name : pi.GetValue(m_Object, null);
			object newvalue = null;
			bool changed = false;
			if (pi == null || value is string)
			{
				if (lanvariaMB.ShowInput(pi == null ? Lang.Get("cli.modules.admin.scripts.inspector.name", "Название") : GetParams(pi).Caption, (string)value) == DialogResult.OK)
				{
					newvalue = lanvariaMB.TextValue;
					changed = true;
				}
			}
			else if (pi.PropertyType == typeof(CArgument))
			{
				ArgumentForm af = new ArgumentForm(m_ColorGroup);
				try
				{
					af.ScriptH = script;
					af.ScriptType = m_Holder.ScriptType;
					af.allowarg = EArgumentType.Const | EArgumentType.Variable | EArgumentType.Expression;
					af.allowvar = EVarType.All;
					af.Caption = GetParams(pi).Caption;
					af.SelectedArgument = value as CArgument;
					af.PrepareShowing();
					af.ShowDialog(m_Holder.FindForm());
					if (af.IsSelected)
					{
						newvalue = af.SelectedArgument;
						changed = true;
					}
				}
				finally { af.Dispose(); }
			}
			else if (value is CMenuPairArray)
			{
				MenuForm mf = new MenuForm(m_ColorGroup);
				try
				{
					CMenuPairArray copy = new CMenuPairArray();
					foreach (CMenuPair p in ((CMenuPairArray)value).Arr)
						copy.Arr.Add(new CMenuPair(CArgument.GetAnotherExample(p.Argument), p.Object, p.Index));
					mf.MPA = copy;
					ArrayList selected = new ArrayList();
					selected.Add(m_Object);
					mf.CreateView(ref script, ref selected, EVarType.All);
					mf.ShowDialog(m_Holder.FindForm());
					if (mf.IsSelected)
					{
						newvalue = mf.MPA;
						changed = true;
					}
				}
				finally { mf.Dispose(); }
			}
			else if (value != null && s_Dialogs.Contains(value.GetType()))
			{
				// A settings value: its dialog (a PropertyForm) edits a copy of it.
				object[] d = (object[])s_Dialogs[value.GetType()];
				Type dt = m_Object is CObjectHSaveFile ? typeof(FileSaveForm) : (Type)d[0];
				PropertyForm pf = (PropertyForm)Activator.CreateInstance(dt, m_ColorGroup);
				ArgumentForm af = new ArgumentForm(m_ColorGroup);
				try
				{
					af.ScriptH = script;
					SetMember(pf, "GetCachedListInvoker", new Func<string, IList>(GetCachedList));
					SetMember(pf, "ExpectedModuleType", GetModuleType(m_Object));
					SetMember(pf, "ArgForm", af);
					SetMember(pf, "ScriptH", script);
					PropertyInfo sel = pf.GetType().GetProperty((string)d[1]);
					sel.SetValue(pf, value.GetAnotherExample(), null);
					if (pf is DynamicPropertiesForm) ((DynamicPropertiesForm)pf).SetView(2, GetDynamicRows(m_Object));
					// The grid dialogs (value groups, assignments) fill their rows from the value set.
					MethodInfo prepare = pf.GetType().GetMethod("PrepareShowing", Type.EmptyTypes);
					if (prepare != null) prepare.Invoke(pf, null);
					pf.ShowDialog(m_Holder.FindForm());
					if (pf.IsSelected)
					{
						newvalue = sel.GetValue(pf, null);
						changed = true;
					}
				}
				finally { pf.Dispose(); af.Dispose(); }
			}
			if (!changed) return false;
			if (pi == null) m_Object.Name = (string)newvalue;
			else pi.SetValue(m_Object, newvalue, null);
			if (m_Object is CObjectHMenu) redactor.ClearTransferLinesForMenuObject((CObjectHMenu)m_Object);
			redactor.Modified = true;
			redactor.RedrawWindowSelf();
			Fill();
			return true;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
			base.OnFormClosing(e);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra
{
	/// <summary>
	/// The places of a main window for the client's screens: a group for each view right (office,
	/// call centre, plugins, administration) and in it the screens of that group the user has the
	/// rights for. The chosen screen fills the rest of the window and gets the window's keys and
	/// mouse wheel; it is told when it is shown and hidden.
	/// </summary>
	public partial class ScreenPlaces : UserControl
	{
		/// <summary>A place: the right that opens it, its caption, and how its screen is made.</summary>
		public class Place
		{
			public readonly ERoleRights Right;
			public readonly string LangKey;
			public readonly string Caption;
			public readonly Func<Control> Create;
			public readonly Place[] Screens;

			public Place(ERoleRights right, string langkey, string caption, Func<Control> create, params Place[] screens)
			{
				Right = right;
				LangKey = langkey;
				Caption = caption;
				Create = create;
				Screens = screens;
			}

			public string Text { get { return Lang.Get(LangKey, Caption); } }
		}

		/// <summary>
		/// The groups and their screens, by the right of each (ERoleRights). A screen joins its
		/// group here with the right that shows it.
		/// </summary>
		public static readonly Place[] Groups = new Place[]
		{
			new Place(ERoleRights.ViewOffice, "cli.modules.office.caption", "Офис", null,
				new Place(ERoleRights.ViewOfficePersonels, "cli.modules.office.personal.caption", "Сотрудники", () => new galriTra.Office.Personal.PersonalControl()),
				new Place(ERoleRights.ViewOfficeStatistics, "cli.modules.office.stat.caption", "Статистика", () => new galriTra.Office.Stat.lanvariaStatControl()),
				new Place(ERoleRights.ViewOfficeClients, "cli.modules.office.contacts.caption", "Контакты", () => new lanvariaOfficeClients()),
				new Place(ERoleRights.ViewOfficeCabinet, "cli.modules.office.cab.caption", "Кабинет", () => new CabinetMessageLogControl()),
				new Place(ERoleRights.ViewOfficeRedirect, "cli.modules.office.redirect.caption", "Переадресация", () => new galriTra.Office.Redirection.RedirectionControl()),
				new Place(ERoleRights.ViewOfficeScheduler, "cli.modules.office.scheduler.caption", "Планировщик", () => new galriTra.Office.Scheduler.TaskSchedulerControl()),
				new Place(ERoleRights.ViewOffice, "cli.modules.phone.videoconf.title", "Конференция", () => new galriTra.Controls.VideoConferenceControl())
			),

			new Place(ERoleRights.ViewCallCenter, "cli.modules.callcenter.caption", "Колл-центр", null,
				new Place(ERoleRights.ViewCallCenterOperators, "cli.modules.cc.operators.tab.header", "Операторы", () => new galriTra.CallCenter.Operators.CCOperators()),
				new Place(ERoleRights.ViewCallCenterProjects, "cli.modules.cc.projects.tab.header", "Проекты", () => new galriTra.CallCenter.Projects.CallCenterProjects()),
				new Place(ERoleRights.ViewCallCenterLists, "cli.modules.cc.lists.tab.header", "Таблицы абонентов", () => new galriTra.CallCenter.Lists.ParentCallcenterLists()),
				new Place(ERoleRights.ViewCallCenterScripts, "cli.modules.cc.scripts.tab.header", "Сценарии", () => new galriTra.Management.ScriptRedactors.BaseControl(true)),
				new Place(ERoleRights.ViewCallCenterTasks, "cli.modules.cc.tasks.tab.header", "Задачи", () => new galriTra.CallCenter.Tasks.CCTasksControl()),
				new Place(ERoleRights.ViewCallCenterResources, "cli.modules.cc.resources.tab.header", "Ресурсы", () => new galriTra.CallCenter.Resources.BaseResourceControl()),
				new Place(ERoleRights.ViewCallCenterWorkplace, "cli.modules.cc.workplace.tab.header", "Рабочее место оператора", () => new galriTra.CallCenter.Workplace.CCWorkplaceControl()),
				new Place(ERoleRights.ViewCallCenterControlEvents, "cli.modules.cc.cevents.tab.header", "Контрольные события", () => new galriTra.CallCenter.Events.ParentCallcenterEvents()),
				new Place(ERoleRights.ViewCallCenterIndicators, "cli.modules.cc.indicators.tab.header", "Индикаторы", () => new galriTra.CallCenter.Indicators.ParentCallcenterIndicators()),
				new Place(ERoleRights.ViewCallCenterStat, "cli.modules.cc.stat.tab.header", "Статистика", () => new galriTra.CallCenter.Statistics.CallCenterStatistics()),
				new Place(ERoleRights.ViewCallCenterReports, "cli.modules.cc.reports.tab.header", "Отчеты сценариев", () => new galriTra.CallCenter.Reports.BaseReportControl())
			),

			new Place(ERoleRights.ViewPlugins, "cli.modules.plugins.caption", "Плагины", null
			),

			new Place(ERoleRights.ViewAdmin, "cli.modules.admin.caption", "Администрирование", null,
				new Place(ERoleRights.ViewAdminUsers, "cli.modules.admin.users.caption", "Пользователи", () => new galriTra.Admin.Users.AdminUserViewControl()),
				new Place(ERoleRights.ViewAdminOfficeMap, "cli.modules.admin.map.caption", "Карта сети", () => new galriTra.Admin.Workplaces.ParentAdminWorkplaces()),
				new Place(ERoleRights.ViewAdminLines, "cli.modules.admin.lines.caption", "Линии", () => new galriTra.Admin.Lines.ParentAdminLines()),
				new Place(ERoleRights.ViewAdminRights, "cli.modules.admin.rights.caption", "Права", () => new galriTra.Admin.Rights.AdminRightsControl()),
				new Place(ERoleRights.ViewAdminInnerNumbers, "cli.modules.admin.numbers.caption", "Внутренние номера", () => new galriTra.Admin.Numbers.InnerNumbersControl()),
				new Place(ERoleRights.ViewAdminSettings, "cli.modules.admin.settings.caption", "Настройки", () => new galriTra.Admin.Settings.AdminSettingsControl()),
				new Place(ERoleRights.ViewAdminScripts, "cli.modules.admin.scripts.caption", "Сценарии", () => new galriTra.Management.ScriptRedactors.BaseControl(false)),
				new Place(ERoleRights.ViewAdminMonitoring, "cli.modules.admin.monitoring.caption", "Мониторинг", () => new galriTra.Office.Monitoring.MonitoringControl()),
				new Place(ERoleRights.ViewAdminMobileMasks, "cli.modules.admin.mobile.masks.caption", "Мобильные номера", () => new galriTra.Mobile.lanvariaDisabledNumbersControl()),
				new Place(ERoleRights.ViewAdminMobileStatistics, "cli.modules.admin.mobile.stat.caption", "Мобильная статистика", () => new galriTra.Mobile.MobileNumbersControl()),
				new Place(ERoleRights.ViewAdminPlugins, "cli.modules.admin.plugins.caption", "Плагины", () => new galriTra.Admin.Plugins.AdminPluginsMainControl()),
				new Place(ERoleRights.ViewAdmin, "cli.modules.admin.hardware.caption", "Оборудование", () => new galriTra.Admin.Hardware.ParentAdminHardware()),
				new Place(ERoleRights.ViewAdmin, "cli.modules.admin.clientforms.caption", "Формы клиентов", () => new galriTra.Admin.ClientForms.ClientFormsControl())
			),
		};

		private readonly Panel m_Nav = new Panel();
		private readonly Panel m_Area = new Panel();
		private readonly Dictionary<Place, Control> m_Screens = new Dictionary<Place, Control>();
		private readonly List<Place> m_Shown = new List<Place>();
		private Control m_Current;

		/// <param name="admin">Whether the administration group has a place (only in the full main window).</param>
		public ScreenPlaces(bool admin, EColorGroup colors)
		{
			m_Nav.Dock = DockStyle.Left;
			m_Nav.Width = 180 + SystemInformation.VerticalScrollBarWidth;
			m_Nav.AutoScroll = true;
			m_Nav.BackColor = ClientColors.c_MainColor[(int)colors];
			m_Area.Dock = DockStyle.Fill;
			m_Area.BackColor = Color.White;
			Controls.Add(m_Area);
			Controls.Add(m_Nav);

			int y = 8;
			foreach (Place g in Groups)
			{
				if (g.Right == ERoleRights.ViewAdmin && !admin) continue;
				if (!MayView(g.Right)) continue;
				y = AddButton(g, y, 8, true);
				foreach (Place s in g.Screens)
				{
					if (MayView(s.Right)) y = AddButton(s, y, 20, false);
				}
				foreach (Place s in WebPlaces(g)) y = AddButton(s, y, 20, false);
				y += 8;
			}
		}

		private int AddButton(Place p, int y, int x, bool group)
		{
			lanvariaButton b = new lanvariaButton();
			b.Text = p.Text;
			b.Tag = p;
			b.Location = new Point(x, y);
			b.Size = new Size(m_Nav.Width - x - 8, group ? 26 : 22);
			b.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			b.Enabled = p.Create != null || group;
			b.Click += delegate { ShowPlace(p); };
			m_Nav.Controls.Add(b);
			m_Shown.Add(p);
			return y + b.Height + 4;
		}

		/// <summary>Whether the user sees the place of this right: administrators see all.</summary>
		public static bool MayView(ERoleRights right)
		{
			CUser u = ClientStatic.User;
			if (u == null) return false;
			if (u.UserType == EUserType.Administrator || u.UserType == EUserType.SuperAdmin) return true;
			return u.RightIsSet(right.ToString());
		}

		/// <summary>The places shown, groups and screens, in their order.</summary>
		public Place[] ShownPlaces { get { return m_Shown.ToArray(); } }

		/// <summary>The screen shown now, or null.</summary>
		public Control CurrentScreen { get { return m_Current; } }

		/// <summary>Shows the screen of the place (made the first time); a group without one shows nothing.</summary>
		public void ShowPlace(Place p)
		{
			Control c;
			if (!m_Screens.TryGetValue(p, out c))
			{
				c = p.Create == null ? null : p.Create();
				if (c != null)
				{
					c.Dock = DockStyle.Fill;
					c.Visible = false;
					m_Area.Controls.Add(c);
				}
				m_Screens[p] = c;
			}
			if (c == m_Current) return;
			if (m_Current != null)
			{
				if (m_Current is IClientControl) ((IClientControl)m_Current).ClientHide();
				m_Current.Visible = false;
			}
			m_Current = c;
			if (c != null)
			{
				c.Visible = true;
				if (c is IClientControl) ((IClientControl)c).ClientShow();
			}
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			if (m_Current is IClientKeyDown) ((IClientKeyDown)m_Current).KeyDownFromMainForm(e);
		}

		public void KeyUpFromMainForm(KeyEventArgs e)
		{
			if (m_Current is IgalriTraKeyUp) ((IgalriTraKeyUp)m_Current).KeyUpFromMainForm(e);
		}

		public void MouseWheelFromMainForm(MouseEventArgs e)
		{
			if (m_Current is IoktellMouseWheel) ((IoktellMouseWheel)m_Current).MouseWheelFromMainForm(e);
		}

		/// <summary>Tells the screen shown that it is hidden (the window closes).</summary>
		public void HideCurrent()
		{
			if (m_Current is IClientControl) ((IClientControl)m_Current).ClientHide();
		}
	}
}

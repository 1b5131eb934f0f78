using System;

namespace lanvaria.Objects
{
	/// <summary>
	/// An entry of the client's main menu: a plugin's form (IdPlugin, IdForm) or a web page
	/// (AddressString, with [user_guid] … filled in), its texts, order, whether it is on, and
	/// whether everyone sees it by default (the users set apart are kept by the server).
	/// </summary>
	[Serializable]
	public class CPluginMenuModuleInfo
	{
		public enum EMenuPluginType
		{
			StartMenuItem = 0,
			Module = 1,
			Web = 2,
		}

		public Guid Id;
		public EMenuPluginType Type;
		public Guid IdPlugin;
		public Guid IdForm;
		public string AddressString = "";
		public string MenuItemText = "";
		public string StartHeaderText = "";
		public string Description = "";
		public string HelpLink = "";
		public int OrderIndex;
		public bool Enabled = true;
		public bool VisibleAllDefault = true;

		public CPluginMenuModuleInfo()
		{
		}

		/// <summary>A copy (the editor works on one).</summary>
		public CPluginMenuModuleInfo(CPluginMenuModuleInfo other)
		{
			Id = other.Id;
			Type = other.Type;
			IdPlugin = other.IdPlugin;
			IdForm = other.IdForm;
			AddressString = other.AddressString;
			MenuItemText = other.MenuItemText;
			StartHeaderText = other.StartHeaderText;
			Description = other.Description;
			HelpLink = other.HelpLink;
			OrderIndex = other.OrderIndex;
			Enabled = other.Enabled;
			VisibleAllDefault = other.VisibleAllDefault;
		}

		/// <summary>The kind as the menu list shows it.</summary>
		public string TypeString
		{
			get { return Type == EMenuPluginType.Web ? Lang.Get("cli.menutype.web", "Веб-страница") : Type == EMenuPluginType.Module ? Lang.Get("cli.menutype.plugin", "Plugin-модуль") : ""; }
		}

		public override string ToString()
		{
			return MenuItemText;
		}
	}
}

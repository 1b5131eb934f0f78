using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using galriTra.Browser;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Plugins;

namespace galriTra
{
	public partial class ScreenPlaces
	{
		/// <summary>
		/// The web pages of the main menu in a group: in the office, the additional item of the
		/// general settings (b_ShowAdditionalMenu, s_MenuItemName, s_MenuItemWebAddress); in the
		/// plugins, the menu entries that are web pages or plugin forms, enabled and seen by this user
		/// (everyone but the users set apart, or only those), in their order. A web page opens in a
		/// browser tab of the configured engine at its address, the user's values filled in; a form
		/// in the page of a plugin module.
		/// </summary>
		private static List<Place> WebPlaces(Place group)
		{
			List<Place> places = new List<Place>();
			try
			{
				if (group.Right == ERoleRights.ViewOffice)
				{
					Hashtable ht = (Hashtable)ClientStatic.CP.Admin_SettingsCommonGet()[0];
					if (Convert.ToInt32(ht["b_ShowAdditionalMenu"]) != 0)
						places.Add(WebPlace(group.Right, Convert.ToString(ht["s_MenuItemName"]), Convert.ToString(ht["s_MenuItemWebAddress"])));
				}
				else if (group.Right == ERoleRights.ViewPlugins)
				{
					List<CPluginMenuModuleInfo> menus = new List<CPluginMenuModuleInfo>();
					foreach (CPluginMenuModuleInfo m in ClientStatic.CP.Admin_PluginMenuModules_GetAll())
					{
						if (!m.Enabled || m.Type == CPluginMenuModuleInfo.EMenuPluginType.StartMenuItem) continue;
						bool setApart = ClientStatic.CP.Admin_PluginMenuModules_GetNegativeUsers(m.Id).Contains(ClientStatic.User.ID);
						if (m.VisibleAllDefault != setApart) menus.Add(m);
					}
					menus.Sort((a, b) => a.OrderIndex.CompareTo(b.OrderIndex));
					foreach (CPluginMenuModuleInfo m in menus) places.Add(m.Type == CPluginMenuModuleInfo.EMenuPluginType.Web ? WebPlace(group.Right, m.MenuItemText, m.AddressString) : ModulePlace(group.Right, m));
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
			return places;
		}

		private static Place WebPlace(ERoleRights right, string caption, string address)
		{
			return new Place(right, "", caption, delegate
			{
				IBackBrowserControl page = BrowserPage.CreateBackControl();
				page.TabCaption = caption;
				// The engines navigate a page whose window exists (IE and Awesomium drop the address before).
				((Control)page).CreateControl();
				page.Navigate(FillUserValues(address));
				return (Control)page;
			});
		}

		/// <summary>
		/// A plugin's form (IdPlugin, IdForm) in 029's page of a plugin module: the control the
		/// plugin makes for an xml naming the plugin and the form (as the script editor asks a
		/// plugin for a form's parameters), from its loader running in this client, or loaded from
		/// the client's plugin folder (what the server's Plugins event placed there) as registered.
		/// </summary>
		private static Place ModulePlace(ERoleRights right, CPluginMenuModuleInfo m)
		{
			return new Place(right, "", m.MenuItemText, delegate
			{
				PluginLoader loader = PluginWrapper.GetPluginLoader(m.IdPlugin);
				foreach (CPluginInfo p in ClientStatic.GetPluginInfos())
					if (loader == null && p.Id == m.IdPlugin) loader = PluginWrapper.GetPluginLoader(Path.Combine(PluginWrapper.BasePath, p.Path), (int)p.LoadType, (int)p.LogMode);
				if (loader == null)
				{
					ClientStatic.Notify.ShowWarning(Lang.Get("cli.modules.admin.plugins.notify.notfound", "Выбранный внешний модуль отсутствует на клиентском компьютере.\nНеобходимо произвести обновление."));
					return null;
				}
				CMapperXmlItemSet set = new CMapperXmlItemSet();
				set.Name = "showform";
				set.Add(CMapperXmlItem.GetItem("idplugin", m.IdPlugin));
				set.Add(CMapperXmlItem.GetItem("idform", m.IdForm));
				CMapperXmlItemSetCollection xml = new CMapperXmlItemSetCollection();
				xml.Add(set);
				return new galriTra.PluginViewer.PluginViewerMainPage(loader, CMapperXmlItemSetCollection.ToXml("form", xml));
			});
		}

		/// <summary>The address with the user's values in place of [user_guid], [user_login], [user_pass], [user_name].</summary>
		public static string FillUserValues(string address)
		{
			CUser u = ClientStatic.User;
			return address.Replace("[user_guid]", u.ID.ToString()).Replace("[user_login]", u.Login)
				.Replace("[user_pass]", LoginForm.LoggedPassword).Replace("[user_name]", u.Name);
		}
	}
}

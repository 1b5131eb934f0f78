using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using galriTra.Browser;
using lanvaria.Classes;
using lanvaria.Objects;

namespace galriTra
{
	public partial class ScreenPlaces
	{
		/// <summary>
		/// The web pages of the main menu in a group: in the office, the additional item of the
		/// general settings (b_ShowAdditionalMenu, s_MenuItemName, s_MenuItemWebAddress); in the
		/// plugins, the menu entries that are web pages, enabled and seen by this user (everyone but
		/// the users set apart, or only those), in their order. Each opens in a browser tab of the
		/// configured engine at its address, the user's values filled in.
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
						if (!m.Enabled || m.Type != CPluginMenuModuleInfo.EMenuPluginType.Web) continue;
						bool setApart = ClientStatic.CP.Admin_PluginMenuModules_GetNegativeUsers(m.Id).Contains(ClientStatic.User.ID);
						if (m.VisibleAllDefault != setApart) menus.Add(m);
					}
					menus.Sort((a, b) => a.OrderIndex.CompareTo(b.OrderIndex));
					foreach (CPluginMenuModuleInfo m in menus) places.Add(WebPlace(group.Right, m.MenuItemText, m.AddressString));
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

		/// <summary>The address with the user's values in place of [user_guid], [user_login], [user_pass], [user_name].</summary>
		public static string FillUserValues(string address)
		{
			CUser u = ClientStatic.User;
			return address.Replace("[user_guid]", u.ID.ToString()).Replace("[user_login]", u.Login)
				.Replace("[user_pass]", LoginForm.LoggedPassword).Replace("[user_name]", u.Name);
		}
	}
}

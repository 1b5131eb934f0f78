using System;
using System.Collections;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Plugins.Connection;

namespace lanvaria.Plugins
{
	/// <summary>
	/// The handler's answers: the plugins' queries, the phone events passed on to the plugins that
	/// asked for them (m_Links), and the plugin interaction messages of the server.
	/// </summary>
	public partial class PluginQueryHandler
	{
		/// <summary>
		/// A plugin's query (a "queries" collection of named sets): each set is answered with a
		/// "commonresult"; the commands of the query layer join here with their server calls.
		/// </summary>
		private string plugin_OnQuery(object sender, string xml)
		{
			CMapperXmlItemSetCollection coll = CMapperXmlItemSetCollection.FromXml(xml);
			CMapperXmlItemSetCollection res = new CMapperXmlItemSetCollection();
			int n = coll == null ? 1 : coll.Count;
			for (int i = 0; i < n; i++)
			{
				// The file commands (019 FileManager: upload, download, delete, list on the server) answer their set.
				if (coll != null)
				{
					CMapperXmlItemSetCollection one = new CMapperXmlItemSetCollection();
					one.Add(coll[i]);
					CMapperXmlItemSet answer = galriTra.Connection.FileManager.ExecQuery(one)[0];
					if (answer.Count > 0)
					{
						res.Add(answer);
						continue;
					}
				}
				EQueryResult r = coll == null ? EQueryResult.ErrorInputXml : EQueryResult.UnknownCommand;
				CMapperXmlItemSet set = new CMapperXmlItemSet();
				set.Name = "commonresult";
				set.Add(CMapperXmlItem.GetItem("resultcode", ((int)r).ToString(), r.ToString()));
				res.Add(set);
			}
			return CMapperXmlItemSetCollection.ToXml("results", res);
		}

		/// <summary>Passes the event to the plugins that asked for events of this kind.</summary>
		private void SendEvent(string link, string name, params object[] namevalues)
		{
			ArrayList loaders = (ArrayList)m_Links[link];
			if (loaders.Count == 0) return;
			CMapperXmlItemSet set = new CMapperXmlItemSet();
			set.Name = name;
			for (int i = 0; i + 1 < namevalues.Length; i += 2)
				set.Add(CMapperXmlItem.GetItem((string)namevalues[i], namevalues[i + 1] == null ? "" : namevalues[i + 1].ToString()));
			CMapperXmlItemSetCollection coll = new CMapperXmlItemSetCollection("event");
			coll.Add(set);
			string xml = CMapperXmlItemSetCollection.ToXml("events", coll);
			foreach (PluginLoader ldr in loaders.ToArray())
			{
				try { ldr.DoQuery(xml); }
				catch (Exception ex) { galriTra.ClientStatic.Log("Plugin event " + name, ex); }
			}
		}

		private void HAL_OnACMStarted() { SendEvent("phoneevent", "acmstarted"); }
		private void HAL_OnACMFinished() { SendEvent("phoneevent", "acmfinished"); }
		private void HAL_OnCommStarted(CAbonentInfo param) { SendEvent("phoneevent", "commstarted", "abonent", param); }
		private void HAL_OnCommStopped() { SendEvent("phoneevent", "commstopped"); }
		private void HAL_OnFaxStarted(string descr, bool issending) { SendEvent("phoneevent", "faxstarted", "description", descr, "issending", issending); }
		private void HAL_OnFaxStopped() { SendEvent("phoneevent", "faxstopped"); }
		private void HAL_OnFaxFilesReceived(string requestedpath, bool success, string errorstring, string[] filepaths)
		{
			SendEvent("phoneevent", "faxfilesreceived", "path", requestedpath, "success", success, "error", errorstring, "files", String.Join(";", filepaths ?? new string[0]));
		}
		private void HAL_OnFlashHold(EFlashHoldType type) { SendEvent("phoneevent", "flashhold", "type", type); }
		private void HAL_OnLineStateChange(Guid idline, ELineState lstate) { SendEvent("phoneevent", "linestate", "idline", idline, "state", lstate); }
		private void HAL_OnChainStateChange(Guid idline, Guid idchain, bool isenter, bool stopfromhookup)
		{
			SendEvent("phoneevent", "chainstate", "idline", idline, "idchain", idchain, "isenter", isenter, "stopfromhookup", stopfromhookup);
		}
		private void HAL_OnRingStarted(CRingCallerInfo info) { SendEvent("phoneevent", "ringstarted", "caller", info); }
		private void HAL_OnRingFinished() { SendEvent("phoneevent", "ringfinished"); }
		private void HAL_OnConference(object[] param) { SendEvent("conferenceevent", "conference", "args", param == null ? 0 : param.Length); }

		/// <summary>The server's plugin interaction message {plugin id, xml}: to that plugin.</summary>
		private void CP_PluginInteraction(object[] param)
		{
			self_PluginInteraction(param);
		}

		/// <summary>A plugin interaction message {plugin id, xml} of this client: to that plugin.</summary>
		private void self_PluginInteraction(object[] param)
		{
			if (param == null || param.Length < 2 || !(param[0] is Guid)) return;
			PluginLoader ldr = m_Loaders[(Guid)param[0]] as PluginLoader;
			if (ldr == null) return;
			try { ldr.DoQuery(param[1] as string); }
			catch (Exception ex) { galriTra.ClientStatic.Log("Plugin interaction", ex); }
		}
	}
}

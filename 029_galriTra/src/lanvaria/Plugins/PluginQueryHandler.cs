/*
 * Sets up a single shared plugin query handler, created by Init and reached through Handler. The
 * constructor prepares subscription lists keyed by event category and a table of plugin loaders
 * keyed by connection id. It subscribes to PluginWrapper loader creation and destruction so that
 * one query delegate is attached to each loader while that loader is tracked. It also subscribes
 * to HAL telephony and fax events and to PluginInteraction messages from the server. A dialog form
 * and a module control are supplied later through the Register methods.
 */
#region include(s)

using System;
using System.Windows.Forms;
using System.Collections;
using lanvaria.Plugins;

#endregion

namespace lanvaria.Plugins
{
	/// <summary>
	/// Обработчик запросов к плагину
	/// </summary>
	public partial class PluginQueryHandler
	{
		#region Singleton
		/// <summary>
		/// Ссылка на данный синглтон
		/// </summary>
		private static PluginQueryHandler m_HandlerObject;

		/// <summary>
		/// Получить инстанцию
		/// </summary>
		public static PluginQueryHandler Handler
		{
			get
			{
				// The static field starts out null, so this returns null until Init has been
				// called.
				return m_HandlerObject;
			}
		}

		public static void Init()
		{
			// Each call builds a new instance, and its constructor runs every subscription again.
			m_HandlerObject = new PluginQueryHandler();
		}

		#endregion

		/// <summary>
		/// Подписки на события
		/// </summary>
		private System.Collections.Hashtable m_Links;

		/// <summary>
		/// Лоадеры плагинов по коду подключения
		/// </summary>
		private System.Collections.Hashtable m_Loaders;

		private PluginQueryInvokerDetailed h_PluginQuery;

		private lanvaria.Service.ICPInternal m_CP;

		private lanvaria.Objects.CommonHandler h_PluginInteraction;

		private lanvaria.Objects.CommonHandler h_cPluginInteraction;

		private galriTra.Controls.OperatorCard.PluginDialogForm m_DialogForm;

		private galriTra.PluginViewer.PluginViewerMainPage m_ModuleCtrl;

		/// <summary>
		/// Конструктор обработчика
		/// </summary>
		public PluginQueryHandler()
		{
			// The table maps an event category string to an ArrayList of subscriptions.
			m_Links = new System.Collections.Hashtable();
			// The four known categories get empty lists up front, so looking up one of these keys
			// finds a list and not the null that Hashtable returns for a missing key.
			m_Links["phoneevent"] = new System.Collections.ArrayList();
			m_Links["conferenceevent"] = new System.Collections.ArrayList();
			m_Links["operatorstates"] = new System.Collections.ArrayList();
			m_Links["userevent"] = new System.Collections.ArrayList();

			// Filled by PluginWrapper_LoaderCreated and emptied by PluginWrapper_LoaderDestroyed,
			// keyed by the connection Guid.
			m_Loaders = new System.Collections.Hashtable();

			// This one delegate instance is attached to every created loader and detached from it
			// when that loader is destroyed.
			h_PluginQuery = new PluginQueryInvokerDetailed(plugin_OnQuery);

			PluginWrapper.ClearStaticEvents();
			PluginWrapper.LoaderCreated += new LoaderCreatedInvoker(PluginWrapper_LoaderCreated);
			PluginWrapper.LoaderDestroyed += new LoaderDestroyedInvoker(PluginWrapper_LoaderDestroyed);


			lanvaria.Plugins.Connection.HAL.StartHandlePhoneEvents();

			lanvaria.Plugins.Connection.HAL.ClearStaticEvents();
			lanvaria.Plugins.Connection.HAL.OnACMStarted +=new Lanvaria.Common.Utils.MethodInvokerSimple(HAL_OnACMStarted);
			lanvaria.Plugins.Connection.HAL.OnACMFinished +=new Lanvaria.Common.Utils.MethodInvokerSimple(HAL_OnACMFinished);
			lanvaria.Plugins.Connection.HAL.OnCommStarted +=new lanvaria.Plugins.Connection.CommStartedHandler(HAL_OnCommStarted);
			lanvaria.Plugins.Connection.HAL.OnCommStopped +=new lanvaria.Plugins.Connection.CommStoppedHandler(HAL_OnCommStopped);
			lanvaria.Plugins.Connection.HAL.OnFaxStarted +=new lanvaria.Plugins.Connection.FaxStartedHandler(HAL_OnFaxStarted);
			lanvaria.Plugins.Connection.HAL.OnFaxStopped +=new Lanvaria.Common.Utils.MethodInvokerSimple(HAL_OnFaxStopped);
			lanvaria.Plugins.Connection.HAL.OnFaxFilesReceived +=new lanvaria.Plugins.Connection.FaxFilesReceivedHandler(HAL_OnFaxFilesReceived);
			lanvaria.Plugins.Connection.HAL.OnFlashHold +=new lanvaria.Plugins.Connection.FlashHoldHandler(HAL_OnFlashHold);
			lanvaria.Plugins.Connection.HAL.OnLineStateChange +=new lanvaria.Plugins.Connection.LineStateHandler(HAL_OnLineStateChange);
			lanvaria.Plugins.Connection.HAL.OnChainStateChange +=new lanvaria.Plugins.Connection.ChainStateHandler(HAL_OnChainStateChange);
			lanvaria.Plugins.Connection.HAL.OnRingStarted +=new lanvaria.Plugins.Connection.RingStartedHandler(HAL_OnRingStarted);
			lanvaria.Plugins.Connection.HAL.OnRingFinished +=new Lanvaria.Common.Utils.MethodInvokerSimple(HAL_OnRingFinished);
			lanvaria.Plugins.Connection.HAL.OnConference +=new lanvaria.Objects.CommonHandler(HAL_OnConference);

			h_PluginInteraction = new lanvaria.Objects.CommonHandler(CP_PluginInteraction);
			h_cPluginInteraction = new lanvaria.Objects.CommonHandler(self_PluginInteraction);

			// Only h_PluginInteraction is registered with the server callback here, for
			// PluginInteraction messages.
			galriTra.ClientStatic.Callback.HandleEvent(lanvaria.Objects.EMessageFromServerToClient.PluginInteraction, h_PluginInteraction);

			// The CP reference is read from ClientStatic after all subscriptions are in place.
			m_CP = galriTra.ClientStatic.CP;

		}

		/// <summary>
		/// Обработчик создания лоадера
		/// </summary>
		/// <param name="id">Код подключения</param>
		private void PluginWrapper_LoaderCreated(Guid id, PluginLoader ldr)
		{
			// The Hashtable indexer replaces any loader already stored under the same id, where
			// Add would throw.
			m_Loaders[id] = ldr;
			ldr.OnQueryDetailed += h_PluginQuery;

		}

		/// <summary>
		/// Обработчик уничтожения лоадера
		/// </summary>
		/// <param name="id">Код подключения</param>
		private void PluginWrapper_LoaderDestroyed(Guid id, PluginLoader ldr)
		{
			// The query delegate is detached first, and Hashtable.Remove does nothing if the id is
			// not present.
			ldr.OnQueryDetailed -= h_PluginQuery;
			m_Loaders.Remove(id);
		}

		#region DialogForm
		/// <summary>
		/// Регистрация диалоговой формы
		/// </summary>
		/// <param name="frm"></param>
		public void RegisterDialogForm(galriTra.Controls.OperatorCard.PluginDialogForm frm)
		{
			// A later registration replaces the stored form.
			m_DialogForm = frm;
		}

		/// <summary>
		/// Регистрация компонента
		/// </summary>
		/// <param name="ctrl"></param>
		public void RegisterModuleControl(galriTra.PluginViewer.PluginViewerMainPage ctrl)
		{
			// A later registration replaces the stored control.
			m_ModuleCtrl = ctrl;
		}
		#endregion
	}
}

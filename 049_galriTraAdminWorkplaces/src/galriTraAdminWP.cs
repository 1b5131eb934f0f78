/*
 * An admin control for editing a map of workplaces: regions, rooms, servers, computers, phones and
 * gates. It has three tabs (map, properties, test and save), and all their child controls share
 * MainPanel. Each tab change shows one child and hides the one before it, and m_CurrentControl
 * tracks which child is visible. ClientShow loads the map once, offers a reload when it is no
 * longer current, and asks the server for the "WP" edit lock. ClientHide gives the lock back only
 * when there are no unsaved edits. The same file also holds shared drawing sizes and a converter
 * from old object types to new ones.
 */
using System;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces
{
	/// <summary>
	/// Класс предстваляет собой контрол администратора для редактирования рабочих мест.
	/// </summary>
	public class galriTraAdminWP : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, IgalriTraKeyUp, IoktellMouseWheel
	{
		/// <summary>
		/// Tab strip; its ActiveTabIndex selects the view: 0 map, 1 properties, 2 test and save.
		/// Handlers below switch views by setting this index and rely on the TabChange handler to
		/// do the work.
		/// </summary>
		private galriTra.Controls.lanvariaTabPanel Tab;
		/// <summary>
		/// Created in the constructor rather than by the designer, and docked to fill MainPanel.
		/// </summary>
		private Drawing.WPEditorControl WPEditor;
		/// <summary>
		/// Host for the editor, the property pages and the test/save page; each fills the panel and
		/// is shown or hidden in turn.
		/// </summary>
		private System.Windows.Forms.Panel MainPanel;

		/// <summary>
		/// Registered for the server message AdminTestLineAction in ClientShow and removed in
		/// ClientHide.
		/// </summary>
		private lanvaria.Objects.CommonHandler h_AdminTestLineAction;
		/// <summary>
		/// Wraps Self_OnAdminTestLineAction; CP_OnAdminTestLineAction hands it to
		/// ResourceCounter.StartThread.
		/// </summary>
		private lanvaria.Objects.CommonHandler h_AdminTestLineActionClient;
		private System.ComponentModel.Container components = null;

		public galriTraAdminWP()
		{
			// Must run before SetLanguage, which writes to Tab.
			InitializeComponent();

			SetLanguage();

			this.Tab.BackColor = ClientColors.c_MainColor[3];

			WPEditor = new Drawing.WPEditorControl();
			WPEditor.Dock = DockStyle.Fill;
			WPEditor.Parent = MainPanel;

			// Both handlers are created once and kept in fields, so UnhandleEvent in ClientHide
			// receives the same instance that HandleEvent registered.
			h_AdminTestLineAction = new lanvaria.Objects.CommonHandler(CP_OnAdminTestLineAction);
			h_AdminTestLineActionClient = new lanvaria.Objects.CommonHandler(Self_OnAdminTestLineAction);

		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.Tab = new galriTra.Controls.lanvariaTabPanel();
			this.MainPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// Tab
			// 
			this.Tab.ActiveTabIndex = -1;
			this.Tab.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			this.Tab.Caption = "#Карта сети";
			this.Tab.Dock = System.Windows.Forms.DockStyle.Top;
			this.Tab.Location = new System.Drawing.Point(0, 0);
			this.Tab.Name = "Tab";
			this.Tab.Size = new System.Drawing.Size(800, 84);
			this.Tab.TabIndex = 0;
			this.Tab.TabChange += new System.EventHandler(this.Tab_TabChange);
			// 
			// MainPanel
			// 
			this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MainPanel.Location = new System.Drawing.Point(0, 84);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(800, 484);
			this.MainPanel.TabIndex = 1;
			// 
			// galriTraAdminWP
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.MainPanel);
			this.Controls.Add(this.Tab);
			this.Name = "galriTraAdminWP";
			this.Size = new System.Drawing.Size(800, 568);
			this.Load += new System.EventHandler(this.galriTraAdminWP_Load);
			this.ResumeLayout(false);

		}

		private void SetLanguage()
		{
			// The key is the prefix plus "tab.header", giving "cli.modules.admin.map.tab.header".
			this.Tab.Caption = Lang.Get( m_LangPref + "tab.header" , "Карта сети" );
		}

		/// <summary>
		/// Expects at least three elements: a ChannelEvent, a ChannelFullAddress and a Guid. Fewer
		/// elements or other types make the casts or the indexing throw. Each tab index then
		/// returns, so the method changes no state.
		/// </summary>
		private void Self_OnAdminTestLineAction(object[] param)
		{
			lanvaria.HAL.ChannelEvent data = (lanvaria.HAL.ChannelEvent)param[0];
			lanvaria.HAL.ChannelFullAddress addr = (lanvaria.HAL.ChannelFullAddress)param[1];
			Guid SessionKey = (Guid)param[2];

			if( this.Tab.ActiveTabIndex == 0 ) //Карта
				return;

			if( this.Tab.ActiveTabIndex == 1 ) //Свойства
				return;

			if( this.Tab.ActiveTabIndex == 2 ) //Тест и сохранение
				return;
		}

		/// <summary>
		/// Passes the server's parameter array unchanged to ResourceCounter.StartThread together
		/// with the client-side handler.
		/// </summary>
		public void CP_OnAdminTestLineAction(object[] param)
		{
			lanvaria.Service.ResourceCounter.StartThread(h_AdminTestLineActionClient, param);
		}


		#region IClientControl Members

		/// <summary>
		/// The child currently shown in MainPanel; null until the first tab change. Tab_TabChange
		/// uses it to hide the previous child, and it receives mouse-wheel forwarding.
		/// </summary>
		Control m_CurrentControl = null;
		/// <summary>
		/// True while this client holds the "WP" lock granted by Admin_SetMonopoly.
		/// </summary>
		bool Monopoly = false;

		public void ClientShow()
		{
			try
			{
				// Subscribed on every show; ClientHide unsubscribes with the same handler.
				ClientStatic.Callback.HandleEvent( lanvaria.Objects.EMessageFromServerToClient.AdminTestLineAction , h_AdminTestLineAction );

				// The first show loads the map from the database and skips the
				// stale check. It still reaches the map show and the lock request below, because
				// those lie outside this try block.
				bool firstLoaded = FirstLoad();

				// The stale check runs only on later shows, because FirstLoad has just loaded
				// fresh data on the first one.
				if( !firstLoaded && !WPEditor.IsActual )
				{
					bool resultCode = false;
					string note = "Перезагрузить карту из БД?\nВсе изменения будут отменены.";
					note = Lang.Get( m_LangPref + "notify.reloadmapquery" , note );

					// With no unsaved edits the reload happens without asking. Otherwise the user
					// must confirm, because the reload drops the edits.
					if( !WPEditor.ModifiedFlag ) resultCode = true;
					else if( lanvariaMB.ShowQuestion(note) == System.Windows.Forms.DialogResult.Yes ) resultCode = true;
					if( resultCode )
					{

						Guid CursorID = ClientStatic.CursorSet(Cursors.WaitCursor);
						// The finally clears the wait cursor even if ReloadDB throws; the outer
						// catch then logs the exception.
						try
						{
							WPEditor.ReloadDB();
						}
						finally
						{
							ClientStatic.CursorClear(CursorID);
						}

						// After a reload, a properties or test/save page that was showing is
						// closed with ClientHide and Hide, then forgotten.
						if( !(m_CurrentControl is Drawing.WPEditorControl) )
						{
							if( m_CurrentControl is IClientControl )
								(m_CurrentControl as IClientControl).ClientHide();
							m_CurrentControl.Hide();
							m_CurrentControl = null;
						}

						// Returns the view to the map tab.
						this.Tab.ActiveTabIndex = 0;
					}
				}
			}
			catch(Exception e2)
			{
				ClientStatic.Log(e2);
			}

			// Outside the try, so the map is shown even if loading failed.
			if( this.Tab.ActiveTabIndex == 0 )
				WPEditor.ClientShow();
			
			try
			{
				// Asks for the lock only while it is not held; a false reply leaves Monopoly
				// false, and the next show asks again.
				if( !Monopoly )
					Monopoly = ClientStatic.CP.Admin_SetMonopoly( "WP" );
			}
			catch( Exception exp )
			{
				ClientStatic.Log( exp );
			}

		}

		public void ClientHide()
		{
			try
			{
				if( this.Tab.ActiveTabIndex == 0 )
					WPEditor.ClientHide();

				// Unsaved edits keep the lock, and the user is warned that exclusive editing is
				// still active.
				if( WPEditor.ModifiedFlag && Monopoly )
				{
					string mess = "Вы находитесь в режиме монопольного редактирования карты офиса";
					mess = Lang.Get( m_LangPref + "notify.monopoly" , mess );
					ClientStatic.Notify.ShowWarning( mess );
				}
				
				// With no unsaved edits the lock is released. Monopoly is reset here, so the
				// next show asks for it again.
				if( !WPEditor.ModifiedFlag && Monopoly )
				{
					ClientStatic.CP.Admin_ClearMonopoly( "WP" );
					Monopoly = false;
				}
			}
			catch( Exception exp )
			{
				ClientStatic.Log( exp );
			}

			try
			{
				// In its own try, so the unsubscription happens even if releasing the lock threw.
				ClientStatic.Callback.UnhandleEvent( lanvaria.Objects.EMessageFromServerToClient.AdminTestLineAction , h_AdminTestLineAction );
			}
			catch(Exception e2)
			{
				ClientStatic.Log(e2);
			}
		}

		/// <summary>
		/// Routes keys by tab. Only the map tab marks the key as handled; tabs 1 and 2 forward it
		/// and leave Handled as the page sets it.
		/// </summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			if( this.Tab.ActiveTabIndex == 0 )
			{
				WPEditor.KeyDownFromMainForm(e);
				e.Handled = true;
			}
			
			else if( this.Tab.ActiveTabIndex == 1 )
			{
				if( ActivePropertyCtrl is galriTra.IClientKeyDown )
					(ActivePropertyCtrl as galriTra.IClientKeyDown).KeyDownFromMainForm( e );
			}
			
			else if( this.Tab.ActiveTabIndex == 2 )
			{
				if( tsCtrl != null )
					(tsCtrl as galriTra.IClientKeyDown).KeyDownFromMainForm( e );
			}
		}

		public void KeyUpFromMainForm(KeyEventArgs e)
		{
			if( this.Tab.ActiveTabIndex == 0 )
			{
				WPEditor.KeyUpFromMainForm(e);
				e.Handled = true;
			}
			
			else if( this.Tab.ActiveTabIndex == 1 )
			{
				if( ActivePropertyCtrl is galriTra.IgalriTraKeyUp )
					(ActivePropertyCtrl as galriTra.IgalriTraKeyUp).KeyUpFromMainForm( e );
			}
			
			else if( this.Tab.ActiveTabIndex == 2 )
			{
				if( tsCtrl is galriTra.IgalriTraKeyUp )
					(tsCtrl as galriTra.IgalriTraKeyUp).KeyUpFromMainForm( e );
			}
		}
		#endregion


		#region IoktellMouseWheel Members

		/// <summary>
		/// Forwarded only when the current child supports the mouse-wheel interface; otherwise the
		/// event is ignored.
		/// </summary>
		public void MouseWheelFromMainForm(MouseEventArgs e)
		{
			if( m_CurrentControl is IoktellMouseWheel )
				(m_CurrentControl as IoktellMouseWheel).MouseWheelFromMainForm( e );
		}


		#endregion
		
		/// <summary>
		/// Set once by FirstLoad and never reset here.
		/// </summary>
		bool m_WPAlreadyLoaded = false;
		/// <summary>
		/// Makes the Load setup run only once per instance.
		/// </summary>
		bool m_OnceLoaded = false;
		/// <summary>
		/// Returns true only on its first call. The flag is set before ReloadDB, so if that reload
		/// throws, later calls still return false and do not retry.
		/// </summary>
		private bool FirstLoad()
		{
			if(!this.m_WPAlreadyLoaded)
			{
				this.m_WPAlreadyLoaded = true;

				Guid CursorID = ClientStatic.CursorSet(Cursors.WaitCursor);
				try
				{
					WPEditor.ReloadDB();
				}
				finally
				{
					ClientStatic.CursorClear(CursorID);
				}

				this.Tab.ActiveTabIndex = 0;

				return true;
			}
			else return false;
		}

		private static string m_LangPref = "cli.modules.admin.map.";

		private void galriTraAdminWP_Load(object sender, System.EventArgs e)
		{
			if( !m_OnceLoaded )
			{
				m_OnceLoaded = true;
				// Double-clicking properties in the editor leads to WPEditor_OnPropertiesClicked,
				// which opens tab 1.
				WPEditor.OnPropertiesClicked += new galriTra.Admin.Workplaces.Drawing.PropertiesClicked_handler(WPEditor_OnPropertiesClicked);
				WPEditor.DrawStart();

				string tabcaption = "";
				tabcaption = Lang.Get( m_LangPref + "tab.map" , "Карта сети" );
				// The order tabs are added fixes their indices (map 0, properties 1, save 2),
				// which every index check in this class relies on.
				Tab.AddTab( tabcaption );
				tabcaption = Lang.Get( m_LangPref + "tab.properties" , "Свойства" );
				Tab.AddTab( tabcaption );
				tabcaption = Lang.Get( m_LangPref + "tab.save" , "Сохранение" );
				Tab.AddTab( tabcaption );
			}
		}

		/// <summary>
		/// Objects being edited on the properties tab. Setting it to null before a tab change
		/// suppresses the save prompt in Tab_TabChange.
		/// </summary>
		System.Collections.ArrayList propertyobjects = null;
		/// <summary>
		/// The property page in use; reset to null whenever the active tab is not 1.
		/// </summary>
		Control ActivePropertyCtrl = null;

		/// <summary>
		/// Property pages are created by CreatePropertyCtrl on first need, one per object type, and
		/// reused afterwards.
		/// </summary>
		PropertyPages.PropertyRegion pRegion = null;
		PropertyPages.PropertyRoom pRoom = null;
		PropertyPages.PropertyServer pServer = null;
		PropertyPages.PropertyComputer pComputer = null;
		PropertyPages.PropertyAnalog pAnalog = null;
		PropertyPages.PropertyUSB pUSB = null;
		PropertyPages.PropertyIP pIP = null;
		PropertyPages.PropertyVirtual pVirtual = null;
		PropertyPages.PropertyGate pGate = null;

		/// <summary>
		/// Test/save page, created on the first visit to tab 2.
		/// </summary>
		Sub.TestSave tsCtrl = null;
		private void Tab_TabChange(object sender, System.EventArgs e)
		{
			// Kept so the previous child can be hidden after the new one is shown.
			Control prevCtrl = m_CurrentControl;

			if( this.Tab.ActiveTabIndex == 0 ) //Карта
			{
				WPEditor.Show();
				WPEditor.ClientShow();
				m_CurrentControl = WPEditor;
			}
			else if( this.Tab.ActiveTabIndex == 1 ) //Свойства
			{
				bool PressToMap = false;

				// Reads the editor's selection again, overwriting any list that
				// WPEditor_OnPropertiesClicked stored.
				propertyobjects = this.WPEditor.GetSelectedObjectsForPropertyChange();
				if(propertyobjects != null)
				{
					if( propertyobjects.Count > 0 )
					{
						// The page is chosen by the first object's type, and the whole list goes
						// to that page; with a mixed selection the other objects still go to this
						// page.
						CObjectWP obj0 = (CObjectWP)propertyobjects[0];

						// A type with no case leaves ActivePropertyCtrl unchanged, which is null
						// when arriving from another tab. Nothing is shown then, yet PressToMap is
						// still set.
						switch(obj0.Type)
						{
							case EObjectWPType.wptypeServer:
								if(pServer == null)
									CreatePropertyCtrl(obj0.Type);
								// Server and gate pages get the script and ObjectLineHash; phone
								// pages get the groups and, except for USB, the script.
								pServer.Script = WPEditor.Script;
								pServer.ObjectLineHash = WPEditor.ObjectLineHash;
								ActivePropertyCtrl = pServer;
								break;

							case EObjectWPType.wptypeComputer:
								if(pComputer == null)
									CreatePropertyCtrl(obj0.Type);
								ActivePropertyCtrl = pComputer;
								break;

							case EObjectWPType.wptypeAnalogPhone:
								if(pAnalog == null)
									CreatePropertyCtrl(obj0.Type);
								pAnalog.Groups = WPEditor.Script.Groups;
								pAnalog.Script = WPEditor.Script;
								ActivePropertyCtrl = pAnalog;
								break;

							case EObjectWPType.wptypeUSBPhone:
								if(pUSB == null)
									CreatePropertyCtrl(obj0.Type);
								pUSB.Groups = WPEditor.Script.Groups;
								ActivePropertyCtrl = pUSB;
								break;

							case EObjectWPType.wptypeIpPhone:
								if(pIP == null)
									CreatePropertyCtrl(obj0.Type);
								pIP.Groups = WPEditor.Script.Groups;
								pIP.Script = this.WPEditor.Script;
								ActivePropertyCtrl = pIP;
								break;

							case EObjectWPType.wptypeVirtualPhone:
								if(pVirtual == null)
									CreatePropertyCtrl(obj0.Type);
								pVirtual.Groups = WPEditor.Script.Groups;
								pVirtual.Script = this.WPEditor.Script;
								ActivePropertyCtrl = pVirtual;
								break;

							case EObjectWPType.wptypeSipGate:
								if(pGate == null)
									CreatePropertyCtrl(obj0.Type);
								pGate.Script = WPEditor.Script;
								pGate.ObjectLineHash = WPEditor.ObjectLineHash;
								this.ActivePropertyCtrl = pGate;
								break;

							case EObjectWPType.wptypeRegion:
								if(pRegion == null)
									CreatePropertyCtrl(obj0.Type);
								ActivePropertyCtrl = pRegion;
								break;

							case EObjectWPType.wptypeRoom:
								if(pRoom == null)
									CreatePropertyCtrl(obj0.Type);
								ActivePropertyCtrl = pRoom;
								break;
						}

						if( ActivePropertyCtrl != null )
						{
							if( ActivePropertyCtrl is IWPPropertyCtrl )
								(ActivePropertyCtrl as IWPPropertyCtrl).Objects = propertyobjects;
							ActivePropertyCtrl.Show();
							if( ActivePropertyCtrl is IClientControl )
								(ActivePropertyCtrl as IClientControl).ClientShow();
						}

						// Set once the selection holds at least one object, whether or not a page
						// was found.
						PressToMap = true;
					}
					// With an empty list this becomes null, so the previous child is still hidden
					// below.
					m_CurrentControl = ActivePropertyCtrl;
				}

				if( !PressToMap )
				{
					// With no selection the view goes back to the map. BeginInvoke posts the
					// switch to run after this handler returns, rather than changing the tab from
					// inside its own change handler.
					this.BeginInvoke(new MethodInvoker(SwitchToMap),null);
				}
			}
			else if( this.Tab.ActiveTabIndex == 2 ) //Тест и сохранение
			{
				if(tsCtrl == null)
				{
					tsCtrl = new Sub.TestSave();
					tsCtrl.OnCloseClick += new ClosingHandler(tsCtrl_OnCloseClick);
					tsCtrl.OnLocate += new handler_Locate(tsCtrl_OnLocate);
					tsCtrl.Hide();
					tsCtrl.Height = 10;
					tsCtrl.Dock = DockStyle.Fill;
					tsCtrl.Parent = MainPanel;
				}
				m_CurrentControl = tsCtrl;
				// Reassigned on every visit, so the page always works on the editor's current
				// Script.
				tsCtrl.Script = this.WPEditor.Script;
				tsCtrl.Show();
				tsCtrl.ClientShow();
			}


			// Hides the previous child only when the view actually changed.
			if(m_CurrentControl != prevCtrl && prevCtrl != null )
			{
				if( prevCtrl is IClientControl )
					(prevCtrl as IClientControl).ClientHide();
				prevCtrl.Hide();

				// Leaving a property page with objects still set asks whether to save, but only if
				// the service setting enables it. Closing from the page itself skips this, because
				// pPropertyCtrl_OnCloseClick clears propertyobjects first.
				if( (prevCtrl is IWPPropertyCtrl) && propertyobjects != null )
				{
					if(lanvaria.Service.ServiceSettings.b_AskSavePropsWhenTabChange)
					{
						string mess = "Сохранить изменения свойств объекта?";
						mess = Lang.Get( m_LangPref + "notify.savepropquery" , mess );
						if(lanvariaMB.ShowQuestion( mess ) == DialogResult.Yes)
							(prevCtrl as IWPPropertyCtrl).SaveChanges();
					}
				}
			}

			// Keeps ActivePropertyCtrl tied to tab 1, which is why tab 1 finds it null when
			// entered from another tab.
			if(this.Tab.ActiveTabIndex != 1)
				this.ActivePropertyCtrl = null;
		}

		private void SwitchToMap()
		{
			Tab.ActiveTabIndex = 0;
		}

		/// <summary>
		/// Creates the page for the given type, stores it in the matching field, and adds it hidden
		/// and fill-docked to MainPanel. An unlisted type creates nothing.
		/// </summary>
		private void CreatePropertyCtrl(EObjectWPType type)
		{
			// One delegate is built lazily and shared by every page's OnCloseClick.
			if(this.Closing_handler == null)
			{
				this.Closing_handler = new ClosingHandler(pPropertyCtrl_OnCloseClick);
			}

			System.Windows.Forms.Control pCtrl = null;

			switch(type)
			{
				case EObjectWPType.wptypeRegion:
					pRegion = new galriTra.Admin.Workplaces.PropertyPages.PropertyRegion();
					pRegion.OnCloseClick += this.Closing_handler;
					pCtrl = pRegion;
					break;
				
				case EObjectWPType.wptypeRoom:
					pRoom = new galriTra.Admin.Workplaces.PropertyPages.PropertyRoom();
					pRoom.OnCloseClick += this.Closing_handler;
					pCtrl = pRoom;
					break;
				
				case EObjectWPType.wptypeServer:
					pServer = new galriTra.Admin.Workplaces.PropertyPages.PropertyServer();
					pServer.OnCloseClick += this.Closing_handler;
					pCtrl = pServer;
					break;
				
				case EObjectWPType.wptypeComputer:
					pComputer = new galriTra.Admin.Workplaces.PropertyPages.PropertyComputer();
					pComputer.OnCloseClick += this.Closing_handler;
					pCtrl = pComputer;
					break;

				case EObjectWPType.wptypeAnalogPhone:
					pAnalog = new galriTra.Admin.Workplaces.PropertyPages.PropertyAnalog();
					pAnalog.OnCloseClick += this.Closing_handler;
					pCtrl = pAnalog;
					break;

				case EObjectWPType.wptypeUSBPhone:
					pUSB = new galriTra.Admin.Workplaces.PropertyPages.PropertyUSB();
					pUSB.OnCloseClick += this.Closing_handler;
					pCtrl = pUSB;
					break;

				case EObjectWPType.wptypeIpPhone:
					pIP = new galriTra.Admin.Workplaces.PropertyPages.PropertyIP();
					pIP.OnCloseClick += this.Closing_handler;
					pCtrl = pIP;
					break;

				case EObjectWPType.wptypeVirtualPhone:
					pVirtual = new galriTra.Admin.Workplaces.PropertyPages.PropertyVirtual();
					pVirtual.OnCloseClick += this.Closing_handler;
					pCtrl = pVirtual;
					break;

				case EObjectWPType.wptypeSipGate:
					pGate = new galriTra.Admin.Workplaces.PropertyPages.PropertyGate();
					this.pGate.OnCloseClick += this.Closing_handler;
					pCtrl = this.pGate;
					break;
			}

			if( pCtrl != null )
			{
				pCtrl.Hide();
				pCtrl.Height = 10;
				pCtrl.Dock = DockStyle.Fill;
				pCtrl.Parent = MainPanel;
			}
		}

		/// <summary>
		/// Stores the objects and selects tab 1; Tab_TabChange then replaces the list with the
		/// editor's current selection.
		/// </summary>
		private void WPEditor_OnPropertiesClicked(System.Collections.ArrayList objects)
		{
			propertyobjects = objects;

			Tab.ActiveTabIndex = 1;
		}


		ClosingHandler Closing_handler = null;

		/// <summary>
		/// The Save flag is not used here. propertyobjects is cleared before the switch to the map,
		/// so no second save question follows.
		/// </summary>
		private bool pPropertyCtrl_OnCloseClick(bool Save)
		{
			propertyobjects = null;
			Tab.ActiveTabIndex = 0;
			return true;
		}

		/// <summary>
		/// Saving returns SaveDB's result and stays on this tab, or returns false when
		/// BlockAdmin_Check fails. Cancelling reloads the map, discarding edits, switches to the
		/// map and returns true.
		/// </summary>
		private bool tsCtrl_OnCloseClick(bool save)
		{
			if( save )
			{
				if( ClientStatic.BlockAdmin_Check() == false ) return false;

				Guid CursorID = ClientStatic.CursorSet(Cursors.WaitCursor);
				try
				{
					return WPEditor.SaveDB();
				}
				finally
				{
					ClientStatic.CursorClear(CursorID);
				}
			}
			else
			{
				Guid CursorID = ClientStatic.CursorSet(Cursors.WaitCursor);
				try
				{
					WPEditor.ReloadDB();
				}
				finally
				{
					ClientStatic.CursorClear(CursorID);
				}

				Tab.ActiveTabIndex = 0;

				return true;
			}
		}

		/// <summary>
		/// Selects the object in the editor and then shows the map tab so it is visible.
		/// </summary>
		private void tsCtrl_OnLocate(CObjectWP obj)
		{
			this.WPEditor.Locate( obj );
			this.Tab.ActiveTabIndex = 0;
		}
	}


	/// <summary>
	/// Класс содержит группу статических переменных для рисования рабочих мест
	/// </summary>
	public class StaticWP
	{
		/// <summary>
		/// The private constructor prevents instances; the class is only a holder for static
		/// drawing values.
		/// </summary>
		private StaticWP()
		{
		}

		/// <summary>
		/// Цвет комнаты по умолчанию
		/// </summary>
		static public System.Drawing.Color m_ColorRoomDefault = System.Drawing.Color.FromArgb( 245, 246, 236 );
		/// <summary>
		/// Цвет региона по умолчанию
		/// </summary>
		static public System.Drawing.Color m_ColorRegionDefault = System.Drawing.Color.FromArgb( 237, 241, 244 );

		/// <summary>
		/// Размер сервера по X
		/// </summary>
		static public int m_SizeServerX = 90;
		/// <summary>
		/// Размер сервера по Y
		/// </summary>
		static public int m_SizeServerY = 102;

		/// <summary>
		/// Размер шлюза по X (только если он в приложении к серверу)
		/// </summary>
		static public int m_SizeGateX = 50;
		/// <summary>
		/// Размер шлюза по Y (только если он в приложении к серверу)
		/// </summary>
		static public int m_SizeGateY = 50;

		/// <summary>
		/// Размер компьютера по X
		/// </summary>
		static public int m_SizeComputerX = 34;
		/// <summary>
		/// Размер компьютера по Y
		/// </summary>
		static public int m_SizeComputerY = 34;

		/// <summary>
		/// Размер аналогового телефона по X
		/// </summary>
		static public int m_SizeAnalogPhoneX = 34;
		/// <summary>
		/// Размер аналогового телефона по Y
		/// </summary>
		static public int m_SizeAnalogPhoneY = 34;

		/// <summary>
		/// Размер USB телефона по X
		/// </summary>
		static public int m_SizeUSBPhoneX = 34;
		/// <summary>
		/// Размер USB телефона по Y
		/// </summary>
		static public int m_SizeUSBPhoneY = 34;

		/// <summary>
		/// Размер IP телефона по X
		/// </summary>
		static public int m_SizeIPPhoneX = 34;
		/// <summary>
		/// Размер IP телефона по Y
		/// </summary>
		static public int m_SizeIPPhoneY = 34;

		/// <summary>
		/// Размер виртуального телефона по X
		/// </summary>
		static public int m_SizeVirtualPhoneX = 34;
		/// <summary>
		/// Размер виртуального телефона по Y
		/// </summary>
		static public int m_SizeVirtualPhoneY = 34;

		/// <summary>
		/// Радиус точки выделенного объекта и точки при рисовании.
		/// </summary>
		static public double m_PointRadius = 2.5;
		
		/// <summary>
		/// Ширина линии выделения вокруг объекта.
		/// </summary>
		static public int m_LineWidth = 5;
	}

	/// <summary>
	/// Класс осуществляет преобразование старых типов объетов в новые. Необходимо, чтоб старый сервер со старой базой данных работал с новым клиентом.
	/// </summary>
	public class WPTypeConverter
	{
		/// <summary>
		/// The private constructor prevents instances; only the static method is used.
		/// </summary>
		private WPTypeConverter()
		{
		}

		/// <summary>
		/// Конвертирует тип объекта из EObjectWPTypeOld в EObjectWPType.
		/// </summary>
		/// <param name="wptype">Старый тип объекта.</param>
		/// <returns>Конвертированный тип.</returns>
		static public EObjectWPType GetWPType(EObjectWPTypeOld wptype)
		{
			// Each listed old value maps to the new member of the same name. Every other value
			// returns wptypeNone, and callers must handle that value.
			switch(wptype)
			{
				case EObjectWPTypeOld.wptypeRegion:
					return EObjectWPType.wptypeRegion;
				case EObjectWPTypeOld.wptypeRoom:
					return EObjectWPType.wptypeRoom;
				case EObjectWPTypeOld.wptypeServer:
					return EObjectWPType.wptypeServer;
				case EObjectWPTypeOld.wptypeComputer:
					return EObjectWPType.wptypeComputer;
				case EObjectWPTypeOld.wptypeAnalogPhone:
					return EObjectWPType.wptypeAnalogPhone;
				case EObjectWPTypeOld.wptypeUSBPhone:
					return EObjectWPType.wptypeUSBPhone;
				case EObjectWPTypeOld.wptypeIpPhone:
					return EObjectWPType.wptypeIpPhone;
				case EObjectWPTypeOld.wptypeSipGate:
					return EObjectWPType.wptypeSipGate;
				default:
					return EObjectWPType.wptypeNone;
			}
		}
	}
}

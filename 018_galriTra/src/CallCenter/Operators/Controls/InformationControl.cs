/*
 * Shows live call-center figures for one operator: today's totals from the database, the current
 * talk, the queue, and the operator's active tasks, all as labels in an option list. The
 * constructor builds three numbered chapters and keeps references to the labels and groups that
 * later refreshes rewrite. ClientShow loads every section and starts a one-second timer, and each
 * tick reloads only some sections, chosen by a tick counter. The task list loaded into m_Tasks is
 * shared with the talk section, which uses it to name the current call's task. ClientHide stops
 * the timer.
 */
namespace galriTra.CallCenter.Operators.Controls
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	using galriTra.Controls;
	using galriTra.Controls.OptionListSpace;

	public class InformationControl : System.Windows.Forms.UserControl, IClientControl
	{
		private System.ComponentModel.Container components;

		/// <summary>
		/// Runs every 1000 ms while shown; it is stopped during each refresh and restarted only if
		/// the control is still visible.
		/// </summary>
		private System.Windows.Forms.Timer m_RefreshTimer;

		/// <summary>
		/// Key passed to every data call; set directly or through Operator.
		/// </summary>
		private Guid m_OperatorId = Guid.Empty;

		private galriTra.Controls.OptionList oList;
		private galriTra.Controls.OptionListSpace.OptionItemLabel dbsuccess;
		private galriTra.Controls.OptionListSpace.OptionItemLabel dblunch;
		private galriTra.Controls.OptionListSpace.OptionItemLabel talkabonent;
		private galriTra.Controls.OptionListSpace.OptionItemLabel talknumber;
		private galriTra.Controls.OptionListSpace.OptionItemLabel talktask;
		private galriTra.Controls.OptionListSpace.OptionItemLabel talklength;
		private galriTra.Controls.OptionListSpace.OptionItemLabel calllength;
		private galriTra.Controls.OptionListSpace.OptionItemLabel queuedepth;
		private galriTra.Controls.OptionListSpace.OptionItemLabel queuelength;

		/// <summary>
		/// Holds the active-task lines; the three blank placeholder lines added in the constructor
		/// are cleared on the first task load.
		/// </summary>
		private galriTra.Controls.OptionListSpace.GroupItem tasks;
		/// <summary>
		/// Kept so the database section can clear the group, re-add the two fixed labels and then
		/// append the custom indexes.
		/// </summary>
		private galriTra.Controls.OptionListSpace.GroupItem indexgr;
		private galriTra.Controls.EColorGroup m_ColorGroup;
		
		/// <summary>
		/// Tick count in the range 0–999, used to spread the reloads over different periods.
		/// </summary>
		private int					m_RefreshCounter = 0;
		/// <summary>
		/// Rows from the task call, each an object array of operator-side name, task name and an
		/// outgoing flag; kept so the talk section can match the call's task by Id.
		/// </summary>
		private ArrayList			m_Tasks = null;
		/// <summary>
		/// Talk time seen on the previous refresh; a larger value with a caller already shown means
		/// the same call is still going.
		/// </summary>
		private TimeSpan			m_LastTalkTime = new TimeSpan(0);

		private lanvaria.Objects.CCallCenterOperator m_Operator;

		public Guid OperatorId
		{
			get{return m_OperatorId;}
			set{m_OperatorId = value;}
		}

		/// <summary>
		/// Prefix joined to each language key; the second argument to Lang.Get is the fallback
		/// text.
		/// </summary>
		private string m_LangPref = "cli.modules.cc.operators.summary.";
		private string nostr = "";
		
		public InformationControl( galriTra.Controls.EColorGroup cg )
		{
			InitializeComponent();
			// Must run before the labels below are built, because the talk and queue labels start
			// with nostr as their value.
			SetLanguage();

			m_ColorGroup = cg;
			m_RefreshTimer = new System.Windows.Forms.Timer();
			m_RefreshTimer.Tick += new EventHandler( m_RefreshTimer_Tick );
			m_RefreshTimer.Interval = 1000;

			string str = "";
			galriTra.Controls.OptionListSpace.ChapterItem	chapter;
			galriTra.Controls.OptionListSpace.GroupItem		group;

			int index = 1;

			//Показатели сегодня
			chapter = this.oList.Items.Add( (index++).ToString() );
			{
				str = lanvaria.Objects.Lang.Get( m_LangPref + "indicatorsheader", "Показатели:" );
				group = chapter.Items.Add( str );
				str = lanvaria.Objects.Lang.Get( m_LangPref + "todaysuccess", "Успешных сегодня:" );
				dbsuccess = group.Items.Add( str, "" ) as galriTra.Controls.OptionListSpace.OptionItemLabel;
				str = lanvaria.Objects.Lang.Get( m_LangPref + "todaylunch", "В перерыве сегодня:" );
				dblunch = group.Items.Add( str, "" ) as galriTra.Controls.OptionListSpace.OptionItemLabel;

				this.indexgr = group;
			}
			
			//Текущий разговор/очередь
			chapter = this.oList.Items.Add( (index++).ToString() );
			{
				str = lanvaria.Objects.Lang.Get( m_LangPref + "currenttalkheader", "Текущий разговор:" );
				group = chapter.Items.Add( str );
				str = lanvaria.Objects.Lang.Get( m_LangPref + "abonentname", "Абонент:" );
				talkabonent = group.Items.Add( str, nostr ) as galriTra.Controls.OptionListSpace.OptionItemLabel;
				str = lanvaria.Objects.Lang.Get( m_LangPref + "abonentnumber", "Номер абонента:" );
				talknumber = group.Items.Add( str, nostr ) as galriTra.Controls.OptionListSpace.OptionItemLabel;
				str = lanvaria.Objects.Lang.Get( m_LangPref + "task", "Задача:" );
				talktask = group.Items.Add( str, nostr ) as galriTra.Controls.OptionListSpace.OptionItemLabel;
				str = lanvaria.Objects.Lang.Get( m_LangPref + "talktime", "В разговоре:" );
				talklength = group.Items.Add( str, nostr ) as galriTra.Controls.OptionListSpace.OptionItemLabel;
				str = lanvaria.Objects.Lang.Get( m_LangPref + "talkhandletime", "Время обработки звонка:" );
				calllength = group.Items.Add( str, nostr ) as galriTra.Controls.OptionListSpace.OptionItemLabel;

				str = lanvaria.Objects.Lang.Get( m_LangPref + "queueheader", "Очередь:" );
				group = chapter.Items.Add( str );
				str = lanvaria.Objects.Lang.Get( m_LangPref + "queuesize", "Глубина очереди:" );
				queuedepth = group.Items.Add( str, nostr ) as galriTra.Controls.OptionListSpace.OptionItemLabel;
				str = lanvaria.Objects.Lang.Get( m_LangPref + "queuetime", "Время ожидания:" );
				queuelength = group.Items.Add( str, nostr ) as galriTra.Controls.OptionListSpace.OptionItemLabel;
			}

			//Задачи
			chapter = this.oList.Items.Add( (index++).ToString() );
			{
				str = lanvaria.Objects.Lang.Get( m_LangPref + "activetasksheader", "Активные задачи:" );
				group = chapter.Items.Add( str );
				group.Items.Add( "" );
				group.Items.Add( "" );
				group.Items.Add( "" );
				this.tasks = group;
			}
		}

		/// <summary> Clean up any resources being used. </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.oList = new galriTra.Controls.OptionList();
			this.SuspendLayout();
			// 
			// oList
			// 
			this.oList.BackColor = System.Drawing.Color.White;
			this.oList.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
			this.oList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.oList.Location = new System.Drawing.Point(0, 0);
			this.oList.Name = "oList";
			this.oList.Size = new System.Drawing.Size(640, 432);
			this.oList.TabIndex = 1;
			// 
			// InformationControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.oList);
			this.Name = "InformationControl";
			this.Size = new System.Drawing.Size(640, 432);
			this.ResumeLayout(false);

		}
		#endregion

		void SetLanguage() 
		{
			nostr = lanvaria.Objects.Lang.Get( m_LangPref + "NA", "<нет>" );
		}

		#region IClientControl Members

		/// <summary>
		/// Loads all sections at once so the display is complete before the first tick, and
		/// restarts the tick count from zero.
		/// </summary>
		public void ClientShow()
		{
			RefreshData( true, true, true, true, true );
			m_RefreshCounter = 0;
			m_RefreshTimer.Start();
		}
		
		public void ClientHide()
		{
			m_RefreshTimer.Stop();
		}

		#endregion

		/// <summary>
		/// Every tick reloads the talk and queue only when the count is a multiple of 4, the
		/// database figures at multiples of 10 and the task list at multiples of 25. For example,
		/// tick 20 reloads the talk, queue and database, and tick 100 reloads all of them. At 1000
		/// the count wraps to 0, which also reloads everything.
		/// </summary>
		private void m_RefreshTimer_Tick(object sender, System.EventArgs e)
		{
			m_RefreshCounter ++;
			if ( m_RefreshCounter >= 1000 ) m_RefreshCounter = 0;

			// Stopping first makes the next interval start after this refresh ends; a hidden
			// control stays stopped until ClientShow.
			m_RefreshTimer.Stop();
			RefreshData( true, m_RefreshCounter % 4 == 0, m_RefreshCounter % 4 == 0, m_RefreshCounter % 10 == 0, m_RefreshCounter % 25 == 0 );
			if ( this.Visible ) m_RefreshTimer.Start();
		}


		/// <summary>
		/// Sections run in this order: database, tasks, talk, queue, redraw. Any exception is
		/// logged and skips every later section and the redraw. Tasks come before the talk section,
		/// so on ClientShow the task list is already filled when the call's task is looked up.
		/// </summary>
		private void RefreshData( bool loadtime, bool loadpbxss, bool loadqueue, bool loaddb, bool loadtasks )
		{
			try
			{
				#region Данные за сегодня из БД.
				if ( loaddb )
				{
					indexgr.Items.Clear();
					indexgr.Items.Add( this.dbsuccess );
					indexgr.Items.Add( this.dblunch );

					ArrayList	arrindexes = new ArrayList();
					ClientStatic.CP.CallCenter_Operator_Info_GetIndexes( this.m_OperatorId, ref arrindexes );

					// Index 0 holds the success count and index 4 the break time in seconds.
					dbsuccess.Value = arrindexes[0].ToString();	//успешные
					double d = (double)arrindexes[4]; //перерыв
					// The double is cast to long before multiplying, so fractions are dropped:
					// 90.7 gives 90 × 10,000,000 ticks, which is 1 min 30 s.
					TimeSpan ts = new TimeSpan( (long)d * 10000000 );
					dblunch.Value = TextFunctions.GetTimeString_HMtext( ts, nostr );

					ArrayList arresult = new ArrayList();
					ClientStatic.CP.CallCenter_Operator_Info_GetIndexesCustom( this.m_OperatorId, ref arresult );

					for ( int i = 0; i < arresult.Count; i++ )
					{
						// Each custom row is an object array of label text and value, appended
						// after the two fixed labels.
						object[]	obj = arresult[i] as object[];
						string		s = obj[0] as string;
						object		value = obj[1];

						indexgr.Items.Add( s, value.ToString() );
					}
				}
				#endregion

				#region О текущих задачах. (Загрузить сам список задач)
				if ( loadtasks )
				{
					tasks.Items.Clear();
					if ( m_Tasks == null ) m_Tasks = new ArrayList();
					m_Tasks.Clear();

					// The list is passed by ref, so the call fills it or replaces it.
					ClientStatic.CP.CallCenter_Operator_Info_GetTasks( this.m_OperatorId, ref m_Tasks );

					ArrayList arsort = new ArrayList();
					for ( int i = 0; i < m_Tasks.Count; i ++ )
					{
						object[]					obj = m_Tasks[i] as object[];
						lanvaria.Objects.CGuidString	cgs = obj[0] as lanvaria.Objects.CGuidString;
						lanvaria.Objects.CGuidString	cgstask = obj[1] as lanvaria.Objects.CGuidString;
						bool						isout = (bool)obj[2];

						string s_in = lanvaria.Objects.Lang.Get( m_LangPref + "IsIn", "вх." );
						string s_out = lanvaria.Objects.Lang.Get( m_LangPref + "IsOut", "исх." );
						string result = cgs.Name + "  —  " + cgstask.Name + " (" + ( isout ? s_out : s_in ) + ")";
						arsort.Add( result );
					}
					// The labels are sorted as whole strings, so the order follows the first name,
					// then the task name.
					arsort.Sort();

					for ( int i = 0; i < arsort.Count; i ++ )
						tasks.Items.Add( arsort[i] as string );
				}
				#endregion

				#region О текущем разговоре и очереди в очереди
				if ( loadpbxss )
				{
					bool isconnected = ClientStatic.CP.CallCenter_Operator_CheckIsConnected( m_OperatorId );
					// With no connection every talk field shows nostr and the call-length line is
					// hidden until a call with a task appears.
					if ( !isconnected )
					{
						talkabonent.Value = talknumber.Value = talktask.Value = talklength.Value = calllength.Value = nostr;
						calllength.Visible = false;
					}
					else
					{
						// Получить время обработки звонка
						object[]	arr = ClientStatic.CP.CallCenter_Operator_GetConnectedParams( m_OperatorId );
						if ( arr != null )
						{
							TimeSpan	timetalk = (TimeSpan)arr[0];
							TimeSpan	timecallcur = (TimeSpan)arr[1];
							bool		islimit = (bool)arr[2];
							TimeSpan	limit = (TimeSpan)arr[3];

							// Only when the talk time grew and a caller is already shown does the
							// code treat the call as the same one and update just the call length.
							// Otherwise, on a new call, a reset or equal time, it fetches the full
							// talk details.
							if ( timetalk.CompareTo( m_LastTalkTime ) > 0 && talkabonent.Value != nostr )
							{
								m_LastTalkTime = timetalk;

								if ( calllength.Visible )
								{
									string s = TextFunctions.GetTimeString_hMS( timecallcur, nostr );
									if ( islimit )
									{
										string s_limit = lanvaria.Objects.Lang.Get( m_LangPref + "timelimit", "допустимо" );
										s += " (" + s_limit + " " + TextFunctions.GetTimeString_hMS( limit, nostr ) + ")";
									}
									calllength.Value = s;
								}
							}
							else
							{
								// Основное: Отображать все части разговора.
								object[]	obj = ClientStatic.CP.CallCenter_Operator_Info_GetTalk( m_OperatorId );
								// Needs at least 8 entries; it uses name at 0, number at 1, task
								// Id at 4 and limit flag at 6.
								if ( obj != null && obj.Length >= 8 )
								{
									string	tname = obj[0] as string;
									string	tnumber = obj[1] as string;
									Guid	taskguid = (Guid)obj[4];
									int		tlimit = (int)obj[6];

									talkabonent.Value = tname;
									talknumber.Value = tnumber;

									for ( int i = 0; i < m_Tasks.Count; i ++ )
									{
										object[]					objtask = m_Tasks[i] as object[];
										lanvaria.Objects.CGuidString	cgs = objtask[0] as lanvaria.Objects.CGuidString;
										lanvaria.Objects.CGuidString	cgstask = objtask[1] as lanvaria.Objects.CGuidString;
										bool						isout = (bool)objtask[2];

										if ( taskguid == cgstask.Id )
										{
											string s_in = lanvaria.Objects.Lang.Get( m_LangPref + "IsIn", "вх." );
											string s_out = lanvaria.Objects.Lang.Get( m_LangPref + "IsOut", "исх." );
											talktask.Value = cgs.Name + "  —  " + cgstask.Name + " (" + ( isout ? s_out : s_in ) + ")";
											break;
										}
									}

									// The call-length line is shown only for calls tied to a task;
									// the limit text is added when the flag at index 6 is
									// positive, using the limit from the connection data.
									if ( taskguid != Guid.Empty )
									{
										calllength.Visible = true;

										string s = TextFunctions.GetTimeString_hMS( timecallcur, nostr );
										if ( tlimit > 0 )
										{
											string s_limit = lanvaria.Objects.Lang.Get( m_LangPref + "timelimit", "допустимо" );
											s += " (" + s_limit + " " + TextFunctions.GetTimeString_hMS( limit, nostr ) + ")";
										}
										calllength.Value = s;
									}
								}
							}

							// Runs on both paths, so the talk time and the stored last value
							// change on every talk refresh while connected.
							talklength.Value = TextFunctions.GetTimeString_hMS( timetalk, nostr );
							m_LastTalkTime = timetalk;
						}
					}

				}
				#endregion

				if ( loadqueue )
				{
					object[]	arr = ClientStatic.CP.CallCenter_Operator_Info_GetQueue( m_OperatorId );
					if ( arr.Length >= 2 )
					{
						int		len = (int)arr[0];
						string	s = "";
						// A queue of zero or fewer shows nostr instead of a number.
						if ( len > 0 )
						{
							s = len.ToString();
						}
						else
						{
							s = nostr;
						}
						queuedepth.Value = s;

						TimeSpan	o = (TimeSpan)arr[1];
						queuelength.Value = TextFunctions.GetTimeString_hMS( o, nostr );
					}
				}

				oList.RedrawFullSelf();
			}
			catch( Exception ex )
			{
				ClientStatic.Log( ex );
			}
		}

		public lanvaria.Objects.CCallCenterOperator Operator
		{
			set
			{ 
				this.m_Operator = value;
				// Keeps the Id in step with the object; null gives Guid.Empty. Setting OperatorId
				// alone leaves this object unchanged.
				this.m_OperatorId = ( value == null ? Guid.Empty : value.Id );
			}
			get{return m_Operator;}
		}
	}
}

/*
 * Runs the client side of a video conference: it turns application calls into queued client
 * requests, forwards them to a server and reacts to the server's replies by creating, starting and
 * destroying HAL video channels and raising events. Public methods such as EnterConference and
 * Mute only build a message and hand it to enqueueMessage. The processMessage override later
 * routes each message, either a client request or a server notification, to one handler. The
 * handlers share three conference-id strings that track entering, current and exiting state, where
 * an empty string means none. They also share the output channel and a per-user table of input
 * channels.
 */
using System;
using System.Net;
using System.Collections;

using lanvaria.VideoConf.Common;
using lanvaria.VideoConf.Cli.HALWrapper;


namespace lanvaria.VideoConf.Cli
{
	public class VideoConfClientImpl : VideoConfBaseObject
	{
		#region delegates
		public delegate void EnterConferenceOkHandler(string conferenceId, HALVideoChannel outputChannel);
		public delegate void EnterConferenceFailedHandler(string conferenceId, string error);

		public delegate void UserAddedHandler(string conferenceId, string userId, HALVideoChannel inputChannel);
		public delegate void UserChangeHandler(string conferenceId, string userId);
		public delegate void ErrorHandler(string error);
		#endregion


		#region events
		public event EnterConferenceOkHandler EnterConferenceOk;
		public event EnterConferenceFailedHandler EnterConferenceFailed;

		public event EnterConferenceFailedHandler ExitConferenceOk;

		public event UserAddedHandler UserAdded;
		public event UserChangeHandler UserRemoved;

		public event UserChangeHandler UserMuted;
		public event UserChangeHandler UserUnmuted;
		public event ErrorHandler Error;
		#endregion


		/// <summary>
		/// Stamped as UserID on every message sent to the server. Reset to empty by threadStopping,
		/// so it must be set again before the next conference.
		/// </summary>
		private string m_userId = "";

		/// <summary>
		/// Holds the conference whose ENTER_CONF is still waiting for a server result. cliEnterConf
		/// sets it and clears m_currentConference at the same time, and a matching OK result moves
		/// the id into m_currentConference.
		/// </summary>
		private string m_enteringConference = "";
		/// <summary>
		/// Holds the conference whose EXIT_CONF reply is pending. srvExitConference acts only on a
		/// reply whose id equals this value.
		/// </summary>
		private string m_exitingConference = "";
		private string m_currentConference = "";
		
		private HALVideoChannel m_outputChannel = null;
		/// <summary>
		/// Maps a user id string, taken from a USER header, to that user's receiving
		/// HALVideoChannel.
		/// </summary>
		private Hashtable m_inputChannels = new Hashtable();

		/// <summary>
		/// 128 * 1000 = 128000. This value and the frame rate are passed to SetEncoderSettings only
		/// when the output channel is created, so changes made later do not reach a running
		/// channel.
		/// </summary>
		private int m_bitrate = 128 * 1000;
		private int m_framerate = 30;



		public VideoConfClientImpl()
		{
			// Sets the shared Log prefix for this client's log output.
			Log.Prefix = "cli_svc_";
		}


		public void EnterConference(string conferenceId, IPAddress srvInterface)
		{
			Log.Write("", "EnterConference -- " + conferenceId);

			VConfMessage msg = new VConfMessage();
			msg.ConferenceID = conferenceId;
			msg.Request = EVConfMethod.CLI_ENTER_CONF;
			// The interface address travels as an IFACE header, which cliEnterConf copies
			// unchanged into the server request. A null srvInterface throws here, in the caller.
			msg.Params.Add(new VConfHeader("IFACE", srvInterface.ToString()));

			enqueueMessage(msg);
		}

		public void ExitConference()
		{
			Log.Write("", "ExitConference --");

			VConfMessage msg = new VConfMessage();
			// No conference id is given, because cliExitConf picks the current or pending
			// conference itself.
			msg.Request = EVConfMethod.CLI_EXIT_CONF;

			enqueueMessage(msg);
		}


		public void Mute()
		{
			Log.Write("", "Mute --");

			VConfMessage msg = new VConfMessage();
			msg.Request = EVConfMethod.CLI_MUTED;

			enqueueMessage(msg);
		}

		public void Unmute()
		{
			Log.Write("", "Unmute --");

			VConfMessage msg = new VConfMessage();
			msg.Request = EVConfMethod.CLI_UNMUTED;

			enqueueMessage(msg);
		}


		public void SetUserVisible(string userId)
		{
			Log.Write("", "SetUserVisible -- " + userId);

			VConfMessage msg = new VConfMessage();
			msg.Request = EVConfMethod.CLI_SET_VISIBLE;
			msg.Params.Add(new VConfHeader("USER", userId));

			enqueueMessage(msg);
		}

		public void SetUserInvisible(string userId)
		{
			Log.Write("", "SetUserInvisible -- " + userId);

			VConfMessage msg = new VConfMessage();
			msg.Request = EVConfMethod.CLI_SET_INVISIBLE;
			msg.Params.Add(new VConfHeader("USER", userId));

			enqueueMessage(msg);
		}


		public string UserID 
		{
			set { m_userId = value; }
			get { return m_userId; }
		}


		public int OutputVideoBitrate
		{
			set { m_bitrate = value; }
			get { return m_bitrate; }
		}

		public int OutputVideoFramerate
		{
			set { m_framerate = value; }
			get { return m_framerate;  }
		}


		protected override bool start(string logPath, string traceFlags, bool copyFlagsToHal)
		{
			Log.Write("", "start -->");

			// The InitLib result becomes the return value, but trace flags are applied even when
			// initialization fails.
			bool bRes = HALVideoConfCliLib.InitLib(logPath);

			HALVideoConfCliLib.SetTraceFlags(traceFlags, copyFlagsToHal);

			Log.Write("", "start -- HAL.Init() " + bRes);

			Log.Write("", "start <--");

			return bRes;
		}

		protected override void stop()
		{
			Log.Write("", "stop -->");

			HALVideoConfCliLib.FreeLib();

			Log.Write("", "stop <--");
		}


		protected override void threadStarting()
		{
			Log.Write("", "threadStarting -->");

			// Clears all conference state before processing begins, so a restarted client never
			// sees ids left from an earlier run.
			m_currentConference = "";
			m_enteringConference = "";
			m_exitingConference = "";

			Log.Write("", "threadStarting <--");
		}

		protected override void threadStopping()
		{
			Log.Write("", "threadStopping -->");

			m_currentConference = "";
			m_enteringConference = "";
			m_exitingConference = "";
			m_userId = "";
			
			// Channels are destroyed here without the Stop call that cliExitConf makes first.
			if(m_outputChannel != null)
			{
				HALVideoConfCliLib.DestroyChannel(m_outputChannel);
				m_outputChannel = null;
			}

			foreach(HALVideoChannel inputChannel in m_inputChannels.Values)
			{
				HALVideoConfCliLib.DestroyChannel(inputChannel);
			}
			m_inputChannels.Clear();
			
			Log.Write("", "threadStopping <--");
		}


		protected override void processMessage(VConfMessage msg)
		{
			try
			{
				Log.Write("", "processMessage --\r\n" + msg.ToString());

				// Request kinds not listed fall through and are ignored. The catch below logs any
				// exception from a handler, such as a parse failure in parseAddress, so it does
				// not propagate out of processMessage.
				switch(msg.Request)
				{
					case EVConfMethod.CLI_ENTER_CONF:
						cliEnterConf(msg);
						break;
					case EVConfMethod.CLI_EXIT_CONF:
						cliExitConf(msg);
						break;
					case EVConfMethod.CLI_MUTED:
					case EVConfMethod.CLI_UNMUTED:
						cliMuteChanged(msg);
						break;
					case EVConfMethod.CLI_SET_VISIBLE:
					case EVConfMethod.CLI_SET_INVISIBLE:
						cliVisibleChanged(msg);
						break;


					case EVConfMethod.ENTER_CONF:
						srvConferenceResult(msg);
						break;
					case EVConfMethod.EXIT_CONF:
						srvExitConference(msg);
						break;

					case EVConfMethod.USER_ADDED:
						srvUserAdded(msg);
						break;
					case EVConfMethod.USER_REMOVED:
						srvUserRemoved(msg);
						break;

					case EVConfMethod.USER_MUTED:
						srvUserMuted(msg);
						break;						
					case EVConfMethod.USER_UNMUTED:
						srvUserUnmuted(msg);
						break;
				}
			}
			catch(Exception ex)
			{
				Log.Write("", "processMessage -- EXCEPTION:\r\n" + ex.ToString());
			}
		}


		private void cliEnterConf(VConfMessage msg)
		{
			//если мы уже в конференции, то игнорируем
			if(m_currentConference != "")
				return;

			//если это новый EnterConference во время входа, то игнорируем
			if(m_enteringConference != "")
				return;

			VConfMessage _msg = new VConfMessage();
			_msg.UserID = m_userId;
			_msg.ConferenceID = msg.ConferenceID;
			_msg.Request = EVConfMethod.ENTER_CONF;
			_msg.Params.AddRange(msg.Params);

			sendMessage(_msg);
			
			// Set after sending. m_exitingConference is not checked, so a new entry can start
			// while an exit reply is still pending.
			m_enteringConference = msg.ConferenceID;
			m_currentConference = "";
		}

		private void cliExitConf(VConfMessage msg)
		{
			//если это новый ExitConference во время выхода, то игнорируем
			if(m_exitingConference != "")
				return;

			//если это выход 
			if(m_currentConference != "")
			{
				VConfMessage _msg = new VConfMessage();
				_msg.UserID = m_userId;
				_msg.ConferenceID = m_currentConference;
				_msg.Request = EVConfMethod.EXIT_CONF;

				sendMessage(_msg);

				m_exitingConference = m_currentConference;
			}
			//если это отмена входа
			else if(m_enteringConference != "")
			{
				VConfMessage _msg = new VConfMessage();
				_msg.UserID = m_userId;
				_msg.ConferenceID = m_enteringConference;
				_msg.Request = EVConfMethod.EXIT_CONF;

				sendMessage(_msg);

				m_exitingConference = m_enteringConference;
			}


			//Stop, Destroy output аську
			if(m_outputChannel != null)
			{
				m_outputChannel.Stop();
				HALVideoConfCliLib.DestroyChannel(m_outputChannel);
				m_outputChannel = null;
			}

			//Stop, Destroy input аськи
			foreach(HALVideoChannel inputChannel in m_inputChannels.Values)
			{
				inputChannel.Stop();
				HALVideoConfCliLib.DestroyChannel(inputChannel);
			}
			m_inputChannels.Clear();

			m_currentConference = "";
			m_enteringConference = "";
		}

		private void cliMuteChanged(VConfMessage msg)
		{
			//игнорим если мы юзер не в конфе
			if(m_currentConference == "")
				return;

			VConfMessage _msg = new VConfMessage();
			_msg.UserID = m_userId;
			_msg.ConferenceID = m_currentConference;
			if(msg.Request == EVConfMethod.CLI_MUTED)
				_msg.Request = EVConfMethod.SET_MUTED;
			else
				_msg.Request = EVConfMethod.SET_UNMUTED;

			sendMessage(_msg);
		}

		private void cliVisibleChanged(VConfMessage msg)
		{
			//игнорим если мы юзер не в конфе
			if(m_currentConference == "")
				return;

			VConfMessage _msg = new VConfMessage();
			_msg.UserID = m_userId;
			_msg.ConferenceID = m_currentConference;
			if(msg.Request == EVConfMethod.CLI_SET_VISIBLE)
				_msg.Request = EVConfMethod.SET_VISIBLE;
			else
				_msg.Request = EVConfMethod.SET_INVISIBLE;

			// Only the first parameter is forwarded, which is the USER header that SetUserVisible
			// or SetUserInvisible added.
			if(msg.Params.Count > 0)
				_msg.Params.Add(msg.Params[0]);

			sendMessage(_msg);
		}


		private void srvConferenceResult(VConfMessage msg)
		{
			//игнорим если это не результат на наш вход
			if(m_enteringConference != msg.ConferenceID)
				return;

			if(msg.Response == EVConfMethod.OK)
			{
				m_enteringConference = "";
				m_currentConference = msg.ConferenceID;
			
				// The output channel must be created first, because addInputChannels opens every
				// input channel on m_outputChannel.IFace.
				createOutputChannel(msg);
				addInputChannels(msg);

				// m_currentConference is already set at this point, so the client counts as in the
				// conference even when no output channel exists and EnterConferenceOk is not
				// raised.
				if(m_outputChannel != null)
				{
					//нотифаим о создании outputChannel
					raiseEnterConferenceOk(msg.ConferenceID, m_outputChannel);
				}

				//для всех inputчаннелов нотифаим UserAdded
				foreach(DictionaryEntry de in m_inputChannels)
				{
					raiseUserAdded(m_currentConference, (string)de.Key, (HALVideoChannel)de.Value);
				}
			}
			else if(msg.Response == EVConfMethod.FAILED)
			{
				m_enteringConference = "";
				m_currentConference = "";

				string error = "";
				// Only a first parameter named ERROR supplies the text. Otherwise the handler
				// receives an empty error string.
				if(msg.Params.Count > 0)
				{
					VConfHeader h = msg.Params[0] as VConfHeader;
					if(h.Name == "ERROR")
						error = h.Value;
				}

				raiseEnterConferenceFailed(msg.ConferenceID, error);
			}
		}

		/// <summary>
		/// Clears the exiting id, and the current and entering ids only when they name the same
		/// conference, so an entry still pending on the same conference is also dropped.
		/// The ExitConferenceOk event reuses the failed-handler signature and is always passed an
		/// empty error.
		/// </summary>
		private void srvExitConference(VConfMessage msg)
		{
			//игнорим если это не результат на наш выход
			if(m_exitingConference != msg.ConferenceID)
				return;

			m_exitingConference = "";
			if(m_currentConference == msg.ConferenceID)
				m_currentConference = "";
			if(m_enteringConference == msg.ConferenceID)
				m_enteringConference = "";
			raiseExitConferenceOk(msg.ConferenceID, "");
		}


		private void srvUserAdded(VConfMessage msg)
		{
			//игнорим если мы юзер не в конфе
			if(m_currentConference == "")
				return;

			//игнорим если сообщение от другой конфы
			if(m_currentConference != msg.ConferenceID)
				return;

			//игнорим в кривом сообщении
			if(msg.Params.Count < 2)
				return;

			VConfHeader output_h = msg.Params[0] as VConfHeader;
			VConfHeader user_h = msg.Params[1] as VConfHeader;
			// This checks only the first pair, but addInputChannels scans every SRV_OUTPUT/USER
			// pair in the message.
			if(output_h.Name != "SRV_OUTPUT" || user_h.Name != "USER")
				return;

			string userId = user_h.Value;


			//добавляем аську юзера (inputChannel)
			addInputChannels(msg);

			//нотифаим приложение если добавили
			if(m_inputChannels.ContainsKey(userId))
			{
				raiseUserAdded(msg.ConferenceID, userId, (HALVideoChannel)m_inputChannels[userId]);
			}

		}

		private void srvUserRemoved(VConfMessage msg)
		{
			//игнорим если мы юзер не в конфе
			if(m_currentConference == "")
				return;

			//игнорим если сообщение от другой конфы
			if(m_currentConference != msg.ConferenceID)
				return;

			//игнорим в кривом сообщении
			if(msg.Params.Count < 1)
				return;

			VConfHeader user_h = msg.Params[0] as VConfHeader;
			if(user_h.Name != "USER")
				return;

			string userId = user_h.Value;


			//убираем приемную аську
			HALVideoChannel inputChannel = null;
			if(m_inputChannels.ContainsKey(userId))
			{
				inputChannel = (HALVideoChannel)m_inputChannels[userId];
				inputChannel.Stop();
			}
			
			// Destroys the channel only for a user that had one. UserRemoved below is raised
			// regardless.
			if(inputChannel != null)
			{
				HALVideoConfCliLib.DestroyChannel(inputChannel);
				m_inputChannels.Remove(userId);
			}

			//нотифаим о том, что юзер убрался
			raiseUserRemoved(msg.ConferenceID, userId);
		}


		private void srvUserMuted(VConfMessage msg)
		{
			//игнорим если мы юзер не в конфе
			if(m_currentConference == "")
				return;

			//игнорим если сообщение от другой конфы
			if(m_currentConference != msg.ConferenceID)
				return;

			//игнорим в кривом сообщении
			if(msg.Params.Count < 1)
				return;

			VConfHeader user_h = msg.Params[0] as VConfHeader;
			// Mute state only produces a notification; no channel is touched.
			if(user_h.Name == "USER")
				raiseUserMuted(msg.ConferenceID, user_h.Value);
		}

		private void srvUserUnmuted(VConfMessage msg)
		{
			//игнорим если мы юзер не в конфе
			if(m_currentConference == "")
				return;

			//игнорим если сообщение от другой конфы
			if(m_currentConference != msg.ConferenceID)
				return;

			//игнорим в кривом сообщении
			if(msg.Params.Count < 1)
				return;

			VConfHeader user_h = msg.Params[0] as VConfHeader;
			if(user_h.Name != "USER")
				return;
				
			raiseUserUnmuted(msg.ConferenceID, user_h.Value);
		}


		private void createOutputChannel(VConfMessage msg)
		{
			string error = "";

			//HAL-овский объект - выходной видео-канал
			m_outputChannel = HALVideoConfCliLib.CreateChannel(msg.RecvAddress);
			if(m_outputChannel == null)
				error = "Не удается создать выходной видео-канал (HAL error)";
			else if(msg.Params.Count < 1)
				error = "Ошибка в сообщении от сервера (1)";
			else
			{
				VConfHeader h = msg.Params[0] as VConfHeader;

				if(h.Name != "SRV_INPUT")
					error = "Ошибка в сообщении от сервера (2)";
				else
				{
					IPAddress raddr = IPAddress.Any;
					ushort rport = 0;

					this.parseAddress(h.Value, ref raddr, ref rport);

					m_outputChannel.UpdateRemoteAddress(raddr, rport);

					m_outputChannel.EnablePing(true);

					// Encoder and start failures are only logged. The method still returns before
					// raiseError, so the Error event reports only the three setup errors above.
					if(!m_outputChannel.SetEncoderSettings(m_bitrate, m_framerate))
					{
						Log.Write("ERROR", "createOutputChannel - m_outputChannel.SetEncoderSettings() failed");
					}

					if(!m_outputChannel.Start())
					{
						Log.Write("ERROR", "createOutputChannel - m_outputChannel.Start() failed");
					}

					return;
				}
			}


			raiseError(error);
		}

		private void addInputChannels(VConfMessage msg)
		{
			string error = "";
			// Walks the parameters looking for an SRV_OUTPUT header followed immediately by a USER
			// header, and the loop index advances twice per pair. For example, with [SRV_INPUT,
			// SRV_OUTPUT, USER], i=0 is skipped, i=1 matches, ++i gives 2 for USER, and the loop
			// ends at 3.
			for(int i = 0; i < msg.Params.Count; i++)
			{
				VConfHeader h = msg.Params[i] as VConfHeader;

				if(h.Name != "SRV_OUTPUT")
					continue;

				// A trailing SRV_OUTPUT with no following header stops the scan. Channels created
				// for earlier pairs stay in the table, and one Error is raised after the loop.
				if(++i >= msg.Params.Count)
				{
					error = "Ошибка в сообщении от сервера (3)";
					break;
				}
				
				VConfHeader h_userId = msg.Params[i] as VConfHeader;
				if(h_userId.Name != "USER")
				{
					error = "Ошибка в сообщении от сервера (4)";
					break;
				}


				HALVideoChannel inputChannel = HALVideoConfCliLib.CreateChannel(m_outputChannel.IFace);
				if(inputChannel == null)
				{	
					error = "Не удается создать входной видео-канал (HAL error)";
					break;
				}

				IPAddress raddr = IPAddress.Any;
				ushort rport = 0;
				this.parseAddress(h.Value, ref raddr, ref rport);
				inputChannel.UpdateRemoteAddress(raddr, rport);

				inputChannel.EnablePing(true);
				// Added before Start, so a channel that fails to start is still tracked and later
				// destroyed. Hashtable.Add throws if this user id is already present.
				m_inputChannels.Add(h_userId.Value, inputChannel);

				if(!inputChannel.Start())
				{
					Log.Write("ERROR", "addInputChannels - inputChannel.Start() failed");
				}
			} //for

			if(error != "")
				raiseError(error);
		}

		private void parseAddress(string saddr, ref IPAddress addr, ref ushort port)
		{
			string[] parsed = saddr.Split(':');

			addr = IPAddress.Parse(parsed[0]);
			port = ushort.Parse(parsed[1]);
		}


		
		#region raise members
		/// <summary>
		/// Each raise method checks for subscribers and wraps the call, so an exception thrown by
		/// an application handler is logged here instead of aborting the handler that raised the
		/// event.
		/// </summary>
		private void raiseEnterConferenceOk(string conferenceId, HALVideoChannel outputChannel)
		{
			try
			{
				if(this.EnterConferenceOk != null)
					this.EnterConferenceOk(conferenceId, outputChannel);
			}
			catch(Exception ex)
			{
				Log.Write("", "raiseEnterConferenceOk -- EXCEPTION:\n" + ex.ToString());
			}
		}

		private void raiseEnterConferenceFailed(string conferenceId, string error)
		{
			try
			{
				if(this.EnterConferenceFailed != null)
					this.EnterConferenceFailed(conferenceId, error);
			}
			catch(Exception ex)
			{
				Log.Write("", "raiseEnterConferenceFailed -- EXCEPTION:\n" + ex.ToString());
			}
		}

		private void raiseExitConferenceOk(string conferenceId, string error)
		{
			try
			{
				if(this.ExitConferenceOk != null)
					this.ExitConferenceOk(conferenceId, error);
			}
			catch(Exception ex)
			{
				Log.Write("", "raiseExitConferenceOk -- EXCEPTION:\n" + ex.ToString());
			}
		}



		private void raiseUserAdded(string conferenceId, string userId, HALVideoChannel inputChannel)
		{
			try
			{
				if(this.UserAdded != null)
					this.UserAdded(conferenceId, userId, inputChannel);
			}
			catch(Exception ex)
			{
				Log.Write("", "raiseUserAdded -- EXCEPTION:\n" + ex.ToString());
			}
		}

		private void raiseUserRemoved(string conferenceId, string userId)
		{
			try
			{
				if(this.UserRemoved != null)
					this.UserRemoved(conferenceId, userId);
			}
			catch(Exception ex)
			{
				Log.Write("", "raiseUserRemoved -- EXCEPTION:\n" + ex.ToString());
			}
		}


		private void raiseUserMuted(string conferenceId, string userId)
		{
			try
			{
				if(this.UserMuted != null)
					this.UserMuted(conferenceId, userId);
			}
			catch(Exception ex)
			{
				Log.Write("", "raiseUserMuted -- EXCEPTION:\n" + ex.ToString());
			}
		}

		private void raiseUserUnmuted(string conferenceId, string userId)
		{
			try
			{
				if(this.UserUnmuted != null)
					this.UserUnmuted(conferenceId, userId);
			}
			catch(Exception ex)
			{
				Log.Write("", "raiseUserUnmuted -- EXCEPTION:\n" + ex.ToString());
			}
		}

		/// <summary>
		/// Reports the channel-setup and message-format errors found by createOutputChannel and
		/// addInputChannels, with the same logging guard against handler exceptions.
		/// </summary>
		private void raiseError(string error)
		{
			try
			{
				if(this.Error != null)
					this.Error(error);
			}
			catch(Exception ex)
			{
				Log.Write("", "raiseError -- EXCEPTION:\n" + ex.ToString());
			}
		}
		#endregion

	}
}

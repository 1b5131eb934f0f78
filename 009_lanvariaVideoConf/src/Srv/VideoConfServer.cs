/*
 * Keeps the live conferences, each pairing a conference ID with a HAL conference and its members,
 * and handles queued requests that processMessage routes by code. ENTER_CONF removes the user from
 * every conference, then finds or creates the target conference. It allocates a HAL member on the
 * address in the IFACE header, replies with the server's channel endpoints and tells existing
 * members about the newcomer. EXIT_CONF and remove-everywhere free the HAL member, send
 * USER_REMOVED to those left and destroy emptied conferences. Visibility and mute requests update
 * HAL visibility or a member's Muted flag. start and stop load and free the HAL library, and
 * threadStopping tears down every conference.
 */
using System;
using System.Collections;

using lanvaria.VideoConf.Common;
using lanvaria.VideoConf.Srv.HALWrapper;

namespace lanvaria.VideoConf.Srv
{
	public class VideoConfServer : VideoConfBaseObject
	{
		/// <summary>
		/// Holds Conference objects in join order; lookups scan it linearly by ConferenceID, and a
		/// conference is removed from it as soon as its last member leaves.
		/// </summary>
		private ArrayList m_conferences = new ArrayList( 16 );

		public VideoConfServer()
		{
			Log.Prefix = "srv_svc_";
		}

		/// <summary>
		/// remove user from all cnferences
		/// </summary>
		public void RemoveUserEverywhere( string userId )
		{
			Log.Write( "", "RemoveUser -- " + userId );
			// The conference list is not touched here; the request is queued as
			// SRV_REMOVE_USER_EVERYWHERE, and processMessage later hands it to the private
			// removeUserEverywhere.
			VConfMessage request = new VConfMessage();
			request.Request = EVConfMethod.SRV_REMOVE_USER_EVERYWHERE;
			request.UserID = userId;
			enqueueMessage( request );
		}

		protected override bool start(string logPath, string traceFlags, bool copyFlagsToHal)
		{
			Log.Write( "", "start -->" );
			// The result of InitLib becomes start's return value, but trace flags are set whether
			// or not it succeeded.
			bool retVal = HALVideoConfSrvLib.InitLib( logPath );
			HALVideoConfSrvLib.SetTraceFlags( traceFlags, copyFlagsToHal );
			Log.Write( "", "start -- HAL.Init() " + retVal );
			Log.Write( "", "start <--" );
			return retVal;
		}

		protected override void stop()
		{
			Log.Write( "", "stop -->" );
			HALVideoConfSrvLib.FreeLib();
			Log.Write( "", "stop <--" );
		}

		protected override void threadStarting()
		{
			Log.Write( "", "threadStarting -->" );
			Log.Write( "", "threadStarting <--" );
		}

		protected override void threadStopping()
		{
			Log.Write( "", "threadStopping -->" );
			
			// Each member's HAL member is removed before its HAL conference is destroyed. No
			// USER_REMOVED notifications are sent during teardown.
			foreach( Conference conference in m_conferences )
			{
				foreach( Member member in conference.Members )
				{
					conference.HALConference.RemoveMember( member.HALMember );
				}

				HALVideoConfSrvLib.DestroyConference( conference.HALConference );
			}
			m_conferences.Clear();
			
			Log.Write( "", "threadStopping <--" );
		}

		/// <summary>
		/// Any exception is logged and swallowed, so the failing request gets no response. Codes
		/// with no case here, such as the CLI_ values, are ignored.
		/// </summary>
		protected override void processMessage( VConfMessage msg )
		{
			try
			{
				Log.Write( "", "processMessage --\r\n" + msg.ToString() );

				switch( msg.Request )
				{
					case EVConfMethod.ENTER_CONF:
						addMember( msg );
						break;
					case EVConfMethod.EXIT_CONF:
						removeMember( msg );
						break;
					case EVConfMethod.SRV_REMOVE_USER_EVERYWHERE:
						removeUserEverywhere( msg.UserID );
						break;
					case EVConfMethod.SET_VISIBLE:
					case EVConfMethod.SET_INVISIBLE:
						changeVisiblity( msg );
						break;
					case EVConfMethod.SET_MUTED:
					case EVConfMethod.SET_UNMUTED:
						changeMute( msg );
						break;
				}
			}
			catch( Exception exc )
			{
				Log.Write( "", "processMessage -- EXCEPTION:\r\n" + exc.ToString() );
			}
		}

		private void addMember( VConfMessage request )
		{
			// Leaving every conference first keeps a user in at most one conference. Rejoining the
			// same conference becomes a clean leave and re-enter, and the remaining members see
			// USER_REMOVED for that user.
			removeUserEverywhere( request.UserID );

			Conference conference = null;
			foreach ( Conference c in m_conferences )
			{
				if ( c.ConferenceID == request.ConferenceID )
				{
					conference = c;
					break;
				}
			}

			if ( conference == null )
			{
				conference = createNewConference( request );
			}

			// A null result means HAL could not create the conference, and createNewConference has
			// already sent the FAILED response.
			if ( conference != null )
			{
				addToExistentConference( request, conference );
			}
		}

		private Conference createNewConference( VConfMessage request )
		{
			// A new conference is added to the list before anyone joins it; if the first join then
			// fails, cleanup finds zero members and destroys it again.
			HALConference halConference = HALVideoConfSrvLib.CreateConference();
			if ( halConference == null )
			{
				VConfMessage fail = request.CreateResponse();
				fail.Response = EVConfMethod.FAILED;
				fail.Params.Add( new VConfHeader( "ERROR", "Не удалось создать конференцию (HAL error)" ) );
				sendMessage( fail );
				return null;
			}

			Conference conference = new Conference();
			conference.ConferenceID = request.ConferenceID;
			conference.HALConference = halConference;
			m_conferences.Add( conference );
			return conference;
		}

		private void addToExistentConference( VConfMessage request, Conference conference )
		{
			HALMember halMember = null;

			foreach ( Member member in conference.Members )
			{
				if ( member.UserID == request.UserID )
				{
					VConfMessage fail = request.CreateResponse();
					fail.Response = EVConfMethod.FAILED;
					fail.Params.Add( new VConfHeader( "ERROR", "Пользователь уже находится в данной конференции" ) );
					sendMessage( fail );
					cleanup( conference, halMember );
					return;
				}
			}

			// The first parameter must be an IFACE header holding the IP address on which HAL
			// creates this member's channels. If it is missing, misnamed or unparsable, the
			// request gets FAILED.
			if ( request.Params.Count == 0 )
			{
				VConfMessage fail = request.CreateResponse();
				fail.Response = EVConfMethod.FAILED;
				fail.Params.Add( new VConfHeader( "ERROR", "Не определен адрес интерфейса сервера (HAL error)" ) );
				sendMessage( fail );
			}
			else
			{
				VConfHeader headerIface = request.Params[ 0 ] as VConfHeader;

				if ( headerIface.Name != "IFACE" )
				{
					VConfMessage fail = request.CreateResponse();
					fail.Response = EVConfMethod.FAILED;
					fail.Params.Add( new VConfHeader( "ERROR", "Не определен адрес интерфейса сервера (HAL error)" ) );
					sendMessage( fail );
				}
				else
				{
					System.Net.IPAddress ipaddr = System.Net.IPAddress.Any;

					try
					{ 
						ipaddr = System.Net.IPAddress.Parse( headerIface.Value );
					}
					catch
					{
						VConfMessage fail = request.CreateResponse();
						fail.Response = EVConfMethod.FAILED;
						fail.Params.Add( new VConfHeader( "ERROR", "Не определен адрес интерфейса сервера (HAL error)" ) );
						sendMessage( fail );
						cleanup( conference, halMember );
						return;
					}

					// The member is allocated in HAL before it is added to conference.Members, so
					// it is not counted among the existing members below.
					halMember = conference.HALConference.AddMember( ipaddr );

					if (halMember == null)
					{
						VConfMessage fail = request.CreateResponse();
						fail.Response = EVConfMethod.FAILED;
						fail.Params.Add( new VConfHeader( "ERROR", "Не удалось добавить участника (HAL error)" ) );
						sendMessage( fail );
					}
					else if ( halMember.InputChannel == null )
					{
						VConfMessage fail = request.CreateResponse();
						fail.Response = EVConfMethod.FAILED;
						fail.Params.Add( new VConfHeader( "ERROR", "Добавленный участник не имеет входного канала (HAL error)" ) );
						sendMessage( fail );
					}
					else
					{
						// HAL must give the newcomer one output channel per existing member. For
						// example, with A and B already present it needs two channels: channel 0
						// is reported with USER A and channel 1 with USER B.
						if ( halMember.OutputChannels.Length == conference.Members.Count )
						{
							VConfMessage response = request.CreateResponse();
							response.Response = EVConfMethod.OK;
							response.Params.Add( new VConfHeader( "SRV_INPUT", halMember.InputChannel.LocalAddress.ToString() + ":" + halMember.InputChannel.LocalPort.ToString() ) );
							for ( int iOutput = 0; iOutput < halMember.OutputChannels.Length; iOutput++ )
							{
								HALMemberChannel cOutput = halMember.OutputChannels[ iOutput ];
								response.Params.Add( new VConfHeader( "SRV_OUTPUT", cOutput.LocalAddress.ToString() + ":" + cOutput.LocalPort.ToString() ) );
								// Output channel i is matched to the member at index i of
								// conference.Members, so the members' list order carries meaning.
								Member confMemb = conference.Members[ iOutput ] as Member;
								response.Params.Add( new VConfHeader( "USER", confMemb.UserID ) );
							}
							sendMessage( response );
						}
						else
						{
							VConfMessage fail = request.CreateResponse();
							fail.Response = EVConfMethod.FAILED;
							fail.Params.Add( new VConfHeader( "ERROR", "Не удалось добавить участника (internal error)" ) );
							sendMessage( fail );
							cleanup( conference, halMember );
							return;
						}

                        // Each existing member gets USER_ADDED carrying the endpoint of its own
                        // newest output channel and the newcomer's ID. The newcomer is told about
                        // every existing member that is muted.
                        foreach ( Member existentMember in conference.Members )
						{
							VConfMessage newparticipant = new VConfMessage();
                            newparticipant.UserID = existentMember.UserID;
							newparticipant.ConferenceID = conference.ConferenceID;
							newparticipant.Request = EVConfMethod.USER_ADDED;
                            HALMember existentHalMember = existentMember.HALMember;
							// The existing member's last output channel is taken as the one HAL
							// created for the newcomer's stream.
							HALMemberChannel cOutput = existentHalMember.OutputChannels[ existentHalMember.OutputChannels.Length - 1 ];
							newparticipant.Params.Add( new VConfHeader( "SRV_OUTPUT", cOutput.LocalAddress.ToString() + ":" + cOutput.LocalPort.ToString() ) );
							newparticipant.Params.Add( new VConfHeader( "USER", request.UserID ) );
							sendMessage( newparticipant );


                            if ( existentMember.Muted )
							{
                                newparticipant = new VConfMessage();
                                newparticipant.UserID = request.UserID;
								newparticipant.ConferenceID = conference.ConferenceID;
								newparticipant.Request = EVConfMethod.USER_MUTED;
                                newparticipant.Params.Add( new VConfHeader( "USER", existentMember.UserID ) );
                                sendMessage( newparticipant );
							}
						}

						// The member is recorded only after every reply has been sent, so the
						// loops above see only the members who were there before.
						Member confMember = new Member();
						confMember.UserID = request.UserID;
						confMember.HALMember = halMember;
						conference.Members.Add( confMember );

						// successfully added
						return;
					}
				}
			}

			// Every failure branch that falls through reaches this point and releases whatever was
			// allocated for the request.
			cleanup( conference, halMember );
		}

		/// <summary>
		/// The HAL member is released when one was allocated. The conference is then destroyed and
		/// unlisted if it has no recorded members, which happens only when it was created for this
		/// failed join.
		/// </summary>
		private void cleanup( Conference conference, HALMember halMember )
		{
			if ( halMember != null )
			{
				conference.HALConference.RemoveMember( halMember );
			}

			if ( conference.Members.Count == 0 )
			{
				HALVideoConfSrvLib.DestroyConference( conference.HALConference );
				m_conferences.Remove( conference );
			}
		}

		private void removeMember( VConfMessage request )
		{
			Conference conference = null;
			foreach ( Conference c in m_conferences )
			{
				if ( c.ConferenceID == request.ConferenceID )
				{
					conference = c;
					break;
				}
			}

			if ( conference != null )
			{
				Member confMember = null;

				foreach ( Member cm in conference.Members )
				{
					if ( cm.UserID == request.UserID )
					{
						confMember = cm;
						break;
					}
				}

				if ( confMember != null )
				{
					conference.HALConference.RemoveMember( confMember.HALMember );

					conference.Members.Remove( confMember );

					// The leaving member has already been taken out of the list, so only those who
					// remain get USER_REMOVED.
					if ( conference.Members.Count > 0 )
					{
						foreach ( Member member in conference.Members )
						{
							VConfMessage participantGone = new VConfMessage();
							participantGone.UserID = member.UserID;
							participantGone.ConferenceID = conference.ConferenceID;
							participantGone.Request = EVConfMethod.USER_REMOVED;
							participantGone.Params.Add( new VConfHeader( "USER", confMember.UserID ) );
							sendMessage( participantGone );
						}
					}

					if ( conference.Members.Count == 0 )
					{
						HALVideoConfSrvLib.DestroyConference( conference.HALConference );
						m_conferences.Remove( conference );
					}
				}
			}

			// OK is sent even when the conference or member was not found, which makes EXIT_CONF
			// idempotent. It is also sent for each exit message that removeUserEverywhere builds.
			VConfMessage response = request.CreateResponse();
			response.Response = EVConfMethod.OK;
			sendMessage( response );
		}

		private void removeUserEverywhere( string userId )
		{
			// Exit requests are gathered first and run afterwards, because removeMember changes
			// Members and m_conferences, and those collections cannot change while they are being
			// enumerated.
			ArrayList messages = new ArrayList();
			foreach ( Conference c in m_conferences )
			{
				foreach ( Member m in  c.Members )
				{
					if ( m.UserID == userId )
					{
						VConfMessage request = new VConfMessage();
						request.UserID = m.UserID;
						request.ConferenceID = c.ConferenceID;
						request.Request = EVConfMethod.EXIT_CONF;
						messages.Add( request );
						break;
					}
				}
			}

			foreach( VConfMessage msg in messages )
			{
				removeMember( msg );
			}
		}

		private void changeVisiblity( VConfMessage request )
		{
			Conference conference = null;
			foreach ( Conference c in m_conferences )
			{
				if ( c.ConferenceID == request.ConferenceID )
				{
					conference = c;
					break;
				}
			}

			if ( conference == null )
			{
				return;
			}

			Member confMember = null;
			
			foreach ( Member cm in conference.Members )
			{
				if ( cm.UserID == request.UserID )
				{
					confMember = cm;
					break;
				}
			}

			if ( confMember == null )
			{
				return;
			}
			
			// The first parameter must be a USER header naming the other member, who must be in
			// the same conference.
			if ( request.Params.Count < 1 )
			{
				return;
			}

			VConfHeader header = request.Params[ 0 ] as VConfHeader;
			if ( header.Name != "USER" )
			{
				return;
			}

			string toUserId = header.Value;
			Member toMember = null;
			foreach ( Member m in conference.Members )
			{
				if ( m.UserID == toUserId )
				{
					toMember = m;
					break;
				}
			}

			if ( toMember == null )
			{
				return;
			}

			// Only SET_VISIBLE or SET_INVISIBLE are routed here, so the default false covers
			// SET_INVISIBLE.
			bool isVisible = false;
			if ( request.Request == EVConfMethod.SET_VISIBLE )
			{
				isVisible = true;
			}
			else if ( request.Request == EVConfMethod.SET_INVISIBLE )
			{
				isVisible = false;
			}

			// The requester's HAL member gets the target's HAL member and the flag, so the setting
			// is per pair of members rather than global.
			confMember.HALMember.SetVisible( toMember.HALMember, isVisible );
		}

		private void changeMute( VConfMessage request )
		{
			Conference conference = null;
			foreach ( Conference c in m_conferences )
			{
				if ( c.ConferenceID == request.ConferenceID )
				{
					conference = c;
					break;
				}
			}

			if ( conference == null )
			{
				return;
			}

			// A request that matches the current Muted state returns early and sends no
			// notifications, so a repeated mute is a no-op.
			foreach ( Member m in conference.Members )
			{
				if ( m.UserID == request.UserID )
				{
					if ( request.Request == EVConfMethod.SET_MUTED )
					{
						if ( m.Muted )
						{
							return;
						}
						else
						{
							m.Muted = true;
						}
					}
					else
					{
						if ( ! m.Muted )
						{
							return;
						}
						else
						{
							m.Muted = false;
						}
					}
					break;
				}
			}

            // send mute/unmute messages now
            
            foreach ( Member m in conference.Members )
            {
                // Every member except the requester is told of the change; the requester's own ID
                // goes in the USER header.
                if ( m.UserID != request.UserID )
                {
                    VConfMessage cmsg = new VConfMessage();
                    cmsg.ConferenceID = conference.ConferenceID;
                    cmsg.UserID = m.UserID;
                    if ( request.Request == EVConfMethod.SET_MUTED )
                    {
	                    cmsg.Request = EVConfMethod.USER_MUTED;
					}
					else
                    {
                        cmsg.Request = EVConfMethod.USER_UNMUTED;
                    }
                    cmsg.Params.Add( new VConfHeader( "USER", request.UserID ) );
                    sendMessage( cmsg );
                }
            }
		}
	}
}

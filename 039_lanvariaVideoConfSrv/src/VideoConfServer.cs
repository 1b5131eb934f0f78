/*
 * Keeps a list of conferences, each pairing a HAL conference with its members, and applies
 * requests that arrive as VConfMessage objects to that list. The public RemoveUserEverywhere only
 * enqueues a request, while processMessage sends each request to the add, remove, visibility or
 * mute handler chosen by its Request value. The handlers answer the caller or notify other members
 * through sendMessage. start initializes the HAL library and stop frees it, and threadStopping
 * detaches every HAL member and destroys every HAL conference before it empties the list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using lanvaria.VideoConf.Common;
using lanvaria.VideoConf.Srv.HALWrapper;
using System.Net;

namespace lanvaria.VideoConf.Srv
{
	public class VideoConfServer : VideoConfBaseObject
	{
		
		/// <summary>
		/// Holds Conference objects; 16 is only the starting capacity. Conferences are added by
		/// createNewConference and removed once they have no members, and every lookup is a linear
		/// scan by ConferenceID.
		/// </summary>
		private ArrayList m_conferences = new ArrayList( 16 );
		
		public VideoConfServer()
		{
			Log.Prefix = "srv_svc_";
		}

		/// <summary>
		/// Doesn't touch conference state itself; it wraps userId in a RemoveUserEverywhere request
		/// and enqueues it, so the removal is done later by processMessage through
		/// removeUserEverywhere, like any other request.
		/// </summary>
		public void RemoveUserEverywhere( string userId  )
		{
			Log.Write( "", "RemoveUser -- " + userId );

			VConfMessage req = new VConfMessage();
			req.Request = EVConfMethod.RemoveUserEverywhere;
			req.UserID = userId;
			enqueueMessage( req );
		}

		protected override bool start( string logPath, string traceFlags, bool copyFlagsToHal)
		{
			Log.Write( "", "start -->" );

			// The InitLib result becomes the return value of start, and trace flags are set
			// whether or not initialization succeeded.
			bool ret = HALVideoConfSrvLib.InitLib( logPath );
			HALVideoConfSrvLib.SetTraceFlags( traceFlags, copyFlagsToHal );
			Log.Write( "", "start -- HAL.Init() " + ret );

			Log.Write( "", "start <--" );

			return ret;
		}

		protected override void stop()
		{
			Log.Write( "", "stop -->" );

			// Only the library is freed here; conferences are torn down in threadStopping.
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

			//clear conferences
			foreach( Conference conf in m_conferences )
			{
                // Each HAL member is detached before its HAL conference is destroyed. The Members
                // lists are not cleared; only the conference list is cleared below.
                foreach( Member member in conf.Members )
				    conf.HALConference.RemoveMember( member.HALMember );
				HALVideoConfSrvLib.DestroyConference( conf.HALConference );
			}
			m_conferences.Clear();

			Log.Write( "", "threadStopping <--" );
		}

		protected override void processMessage( VConfMessage msg )
		{
			// An exception from any handler is logged here and not rethrown.
			try
			{
				Log.Write( "", "processMessage --\r\n" + msg.ToString() );

				// Request values not listed below fall through with no action and no response.
				switch( msg.Request )
				{
                    case EVConfMethod.AddMember:
                        addMember( msg );
						break;
                    case EVConfMethod.RemoveMember:
                        removeMember( msg );
						break;
                    case EVConfMethod.RemoveUserEverywhere:
                        removeUserEverywhere( msg.UserID );
						break;
                    // Both visibility requests share one handler, which reads Request again to
                    // pick the value; the mute pair below works the same way.
                    case EVConfMethod.SetMemberInvisible:
                    case EVConfMethod.SetMemberVisible:
                        changeVisiblity( msg );
						break;
                    case EVConfMethod.MuteMember:
                    case EVConfMethod.UnmuteMember:
                        changeMute( msg );
						break;
				}
			}
			catch( Exception e )
			{
				Log.Write( "", "processMessage -- EXCEPTION:\r\n" + e.ToString() );
			}
		}

		/// <summary>
		/// Removing the user from every conference first means a user can be in at most one
		/// conference after a successful add. Each such removal goes through removeMember, which
		/// sends its own OK response and detach notifications.
		/// </summary>
		private void addMember( VConfMessage request )
		{
			// if user is in another conference, remove him from that conference
			removeUserEverywhere( request.UserID );

			//find existent conference
			Conference conference = null;
			foreach( Conference conf in m_conferences )
			{
				if( conf.ConferenceID == request.ConferenceID )
				{
					conference = conf;
					break;
				}
			}

			//conference not found, create new
			if( conference == null )
			{
				// On HAL failure createNewConference has already sent a Fail response and returns
				// null, so the add is skipped.
				conference = createNewConference( request );
			}

			//conference found
			if( conference != null )
				addToExistentConference( request, conference );
		}

		/// <summary>
		/// The new conference is put in m_conferences with no members. If the following add fails,
		/// the cleanup in addToExistentConference destroys it again because it is still empty.
		/// </summary>
		private Conference createNewConference( lanvaria.VideoConf.Common.VConfMessage request )
		{
			//create copnference in HAL
			HALWrapper.HALConference halConference = HALVideoConfSrvLib.CreateConference();

			if( halConference == null )
			{
				//send fail response
				VConfMessage response = request.CreateResponse();
				response.Response = EVConfMethod.Fail;
				response.Params.Add( new VConfHeader( VConfHeader.HDR_ERROR, "Не удалось создать конференцию (HAL error)" ) );
				sendMessage( response );

				return null;
			}
			else
			{
				//create new
				Conference conference = new Conference();
				conference.ConferenceID = request.ConferenceID;
				conference.HALConference = halConference;

                //add to list of conferences
                m_conferences.Add( conference );
                
                return conference;
			}
		}

		/// <summary>
		/// Every failure path sends a Fail response and ends in the finish block, either by goto or
		/// by falling out of the if chain onto the label. Only the success path returns before it,
		/// so cleanup runs exactly when the add did not complete.
		/// </summary>
		private void addToExistentConference( VConfMessage request, Conference conference )
		{	
			// create member's interface
            HALMember halMember = null;

			//check user is not in conference yet
			foreach( Member member in conference.Members )
			{
				// A user already listed in this conference is refused; halMember is still null, so
				// cleanup only checks for an empty conference.
				if( member.UserID == request.UserID )
				{
					//send fail response
					VConfMessage response = request.CreateResponse();
                    response.Response = EVConfMethod.Fail;
                    response.Params.Add( new VConfHeader( VConfHeader.HDR_ERROR, "Пользователь уже находится в данной конференции" ) );
					sendMessage( response );

					goto finish;
				}
			}

			// all right, add new member
			//find member's user info
            if( request.Params.Count == 0 )
            {
                //bad message, send error response
                VConfMessage response = request.CreateResponse();
                response.Response = EVConfMethod.Fail;
                response.Params.Add( new VConfHeader( VConfHeader.HDR_ERROR, "Не определен адрес интерфейса сервера (HAL error)" ) );
                sendMessage( response );

            }
            else
            {
                //first parameter must contains interface info
                VConfHeader hdrIFACE = request.Params[0] as VConfHeader;

                // The first parameter must be named IFACE and carry the server interface IP used
                // to create the HAL member, e.g. IFACE with value 10.0.0.5. Any other first
                // parameter gives the same Fail response as having no parameters.
                if( hdrIFACE.Name != "IFACE" )
                {
                    //first parameter is not a member's interface parameter - bad message, send error response
                    VConfMessage response = request.CreateResponse();
                    response.Response = EVConfMethod.Fail;
                    response.Params.Add( new VConfHeader( VConfHeader.HDR_ERROR, "Не определен адрес интерфейса сервера (HAL error)" ) );
                    sendMessage( response );
                }
                else
                {
                    //parse interface IP 
                    IPAddress ifaceIP = IPAddress.Any;
                    try
                    {
                        // IPAddress.Parse throws on text that is not an IP address; the catch
                        // sends Fail and jumps to cleanup with halMember still null.
                        ifaceIP = IPAddress.Parse( hdrIFACE.Value );
                    }
                    catch
                    {
                        VConfMessage response = request.CreateResponse();
                        response.Response = EVConfMethod.Fail;
                        response.Params.Add( new VConfHeader( VConfHeader.HDR_ERROR, "Не определен адрес интерфейса сервера (HAL error)" ) );
                        sendMessage( response );

                        goto finish;
                    }

                    //all right, add new member
                    halMember = conference.HALConference.AddMember( ifaceIP );

                    // A null from AddMember means HAL refused the member; nothing needs undoing in
                    // HAL.
                    if( halMember == null )
                    {
                        //send fail response
                        VConfMessage response = request.CreateResponse();
                        response.Response = EVConfMethod.Fail;
                        response.Params.Add( new VConfHeader( VConfHeader.HDR_ERROR, "Не удалось добавить участника (HAL error)" ) );
                        sendMessage( response );
                    }
                    else
                    {
                        // A member without an input channel is useless to the client; halMember is
                        // non-null here, so cleanup removes it from the HAL conference.
                        if( halMember.InputChannel == null )
                        {
                            //send fail response
                            VConfMessage response = request.CreateResponse();
                            response.Response = EVConfMethod.Fail;
                            response.Params.Add( new VConfHeader( VConfHeader.HDR_ERROR, "Добавленный участник не имеет входного канала (HAL error)" ) );
                            sendMessage( response );
                        }
                        else
                        {
                            //all members were added successfully, send OK response
                            if( halMember.OutputChannels.Length == conference.Members.Count )
                            {
                                // The check above requires one output channel per existing member,
                                // because channel i is paired with Members[i] by index. With two
                                // existing members HAL must return two channels, and the reply
                                // holds the SRV_INPUT address:port followed by SRV_OUTPUT/USER
                                // pairs for channel 0 with Members[0] and channel 1 with
                                // Members[1]. For the first member of a conference the count is 0
                                // and the reply holds only the input header.
                                VConfMessage response = request.CreateResponse();
                                response.Response = EVConfMethod.OK;
                                response.Params.Add( new VConfHeader( VConfHeader.HDR_SRV_INPUT, halMember.InputChannel.LocalAddress.ToString() + ":" + halMember.InputChannel.LocalPort.ToString() ) );
                                for( int i = 0; i < halMember.OutputChannels.Length; i++ )
                                {
                                    HALMemberChannel halChan = halMember.OutputChannels[i];
                                    response.Params.Add( new VConfHeader( VConfHeader.HDR_SRV_OUTPUT, halChan.LocalAddress.ToString() + ":" + halChan.LocalPort.ToString() ) );
                                    Member currMem = (Member)conference.Members[i];
                                    response.Params.Add( new VConfHeader( VConfHeader.HDR_USER, currMem.UserID ) );
                                }

                                sendMessage( response );
                            }
                            else
                            {
                                //fail all
                                VConfMessage response = request.CreateResponse();
                                // A channel count that doesn't match the member count fails the
                                // whole add, and cleanup removes the new HAL member.
                                response.Response = EVConfMethod.Fail;
                                response.Params.Add( new VConfHeader( VConfHeader.HDR_ERROR, "Не удалось добавить участника (internal error)" ) );
                                sendMessage( response );

                                goto finish;
                            }

                            //notify all members
                            foreach( Member currMem in conference.Members )
                            {
                                // Each existing member is told to attach the newcomer. The code
                                // takes the last output channel of that member's HAL member as its
                                // channel for the new member.
                                VConfMessage notifyCurrMem = new VConfMessage();
                                notifyCurrMem.UserID = currMem.UserID;
                                notifyCurrMem.ConferenceID = conference.ConferenceID;
                                notifyCurrMem.Request = EVConfMethod.AttachOtherMember;
                                HALMember currHalMem = currMem.HALMember;
                                HALMemberChannel currHalMemChan = currHalMem.OutputChannels[currHalMem.OutputChannels.Length - 1];
                                notifyCurrMem.Params.Add( new VConfHeader( VConfHeader.HDR_SRV_OUTPUT, currHalMemChan.LocalAddress.ToString() + ":" + currHalMemChan.LocalPort.ToString() ) );
                                notifyCurrMem.Params.Add( new VConfHeader( VConfHeader.HDR_USER, request.UserID ) );
                                sendMessage( notifyCurrMem );

                                // if member is muted, we shold change his status
                                if( currMem.Muted )
                                {
                                    // notify new member about muted one
                                    notifyCurrMem = new VConfMessage();
                                    // Existing muted members are reported to the newcomer one by
                                    // one, since it missed their earlier MemberMuted
                                    // notifications.
                                    notifyCurrMem.UserID = request.UserID;
                                    notifyCurrMem.ConferenceID = conference.ConferenceID;
                                    notifyCurrMem.Request = EVConfMethod.MemberMuted;
                                    notifyCurrMem.Params.Add( new VConfHeader( VConfHeader.HDR_USER, currMem.UserID ) );
                                    sendMessage( notifyCurrMem );
                                }
                            }

                            //add member to conference members
                            Member member = new Member();
                            // The member is added only after the notification loop, so the
                            // newcomer is not notified about itself and the index pairing in the
                            // reply matched the list before this add.
                            member.UserID = request.UserID;
                            member.HALMember = halMember;
                            conference.Members.Add( member );

                            // Returning here skips the finish block, so the HAL member and the
                            // conference are kept.
                            return;
                        }
                    }
                }
            }
		// Cleanup for failed adds: detach the HAL member if one was created, and destroy the
		// conference if it has no members, which covers a conference created just for this
		// request.
		finish:
			{

				//remove added HAL member
				if( halMember!=null )
					conference.HALConference.RemoveMember( halMember );

				//remove conference, if it has no members
				if( conference.Members.Count == 0 )
				{
					HALVideoConfSrvLib.DestroyConference( conference.HALConference );
					m_conferences.Remove( conference );
				}
			}
		}

        /// <summary>
        /// An OK response is sent even when the conference or member is not found, so repeating a
        /// removal is harmless to the caller. This also runs for the requests built by
        /// removeUserEverywhere.
        /// </summary>
        private void removeMember( VConfMessage request )
        {
			//find conference
			Conference conference = null;
			foreach( Conference conf in m_conferences )
			{
				if( conf.ConferenceID == request.ConferenceID )
				{
					conference = conf;
					break;
				}
			}
			if( conference != null )
			{
				//find member
				Member member = null;
				foreach( Member currMem in conference.Members )
				{
					if( currMem.UserID == request.UserID )
					{
						member = currMem;
						break;
					}
				}
				if( member != null )
				{
					//remove member
					conference.HALConference.RemoveMember( member.HALMember );
					// The HAL member is detached first; afterwards only the remaining members are
					// told who left.
					conference.Members.Remove( member );

					//notify all other members
                    if( conference.Members.Count > 0 )
                    {
					    foreach( Member currMem in conference.Members )
					    {
						    VConfMessage notifyCurrMem = new VConfMessage();
						    notifyCurrMem.UserID = currMem.UserID;
						    notifyCurrMem.ConferenceID = conference.ConferenceID;
						    notifyCurrMem.Request = EVConfMethod.OtherMemberDetach;
						    notifyCurrMem.Params.Add( new VConfHeader( VConfHeader.HDR_USER, member.UserID ) );
						    sendMessage( notifyCurrMem );
					    }
                    }

					//remove conference if it is empty
					if( conference.Members.Count == 0 )
					{
						// A conference emptied by this removal is destroyed in HAL and dropped
						// from the list.
						HALVideoConfSrvLib.DestroyConference( conference.HALConference );
						m_conferences.Remove( conference );
					}
				}
			}

            //send response OK
            VConfMessage response = request.CreateResponse();
            // Sent whether or not anything was removed.
            response.Response = EVConfMethod.OK;
            sendMessage( response );			
        }

		/// <summary>
		/// Removal requests are collected first and executed afterwards because removeMember can
		/// remove entries from m_conferences, and changing an ArrayList during foreach makes its
		/// enumerator throw InvalidOperationException. The inner break yields at most one request
		/// per conference.
		/// </summary>
		private void removeUserEverywhere( string userId )
		{
			ArrayList removeMessages = new ArrayList();
			foreach( Conference conf in m_conferences )
			{
				foreach( Member mem in conf.Members )
				{
					if( mem.UserID == userId )
					{
						VConfMessage msg = new VConfMessage();
						msg.UserID = mem.UserID;
						msg.ConferenceID = conf.ConferenceID;
						msg.Request = EVConfMethod.RemoveMember;
						removeMessages.Add( msg );

						break;
					}
				}
			}

			foreach( VConfMessage msg in removeMessages )
			{
				removeMember( msg );
			}

		}

		/// <summary>
		/// request.UserID is the viewing member and the USER header in Params[0] names the subject;
		/// the HAL call sets whether the viewer sees the subject. Any lookup that fails ends the
		/// method silently with no response.
		/// </summary>
		private void changeVisiblity( VConfMessage request )
		{
			//find conference
			Conference conference = null;
			foreach( Conference conf in m_conferences )
			{
				if( conf.ConferenceID == request.ConferenceID )
				{
					conference = conf;
					break;
				}
			}

			if( conference == null )
				return;

			//find member
			Member member = null;
			foreach( Member currMem in conference.Members )
			{
				if( currMem.UserID == request.UserID )
				{
					member = currMem;
					break;
				}
			}

			if( member == null )
				return;

			//find subject member
			if( request.Params.Count < 1 )
				return;

			// The as cast yields a VConfHeader or null; only a USER header is accepted as the
			// subject.
			VConfHeader hdrSubjectUser = request.Params[0] as VConfHeader;
			if( hdrSubjectUser.Name != VConfHeader.HDR_USER )
				return;

			string subjectId = hdrSubjectUser.Value;

			Member subject = null;
			foreach( Member currMem in conference.Members )
			{
				if( currMem.UserID == subjectId )
				{
					subject = currMem;
					break;
				}
			}

			if( subject == null )
				return;

			//change visibility

			bool bVisibility = false;

			// processMessage only routes the two visibility values here, so the else branch is
			// SetMemberInvisible.
			if( request.Request == EVConfMethod.SetMemberVisible )
				bVisibility = true;
			else if( request.Request == EVConfMethod.SetMemberInvisible )
				bVisibility = false;

			member.HALMember.SetVisible( subject.HALMember, bVisibility );
		}

        /// <summary>
        /// Mute is tracked only in the Muted flag, with no HAL call. If the user already has the
        /// requested state the method returns early, so a repeated mute or unmute request sends no
        /// notifications. No response goes back to the requester.
        /// </summary>
        private void changeMute( VConfMessage request )
        {
			//find conference
			Conference conference = null;
			foreach( Conference conf in m_conferences )
			{
				if( conf.ConferenceID == request.ConferenceID )
				{
					conference = conf;
					break;
				}
			}

			if( conference == null )
				return;

            //change mute
            foreach( Member currMem in conference.Members )
            {
                if( currMem.UserID == request.UserID )
                {
					// Mute sets the flag and unmute clears it; the break leaves the search once
					// the user is found.
					if( request.Request == EVConfMethod.MuteMember )
					{
						if( currMem.Muted )
							return;

                        currMem.Muted = true;
						break;
					}
					else
					{
						if( !currMem.Muted )
							return;

                        currMem.Muted = false;
						break;
					}

                }
            }

            //notify all other members
            foreach( Member currMem in conference.Members )
            {
                // Every member except the one whose state changed is notified.
                if( currMem.UserID != request.UserID )
                {
                    VConfMessage notifyCurrMem = new VConfMessage();
                    notifyCurrMem.ConferenceID = conference.ConferenceID;
                    notifyCurrMem.UserID = currMem.UserID;

					// MuteMember maps to MemberMuted, and otherwise, which is UnmuteMember here,
					// to MemberUnmuted.
					if( request.Request == EVConfMethod.MuteMember )
						notifyCurrMem.Request = EVConfMethod.MemberMuted;
					else
                        notifyCurrMem.Request = EVConfMethod.MemberUnmuted;

                    notifyCurrMem.Params.Add( new VConfHeader( VConfHeader.HDR_USER, request.UserID ) );
                    sendMessage( notifyCurrMem );
                }
            }
        }

	}
}

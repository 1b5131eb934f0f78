/*
 * Holds one SIP message as a start line, one list per recognised header, a list of unrecognised
 * headers, a body string, and a local and a remote endpoint. Parse fills this state from raw text:
 * it clears everything, splits the header block from the body at the first blank line, parses the
 * first line as the start line, folds indented continuation lines into the line above, and then
 * routes each header line by name into its list. ToString goes the other way: it writes headers in
 * a fixed order, groups unrecognised headers by name, and ends with a blank line and the body.
 * Clear, CopyFrom, ParseSingleLine and ToString must all name the same set of fields, so a new
 * header needs a field, a Clear call, a copy loop, a parse branch and a ToString entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;

using Lanvaria.Common.Utils;



namespace Lanvaria.SipStack.Protocol
{
	/// <summary>
	/// Instances are mutable and hand out their live lists and objects. The single-item properties
	/// and the *List properties share the same backing lists, so a value set through one shows up
	/// through the other.
	/// </summary>
	public class SipMessage
	{
		# region fields


		/// <summary>
		/// Both endpoints start as IPAddress.Any with port 0 (in the constructor and in Clear).
		/// Every assignment stores a new IPEndPoint, so the message never keeps an object the
		/// caller passed in.
		/// </summary>
		private IPEndPoint m_LocalPoint;
		private IPEndPoint m_RemotePoint;

		/// <summary>
		/// Created once with the instance and reset in place by Clear. Only the StartLine setter
		/// swaps in another object, and it stores that object without copying.
		/// </summary>
		private StartLine m_startLine = new StartLine();

		// headers
		private List<SipHeader> m_accept = new List<SipHeader> ();
		/// <summary>
		/// There is one list per recognised header. During parsing, compact single-letter names map
		/// to the same list as the full name. Each list keeps the order in which values were parsed
		/// or added, and ToString writes them back in that order.
		/// </summary>
		private List<SipHeader> m_acceptEncoding = new List<SipHeader> ();
		private List<SipHeader> m_acceptLanguage = new List<SipHeader>();
		private List<SipHeader> m_alertInfo = new List<SipHeader>();
		private List<SipHeader> m_allow = new List<SipHeader>();
		private List<AuthenticationInfo> m_authenticationInfo = new List<AuthenticationInfo>();
		private List<Authorization> m_authorization = new List<Authorization>();
		private List<SipHeader> m_callid = new List<SipHeader>();
		private List<SipHeader> m_callInfo = new List<SipHeader>();
		private List<Contact> m_contact = new List<Contact>();
		private List<SipHeader> m_contentDisposition = new List<SipHeader>();
		private List<SipHeader> m_contentEncoding = new List<SipHeader>();
		private List<SipHeader> m_contentLanguage = new List<SipHeader>();
		private List<ContentLength> m_contentLength = new List<ContentLength>();
		private List<SipHeader> m_contentType = new List<SipHeader>();
		private List<CSeq> m_cseq = new List<CSeq>();
		private List<SipHeader> m_date = new List<SipHeader>();
		private List<SipHeader> m_errorInfo = new List<SipHeader>();
		private List<Expires> m_expires = new List<Expires>();
		private List<From> m_from = new List<From>();
		private List<SipHeader> m_inReplyTo = new List<SipHeader>();
		private List<MaxForwards> m_maxForwards = new List<MaxForwards>();
		private List<MinExpires> m_minExpires = new List<MinExpires>();
		private List<SipHeader> m_mimeVersion = new List<SipHeader>();
		private List<SipHeader> m_organization = new List<SipHeader>();
		private List<SipHeader> m_priority = new List<SipHeader>();
		private List<ProxyAuthenticate> m_proxyAuthenticate = new List<ProxyAuthenticate>();
		private List<ProxyAuthorization> m_proxyAuthorization = new List<ProxyAuthorization>();
		private List<SipHeader> m_proxyRequire = new List<SipHeader>();
		private List<RecordRoute> m_recordRoute = new List<RecordRoute>();
		private List<ReplyTo> m_replyTo = new List<ReplyTo>();
		private List<SipHeader> m_require = new List<SipHeader>();
		private List<SipHeader> m_retryAfter = new List<SipHeader>();
		private List<Route> m_route = new List<Route>();
		private List<SipHeader> m_server = new List<SipHeader>();
		private List<SipHeader> m_subject = new List<SipHeader>();
		private List<SipHeader> m_supported = new List<SipHeader>();
		private List<SipHeader> m_timestamp = new List<SipHeader>();
		private List<To> m_to = new List<To>();
		private List<SipHeader> m_unsupported = new List<SipHeader>();
		private List<SipHeader> m_userAgent = new List<SipHeader>();
		private List<Via> m_via = new List<Via>();
		private List<SipHeader> m_warning = new List<SipHeader>();
		private List<WWWAuthenticate> m_wwwAuthenticate = new List<WWWAuthenticate>();
		/// <summary>
		/// Holds every header whose name matches no branch in ParseSingleLine, each keeping the
		/// name string it arrived with. ToString groups these by name.
		/// </summary>
		private List<SipHeader> m_otherHeaders = new List<SipHeader>();

		/// <summary>
		/// Never null: the MessageBody setter rejects null and Clear resets it to empty, so
		/// ToString can append it without checking.
		/// </summary>
		private string m_messageBody = "";


		# endregion fields

		# region constructors

		public SipMessage()
		{
			// Any:0 is the same neutral value Clear uses. Until a caller assigns real endpoints,
			// both points read as this.
			m_LocalPoint = new IPEndPoint( IPAddress.Any, 0 );
			m_RemotePoint = new IPEndPoint( IPAddress.Any, 0 );
		}


		# endregion constructors

		# region methods


		/// <summary>
		/// Parses SIP message.
		/// </summary>
		/// <param name="str">SIP message string</param>
		/// <returns>Returns true in case of success or false if error.</returns>
		public bool Parse( string str)
		{
			// Clearing first means a reused instance never carries headers from an earlier parse,
			// and any false return leaves the header lists empty. The body, however, may already
			// have been set by SeparateMsgFromContent before a later step fails.
			Clear();

			// Null or empty input fails before any string work, so the helpers below can assume a
			// non-null, non-empty string.
			if( str == null || str.Length == 0 )
			{
				return false;
			}

			// separate message from content

			string msg = SeparateMsgFromContent( str );
			
			// Null means no CRLF CRLF separator was found. Text without that blank line is
			// rejected even when it carries no body.
			if( msg == null)
			{
				return false;
			}

			// split message into lines

			string[] lines = SplitToLines( msg );

			// The split drops blank lines, so this fires only when the header block is empty.
			// Example: input "\r\n\r\n" gives a separator at index 0, msg is "", and splitting
			// yields zero lines.
			if( lines.Length == 0 )
			{
				return false;
			}


			// lines[0] is parsed as the start line before folding runs, so later changes that
			// folding makes to lines[0] do not reach the start line.
			if( !m_startLine.Parse( lines[0] ) )
			{
				return false;
			}

			// Folding must run before ParseLines, which skips the null slots it leaves. Reversing
			// the order would hand continuation lines to ParseLines on their own.
			RemoveMultiLines(lines);

			ParseLines( lines);

			// Header items that fail their own ParseHeaderValue are dropped inside ParseSingleLine
			// and do not affect this result. So true only means the separator was found and the
			// start line parsed.
			return true;
		}

		/// <summary>
		/// Serialises in a fixed order, not in parse order. First come To, From, Via, Route,
		/// Record-Route, Call-ID, CSeq and Contact; then the other known headers, then unrecognised
		/// ones grouped by name, then the Content-* headers with Content-Length last, a blank line
		/// and the body. It overwrites HeaderName on every stored header it writes in a foreach
		/// loop, so calling it normalises those names as a side effect.
		/// </summary>
		public override string ToString()
		{
			StringBuilder message = new StringBuilder();

			string buf = m_startLine.ToString();

			// An empty start line is left out entirely instead of producing a bare CRLF, so output
			// then begins with the first header.
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}



			// Headers in this first group are written one line per entry, each stamped with its
			// canonical name first. This matters for the typed headers, whose parse branches never
			// set HeaderName.
			foreach(To to in this.m_to)
			{
				to.HeaderName = "To";

				message.Append( to.ToString() );
				message.Append( "\r\n" );
			}

			foreach(From from in this.m_from)
			{
				from.HeaderName = "From";
				message.Append( from.ToString() );

				message.Append( "\r\n" );
			}

			foreach(Via via in this.m_via)
			{
				via.HeaderName = "Via";
				message.Append( via.ToString() );
				
				message.Append( "\r\n" );
			}

			foreach(Route route in this.m_route)
			{
				route.HeaderName = "Route";
				message.Append( route.ToString() );

				message.Append( "\r\n" );
			}

			foreach(RecordRoute route in this.m_recordRoute)
			{
				route.HeaderName = "Record-Route";
				message.Append( route.ToString() );

				message.Append( "\r\n" );
			}

			foreach(SipHeader callID in this.m_callid)
			{
				callID.HeaderName = "Call-ID";

				message.Append( callID.ToString() );
				
				message.Append( "\r\n" );
			}

			foreach(CSeq cseq in this.m_cseq)
			{
				cseq.HeaderName = "CSeq";
				message.Append( cseq.ToString() );
				message.Append( "\r\n" );
			}

			foreach(Contact contact in this.m_contact)
			{
				contact.HeaderName = "Contact";

				message.Append( contact.ToString() );
				
				message.Append( "\r\n" );
			}






			
			// For list-style headers, the whole list goes to SipHeader.HeadersToString with the
			// name passed in. The result is appended only when it is non-empty, so an empty list
			// writes nothing, not even a line break.
			buf = SipHeader.HeadersToString( "Accept", m_accept.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			
			
			buf = SipHeader.HeadersToString( "Accept-Encoding", m_acceptEncoding.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			
			
			
			
			buf = SipHeader.HeadersToString( "Accept-Language", m_acceptLanguage.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			
			
			
			buf = SipHeader.HeadersToString( "Alert-Info", m_alertInfo.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			
			
			
			
			buf = SipHeader.HeadersToString( "Allow", m_allow.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			
			// Headers written in a foreach loop like this one get one line per stored entry. Those
			// passed to HeadersToString get a single call for the whole list.
			foreach( AuthenticationInfo authenticationInfo in m_authenticationInfo )
			{
				authenticationInfo.HeaderName = "Authentication-Info";
				message.Append( authenticationInfo.ToString() );
				message.Append( "\r\n" );
			}

			foreach( Authorization authorization in this.m_authorization )
			{
				authorization.HeaderName = "Authorization";
				message.Append( authorization.ToString() );
				message.Append( "\r\n" );
			}

			
			
			
			buf = SipHeader.HeadersToString( "Call-Info", m_callInfo.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			
			
			
			
			foreach(SipHeader _date in this.m_date)
			{
				_date.HeaderName = "Date";
				message.Append( _date.ToString() );

				message.Append( "\r\n" );
			}

			
			
			
			buf = SipHeader.HeadersToString( "Error-Info", m_errorInfo.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			

			
			
			buf = SipHeader.HeadersToString( "Expires", m_expires.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf.ToString() );
				message.Append( "\r\n" );
			}
			
			
			
			
			buf = SipHeader.HeadersToString( "In-Reply-To", m_inReplyTo.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			
			
			
			
			buf = SipHeader.HeadersToString( "Max-Forwards", m_maxForwards.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}

			
			
			
			buf = SipHeader.HeadersToString( "Min-Expires", m_minExpires.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			
			
			
			
			buf = SipHeader.HeadersToString( "MIME-Version", m_mimeVersion.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}

			
			
			
			foreach( SipHeader organization in this.m_organization )
			{
				organization.HeaderName = "Organization";

				message.Append( organization.ToString() );
				message.Append( "\r\n" );
			}
			
			

			
			
			
			foreach(SipHeader priority in this.m_priority)
			{
				priority.HeaderName = "Priority";
				message.Append( priority.ToString() );
				message.Append( "\r\n" );
			}
			
			
			

			

			foreach(ProxyAuthenticate authenticate in this.m_proxyAuthenticate)
			{
				authenticate.HeaderName = "Proxy-Authenticate";
				message.Append( authenticate.ToString() );
				message.Append( "\r\n" );
			}
			
			
			foreach(ProxyAuthorization authorization in this.m_proxyAuthorization)
			{
				authorization.HeaderName = "Proxy-Authorization";
				message.Append( authorization.ToString() );
				message.Append( "\r\n" );
			}
			
			

			
			
			buf = SipHeader.HeadersToString( "Proxy-Require", m_proxyRequire.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			
			
			
			
			foreach( ReplyTo replyTo in this.m_replyTo )
			{
				replyTo.HeaderName = "Reply-To";

				message.Append( replyTo.ToString() );
				message.Append( "\r\n" );
			}
			
			

			
			
			buf = SipHeader.HeadersToString( "Require", m_require.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			
			
			
			
			buf = SipHeader.HeadersToString( "Retry-After", m_retryAfter.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			
			

			
			
			foreach(SipHeader server in this.m_server)
			{
				server.HeaderName = "Server";
				message.Append( server.ToString() );
				message.Append( "\r\n" );
			}
			
			
			foreach(SipHeader subject in this.m_subject)
			{
				subject.HeaderName = "Subject";
				message.Append( subject.ToString() );
				message.Append( "\r\n" );
			}


			
			

			buf = SipHeader.HeadersToString( "Supported", m_supported.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}


			
			
			
			buf = SipHeader.HeadersToString( "Timestamp", m_timestamp.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			


			
			
			buf = SipHeader.HeadersToString( "Unsupported", m_unsupported.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			

			foreach(SipHeader userAgent in this.m_userAgent)
			{
				userAgent.HeaderName = "User-Agent";
				message.Append( userAgent.ToString() );
				message.Append( "\r\n" );
			}
			

			foreach(SipHeader warning in this.m_warning)
			{
				warning.HeaderName = "Warning";
				message.Append( warning.ToString() );
				message.Append( "\r\n" );
			}


			foreach( WWWAuthenticate authenticate in this.m_wwwAuthenticate )
			{
				authenticate.HeaderName = "WWW-Authenticate";
				message.Append( authenticate.ToString() );
				message.Append( "\r\n" );
			}

			
			
			// Unrecognised headers are written by repeatedly taking the first remaining header and
			// pulling every later header with a matching name into its group. Example: stored
			// order X-A, X-B, X-A yields one X-A group of two, then one X-B group. Groups appear
			// in order of first occurrence, and items keep their relative order within a group.
			if( m_otherHeaders.Count > 0 )
			{
				// A working copy is drained so that m_otherHeaders itself stays untouched across
				// calls.
				List<SipHeader> listOtherHeaders = new List<SipHeader>();

				listOtherHeaders.AddRange( m_otherHeaders );

				while( listOtherHeaders.Count > 0 )
				{
					string currentName = null;
					List<SipHeader> currentHeaders = new List<SipHeader>();

					int index = 0;
					while( index < listOtherHeaders.Count )
					{
						// The first pass of each round seeds the group from the head of the list.
						// index stays 0, so the scan then starts at the item that has just moved
						// to the head.
						if( currentHeaders.Count == 0 )
						{
							SipHeader tmp = listOtherHeaders[0];
							currentHeaders.Add( tmp );
							listOtherHeaders.RemoveAt( 0 );
							currentName = tmp.HeaderName;
						}
						else
						{
							SipHeader tmp = listOtherHeaders[index];
							
							// A match is removed without advancing index, because RemoveAt shifts
							// the next item into the same slot. Only a non-match moves the scan
							// on.
							if( ParserTools.StringsAreEqual( false, tmp.HeaderName, currentName ) )
							{
								currentHeaders.Add( tmp );
								listOtherHeaders.RemoveAt( index );
							}
							else
							{
								++index;
							}
						}
					}
					

					// currentName is set before this point in every round, because the outer loop
					// runs only while items remain and its first inner pass always seeds a header.
					buf = SipHeader.HeadersToString( currentName, currentHeaders.ToArray() );
					if( buf.Length > 0 )
					{
						message.Append( buf );
						message.Append( "\r\n" );
					}
				}
			}
			



			// The Content-* headers come after all other headers, with Content-Length as the final
			// header line.
			buf = SipHeader.HeadersToString( "Content-Disposition", m_contentDisposition.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			

			
			buf = SipHeader.HeadersToString( "Content-Encoding", m_contentEncoding.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}


			
			
			buf = SipHeader.HeadersToString( "Content-Language", m_contentLanguage.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf );
				message.Append( "\r\n" );
			}
			
			
			buf = SipHeader.HeadersToString( "Content-Type", m_contentType.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf.ToString() );
				message.Append( "\r\n" );
			}
			
			
			
			// Written from whatever m_contentLength holds. It is not recomputed from
			// m_messageBody, so a caller that changes the body must update Content-Length itself.
			buf = SipHeader.HeadersToString( "Content-Length", m_contentLength.ToArray() );
			if( buf.Length > 0 )
			{
				message.Append( buf.ToString() );
				message.Append( "\r\n" );
			}


			// This CRLF ends the header block. When at least one line has been written, it forms
			// the blank-line separator that SeparateMsgFromContent looks for, so this output can
			// be fed back to Parse.
			message.Append( "\r\n" );

			// The body is appended as stored, with no trailing line break added.
			message.Append( m_messageBody );

			return message.ToString();
		}

		/// <summary>
		/// Rebuilds this message from msg. Each header is copied into a newly created object
		/// through that object's CopyFrom (CSeq through its copy constructor), so the lists hold
		/// new objects rather than the source's. Endpoints become new IPEndPoint objects, and the
		/// start line is copied into this instance's own StartLine.
		/// </summary>
		public void CopyFrom( SipMessage msg )
		{
			// The null check comes before Clear, so a null argument throws without altering this
			// message.
			if( msg == null )
			{
				throw new ArgumentNullException( "msg" );
			}

			// Because Clear runs before the source is read, msg must be a different instance.
			// Passing this instance empties it, since its lists are cleared before the loops read
			// them.
			Clear();

			this.m_LocalPoint = new IPEndPoint( msg.m_LocalPoint.Address, msg.m_LocalPoint.Port );
			this.m_RemotePoint = new IPEndPoint( msg.m_RemotePoint.Address, msg.m_RemotePoint.Port );

			// The start line is copied into the existing m_startLine object, not shared with the
			// source.
			this.m_startLine.CopyFrom( msg.m_startLine );

			foreach( SipHeader header in msg.m_accept )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_accept.Add( newItem );
			}


			foreach( SipHeader header in msg.m_acceptEncoding )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_acceptEncoding.Add( newItem );
			}
			

			foreach( SipHeader header in msg.m_acceptLanguage )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_acceptLanguage.Add( newItem );
			}
			


			foreach( SipHeader header in msg.m_alertInfo )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_alertInfo.Add( newItem );
			}
			


			foreach( SipHeader header in msg.m_allow )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_allow.Add( newItem );
			}

			foreach( AuthenticationInfo header in msg.m_authenticationInfo )
			{
				AuthenticationInfo newItem = new AuthenticationInfo();
				newItem.CopyFrom( header );
				m_authenticationInfo.Add( newItem );
			}
			
			foreach( Authorization header in msg.m_authorization )
			{
				Authorization newItem = new Authorization();
				newItem.CopyFrom( header );
				m_authorization.Add( newItem );
			}


			foreach( SipHeader header in msg.m_callid )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_callid.Add( newItem );
			}


			foreach( SipHeader header in msg.m_callInfo )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_callInfo.Add( newItem );
			}


			foreach( Contact header in msg.m_contact )
			{
				Contact newItem = new Contact();
				newItem.CopyFrom( header );
				m_contact.Add( newItem );
			}



			foreach( SipHeader header in msg.m_contentDisposition )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_contentDisposition.Add( newItem );
			}


			foreach( SipHeader header in msg.m_contentEncoding )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_contentEncoding.Add( newItem );
			}
			

			foreach( SipHeader header in msg.m_contentLanguage )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_contentLanguage.Add( newItem );
			}
			

			foreach( ContentLength header in msg.m_contentLength )
			{
				ContentLength newItem = new ContentLength();
				newItem.CopyFrom( header );
				m_contentLength.Add( newItem );
			}

			foreach( SipHeader header in msg.m_contentType )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_contentType.Add( newItem );
			}


			// CSeq is copied through its constructor instead of the new-then-CopyFrom pattern the
			// other headers use.
			foreach( CSeq header in msg.m_cseq )
			{
				m_cseq.Add( new CSeq( header ) );
			}
			


			foreach( SipHeader header in msg.m_date )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_date.Add( newItem );
			}


			foreach( SipHeader header in msg.m_errorInfo )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_errorInfo.Add( newItem );
			}
			


			foreach( Expires header in msg.m_expires )
			{
				Expires newItem = new Expires();
				newItem.CopyFrom( header );
				m_expires.Add( newItem );
			}
			

			foreach( From header in msg.m_from )
			{
				From newItem = new From();
				newItem.CopyFrom( header );
				m_from.Add( newItem );
			}
			


			foreach( SipHeader header in msg.m_inReplyTo )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_inReplyTo.Add( newItem );
			}
			


			foreach( MaxForwards header in msg.m_maxForwards )
			{
				MaxForwards newItem = new MaxForwards();
				newItem.CopyFrom( header );
				m_maxForwards.Add( newItem );
			}
			

			foreach( MinExpires header in msg.m_minExpires )
			{
				MinExpires newItem = new MinExpires();
				newItem.CopyFrom( header );
				m_minExpires.Add( newItem );
			}
			


			foreach( SipHeader header in msg.m_mimeVersion )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_mimeVersion.Add( newItem );
			}
			

			foreach( SipHeader header in msg.m_organization )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_organization.Add( newItem );
			}
			


			foreach( SipHeader header in msg.m_priority )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_priority.Add( newItem );
			}


			foreach( ProxyAuthenticate header in msg.m_proxyAuthenticate )
			{
				ProxyAuthenticate newItem = new ProxyAuthenticate();
				newItem.CopyFrom( header );
				m_proxyAuthenticate.Add( newItem );
			}
			
			foreach( ProxyAuthorization header in msg.m_proxyAuthorization )
			{
				ProxyAuthorization newItem = new ProxyAuthorization();
				newItem.CopyFrom( header );
				m_proxyAuthorization.Add( newItem );
			}
			


			foreach( SipHeader header in msg.m_proxyRequire )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_proxyRequire.Add( newItem );
			}
			

			foreach( RecordRoute header in msg.m_recordRoute )
			{
				RecordRoute newItem = new RecordRoute();
				newItem.CopyFrom( header );
				m_recordRoute.Add( newItem );
			}
			

			foreach( ReplyTo header in msg.m_replyTo )
			{
				ReplyTo newItem = new ReplyTo();
				newItem.CopyFrom( header );
				m_replyTo.Add( newItem );
			}
			


			foreach( SipHeader header in msg.m_require )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_require.Add( newItem );
			}
			


			foreach( SipHeader header in msg.m_retryAfter )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_retryAfter.Add( newItem );
			}
			

			foreach( Route header in msg.m_route )
			{
				Route newItem = new Route();
				newItem.CopyFrom( header );
				m_route.Add( newItem );
			}
			


			foreach( SipHeader header in msg.m_server )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_server.Add( newItem );
			}
			

			foreach( SipHeader header in msg.m_subject )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_subject.Add( newItem );
			}
			



			foreach( SipHeader header in msg.m_supported )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_supported.Add( newItem );
			}
			


			foreach( SipHeader header in msg.m_timestamp )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_timestamp.Add( newItem );
			}
			

			foreach( To header in msg.m_to )
			{
				To newItem = new To();
				newItem.CopyFrom( header );
				m_to.Add( newItem );
			}
			


			foreach( SipHeader header in msg.m_unsupported )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_unsupported.Add( newItem );
			}
			

			foreach( SipHeader header in msg.m_userAgent )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_userAgent.Add( newItem );
			}
			

			foreach( Via header in msg.m_via )
			{
				Via newItem = new Via();
				newItem.CopyFrom( header );
				m_via.Add( newItem );
			}
			



			foreach( SipHeader header in msg.m_warning )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_warning.Add( newItem );
			}
			



			foreach( WWWAuthenticate header in msg.m_wwwAuthenticate )
			{
				WWWAuthenticate newItem = new WWWAuthenticate();
				newItem.CopyFrom( header );
				m_wwwAuthenticate.Add( newItem );
			}
			



			foreach( SipHeader header in msg.m_otherHeaders )
			{
				SipHeader newItem = new SipHeader();
				newItem.CopyFrom( header );
				m_otherHeaders.Add( newItem );
			}



			// Strings are immutable, so sharing the reference is enough for the body.
			this.m_messageBody = msg.m_messageBody;
		}


		/// <summary>
		/// Restores the state the constructor leaves: endpoints at Any:0, start line cleared in
		/// place, every header list emptied, and an empty body. Every list field must appear here,
		/// or Parse and CopyFrom would append to stale entries.
		/// </summary>
		public void Clear()
		{
			m_LocalPoint = new IPEndPoint( IPAddress.Any, 0 );
			m_RemotePoint = new IPEndPoint( IPAddress.Any, 0 );
			
			// The StartLine object is reset in place, so references obtained from the StartLine
			// property stay attached to this message.
			m_startLine.Clear();

			m_accept.Clear();
			m_acceptEncoding.Clear();
			m_acceptLanguage.Clear();
			m_alertInfo.Clear();
			m_allow.Clear();
			m_authenticationInfo.Clear();
			m_authorization.Clear();
			m_callid.Clear();
			m_callInfo.Clear();
			m_contact.Clear();
			m_contentDisposition.Clear();
			m_contentEncoding.Clear();
			m_contentLanguage.Clear();
			m_contentLength.Clear();
			m_contentType.Clear();
			m_cseq.Clear();
			m_date.Clear();
			m_errorInfo.Clear();
			m_expires.Clear();
			m_from.Clear();
			m_inReplyTo.Clear();
			m_maxForwards.Clear();
			m_minExpires.Clear();
			m_mimeVersion.Clear();
			m_organization.Clear();
			m_priority.Clear();
			m_proxyAuthenticate.Clear();
			m_proxyAuthorization.Clear();
			m_proxyRequire.Clear();
			m_recordRoute.Clear();
			m_replyTo.Clear();
			m_require.Clear();
			m_retryAfter.Clear();
			m_route.Clear();
			m_server.Clear();
			m_subject.Clear();
			m_supported.Clear();
			m_timestamp.Clear();
			m_to.Clear();
			m_unsupported.Clear();
			m_userAgent.Clear();
			m_via.Clear();
			m_warning.Clear();
			m_wwwAuthenticate.Clear();
			m_otherHeaders.Clear();
			
			m_messageBody = "";
		}


		/// <summary>
		/// A static helper that forwards to RandomString.Generate and reads no message state.
		/// </summary>
		public static string GenerateHashString()
		{
			return RandomString.Generate();
		}

		# endregion methods

		# region public properties

		/// <summary>
		/// The getter returns the stored object itself, so mutating it changes this message. The
		/// setter stores a copy, so later changes to the caller's object have no effect here. Null
		/// throws ArgumentNullException.
		/// </summary>
		public IPEndPoint LocalPoint
		{
			get
			{
				return m_LocalPoint;
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}
				m_LocalPoint = new IPEndPoint( value.Address, value.Port );
			}
		}

		/// <summary>
		/// Same behaviour as LocalPoint: the getter returns the live object, and the setter stores
		/// a copy.
		/// </summary>
		public IPEndPoint RemotePoint
		{
			get
			{
				return m_RemotePoint;
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}
				m_RemotePoint = new IPEndPoint( value.Address, value.Port );
			}
		}


		/// <summary>
		/// Empty is allowed and means no body. Null is rejected, which keeps the field non-null for
		/// ToString.
		/// </summary>
		public string MessageBody
		{
			get
			{
				return m_messageBody;
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}
				m_messageBody = value;
			}
		}

		/// <summary>
		/// Unlike the endpoint setters, this stores the given object itself, so later changes by
		/// the caller appear in this message. Clear and CopyFrom then act on that object.
		/// </summary>
		public StartLine StartLine
		{
			get
			{
				return m_startLine;
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}
				m_startLine = value;
			}
		}


		// headers
		
		public List<SipHeader>AcceptList
		{
			// The *List properties return the live backing list. Additions made through it skip
			// the HeaderName stamping the single-item setters do; ToString supplies names itself
			// when writing.
			get
			{
				return m_accept;
			}
		}


		/// <summary>
		/// The single-item properties read and write only element 0. The getter returns null on an
		/// empty list. The setter stamps the canonical name on the given object, appends it if the
		/// list is empty, and otherwise overwrites the first entry, leaving later entries in place.
		/// Example: with three Accept entries, setting Accept replaces the first and the count
		/// stays three.
		/// </summary>
		public SipHeader Accept
		{
			get
			{
				if( m_accept.Count <= 0 )
				{
					return null;
				}

				return m_accept[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Accept";

				if( m_accept.Count == 0 )
				{
					m_accept.Add( value );
				}
				else
				{
					m_accept[0] = value;
				}
			}
		}



		public List<SipHeader>AcceptEncodingList
		{
			get
			{
				return m_acceptEncoding;
			}
		}


		public SipHeader AcceptEncoding
		{
			get
			{
				if( m_acceptEncoding.Count <= 0 )
				{
					return null;
				}

				return m_acceptEncoding[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Accept-Encoding";

				if( m_acceptEncoding.Count == 0 )
				{
					m_acceptEncoding.Add( value );
				}
				else
				{
					m_acceptEncoding[0] = value;
				}
			}
		}



		public List<SipHeader>AcceptLanguageList
		{
			get
			{
				return m_acceptLanguage;
			}
		}


		public SipHeader AcceptLanguage
		{
			get
			{
				if( m_acceptLanguage.Count <= 0 )
				{
					return null;
				}

				return m_acceptLanguage[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Accept-Language";

				if( m_acceptLanguage.Count == 0 )
				{
					m_acceptLanguage.Add( value );
				}
				else
				{
					m_acceptLanguage[0] = value;
				}
			}
		}



		public List<SipHeader>AlertInfoList
		{
			get
			{
				return m_alertInfo;
			}
		}


		public SipHeader AlertInfo
		{
			get
			{
				if( m_alertInfo.Count <= 0 )
				{
					return null;
				}

				return m_alertInfo[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Alert-Info";

				if( m_alertInfo.Count == 0 )
				{
					m_alertInfo.Add( value );
				}
				else
				{
					m_alertInfo[0] = value;
				}
			}
		}



		/// <summary>
		/// Allow, like Require, Supported and Unsupported, has only a list property; there is no
		/// single-item accessor for it.
		/// </summary>
		public List<SipHeader>AllowList
		{
			get
			{
				return m_allow;
			}
		}



		public List<AuthenticationInfo>AuthenticationInfoList
		{
			get
			{
				return m_authenticationInfo;
			}
		}


		public AuthenticationInfo AuthenticationInfo
		{
			get
			{
				if( m_authenticationInfo.Count <= 0 )
				{
					return null;
				}

				return m_authenticationInfo[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Authentication-Info";

				if( m_authenticationInfo.Count == 0 )
				{
					m_authenticationInfo.Add( value );
				}
				else
				{
					m_authenticationInfo[0] = value;
				}
			}
		}



		public List<Authorization>AuthorizationList
		{
			get
			{
				return m_authorization;
			}
		}

		public Authorization Authorization
		{
			get
			{
				if( m_authorization.Count <= 0 )
				{
					return null;
				}

				return m_authorization[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Authorization";

				if( m_authorization.Count == 0 )
				{
					m_authorization.Add( value );
				}
				else
				{
					m_authorization[0] = value;
				}
			}
		}



		public List<SipHeader>CallIDList
		{
			get
			{
				return m_callid;
			}
		}


		/// <summary>
		/// Each Call-ID header line yields at most one entry, because its value is not split during
		/// parsing. The setter still leaves any further entries in place.
		/// </summary>
		public SipHeader CallID
		{
			get
			{
				if( m_callid.Count <= 0 )
				{
					return null;
				}

				return m_callid[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Call-ID";

				if( m_callid.Count == 0 )
				{
					m_callid.Add( value );
				}
				else
				{
					m_callid[0] = value;
				}
			}
		}



		public List<SipHeader>CallInfoList
		{
			get
			{
				return m_callInfo;
			}
		}


		public SipHeader CallInfo
		{
			get
			{
				if( m_callInfo.Count <= 0 )
				{
					return null;
				}

				return m_callInfo[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Call-Info";

				if( m_callInfo.Count == 0 )
				{
					m_callInfo.Add( value );
				}
				else
				{
					m_callInfo[0] = value;
				}
			}
		}



		public List<Contact>ContactList
		{
			get
			{
				return m_contact;
			}
		}
		
		/// <summary>
		/// One Contact line can produce several entries, because its parse branch splits the value.
		/// This property exposes only the first.
		/// </summary>
		public Contact Contact
		{
			get
			{
				if( m_contact.Count <= 0 )
				{
					return null;
				}

				return m_contact[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Contact";

				if( m_contact.Count == 0 )
				{
					m_contact.Add( value );
				}
				else
				{
					m_contact[0] = value;
				}
			}
		}


		public List<SipHeader>ContentDispositionList
		{
			get
			{
				return m_contentDisposition;
			}
		}


		public SipHeader ContentDisposition
		{
			get
			{
				if( m_contentDisposition.Count <= 0 )
				{
					return null;
				}

				return m_contentDisposition[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Content-Disposition";

				if( m_contentDisposition.Count == 0 )
				{
					m_contentDisposition.Add( value );
				}
				else
				{
					m_contentDisposition[0] = value;
				}
			}
		}



		public List<SipHeader>ContentEncodingList
		{
			get
			{
				return m_contentEncoding;
			}
		}

		public SipHeader ContentEncoding
		{
			get
			{
				if( m_contentEncoding.Count <= 0 )
				{
					return null;
				}

				return m_contentEncoding[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Content-Encoding";

				if( m_contentEncoding.Count == 0 )
				{
					m_contentEncoding.Add( value );
				}
				else
				{
					m_contentEncoding[0] = value;
				}
			}
		}

		public List<SipHeader>ContentLanguageList
		{
			get
			{
				return m_contentLanguage;
			}
		}

		public SipHeader ContentLanguage
		{
			get
			{
				if( m_contentLanguage.Count <= 0 )
				{
					return null;
				}

				return m_contentLanguage[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Content-Language";

				if( m_contentLanguage.Count == 0 )
				{
					m_contentLanguage.Add( value );
				}
				else
				{
					m_contentLanguage[0] = value;
				}
			}
		}

		
		public List<ContentLength>ContentLengthList
		{
			get
			{
				return m_contentLength;
			}
		}

		
		/// <summary>
		/// Setting this does not touch MessageBody. Keeping the two consistent is up to the caller.
		/// </summary>
		public ContentLength ContentLength
		{
			get
			{
				if( m_contentLength.Count <= 0 )
				{
					return null;
				}

				return m_contentLength[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Content-Length";

				if( m_contentLength.Count == 0 )
				{
					m_contentLength.Add( value );
				}
				else
				{
					m_contentLength[0] = value;
				}
			}
		}



		public List<SipHeader>ContentTypeList
		{
			get
			{
				return m_contentType;
			}
		}

		public SipHeader ContentType
		{
			get
			{
				if( m_contentType.Count <= 0 )
				{
					return null;
				}

				return m_contentType[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Content-Type";

				if( m_contentType.Count == 0 )
				{
					m_contentType.Add( value );
				}
				else
				{
					m_contentType[0] = value;
				}
			}
		}



		public List<CSeq>CSeqList
		{
			get
			{
				return m_cseq;
			}
		}


		/// <summary>
		/// The setter stores the given object by reference and renames it; CopyFrom, by contrast,
		/// builds new CSeq objects.
		/// </summary>
		public CSeq CSeq
		{
			get
			{
				if( m_cseq.Count <= 0 )
				{
					return null;
				}

				return m_cseq[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "CSeq";

				if( m_cseq.Count == 0 )
				{
					m_cseq.Add( value );
				}
				else
				{
					m_cseq[0] = value;
				}
			}
		}



		public List<SipHeader>DateList
		{
			get
			{
				return m_date;
			}
		}
		

		public SipHeader Date
		{
			get
			{
				if( m_date.Count <= 0 )
				{
					return null;
				}

				return m_date[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Date";

				if( m_date.Count == 0 )
				{
					m_date.Add( value );
				}
				else
				{
					m_date[0] = value;
				}
			}
		}



		public List<SipHeader>ErrorInfoList
		{
			get
			{
				return m_errorInfo;
			}
		}

		public SipHeader ErrorInfo
		{
			get
			{
				if( m_errorInfo.Count <= 0 )
				{
					return null;
				}

				return m_errorInfo[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Error-Info";

				if( m_errorInfo.Count == 0 )
				{
					m_errorInfo.Add( value );
				}
				else
				{
					m_errorInfo[0] = value;
				}
			}
		}



		public List<Expires> ExpiresList
		{
			get
			{
				return m_expires;
			}
		}

		public Expires Expires
		{
			get
			{
				if( m_expires.Count <= 0 )
				{
					return null;
				}

				return m_expires[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Expires";

				if( m_expires.Count == 0 )
				{
					m_expires.Add( value );
				}
				else
				{
					m_expires[0] = value;
				}
			}
		}



		public List<From>FromList
		{
			get
			{
				return m_from;
			}
		}
		
		public From From
		{
			get
			{
				if( m_from.Count <= 0 )
				{
					return null;
				}

				return m_from[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "From";

				if( m_from.Count == 0 )
				{
					m_from.Add( value );
				}
				else
				{
					m_from[0] = value;
				}
			}
		}



		public List<SipHeader>InReplyToList
		{
			get
			{
				return m_inReplyTo;
			}
		}

		public SipHeader InReplyTo
		{
			get
			{
				if( m_inReplyTo.Count <= 0 )
				{
					return null;
				}

				return m_inReplyTo[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "In-Reply-To";

				if( m_inReplyTo.Count == 0 )
				{
					m_inReplyTo.Add( value );
				}
				else
				{
					m_inReplyTo[0] = value;
				}
			}
		}



		public List<MaxForwards>MaxForwardsList
		{
			get
			{
				return m_maxForwards;
			}
		}

		public MaxForwards MaxForwards
		{
			get
			{
				if( m_maxForwards.Count <= 0 )
				{
					return null;
				}

				return m_maxForwards[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Max-Forwards";

				if( m_maxForwards.Count == 0 )
				{
					m_maxForwards.Add( value );
				}
				else
				{
					m_maxForwards[0] = value;
				}
			}
		}



		public List<MinExpires>MinExpiresList
		{
			get
			{
				return m_minExpires;
			}
		}

		public MinExpires MinExpires
		{
			get
			{
				if( m_minExpires.Count <= 0 )
				{
					return null;
				}

				return m_minExpires[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Min-Expires";

				if( m_minExpires.Count == 0 )
				{
					m_minExpires.Add( value );
				}
				else
				{
					m_minExpires[0] = value;
				}
			}
		}



		public List<SipHeader>MimeVersionList
		{
			get
			{
				return m_mimeVersion;
			}
		}


		public SipHeader MimeVersion
		{
			get
			{
				if( m_mimeVersion.Count <= 0 )
				{
					return null;
				}

				return m_mimeVersion[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "MIME-Version";

				if( m_mimeVersion.Count == 0 )
				{
					m_mimeVersion.Add( value );
				}
				else
				{
					m_mimeVersion[0] = value;
				}
			}
		}



		public List<SipHeader>OrganizationList
		{
			get
			{
				return m_organization;
			}
		}

		public SipHeader Organization
		{
			get
			{
				if( m_organization.Count <= 0 )
				{
					return null;
				}

				return m_organization[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Organization";

				if( m_organization.Count == 0 )
				{
					m_organization.Add( value );
				}
				else
				{
					m_organization[0] = value;
				}
			}
		}


		public List<SipHeader>PriorityList
		{
			get
			{
				return m_priority;
			}
		}

		public SipHeader Priority
		{
			get
			{
				if( m_priority.Count <= 0 )
				{
					return null;
				}

				return m_priority[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Priority";

				if( m_priority.Count == 0 )
				{
					m_priority.Add( value );
				}
				else
				{
					m_priority[0] = value;
				}
			}
		}


		public List<ProxyAuthenticate>ProxyAuthenticateList
		{
			get
			{
				return m_proxyAuthenticate;
			}
		}
		

		public ProxyAuthenticate ProxyAuthenticate
		{
			get
			{
				if( m_proxyAuthenticate.Count <= 0 )
				{
					return null;
				}

				return m_proxyAuthenticate[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Proxy-Authenticate";

				if( m_proxyAuthenticate.Count == 0 )
				{
					m_proxyAuthenticate.Add( value );
				}
				else
				{
					m_proxyAuthenticate[0] = value;
				}
			}
		}




		public List<ProxyAuthorization>ProxyAuthorizationList
		{
			get
			{
				return m_proxyAuthorization;
			}
		}
	
		public ProxyAuthorization ProxyAuthorization
		{
			get
			{
				if( m_proxyAuthorization.Count <= 0 )
				{
					return null;
				}

				return m_proxyAuthorization[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Proxy-Authorization";

				if( m_proxyAuthorization.Count == 0 )
				{
					m_proxyAuthorization.Add( value );
				}
				else
				{
					m_proxyAuthorization[0] = value;
				}
			}
		}




		public List<SipHeader>ProxyRequireList
		{
			get
			{
				return m_proxyRequire;
			}
		}


		public SipHeader ProxyRequire
		{
			get
			{
				if( m_proxyRequire.Count <= 0 )
				{
					return null;
				}

				return m_proxyRequire[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Proxy-Require";

				if( m_proxyRequire.Count == 0 )
				{
					m_proxyRequire.Add( value );
				}
				else
				{
					m_proxyRequire[0] = value;
				}
			}
		}




		public List<RecordRoute>RecordRouteList
		{
			get
			{
				return m_recordRoute;
			}
		}
		

		public RecordRoute RecordRoute
		{
			get
			{
				if( m_recordRoute.Count <= 0 )
				{
					return null;
				}

				return m_recordRoute[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Record-Route";

				if( m_recordRoute.Count == 0 )
				{
					m_recordRoute.Add( value );
				}
				else
				{
					m_recordRoute[0] = value;
				}
			}
		}




		public List<ReplyTo>ReplyToList
		{
			get
			{
				return m_replyTo;
			}
		}
		

		public ReplyTo ReplyTo
		{
			get
			{
				if( m_replyTo.Count <= 0 )
				{
					return null;
				}

				return m_replyTo[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Reply-To";

				if( m_replyTo.Count == 0 )
				{
					m_replyTo.Add( value );
				}
				else
				{
					m_replyTo[0] = value;
				}
			}
		}


		public List<SipHeader>RequireList
		{
			get
			{
				return m_require;
			}
		}

		
		public List<SipHeader>RetryAfterList
		{
			get
			{
				return m_retryAfter;
			}
		}


		public SipHeader RetryAfter
		{
			get
			{
				if( m_retryAfter.Count <= 0 )
				{
					return null;
				}

				return m_retryAfter[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Retry-After";

				if( m_retryAfter.Count == 0 )
				{
					m_retryAfter.Add( value );
				}
				else
				{
					m_retryAfter[0] = value;
				}
			}
		}



		public List<Route>RouteList
		{
			get
			{
				return m_route;
			}
		}


		public Route Route
		{
			get
			{
				if( m_route.Count <= 0 )
				{
					return null;
				}

				return m_route[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Route";

				if( m_route.Count == 0 )
				{
					m_route.Add( value );
				}
				else
				{
					m_route[0] = value;
				}
			}
		}


		public List<SipHeader>ServerList
		{
			get
			{
				return m_server;
			}
		}
		

		public SipHeader Server
		{
			get
			{
				if( m_server.Count <= 0 )
				{
					return null;
				}

				return m_server[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Server";

				if( m_server.Count == 0 )
				{
					m_server.Add( value );
				}
				else
				{
					m_server[0] = value;
				}
			}
		}







		public List<SipHeader>SubjectList
		{
			get
			{
				return m_subject;
			}
		}
		

		public SipHeader Subject
		{
			get
			{
				if( m_subject.Count <= 0 )
				{
					return null;
				}

				return m_subject[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Subject";

				if( m_subject.Count == 0 )
				{
					m_subject.Add( value );
				}
				else
				{
					m_subject[0] = value;
				}
			}
		}





		public List<SipHeader>SupportedList
		{
			get
			{
				return m_supported;
			}
		}





		public List<SipHeader>TimestampList
		{
			get
			{
				return m_timestamp;
			}
		}


		public SipHeader Timestamp
		{
			get
			{
				if( m_timestamp.Count <= 0 )
				{
					return null;
				}

				return m_timestamp[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Timestamp";

				if( m_timestamp.Count == 0 )
				{
					m_timestamp.Add( value );
				}
				else
				{
					m_timestamp[0] = value;
				}
			}
		}



		public List<To>ToList
		{
			get
			{
				return m_to;
			}
		}
		
		public To To
		{
			get
			{
				if( m_to.Count <= 0 )
				{
					return null;
				}

				return m_to[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "To";

				if( m_to.Count == 0 )
				{
					m_to.Add( value );
				}
				else
				{
					m_to[0] = value;
				}
			}
		}



		public List<SipHeader>UnsupportedList
		{
			get
			{
				return m_unsupported;
			}
		}




		public List<SipHeader>UserAgentList
		{
			get
			{
				return m_userAgent;
			}
		}
		

		public SipHeader UserAgent
		{
			get
			{
				if( m_userAgent.Count <= 0 )
				{
					return null;
				}

				return m_userAgent[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "User-Agent";

				if( m_userAgent.Count == 0 )
				{
					m_userAgent.Add( value );
				}
				else
				{
					m_userAgent[0] = value;
				}
			}
		}







		public List<Via>ViaList
		{
			get
			{
				return m_via;
			}
		}
		

		/// <summary>
		/// Returns the first Via in list order. For a parsed message, that is the first Via value
		/// that appeared in the text, because values are appended in arrival order.
		/// </summary>
		public Via Via
		{
			get
			{
				if( m_via.Count <= 0 )
				{
					return null;
				}

				return m_via[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Via";

				if( m_via.Count == 0 )
				{
					m_via.Add( value );
				}
				else
				{
					m_via[0] = value;
				}
			}
		}






		public List<SipHeader>WarningList
		{
			get
			{
				return m_warning;
			}
		}
		

		public SipHeader Warning
		{
			get
			{
				if( m_warning.Count <= 0 )
				{
					return null;
				}

				return m_warning[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "Warning";

				if( m_warning.Count == 0 )
				{
					m_warning.Add( value );
				}
				else
				{
					m_warning[0] = value;
				}
			}
		}




		public List<WWWAuthenticate>WWWAuthenticateList
		{
			get
			{
				return m_wwwAuthenticate;
			}
		}
	

		public WWWAuthenticate WWWAuthenticate
		{
			get
			{
				if( m_wwwAuthenticate.Count <= 0 )
				{
					return null;
				}

				return m_wwwAuthenticate[0];
			}
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				value.HeaderName = "WWW-Authenticate";

				if( m_wwwAuthenticate.Count == 0 )
				{
					m_wwwAuthenticate.Add( value );
				}
				else
				{
					m_wwwAuthenticate[0] = value;
				}
			}
		}



		/// <summary>
		/// Entries added here keep whatever HeaderName they carry, and ToString groups them by that
		/// name. An entry named like a known header is therefore still written in the unrecognised
		/// block.
		/// </summary>
		public List<SipHeader> OtherHeaderList
		{
			get
			{
				return m_otherHeaders;
			}
		}



		# endregion public properties

		# region private methods


		/// <summary>
		/// Splits at the first CRLF CRLF only, so a body that itself contains blank lines stays
		/// whole. Example: "A\r\nB\r\n\r\nxyz" finds the separator at index 4, returns "A\r\nB",
		/// and sets the body to "xyz" from index 8. This is the only place Parse sets the body.
		/// </summary>
		private string SeparateMsgFromContent( string str )
		{
			// message has header and body
			// headers and body are separated by empty line

			
			int i = str.IndexOf( "\r\n\r\n" );
			if( i == -1 )
			{
				return null;
			}

			string msg = str.Substring( 0, i );

			// Skips the four separator characters. When nothing follows them, the body keeps the
			// empty value set by Clear.
			i = i + 4;

			if( i < str.Length )
			{
				// it is content
				m_messageBody = str.Substring( i );
			}
			return msg;
		}

		private string[] SplitToLines( string sipmsg )
		{
			// RemoveEmptyEntries drops blank lines, so indexes no longer match line positions in
			// the text. lines[0] is always the first non-empty line.
			string[] lines = sipmsg.Split( new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries ); 

			return lines;
		}
		
		/// <summary>
		/// Unfolds continuation lines in place. A line that begins with whitespace and has more
		/// text after it is joined to the nearest earlier non-null line with a single space, and
		/// its own slot is set to null. Example: "Subject: a", " b", " c" become "Subject: a b c",
		/// null, null.
		/// </summary>
		private void RemoveMultiLines( string[] lines )
		{
			
			for( int i = 1; i < lines.Length; i++ )
			{
				string str = lines[i];

				int charIndex = 0;

				ParserTools.SkipWhiteSpace( str, ref charIndex );

				// charIndex > 0 means the line began with whitespace. charIndex < Length excludes
				// whitespace-only lines, which stay as they are and reach ParseLines unchanged.
				if( charIndex > 0 && charIndex < str.Length )
				{
					// multy line

					int prev = i - 1;
					// Walks back past slots already nulled by earlier joins, so a run of
					// continuations lands on the same header. It stops at lines[0] at the latest,
					// which is never null because the loop starts at 1.
					while( lines[prev] == null )
					{
						--prev;
					}
					
					StringBuilder sb = new StringBuilder();

					sb.Append( lines[prev] );
					sb.Append( ' ' );
					sb.Append( str.Substring( charIndex ) );

					lines[prev] = sb.ToString();
					lines[i] = null;
				}	
			}
			
		}

		/// <summary>
		/// Passes each remaining header line to ParseSingleLine as a name and a value. It starts at
		/// index 1 because lines[0] is the start line, and it skips slots nulled by folding.
		/// </summary>
		private void ParseLines( string[] lines )
		{
			for( int i = 1; i < lines.Length; i++ )
			{
				string str = lines[i];
				if( str == null )
				{
					continue;
				}

				int charIndex = 0;
				
				string name = SipHeader.GetHeaderName( str, ref charIndex );
				// Lines without a name that GetHeaderName accepts are skipped silently instead of
				// failing the whole parse.
				if( name.Length == 0 )
				{
					continue;
				}

				string value = null;
				
				// Taking n as the index GetHeaderName leaves, the check uses n + 1 and the value
				// starts at n + 2; when n + 1 reaches the line end, the value is empty. Example:
				// with n = 4 on a 9-character line, the check uses 5 and the value is the
				// substring from index 6.
				++charIndex;
				if( charIndex < str.Length )
				{
					value = str.Substring( ++charIndex );
				}
				else
				{
					value = "";
				}

					
				ParseSingleLine( name, value );
			}
		}

		/// <summary>
		/// Chooses a branch by header name, including single-letter compact forms, and fills the
		/// matching list. Most branches parse each item from GetHeaderValues separately, so one
		/// line can add several entries. Authentication-Info, Authorization, Call-ID, Date,
		/// Organization, Priority, Proxy-Authenticate, Proxy-Authorization, Server, Subject,
		/// User-Agent and WWW-Authenticate instead parse the whole value as one entry. An item
		/// whose ParseHeaderValue returns false is skipped without an error.
		/// </summary>
		private void ParseSingleLine( string name, string value )
		{
			// Computed for every name, even for branches that ignore it and use the whole value.
			List<string> multyValues = SipHeader.GetHeaderValues( value, 0 );

			
			if( ParserTools.StringsAreEqual( false, name, "Accept" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						// Generic SipHeader entries get their canonical name only after a
						// successful parse. Typed headers such as Contact or Via get theirs later,
						// from the single-item setters or from ToString.
						header.HeaderName = "Accept";
						m_accept.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Accept-Encoding" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Accept-Encoding";
						m_acceptEncoding.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Accept-Language" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Accept-Language";
						m_acceptLanguage.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Alert-Info" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Alert-Info";
						m_alertInfo.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Authentication-Info" ) )
			{
				// The whole value goes to a single AuthenticationInfo, so no splitting happens at
				// this level.
				AuthenticationInfo header = new AuthenticationInfo();
				if( header.ParseHeaderValue( value ) )
				{
					m_authenticationInfo.Add( header );
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Authorization" ) )
			{
				Authorization header = new Authorization();
				if( header.ParseHeaderValue( value ) )
				{
					m_authorization.Add( header );
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Allow" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Allow";
						m_allow.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Call-ID" ) ||
					 ParserTools.StringsAreEqual( false, name, "i" ) )
			{
				// Both the full name and the compact "i" land here, and the stored name is set to
				// "Call-ID", so a compact header is written back in full form.
				SipHeader header = new SipHeader();
				if( header.ParseHeaderValue( value ) )
				{
					header.HeaderName = "Call-ID";
					m_callid.Add( header );
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Call-Info" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Call-Info";
						m_callInfo.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Contact" ) ||
					 ParserTools.StringsAreEqual( false, name, "m" ) )
			{
				foreach( string buf in multyValues )
				{
					// Contact items (also from the compact "m") are added without a HeaderName;
					// ToString stamps "Contact" when writing.
					Contact header = new Contact();
					if( header.ParseHeaderValue( buf ) )
					{
						m_contact.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Content-Disposition" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Content-Disposition";
						m_contentDisposition.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Content-Encoding"  ) ||
					 ParserTools.StringsAreEqual( false, name, "e" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Content-Encoding";
						m_contentEncoding.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Content-Language" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Content-Language";
						m_contentLanguage.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Content-Length" )  ||
					 ParserTools.StringsAreEqual( false, name, "l" ) )
			{
				foreach( string buf in multyValues )
				{
					// Each Content-Length item becomes its own entry, and nothing here compares
					// its value with the body length.
					ContentLength header = new ContentLength();
					if( header.ParseHeaderValue( buf ) )
					{
						m_contentLength.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Content-Type" )  ||
					 ParserTools.StringsAreEqual( false, name, "c" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Content-Type";
						m_contentType.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "CSeq" ) )
			{
				foreach( string buf in multyValues )
				{
					CSeq header = new CSeq();
					if( header.ParseHeaderValue( buf ) )
					{
						m_cseq.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Date" ) )
			{
				// Date is parsed whole, not split, giving one entry per Date line.
				SipHeader header = new SipHeader();
				if( header.ParseHeaderValue( value ) )
				{
					header.HeaderName = "Date";
					m_date.Add( header );
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Error-Info" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Error-Info";
						m_errorInfo.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Expires" ) )
			{
				foreach( string buf in multyValues )
				{
					Expires header = new Expires();
					if( header.ParseHeaderValue( buf ) )
					{
						m_expires.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "From" ) ||
					 ParserTools.StringsAreEqual( false, name, "f" ) )
			{
				foreach( string buf in multyValues )
				{
					// From and the compact "f" share this branch. The typed From carries no name
					// until a setter or ToString assigns one.
					From header = new From();
					if( header.ParseHeaderValue( buf ) )
					{
						m_from.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "In-Reply-To" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "In-Reply-To";
						m_inReplyTo.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Max-Forwards" ) )
			{
				foreach( string buf in multyValues )
				{
					MaxForwards header = new MaxForwards();
					if( header.ParseHeaderValue( buf ) )
					{
						m_maxForwards.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Min-Expires" ) )
			{
				foreach( string buf in multyValues )
				{
					MinExpires header = new MinExpires();
					if( header.ParseHeaderValue( buf ) )
					{
						m_minExpires.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "MIME-Version" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "MIME-Version";
						m_mimeVersion.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Organization" ) )
			{
				SipHeader header = new SipHeader();
				if( header.ParseHeaderValue( value ) )
				{
					header.HeaderName = "Organization";
					m_organization.Add( header );
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Priority" ) )
			{
				SipHeader header = new SipHeader();
				if( header.ParseHeaderValue( value ) )
				{
					header.HeaderName = "Priority";
					m_priority.Add( header );
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Proxy-Authenticate" ) )
			{
				ProxyAuthenticate header = new ProxyAuthenticate();
				if( header.ParseHeaderValue( value ) )
				{
					m_proxyAuthenticate.Add( header );
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Proxy-Authorization" ) )
			{
				ProxyAuthorization header = new ProxyAuthorization();
				if( header.ParseHeaderValue( value ) )
				{
					m_proxyAuthorization.Add( header );
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Proxy-Require" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Proxy-Require";
						m_proxyRequire.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Record-Route" ) )
			{
				foreach( string buf in multyValues )
				{
					// Record-Route entries keep their textual order across lines and items, and
					// ToString writes them back one per line in that order.
					RecordRoute header = new RecordRoute();
					if( header.ParseHeaderValue( buf ) )
					{
						m_recordRoute.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Reply-To" ) )
			{
				foreach( string buf in multyValues )
				{
					ReplyTo header = new ReplyTo();
					if( header.ParseHeaderValue( buf ) )
					{
						m_replyTo.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Require" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Require";
						m_require.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Retry-After" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Retry-After";
						m_retryAfter.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Route" ) )
			{
				foreach( string buf in multyValues )
				{
					// Route values also keep arrival order, so the Route property returns the
					// first Route value in the text.
					Route header = new Route();
					if( header.ParseHeaderValue( buf ) )
					{
						m_route.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Server" ) )
			{
				SipHeader header = new SipHeader();
				if( header.ParseHeaderValue( value ) )
				{
					header.HeaderName = "Server";
					m_server.Add( header );
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Subject" ) ||
					 ParserTools.StringsAreEqual( false, name, "s" ) )
			{
				// "s" is accepted as the compact form and normalised to "Subject".
				SipHeader header = new SipHeader();
				if( header.ParseHeaderValue( value ) )
				{
					header.HeaderName = "Subject";
					m_subject.Add( header );
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Supported" ) ||
					 ParserTools.StringsAreEqual( false, name, "k" ) )
			{
				foreach( string buf in multyValues )
				{
					// "k" is accepted here and normalised to "Supported".
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Supported";
						m_supported.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Timestamp" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Timestamp";
						m_timestamp.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "To" ) ||
					 ParserTools.StringsAreEqual( false, name, "t" ) )
			{
				foreach( string buf in multyValues )
				{
					To header = new To();
					if( header.ParseHeaderValue( buf ) )
					{
						m_to.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Unsupported" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Unsupported";
						m_unsupported.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "User-Agent" ) )
			{
				SipHeader header = new SipHeader();
				if( header.ParseHeaderValue( value ) )
				{
					header.HeaderName = "User-Agent";
					m_userAgent.Add( header );
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Via" ) ||
					 ParserTools.StringsAreEqual( false, name, "v" ) )
			{
				foreach( string buf in multyValues )
				{
					// Via items, including those from the compact "v", are appended in arrival
					// order, so for a parsed message ViaList[0] is the topmost Via in the text.
					Via header = new Via();
					if( header.ParseHeaderValue( buf ) )
					{
						m_via.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "Warning" ) )
			{
				foreach( string buf in multyValues )
				{
					SipHeader header = new SipHeader();
					if( header.ParseHeaderValue( buf ) )
					{
						header.HeaderName = "Warning";
						m_warning.Add( header );
					}
				}
			}
			else if( ParserTools.StringsAreEqual( false, name, "WWW-Authenticate" ) )
			{
				WWWAuthenticate header = new WWWAuthenticate();
				if( header.ParseHeaderValue( value ) )
				{
					m_wwwAuthenticate.Add( header );
				}
			}
			else
			{
				// other headers

				foreach( string buf in multyValues )
				{
					// Unrecognised headers keep the name string returned by GetHeaderName instead
					// of a canonical spelling. That name is assigned before parsing, unlike in the
					// known branches.
					SipHeader header = new SipHeader();
					
					header.HeaderName = name;

					if( header.ParseHeaderValue( buf ) )
					{
						// Items whose parse fails are dropped, so a malformed unrecognised header
						// is missing from ToString output.
						m_otherHeaders.Add( header );
					}
				}
			}
		}


		# endregion private methods
	}
}

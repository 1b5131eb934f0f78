/*
 * Captures another exception's message, stack trace, source, help link and type name as plain
 * strings. The overridden properties return these copies rather than base-class state.
 * GetObjectData writes the five values under fixed keys and the protected constructor reads the
 * same keys back, so the two must stay in step.
 */
using System;
using System.Resources;
using System.Net.Sockets;
using System.Runtime.Serialization;

namespace Lanvaria.WebServerLibrary.Tcp.Binary {
	[ Serializable ]
	public class BinaryTcpException : System.Exception {

		private string m_StackTrace = "";
		private string m_Message = "";
		private string m_Source = "";
		private string m_HelpLink = "";
		private string m_ExType = "";

		public BinaryTcpException () : base() {
		}
		/// <summary>
		/// The message goes only into m_Message; base() leaves the base class with its default
		/// message.
		/// </summary>
		public BinaryTcpException ( string message ) : base() {
			m_Message = message;
		}
		/// <summary>
		/// Nothing is kept as InnerException; only string copies of ex survive.
		/// </summary>
		public BinaryTcpException ( System.Exception ex ) : this() {
			m_StackTrace = ex.StackTrace;
			m_Message = ex.Message;
			m_Source = ex.Source;
			m_HelpLink = ex.HelpLink;
			m_ExType = ex.GetType().ToString();

		}
		/// <summary>
		/// Key names must match those written in GetObjectData, or GetString throws on a missing
		/// entry.
		/// </summary>
		protected BinaryTcpException ( SerializationInfo info, StreamingContext context ) : base( info, context ) {
			m_Message = info.GetString( "m_Message" );
			m_StackTrace = info.GetString( "m_StackTrace" );
			m_Source = info.GetString( "m_Source" );
			m_HelpLink = info.GetString( "m_HelpLink" );
			m_ExType = info.GetString( "m_ExType" );
		}
		public override string Message {
			get {
				return this.m_Message;
			}
		}
		public override string StackTrace {
			get {
				return this.m_StackTrace;
			}
		}
		public override string Source {
			get {
				return this.m_Source;
			}
			set {
				this.m_Source = value;
			}
		}
		public override string HelpLink {
			get {
				return this.m_HelpLink;
			}
			set {
				this.m_HelpLink = value;
			}
		}

		public override void GetObjectData( SerializationInfo info, StreamingContext context ) {
			base.GetObjectData( info, context );
			info.AddValue( "m_Message", m_Message );
			info.AddValue( "m_StackTrace", m_StackTrace );
			info.AddValue( "m_Source", m_Source );
			info.AddValue( "m_HelpLink", m_HelpLink );
			info.AddValue( "m_ExType", m_ExType );
		}

		/// <summary>
		/// Empty parts are dropped: type "System.IO.IOException", message "x" and an empty stack
		/// give "ExType: System.IO.IOException; x".
		/// </summary>
		public override string ToString () {
			return ( m_ExType != "" ? "ExType: " + m_ExType + "; " : "" ) + m_Message + ( m_StackTrace != "" ? "\n" + m_StackTrace : "" );
		}
	}
}

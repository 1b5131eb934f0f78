/*
 * Stores per-route network state for one gateway and account: four IP endpoints for the client and
 * server legs, three SIP contact URIs, a register session and invite sessions keyed by string.
 * Each endpoint and contact getter and setter works on copies under a reader-writer lock, so
 * callers never share the stored instance. Getters return null until the matching setter has run.
 * Setters throw on null, while lock errors inside either are logged and swallowed. IsClientMessage
 * compares against the client remote endpoint to tell which side sent a SIP message.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Net;
using Lanvaria.Network;
using Lanvaria.Common;
using Lanvaria.Common.Utils;
using Lanvaria.Common.Threading;
using Lanvaria.SipStack.Protocol;
using Lanvaria.MediaEngine;
using Lanvaria.AntiRobot.SIP;

namespace Lanvaria.AntiRobot.Core
{
    public class GatewayRoute
    {
        #region --Members--

        /// <summary>
        /// Guards only the seven endpoint and contact fields; RegisterSession and InviteSessions
        /// are read and written without it.
        /// </summary>
        private ReaderWriterLockSlim m_RWLock = new ReaderWriterLockSlim();
		private System.Net.IPEndPoint m_ClientLocalPoint;
		private System.Net.IPEndPoint m_ClientRemotePoint;
		private System.Net.IPEndPoint m_ServerLocalPoint;
		private System.Net.IPEndPoint m_ServerRemotePoint;
        private SipUri m_ContactForClient;
		private SipUri m_ClientContact;
		private SipUri m_ContactForServer;

        private Lanvaria.AntiRobot.SIP.ProxyRegisterSession m_RegisterSession;
        private Dictionary<string, ProxyInviteSession> m_InviteSessions = new Dictionary<string, ProxyInviteSession>();

        #endregion

        #region --Properties--

		public Gateway Gateway
		{
			get;
			private set;
		}

		public string Account
		{
			get;
			private set;
		}

        public ProxyRegisterSession RegisterSession
        {
            get { return m_RegisterSession; }
            set { m_RegisterSession = value; }
        }

        /// <summary>
        /// Exposes the live dictionary; callers add and remove sessions directly, and this class
        /// takes no lock for it.
        /// </summary>
        public Dictionary<string, ProxyInviteSession> InviteSessions
        {
            get { return m_InviteSessions; }
        }

        #endregion

        #region --Construct/Dispose--

        /// <summary>
        /// Gateway and Account are fixed for the object's life. Both must be non-null, and an empty
        /// account is accepted.
        /// </summary>
        public GatewayRoute(Gateway gateway, string account)
        {
			if (gateway == null)
			{
				throw new ArgumentNullException("gateway");
			}

			if (account == null)
			{
				throw new ArgumentNullException("account");
			}

			this.Gateway = gateway;
			this.Account = account;
        }

        /// <summary>
        /// Disposes the lock when the object is collected; the class has no Dispose method.
        /// </summary>
        ~GatewayRoute()
        {
			if (m_RWLock != null)
			{
				m_RWLock.Dispose();
				m_RWLock = null;
			}
        }

        #endregion //Construct/Dispose

        #region EnterReadLock()/ExitReadLock()
        private void EnterReadLock()
        {
            m_RWLock.EnterReadLock();
        }

        private void ExitReadLock()
        {
            m_RWLock.ExitReadLock();
        }
        #endregion //EnterReadLock()/ExitReadLock()

        #region EnterWriteLock()/ExitWriteLock()
        private void EnterWriteLock()
        {
            m_RWLock.EnterWriteLock();
        }

        private void ExitWriteLock()
        {
            m_RWLock.ExitWriteLock();
        }
		#endregion //EnterWriteLock()/ExitWriteLock()

		/// <summary>
		/// Compares the message's remote endpoint, by address and port, with the stored client
		/// remote endpoint. Before SetClientRemotePoint has run, no endpoint is stored and every
		/// message counts as not from the client.
		/// </summary>
		public bool IsClientMessage(SipMessage message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			IPEndPoint point = GetClientRemotePoint();

			if (point != null && message.RemotePoint.Equals(point))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		#region GetClientLocalPoint()

		/// <summary>
		/// Returns a new IPEndPoint built from the stored address and port, so changing the result
		/// leaves the stored value alone. It returns null when nothing is set or the lock cannot be
		/// taken.
		/// </summary>
		public IPEndPoint GetClientLocalPoint()
		{
			IPEndPoint point = null;

			try
			{
				// The lock is entered outside the inner try, so ExitReadLock runs only when entry
				// succeeded; a failed entry falls to the outer catch.
				EnterReadLock();
				try
				{
					if(m_ClientLocalPoint != null)
						point = new IPEndPoint(m_ClientLocalPoint.Address, m_ClientLocalPoint.Port);
				}
				finally
				{
					ExitReadLock();
				}
			}
			catch (Exception err)
			{
                GlobalStorage.Log.Error("GatewayRoute.GetClientLocalPoint -- {0}", err);
			}

			return point;
		}

		#endregion //GetClientLocalPoint()

		#region SetClientLocalPoint()
		/// <summary>
		/// Stores a copy of the given endpoint, so later changes to the caller's object have no
		/// effect here. A null point throws before the try, so it reaches the caller instead of the
		/// log.
		/// </summary>
		public void SetClientLocalPoint(IPEndPoint point)
		{
			if (point == null)
			{
				throw new ArgumentNullException("point");
			}

			try
			{
				EnterWriteLock();
				try
				{
					m_ClientLocalPoint = new IPEndPoint(point.Address, point.Port);
				}
				finally
				{
					ExitWriteLock();
				}
			}
			catch (Exception err)
			{
				GlobalStorage.Log.Error("GatewayRoute.SetClientLocalPoint -- {0}", err);
			}	
		}
		#endregion //SetClientLocalPoint()

		#region GetClientRemotePoint()

		/// <summary>
		/// Same copy-under-read-lock steps as GetClientLocalPoint; IsClientMessage relies on this
		/// value.
		/// </summary>
		public IPEndPoint GetClientRemotePoint()
		{
			IPEndPoint point = null;

			try
			{
				EnterReadLock();
				try
				{
					if (m_ClientRemotePoint != null)
						point = new IPEndPoint(m_ClientRemotePoint.Address, m_ClientRemotePoint.Port);
				}
				finally
				{
					ExitReadLock();
				}
			}
			catch (Exception err)
			{
                GlobalStorage.Log.Error("GatewayRoute.GetClientRemotePoint -- {0}", err);
			}

			return point;
		}

		#endregion //GetClientRemotePoint()

		#region SetClientRemotePoint()
		/// <summary>
		/// Sets the endpoint that IsClientMessage compares against; until this runs, no message is
		/// seen as coming from the client.
		/// </summary>
		public void SetClientRemotePoint(IPEndPoint point)
		{
			if (point == null)
			{
				throw new ArgumentNullException("point");
			}

			try
			{
				EnterWriteLock();
				try
				{
					m_ClientRemotePoint = new IPEndPoint(point.Address, point.Port);
				}
				finally
				{
					ExitWriteLock();
				}
			}
			catch (Exception err)
			{
				GlobalStorage.Log.Error("GatewayRoute.SetClientRemotePoint -- {0}", err);
			}
		}
		#endregion //SetClientRemotePoint()

		#region GetServerLocalPoint()

		/// <summary>
		/// Same copy-under-read-lock steps, for the server-side local endpoint.
		/// </summary>
		public IPEndPoint GetServerLocalPoint()
		{
			IPEndPoint point = null;

			try
			{
				EnterReadLock();
				try
				{
					if (m_ServerLocalPoint != null)
						point = new IPEndPoint(m_ServerLocalPoint.Address, m_ServerLocalPoint.Port);
				}
				finally
				{
					ExitReadLock();
				}
			}
			catch (Exception err)
			{
				GlobalStorage.Log.Error("GatewayRoute.GetServerLocalPoint -- {0}", err);
			}

			return point;
		}

		#endregion //GetServerLocalPoint()

		#region SetServerLocalPoint()
		/// <summary>
		/// Same copy-on-write steps as SetClientLocalPoint, for the server-side local endpoint.
		/// </summary>
		public void SetServerLocalPoint(IPEndPoint point)
		{
			if (point == null)
			{
				throw new ArgumentNullException("point");
			}

			try
			{
				EnterWriteLock();
				try
				{
					m_ServerLocalPoint = new IPEndPoint(point.Address, point.Port);
				}
				finally
				{
					ExitWriteLock();
				}
			}
			catch (Exception err)
			{
				GlobalStorage.Log.Error("GatewayRoute.SetServerLocalPoint -- {0}", err);
			}
		}
		#endregion //SetServerLocalPoint()

		#region GetServerRemotePoint()

		/// <summary>
		/// Same copy-under-read-lock steps, for the server-side remote endpoint.
		/// </summary>
		public IPEndPoint GetServerRemotePoint()
		{
			IPEndPoint point = null;

			try
			{
				EnterReadLock();
				try
				{
					if (m_ServerRemotePoint != null)
						point = new IPEndPoint(m_ServerRemotePoint.Address, m_ServerRemotePoint.Port);
				}
				finally
				{
					ExitReadLock();
				}
			}
			catch (Exception err)
			{
				GlobalStorage.Log.Error("GatewayRoute.GetServerRemotePoint -- {0}", err);
			}

			return point;
		}

		#endregion //GetServerRemotePoint()

		#region SetServerRemotePoint()
		/// <summary>
		/// Same copy-on-write steps, for the server-side remote endpoint.
		/// </summary>
		public void SetServerRemotePoint(IPEndPoint point)
		{
			if (point == null)
			{
				throw new ArgumentNullException("point");
			}

			try
			{
				EnterWriteLock();
				try
				{
					m_ServerRemotePoint = new IPEndPoint(point.Address, point.Port);
				}
				finally
				{
					ExitWriteLock();
				}
			}
			catch (Exception err)
			{
				GlobalStorage.Log.Error("GatewayRoute.SetServerRemotePoint -- {0}", err);
			}
		}
		#endregion //SetServerRemotePoint()

		#region GetContactForClient()

		/// <summary>
		/// Copies the URI through SipUri's copy constructor so the caller gets its own instance;
		/// null until SetContactForClient runs.
		/// </summary>
		public SipUri GetContactForClient()
		{
			SipUri contact = null;

			try
			{
				EnterReadLock();
				try
				{
					if (m_ContactForClient != null)
					{
						contact = new SipUri(m_ContactForClient);
					}
				}
				finally
				{
					ExitReadLock();
				}
			}
			catch (Exception err)
			{
				GlobalStorage.Log.Error("GatewayRoute.GetContactForClient -- {0}", err);
			}

			return contact;
		}

		#endregion //GetContactForClient()

		#region SetContactForClient()
		/// <summary>
		/// Stores a copy of the URI, so later changes to the caller's object are not seen here;
		/// null throws to the caller.
		/// </summary>
		public void SetContactForClient(SipUri contact)
		{
			if (contact == null)
			{
				throw new ArgumentNullException("contact");
			}

			try
			{
				EnterWriteLock();
				try
				{
					m_ContactForClient = new SipUri(contact);
				}
				finally
				{
					ExitWriteLock();
				}
			}
			catch (Exception err)
			{
				GlobalStorage.Log.Error("GatewayRoute.SetContactForClient -- {0}", err);
			}
		}
		#endregion //SetContactForClient()

		#region GetClientContact()

		/// <summary>
		/// Same copy-under-read-lock steps, for the client's contact URI.
		/// </summary>
		public SipUri GetClientContact()
		{
			SipUri contact = null;

			try
			{
				EnterReadLock();
				try
				{
					if (m_ClientContact != null)
					{
						contact = new SipUri(m_ClientContact);
					}
				}
				finally
				{
					ExitReadLock();
				}
			}
			catch (Exception err)
			{
				GlobalStorage.Log.Error("GatewayRoute.GetClientContact -- {0}", err);
			}

			return contact;
		}

		#endregion //GetClientContact()

		#region SetClientContact()
		/// <summary>
		/// Same copy-on-write steps, for the client's contact URI.
		/// </summary>
		public void SetClientContact(SipUri contact)
		{
			if (contact == null)
			{
				throw new ArgumentNullException("contact");
			}

			try
			{
				EnterWriteLock();
				try
				{
					m_ClientContact = new SipUri(contact);
				}
				finally
				{
					ExitWriteLock();
				}
			}
			catch (Exception err)
			{
				GlobalStorage.Log.Error("GatewayRoute.SetClientContact -- {0}", err);
			}
		}
		#endregion //SetClientContact()

		#region GetContactForServer()

		/// <summary>
		/// Same copy-under-read-lock steps, for the contact URI used toward the server.
		/// </summary>
		public SipUri GetContactForServer()
		{
			SipUri contact = null;

			try
			{
				EnterReadLock();
				try
				{
					if (m_ContactForServer != null)
					{
						contact = new SipUri(m_ContactForServer);
					}
				}
				finally
				{
					ExitReadLock();
				}
			}
			catch (Exception err)
			{
				GlobalStorage.Log.Error("GatewayRoute.GetContactForServer -- {0}", err);
			}

			return contact;
		}

		#endregion //GetContactForServer()

		#region SetContactForServer()
		/// <summary>
		/// Same copy-on-write steps, for the contact URI used toward the server.
		/// </summary>
		public void SetContactForServer(SipUri contact)
		{
			if (contact == null)
			{
				throw new ArgumentNullException("contact");
			}

			try
			{
				EnterWriteLock();
				try
				{
					m_ContactForServer = new SipUri(contact);
				}
				finally
				{
					ExitWriteLock();
				}
			}
			catch (Exception err)
			{
				GlobalStorage.Log.Error("GatewayRoute.SetContactForServer -- {0}", err);
			}
		}
		#endregion //SetContactForServer()

    }
}

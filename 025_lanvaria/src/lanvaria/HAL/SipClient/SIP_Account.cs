/*
 * Wraps one SIP engine account handle, created from a username and domain, and keeps a copy of its
 * settings so that most setters call the engine only when a value changes and the handle is
 * non-zero. UpdateAccount pushes proxy, authentication, expiry, codecs and finally the enabled
 * flag, so any registration it starts happens after the other settings are in place. The engine
 * reports back through the internal Process methods, which raise the public events and track the
 * registration state that CreateCall and Enabled read. Each engine call sits between two log
 * writes in try/finally, so the "returned" entry is written even when the call throws. Once
 * Destroy clears the handle, the guarded methods stop calling the engine.
 */
using System;
using System.Linq;

namespace lanvaria.HAL.SipClient;

public class SIP_Account
{
    private nint m_SIPengine = IntPtr.Zero;
    /// <summary>
    /// Native account handle from SIP_AccountCreate. Zero means the account was never created or
    /// has been destroyed, and nearly every method checks for zero before calling the engine.
    /// </summary>
    private nint m_account_id = IntPtr.Zero;
    /// <summary>
    /// Starts true, so a new account can register without Enabled being set first.
    /// </summary>
    private bool m_enabled = true;
    private string m_username = string.Empty;
    private string m_domain = string.Empty;
    private string m_address = string.Empty;
    private ushort m_port = 0;
    private string m_auth_id = string.Empty;
    private string m_auth_password = string.Empty;
    private SIP_TransportType m_transport = SIP_TransportType.UDP;
    /// <summary>
    /// Only changes are forwarded, so assigning 3600 to a new account sends nothing to the engine.
    /// </summary>
    private int m_expires = 3600;
    /// <summary>
    /// Null until first set. Any non-null array differs from null, so the first assignment is
    /// always forwarded.
    /// </summary>
    private string[] m_audiocodec_set = null;
    private string[] m_videocodec_set = null;
    /// <summary>
    /// Changed only by ProcessRegisteredEvent and ProcessUnregisteredEvent, not by Register or
    /// Unregister, so it follows what the engine has confirmed.
    /// </summary>
    private bool m_registered = false;

    /// <summary>
    /// Private, so an account can only be built through the internal constructor with a username
    /// and domain.
    /// </summary>
    private SIP_Account() : base()
    {
    }

    /// <summary>
    /// The returned handle is stored unchecked. If it is zero, every guarded member of this
    /// instance does nothing.
    /// </summary>
    internal SIP_Account(string username, string domain)
    {
        m_username = username;
        m_domain = domain;

        try
        {
            lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- AccountCreate");
            m_account_id = lanvaria.HAL.SipClient.SIP.SIP_AccountCreate(username, domain);
        }
        finally
        {
            lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned AccountCreate");
        }
    }

    /// <summary>
    /// Removes every subscriber from all four events, walking each invocation list from last to
    /// first. Each removal takes out one occurrence, so a handler added twice is removed twice.
    /// </summary>
    public void CleanupEvents()
    {
        if (Registered != null)
        {
            var invocations = this.Registered.GetInvocationList();
            for (int index = invocations.Length - 1; index >= 0; index--)
                this.Registered -= (Action<SIP_Account>)invocations[index];
        }

        if (Unregistered != null)
        {
            var invocations = this.Unregistered.GetInvocationList();
            for (int index = invocations.Length - 1; index >= 0; index--)
                this.Unregistered -= (Action<SIP_Account, bool>)invocations[index];
        }

        if (IncomingCall != null)
        {
            var invocations = this.IncomingCall.GetInvocationList();
            for (int index = invocations.Length - 1; index >= 0; index--)
                this.IncomingCall -= (Action<SIP_Account, SIP_Trunk>)invocations[index];
        }

        if (NamedEvent != null)
        {
            var invocations = this.NamedEvent.GetInvocationList();
            for (int index = invocations.Length - 1; index >= 0; index--)
                this.NamedEvent -= (Action<SIP_Account, string, string>)invocations[index];
        }
    }

    public nint Id { get { return m_account_id; } }

    public string UserName { get { return m_username; } }

    public string Domain { get { return m_domain; } }

    public string ProxyAddress { get { return m_address; } }

    public ushort ProxyPort { get { return m_port; } }

    public SIP_TransportType ProxyTransport { get { return m_transport; } }

    public string AuthenticationId { get { return m_auth_id; } }

    public string AuthenticationPassword { get { return m_auth_password; } }

    public int Expires
    {
        get
        {
            return m_expires;
        }
        set
        {
            // While the handle is zero the value is dropped, not stored. m_expires is updated
            // before the engine call, so it holds the new value even if that call throws.
            if (m_account_id != IntPtr.Zero && m_expires != value)
            {
                try
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- AccountSetExpires");
                    m_expires = value;
                    lanvaria.HAL.SipClient.SIP.SIP_AccountSetExpires(m_account_id, m_expires);
                }
                finally
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned AccountSetExpires");
                }
            }
        }
    }

    public string[] AudioCodecSet
    {
        get
        {
            return m_audiocodec_set;
        }
        set
        {
            // The incoming array is copied, so later edits to the caller's array neither change
            // the stored set nor hide a change from the next comparison. A null value is a no-op
            // only when the stored set is also null; otherwise value.Length throws.
            if (m_account_id != IntPtr.Zero &&
                !IsCodecListEqual(m_audiocodec_set, value))
            {
                m_audiocodec_set = new string[value.Length];
                value.CopyTo(m_audiocodec_set, 0);
                try
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- AccountSetCodecSet");
                    lanvaria.HAL.SipClient.SIP.SIP_AccountSetCodecSet(m_account_id, m_audiocodec_set, m_audiocodec_set.Length);
                }
                finally
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned AccountSetCodecSet");
                }
            }
        }
    }

    public string[] VideoCodecSet
    {
        get
        {
            return m_videocodec_set;
        }
        set
        {
            // Same rules as AudioCodecSet: copied on change, skipped when equal element by
            // element, skipped while the handle is zero.
            if (m_account_id != IntPtr.Zero &&
                !IsCodecListEqual(m_videocodec_set, value))
            {
                m_videocodec_set = new string[value.Length];
                value.CopyTo(m_videocodec_set, 0);
                try
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- AccountSetVideoCodecSet");
                    lanvaria.HAL.SipClient.SIP.SIP_AccountSetVideoCodecSet(m_account_id, m_videocodec_set, m_videocodec_set.Length);
                }
                finally
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned AccountSetVideoCodecSet");
                }
            }
        }
    }

    public bool IsRegistered { get { return m_registered; } }

    public bool Enabled
    {
        get
        {
            return m_enabled;
        }
        set
        {
            // The flag is stored before acting. Register or Unregister runs only when the
            // confirmed state disagrees, so setting true twice before the Registered event arrives
            // calls Register twice.
            m_enabled = value;
            if (!m_enabled)
            {
                if (m_registered)
                    this.Unregister();
            }
            else
            {
                if (!m_registered)
                    this.Register();
            }
        }
    }

    public void UpdateAccount(AccountInformation accountInfo)
    {
        // Information for a different username or domain is ignored, as is any update after
        // Destroy. Both comparisons are case-sensitive.
        if (m_account_id == IntPtr.Zero ||
            accountInfo.UserName != m_username ||
            accountInfo.Domain != m_domain)
            return;

        this.SetProxyAddress(accountInfo.ProxyAddress, accountInfo.ProxyPort, accountInfo.ProxyTransport);

        this.SetAuthentication(accountInfo.AuthenticationId, accountInfo.AuthenticationPassword);

        this.Expires = accountInfo.Expires;

        // ToArray gives fresh arrays. The codec setters compare them element by element, so an
        // unchanged list causes no engine call.
        this.AudioCodecSet = accountInfo.AudioCodecSet.ToArray();
        this.VideoCodecSet = accountInfo.VideoCodecSet.ToArray();

        // Set last, so a Register triggered here uses the proxy, credentials, expiry and codecs
        // just applied.
        this.Enabled = accountInfo.Enabled;
    }

    public void SetProxyAddress(string address, ushort port, SIP_TransportType type)
    {
        if (m_account_id != IntPtr.Zero)
        {
            // The address is compared case-insensitively. Changing only "PROXY" to "proxy" with
            // the same port and transport is not resent, and m_address keeps the old spelling.
            if (String.Compare(m_address, address, true) != 0 ||
                m_port != port ||
                m_transport != type)
            {
                m_address = address;
                m_port = port;
                m_transport = type;
                try
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- AccountSetProxy");
                    lanvaria.HAL.SipClient.SIP.SIP_AccountSetProxy(m_account_id, m_address, m_port, type);
                }
                finally
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned AccountSetProxy");
                }
            }
        }
    }

    public void SetLocalPort(ushort localport)
    {
        // The port is not cached, so every call reaches the engine. Any exception is swallowed,
        // and only the two log entries remain.
        if (m_account_id != IntPtr.Zero)
        {
            try
            {
                try
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- AccountSetLocalPort");
                    lanvaria.HAL.SipClient.SIP.SIP_AccountSetLocalPort(m_account_id, localport);
                }
                catch
                {
                }
            }
            finally
            {
                lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned AccountSetLocalPort");
            }
        }
    }

    public void SetAuthentication(string auth_id, string auth_pswd)
    {
        if (m_account_id != IntPtr.Zero)
        {
            // Credentials are compared case-sensitively, unlike the proxy address, so a case
            // change alone is resent.
            if (m_auth_id != auth_id ||
                m_auth_password != auth_pswd)
            {
                m_auth_id = auth_id;
                m_auth_password = auth_pswd;
                try
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- AccountSetAuthentication");
                    lanvaria.HAL.SipClient.SIP.SIP_AccountSetAuthentication(m_account_id, m_auth_id, m_auth_password);
                }
                finally
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned AccountSetAuthentication");
                }
            }
        }
    }

    public void SetKeepAlive(bool usekeepalive, int intervalsec)
    {
        // Forwarded on every call with no cached comparison. Exceptions are caught and discarded;
        // calling ToString on the exception has no lasting effect.
        if (m_account_id != IntPtr.Zero)
        {
            try
            {
                try
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- AccountSetKeepAlive");
                    lanvaria.HAL.SipClient.SIP.SIP_AccountSetKeepAlive(m_account_id, usekeepalive, intervalsec);
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }
            }
            finally
            {
                lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned AccountSetKeepAlive");
            }
        }
    }

    public void Destroy()
    {
        if (m_account_id != IntPtr.Zero)
        {
            try
            {
                lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- RemoveAccount and Destroy");
                // The account is removed from the SIP list before the native handle is destroyed,
                // so no engine event should route to it after the handle is gone. m_account_id is
                // cleared afterward, so later calls fail the non-zero checks and do nothing.
                lanvaria.HAL.SipClient.SIP.RemoveAccount(this);
                lanvaria.HAL.SipClient.SIP.SIP_AccountDestroy(m_account_id);
                m_account_id = IntPtr.Zero;
            }
            finally
            {
                lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned RemoveAccount and Destroy");
            }
        }
    }

    public void Register()
    {
        // Does nothing while disabled. Success is not known here; it arrives later through
        // ProcessRegisteredEvent.
        if (m_account_id != IntPtr.Zero && m_enabled)
        {
            try
            {
                lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- AccountRegister");
                lanvaria.HAL.SipClient.SIP.SIP_AccountRegister(m_account_id);
            }
            finally
            {
                lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned AccountRegister");
            }
        }
    }

    public void Unregister()
    {
        // Unlike Register, this has no enabled check, so the Enabled setter can unregister after
        // storing false.
        if (m_account_id != IntPtr.Zero)
        {
            try
            {
                lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- AccountUnregister");
                lanvaria.HAL.SipClient.SIP.SIP_AccountUnregister(m_account_id);
            }
            finally
            {
                lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned AccountUnregister");
            }
        }
    }

    public void SendTextMessage(
        string to_username,
        string to_displayname,
        string contenttype,
        string messagetext)
    {
        if (m_account_id != IntPtr.Zero)
        {
            try
            {
                lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- AccountSendTextMessage");
                lanvaria.HAL.SipClient.SIP.SIP_AccountSendTextMessage(
                    m_account_id,
                    to_username,
                    to_displayname,
                    contenttype,
                    messagetext);
            }
            finally
            {
                lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned AccountSendTextMessage");
            }
        }
    }

    /// <summary>
    /// Returns null unless the handle is live, the engine has confirmed registration and the
    /// account is enabled. It also returns null when the engine gives back a zero call handle.
    /// </summary>
    public SIP_Trunk CreateCall()
    {
        SIP_Trunk ret = null;
        if (m_account_id != IntPtr.Zero &&
            m_registered &&
            m_enabled)
        {
            nint trunk_id = IntPtr.Zero;

            try
            {
                lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- AccountCreateCall");
                trunk_id = lanvaria.HAL.SipClient.SIP.SIP_AccountCreateCall(m_account_id);
            }
            finally
            {
                lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned AccountCreateCall");
            }

            if (trunk_id != IntPtr.Zero)
            {
                try
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"<- CreateTrunk");
                    // A non-zero call handle is wrapped by SIP.CreateTrunk, which is given this
                    // account as the trunk's owner.
                    ret = lanvaria.HAL.SipClient.SIP.CreateTrunk(trunk_id, this);
                }
                finally
                {
                    lanvaria.LogServer.CommonLog.Write("SIPengine", $"returned CreateTrunk");
                }
            }
        }
        return ret;
    }

    internal void ProcessRegisteredEvent()
    {
        // Handlers run before m_registered is set. Inside a Registered handler, IsRegistered is
        // still false and CreateCall returns null.
        if (Registered != null)
        {
            Registered(this);
        }
        m_registered = true;
    }

    internal void ProcessUnregisteredEvent(bool by_user)
    {
        // Likewise, Unregistered handlers still see IsRegistered as true, because the flag is
        // cleared only after they return.
        if (Unregistered != null)
        {
            Unregistered(this, by_user);
        }
        m_registered = false;
    }

    internal void ProcessIncomingCall(SIP_Trunk trunk)
    {
        // With no handler, or while disabled, the call is dropped here and nothing is done with
        // the trunk.
        if (IncomingCall != null && m_enabled)
        {
            IncomingCall(this, trunk);
        }
    }

    internal void ProcessNamedEvent(string eventname, string eventtext)
    {
        if (NamedEvent != null)
        {
            NamedEvent(this, eventname, eventtext);
        }
    }

    /// <summary>
    /// The comparison keeps order and uses ordinal string equality. {"A","B"} and {"B","A"} count
    /// as different and are resent; two nulls count as equal.
    /// </summary>
    private bool IsCodecListEqual(string[] left, string[] right)
    {
        if (left == null && right == null)
            return true;
        if (left == null || right == null)
            return false;
        if (left.Length != right.Length)
            return false;
        for (int i = 0; i < left.Length; i++)
        {
            if (left[i] != right[i])
                return false;
        }
        return true;
    }

    public event Action<SIP_Account> Registered;

    public event Action<SIP_Account, bool> Unregistered;

    /// <summary>
    /// Raised only while Enabled is true, through ProcessIncomingCall.
    /// </summary>
    public event Action<SIP_Account, SIP_Trunk> IncomingCall;

    public event Action<SIP_Account, string, string> NamedEvent;
}

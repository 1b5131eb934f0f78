using System;
using System.Net;
using System.Threading;
using lanvaria.Tcp;

namespace lanvaria.HAL
{
    /// <summary>
    /// The HAL of this process offered to the product server: each call goes to HALServerSvc. The
    /// HALRemote host serves it over OKTCP (or .NET Remoting) and ends when Exit is called or the
    /// server stops pinging for a minute.
    /// </summary>
    public class HALServerRemote : MarshalByRefObject, IHALServer
    {
        const uint PingTimeout = 60000;

        uint m_LastPingTick = (uint)Environment.TickCount;
        ManualResetEvent m_StopEvent;
        TcpSocketProtocol m_TcpManager;
        bool m_Started;

        public HALServerRemote()
        {
            HALServerSvc.Logoff += delegate(nuint pointId) { if (Logoff != null) Logoff(pointId); };
            HALServerSvc.Logoff2 += delegate(nuint pointId, LogoffReason reason) { if (Logoff2 != null) Logoff2(pointId, reason); };
            HALServerSvc.ConferenceEvent += delegate(UIntPtr hSession, ConfSessionEvent sessionEvent, HALChannelId address) { if (ConferenceEvent != null) ConferenceEvent(hSession, sessionEvent, address); };
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public bool IsPingTimeout
        {
            get { return (uint)Environment.TickCount - m_LastPingTick > PingTimeout; }
        }

        public void Ping()
        {
            m_LastPingTick = (uint)Environment.TickCount;
        }

        public void RegisterMyStopEvent(ManualResetEvent stopEvent)
        {
            m_StopEvent = stopEvent;
        }

        public void RegisterTcpManager(TcpSocketProtocol tcpManager)
        {
            m_TcpManager = tcpManager;
        }

        public void Exit()
        {
            if (m_StopEvent != null)
                m_StopEvent.Set();
        }

        public bool IsStarted
        {
            get { return m_Started; }
        }

        public nuint Id
        {
            get { return HALServerSvc.Id; }
        }

        public void StartService(string ipconfig, string settingsconfig)
        {
            StartService(0, ipconfig, settingsconfig);
        }

        public void StartService(int srvMagic, string ipconfig, string settingsconfig)
        {
            HALServerSvc.StartService(srvMagic, ipconfig, settingsconfig);
            m_Started = true;
        }

        public void StopService()
        {
            HALServerSvc.StopService();
            m_Started = false;
        }

        public void CleanupEvents()
        {
            Logoff = null;
            Logoff2 = null;
            ConferenceEvent = null;
            HALServerSvc.CleanupEvents();
        }

        public event LogoffHandlerInt Logoff;
        public event Logoff2HandlerInt Logoff2;
        public event ConferenceEventHandlerInt ConferenceEvent;

        public event LoginHandler Login
        {
            add { HALServerSvc.Login += value; }
            remove { HALServerSvc.Login -= value; }
        }

        public event ActionHandler Action
        {
            add { HALServerSvc.Action += value; }
            remove { HALServerSvc.Action -= value; }
        }

        public event ActionParamHandler ActionParam
        {
            add { HALServerSvc.ActionParam += value; }
            remove { HALServerSvc.ActionParam -= value; }
        }

        public event ActionParamHandler TestAction
        {
            add { HALServerSvc.TestAction += value; }
            remove { HALServerSvc.TestAction -= value; }
        }

        public event FaxActionHandler FaxAction
        {
            add { HALServerSvc.FaxAction += value; }
            remove { HALServerSvc.FaxAction -= value; }
        }

        public event ReadProfileHandler ReadProfile
        {
            add { HALServerSvc.ReadProfile += value; }
            remove { HALServerSvc.ReadProfile -= value; }
        }

        public event WriteProfileHandler WriteDB
        {
            add { HALServerSvc.WriteProfile += value; }
            remove { HALServerSvc.WriteProfile -= value; }
        }

        public event GetLocalStringHandler GetLocalString
        {
            add { HALServerSvc.GetLocalString += value; }
            remove { HALServerSvc.GetLocalString -= value; }
        }

        public event ExceptionCatchedHandler ExceptionCatched
        {
            add { HALServerSvc.ExceptionCatched += value; }
            remove { HALServerSvc.ExceptionCatched -= value; }
        }

        public event SystemEventHandler SystemEvent
        {
            add { HALServerSvc.SystemEvent += value; }
            remove { HALServerSvc.SystemEvent -= value; }
        }

        public event StreamDetectHandler StreamDetect
        {
            add { HALServerSvc.StreamDetect += value; }
            remove { HALServerSvc.StreamDetect -= value; }
        }

        public event StreamLostHandler StreamLost
        {
            add { HALServerSvc.StreamLost += value; }
            remove { HALServerSvc.StreamLost -= value; }
        }

        public event StreamIncomingCallHandler StreamIncomingCall
        {
            add { HALServerSvc.StreamIncomingCall += value; }
            remove { HALServerSvc.StreamIncomingCall -= value; }
        }

        public event StreamSubscribeEventHandler StreamSubscribe
        {
            add { HALServerSvc.StreamSubscribe += value; }
            remove { HALServerSvc.StreamSubscribe -= value; }
        }

        public event StreamSubscribeEventHandler StreamSubscribeReply
        {
            add { HALServerSvc.StreamSubscribeReply += value; }
            remove { HALServerSvc.StreamSubscribeReply -= value; }
        }

        public event StreamSubscribeEventHandler StreamNotify
        {
            add { HALServerSvc.StreamNotify += value; }
            remove { HALServerSvc.StreamNotify -= value; }
        }

        public event StreamSubscribeEventHandler StreamNotifyReply
        {
            add { HALServerSvc.StreamNotifyReply += value; }
            remove { HALServerSvc.StreamNotifyReply -= value; }
        }

        public event DataIncomeEventHandler DataIncome
        {
            add { HALServerSvc.DataIncome += value; }
            remove { HALServerSvc.DataIncome -= value; }
        }

        public event DataNextEventHandler DataNext
        {
            add { HALServerSvc.DataNext += value; }
            remove { HALServerSvc.DataNext -= value; }
        }

        public event DataAbortedEventHandler DataAborted
        {
            add { HALServerSvc.DataAborted += value; }
            remove { HALServerSvc.DataAborted -= value; }
        }

        public event TransportErrorEventHandler TransportError
        {
            add { HALServerSvc.TransportError += value; }
            remove { HALServerSvc.TransportError -= value; }
        }

        public void SetThreadAffinity()
        {
            HALServerSvc.SetThreadAffinity();
        }

        public void StopCTI()
        {
            HALServerSvc.StopCTI();
        }

        public void RestartCTI()
        {
            HALServerSvc.RestartCTI();
        }

        public string PrintMemoryMap()
        {
            return HALServerSvc.PrintMemoryMap();
        }

        public void BeginWork()
        {
            HALServerSvc.BeginWork();
        }

        public void EndWork()
        {
            HALServerSvc.EndWork();
        }

        public ChannelDescription[] GetChannelDescription()
        {
            return HALServerSvc.GetChannelDescription();
        }

        public string SetConfiguration(string config)
        {
            return HALServerSvc.SetConfiguration(config);
        }

        public string GetConfiguration()
        {
            return HALServerSvc.GetConfiguration();
        }

        public void SetMapConfig(string config)
        {
            HALServerSvc.SetMapConfig(config);
        }

        public string UpdateMapConfig(string config)
        {
            return HALServerSvc.UpdateMapConfig(config);
        }

        public string GetMapConfig()
        {
            return HALServerSvc.GetMapConfig();
        }

        public void StartChannel(HALChannelId channel, string name)
        {
            HALServerSvc.StartChannel(channel, name);
        }

        public void StopChannel(HALChannelId channel)
        {
            HALServerSvc.StopChannel(channel);
        }

        public HALCodecInfo[] GetCodecs()
        {
            return HALServerSvc.GetCodecs();
        }

        public void StartTest(HALChannelId channel)
        {
            HALServerSvc.StartTest(channel);
        }

        public void StopTest(HALChannelId channel)
        {
            HALServerSvc.StopTest(channel);
        }

        public void TestDriver()
        {
            HALServerSvc.TestDriver();
        }

        public void CheckChannels(string[] keys, string[] values)
        {
            HALServerSvc.CheckChannels(keys, values);
        }

        public bool GetChannelDescription(nuint pointId, ref ChannelDescription cd)
        {
            return HALServerSvc.GetChannelDescription(pointId, ref cd);
        }

        public int ConnectChannels(HALChannelId[] channels)
        {
            return HALServerSvc.ConnectChannels(channels);
        }

        public void ReconnectChannels(int call, HALChannelId[] channels)
        {
            HALServerSvc.ReconnectChannels(call, channels);
        }

        public string GetDTMFData(HALChannelId channel)
        {
            return HALServerSvc.GetDTMFData(channel);
        }

        public ChannelType GetChannelType(HALChannelId channel)
        {
            return HALServerSvc.GetChannelType(channel);
        }

        public bool IsE1Channel(HALChannelId channel)
        {
            return HALServerSvc.IsE1Channel(channel);
        }

        public bool IsE1Channel(HALChannelId channel, out bool mode)
        {
            return HALServerSvc.IsE1Channel(channel, out mode);
        }

        public bool GetE1ChannelMode(HALChannelId channel)
        {
            return HALServerSvc.GetE1ChannelMode(channel);
        }

        public bool IsSynchronized(HALChannelId channel)
        {
            return HALServerSvc.IsSynchronized(channel);
        }

        public bool IsHookUp(HALChannelId channel)
        {
            return HALServerSvc.IsHookUp(channel);
        }

        public string GetCallerId(HALChannelId channel)
        {
            return HALServerSvc.GetCallerId(channel);
        }

        public string GetE1UserId(HALChannelId channel)
        {
            return HALServerSvc.GetE1UserId(channel);
        }

        public void ResetChannel(HALChannelId channel)
        {
            HALServerSvc.ResetChannel(channel);
        }

        public void Flash(HALChannelId channel, uint duration)
        {
            HALServerSvc.Flash(channel, duration);
        }

        public void Abort(HALChannelId channel, bool HookDown)
        {
            HALServerSvc.Abort(channel, HookDown);
        }

        public void HookUp(HALChannelId channel)
        {
            HALServerSvc.HookUp(channel);
        }

        public void HookDown(HALChannelId channel)
        {
            HALServerSvc.HookDown(channel);
        }

        public void StartRecToFile(HALChannelId channel, string filePath)
        {
            HALServerSvc.StartRecToFile(channel, filePath);
        }

        public void StopRecFile(HALChannelId channel)
        {
            HALServerSvc.StopRecFile(channel);
        }

        public void StartPlayFromFile(HALChannelId channel, string filePath)
        {
            HALServerSvc.StartPlayFromFile(channel, filePath);
        }

        public void StartPlayFromFile(HALChannelId channel, string filePath, FilePlayMode mode)
        {
            HALServerSvc.StartPlayFromFile(channel, filePath, mode);
        }

        public void StartPlayFromFiles(HALChannelId channel, string[] files)
        {
            HALServerSvc.StartPlayFromFiles(channel, files);
        }

        public void StopPlayFile(HALChannelId channel)
        {
            HALServerSvc.StopPlayFile(channel);
        }

        public void StartRecSilence(HALChannelId channel)
        {
            HALServerSvc.StartRecSilence(channel);
        }

        public void StopRecSilence(HALChannelId channel)
        {
            HALServerSvc.StopRecSilence(channel);
        }

        public void PlayQueueInfo(HALChannelId channel, string[] files)
        {
            HALServerSvc.PlayQueueInfo(channel, files);
        }

        public void InitVADDetector(HALChannelId channel, string dparam)
        {
            HALServerSvc.InitVADDetector(channel, dparam);
        }

        public void StartVADDetector(HALChannelId channel, string dparam)
        {
            HALServerSvc.StartVADDetector(channel, dparam);
        }

        public void StopVADDetector(HALChannelId channel)
        {
            HALServerSvc.StopVADDetector(channel);
        }

        public void Dial(HALChannelId channel, string number, bool tone)
        {
            HALServerSvc.Dial(channel, number, tone);
        }

        public void Dial(HALChannelId channel, string number, string callerId, bool tone)
        {
            HALServerSvc.Dial(channel, number, callerId, tone);
        }

        public void GenerateSignal(HALChannelId channel, ChannelSignal signalType)
        {
            HALServerSvc.GenerateSignal(channel, signalType);
        }

        public void Ring(HALChannelId channel)
        {
            HALServerSvc.Ring(channel);
        }

        public bool MixFiles(string target, string[] sources)
        {
            return HALServerSvc.MixFiles(target, sources);
        }

        public bool MixFiles(string target, string[] sources, HALMixMode mode, HALMixCodec codec)
        {
            return HALServerSvc.MixFiles(target, sources, mode, codec);
        }

        public bool MixFiles(string target, string[] sources, HALMixMode mode, HALMixCodec codec, bool align)
        {
            return HALServerSvc.MixFiles(target, sources, mode, codec, align);
        }

        public bool JoinFiles(string target, string file1, string file2)
        {
            return HALServerSvc.JoinFiles(target, file1, file2);
        }

        public bool JoinFiles(string file1, string file2)
        {
            return HALServerSvc.JoinFiles(file1, file2);
        }

        public bool JoinFiles(string target, string[] sources, HALMixMode mode, HALMixCodec codec)
        {
            return HALServerSvc.JoinFiles(target, sources, mode, codec);
        }

        public bool ComputeVoices(string[] sources, out int avms, out int bvms)
        {
            return HALServerSvc.ComputeVoices(sources, out avms, out bvms);
        }

        public bool CreateVoiceMap(string[] sources, string target)
        {
            return HALServerSvc.CreateVoiceMap(sources, target);
        }

        public bool CreateVoiceMap(string[] sources, ref byte[] amap, ref byte[] bmap, ref int alen, ref int blen)
        {
            return HALServerSvc.CreateVoiceMap(sources, ref amap, ref bmap, ref alen, ref blen);
        }

        public void IP_MakeCall(HALChannelId channel, string number, string callerId, string callerName)
        {
            HALServerSvc.IP_MakeCall(channel, number, callerId, callerName);
        }

        public void IP_IntercomCall(HALChannelId channel, string number, string callerId, string callerName)
        {
            HALServerSvc.IP_IntercomCall(channel, number, callerId, callerName);
        }

        public void IP_MakeCallEx(HALChannelId channel, string number, string callerId, string callerName, string[] headers)
        {
            HALServerSvc.IP_MakeCallEx(channel, number, callerId, callerName, headers);
        }

        public void IP_IntercomCallEx(HALChannelId channel, string number, string callerId, string callerName, string[] headers)
        {
            HALServerSvc.IP_IntercomCallEx(channel, number, callerId, callerName, headers);
        }

        public void IP_ReferTo(HALChannelId channel, string number, HALChannelId replace_to)
        {
            HALServerSvc.IP_ReferTo(channel, number, replace_to);
        }

        public void IP_Hold(HALChannelId channel, bool hold)
        {
            HALServerSvc.IP_Hold(channel, hold);
        }

        public void IP_UpdateRegistrar(string xml)
        {
            HALServerSvc.IP_UpdateRegistrar(xml);
        }

        public HALChannelId IP_AllocateDynamicTrunk(Guid streamId)
        {
            return HALServerSvc.IP_AllocateDynamicTrunk(streamId);
        }

        public void IP_FreeDynamicTrunk(HALChannelId channel)
        {
            HALServerSvc.IP_FreeDynamicTrunk(channel);
        }

        public void IP_SendDtmf(HALChannelId channel, char tone)
        {
            HALServerSvc.IP_SendDtmf(channel, tone);
        }

        public void IP_AnswerCall(HALChannelId channel)
        {
            HALServerSvc.IP_AnswerCall(channel);
        }

        public void IP_AnswerCallEx(HALChannelId channel, String[] headers)
        {
            HALServerSvc.IP_AnswerCallEx(channel, headers);
        }

        public string IP_GetCustomHeader(HALChannelId channel, string header_name)
        {
            return HALServerSvc.IP_GetCustomHeader(channel, header_name);
        }

        public void IP_BackringCall(HALChannelId channel)
        {
            HALServerSvc.IP_BackringCall(channel);
        }

        public void IP_BackringCallEx(HALChannelId channel, String[] headers)
        {
            HALServerSvc.IP_BackringCallEx(channel, headers);
        }

        public void IP_ProgressCall(HALChannelId channel)
        {
            HALServerSvc.IP_ProgressCall(channel);
        }

        public void IP_ProgressCallEx(HALChannelId channel, String[] headers)
        {
            HALServerSvc.IP_ProgressCallEx(channel, headers);
        }

        public void IP_DisconnectCall(HALChannelId channel)
        {
            HALServerSvc.IP_DisconnectCall(channel);
        }

        public void IP_DisconnectCallEx(HALChannelId channel, ushort code, String reason, String[] headers)
        {
            HALServerSvc.IP_DisconnectCallEx(channel, code, reason, headers);
        }

        public void IP_RedirectCall(HALChannelId channel, ushort code3xx, string contact_uri, int expires)
        {
            HALServerSvc.IP_RedirectCall(channel, code3xx, contact_uri, expires);
        }

        public void IP_RedirectCallEx(HALChannelId channel, ushort code3xx, string contact_uri, int expires, String[] headers)
        {
            HALServerSvc.IP_RedirectCallEx(channel, code3xx, contact_uri, expires, headers);
        }

        public string IP_GetCallId(HALChannelId channel)
        {
            return HALServerSvc.IP_GetCallId(channel);
        }

        public IP_TrunkState IP_GetTrunkState(HALChannelId channel)
        {
            return HALServerSvc.IP_GetTrunkState(channel);
        }

        public void IP_RegStream(HALChannelId channel)
        {
            HALServerSvc.IP_RegStream(channel);
        }

        public void IP_RegStream(Guid streamGuid)
        {
            HALServerSvc.IP_RegStream(streamGuid);
        }

        public void IP_RegisterStream(Guid streamGuid, string login, string pswd, bool autounreg)
        {
            HALServerSvc.IP_RegisterStream(streamGuid, login, pswd, autounreg);
        }

        public void IP_UnregisterStream(Guid streamGuid)
        {
            HALServerSvc.IP_UnregisterStream(streamGuid);
        }

        public void IP_SendSubscribe(Guid streamGuid, SubscribeInfo info)
        {
            HALServerSvc.IP_SendSubscribe(streamGuid, info);
        }

        public void IP_SendNotify(Guid streamGuid, SubscribeInfo info)
        {
            HALServerSvc.IP_SendNotify(streamGuid, info);
        }

        public void IP_DestroySubscribe(Guid streamGuid, string callId)
        {
            HALServerSvc.IP_DestroySubscribe(streamGuid, callId);
        }

        public void IP_SendTextMessageToTrunk(HALChannelId channel, string messageText)
        {
            HALServerSvc.IP_SendTextMessageToTrunk(channel, messageText);
        }

        public void IP_SendTextMessageToStream(Guid streamId, String callerid, String callername, String contenttype, string messageText)
        {
            HALServerSvc.IP_SendTextMessageToStream(streamId, callerid, callername, contenttype, messageText);
        }

        public UInt32 GetStreamRemoteAddress(Guid streamId)
        {
            return HALServerSvc.GetStreamRemoteAddress(streamId);
        }

        public void IP_BanAddress(IPAddress address)
        {
            HALServerSvc.IP_BanAddress(address);
        }

        public void IP_BanAddress(IPAddress address, bool ban)
        {
            HALServerSvc.IP_BanAddress(address, ban);
        }

        public void IP_BanAddress(string address, bool ban)
        {
            HALServerSvc.IP_BanAddress(address, ban);
        }

        public bool IsReadyForFax(HALChannelId channel)
        {
            return HALServerSvc.IsReadyForFax(channel);
        }

        public void GetFaxCapabilities(HALChannelId channel, ref FaxCapabilities caps)
        {
            HALServerSvc.GetFaxCapabilities(channel, ref caps);
        }

        public void StartFaxReceiver(HALChannelId channel, string fileName)
        {
            HALServerSvc.StartFaxReceiver(channel, fileName);
        }

        public void StopFaxReceiver(HALChannelId channel)
        {
            HALServerSvc.StopFaxReceiver(channel);
        }

        public void StartFaxTransmitter(HALChannelId channel, string[] fileNames)
        {
            HALServerSvc.StartFaxTransmitter(channel, fileNames);
        }

        public void StopFaxTransmitter(HALChannelId channel)
        {
            HALServerSvc.StopFaxTransmitter(channel);
        }

        public bool HasFax(HALChannelId channel)
        {
            return HALServerSvc.HasFax(channel);
        }

        public nuint ConfCreateSession()
        {
            return HALServerSvc.ConfCreateSession();
        }

        public void ConfDestroySession(nuint hSession)
        {
            HALServerSvc.ConfDestroySession(hSession);
        }

        public void ConfSetSessionMode(nuint hSession, bool active)
        {
            HALServerSvc.ConfSetSessionMode(hSession, active);
        }

        public void ConfStartPlayFile(nuint hSession, string fileName, bool loop, ConfPlayMode playMode)
        {
            HALServerSvc.ConfStartPlayFile(hSession, fileName, loop, playMode);
        }

        public void ConfStartPlayFile2(nuint hSession, string fileName, bool loop, ConfPlayMode playMode, int volumedivider)
        {
            HALServerSvc.ConfStartPlayFile2(hSession, fileName, loop, playMode, volumedivider);
        }

        public void ConfStopPlayFile(nuint hSession)
        {
            HALServerSvc.ConfStopPlayFile(hSession);
        }

        public void ConfStartRecToFile(nuint hSession, string fileName)
        {
            HALServerSvc.ConfStartRecToFile(hSession, fileName);
        }

        public void ConfStopRecToFile(nuint hSession)
        {
            HALServerSvc.ConfStopRecToFile(hSession);
        }

        public void ConfAddChannel(nuint hSession, HALChannelId channel, bool active)
        {
            HALServerSvc.ConfAddChannel(hSession, channel, active);
        }

        public void ConfAddChannel(nuint hSession, HALChannelId channel, ConfMode mode)
        {
            HALServerSvc.ConfAddChannel(hSession, channel, mode);
        }

        public void ConfDeleteChannel(nuint hSession, HALChannelId channel)
        {
            HALServerSvc.ConfDeleteChannel(hSession, channel);
        }

        public void ConfChannelSetActive(HALChannelId channel, bool active)
        {
            HALServerSvc.ConfChannelSetActive(channel, active);
        }

        public void ConfChannelSetActive(nuint hSession, HALChannelId channel, bool active)
        {
            HALServerSvc.ConfChannelSetActive(hSession, channel, active);
        }

        public void ConfChannelSetLink(HALChannelId listener, HALChannelId source, bool link)
        {
            HALServerSvc.ConfChannelSetLink(listener, source, link);
        }

        public void ConfChannelSetLink(nuint hSession, HALChannelId listener, HALChannelId source, bool link)
        {
            HALServerSvc.ConfChannelSetLink(hSession, listener, source, link);
        }

        public bool ConfChannelGetLink(HALChannelId listener, HALChannelId source)
        {
            return HALServerSvc.ConfChannelGetLink(listener, source);
        }

        public bool ConfChannelGetLink(nuint hSession, HALChannelId listener, HALChannelId source)
        {
            return HALServerSvc.ConfChannelGetLink(hSession, listener, source);
        }

        public void ConfChannelStartPlayFile(HALChannelId channel, string fileName, bool loop)
        {
            HALServerSvc.ConfChannelStartPlayFile(channel, fileName, loop);
        }

        public void ConfChannelStartPlayFile(nuint hSession, HALChannelId channel, string fileName, bool loop)
        {
            HALServerSvc.ConfChannelStartPlayFile(hSession, channel, fileName, loop);
        }

        public void ConfChannelStartPlayFileMode(HALChannelId channel, string fileName, bool loop, ConfPlayMode playMode)
        {
            HALServerSvc.ConfChannelStartPlayFileMode(channel, fileName, loop, playMode);
        }

        public void ConfChannelStartPlayFileMode(nuint hSession, HALChannelId channel, string fileName, bool loop, ConfPlayMode playMode)
        {
            HALServerSvc.ConfChannelStartPlayFileMode(hSession, channel, fileName, loop, playMode);
        }

        public void ConfChannelStopPlayFile(HALChannelId channel)
        {
            HALServerSvc.ConfChannelStopPlayFile(channel);
        }

        public void ConfChannelStopPlayFile(nuint hSession, HALChannelId channel)
        {
            HALServerSvc.ConfChannelStopPlayFile(hSession, channel);
        }

        public void SEInit()
        {
            HALServerSvc.SEInit();
        }

        public void SEFree()
        {
            HALServerSvc.SEFree();
        }

        public void SERun(string g, byte[] b1, byte[] b2, byte[] b3, string g2, string g3)
        {
            HALServerSvc.SERun(g, b1, b2, b3, g2, g3);
        }
    }

    /// <summary>The HALRemote host's debug mode (HALRemoteDebugMode): the same HAL, with the OKTCP thread log.</summary>
    public class HALServerRemoteDEBUG : HALServerRemote
    {
    }
}

/*
 * Public callback signatures for channel events, fax results, conference session events, data
 * streams, caught exceptions and string lookup by key. The two data handlers get each chunk as a
 * byte array with an end-of-stream flag and return bool.
 */
using System;

namespace lanvaria.HAL
{
    public delegate void ActionHandler(HALChannelId channel, ChannelEvent halEvent);
    public delegate void ActionParamHandler(HALChannelId channel, ChannelEvent halEvent, string param);

    public delegate void FaxActionHandler(HALChannelId channel, ChannelEvent halEvent, FaxError error);

    public delegate void ConferenceEventHandler(UIntPtr hSession, ConfSessionEvent sessionEvent, HALChannelId address);
    /// <summary>
    /// Same signature as ConferenceEventHandler, so one method fits both, but the two delegate
    /// types cannot be converted into each other.
    /// </summary>
    public delegate void ConferenceEventHandlerInt(UIntPtr hSession, ConfSessionEvent sessionEvent, HALChannelId address);

    public delegate bool DataIncomeEventHandler(HALChannelId pAddress, string szTag, IntPtr hStream, byte[] pData, bool bEOS);
    public delegate bool DataNextEventHandler(HALChannelId pAddress, IntPtr hStream, byte[] pData, bool bEOS);
    public delegate void DataAbortedEventHandler(HALChannelId pAddress, IntPtr hStream);

    public delegate void ExceptionCatchedHandler(HALChannelId channel, string catcher_info, string exception_text);

    public delegate string GetLocalStringHandler(string key);
}

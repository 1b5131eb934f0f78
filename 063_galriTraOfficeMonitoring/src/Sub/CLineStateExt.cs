/*
 * Maps an extended line state value to a display label for the monitoring module's line-state
 * filter. Each case asks Lang.Get for a key built from a shared prefix and passes Russian text
 * alongside it. A value with no matching case gives an empty string. The class holds no state and
 * cannot be created, so it is used only through its static method.
 */
namespace galriTra.Office.Monitoring.Sub
{
    /// <summary>
    /// Возвращает текстовое представление состояния линии
    /// </summary>
    internal class CLineStateExt
    {
        /// <summary>
        /// The private constructor leaves the static ToString as the only entry point.
        /// </summary>
        private CLineStateExt() { }

        /// <summary>
        /// This is a static method with its own parameter, called as CLineStateExt.ToString(state);
        /// it does not override object.ToString.
        /// </summary>
        public static string ToString(lanvaria.Objects.ELineStateExt lineState)
        {
            // Keys are the prefix plus "sets.lstatefilter." plus a short name, for example
            // StateReady gives "cli.modules.admin.monitoring.sets.lstatefilter.ready".
            string pfx = "cli.modules.admin.monitoring.";

            switch (lineState)
            {
                case lanvaria.Objects.ELineStateExt.StateConnected:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.connected", "Закоммутированы");
                case lanvaria.Objects.ELineStateExt.StateConference:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.conference", "Конференция");
                case lanvaria.Objects.ELineStateExt.StateDisconnected:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.disconnected", "Не подключены");
                case lanvaria.Objects.ELineStateExt.StateHookUp:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.hookup", "Трубка поднята");
                case lanvaria.Objects.ELineStateExt.StateIncomingCall:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.incomingcall", "Входящий вызов");
                case lanvaria.Objects.ELineStateExt.StateInIVR:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.ivr", "Используется IVR");
                case lanvaria.Objects.ELineStateExt.StateLineBusy:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.busy", "Занято");
                case lanvaria.Objects.ELineStateExt.StateOnQueue:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.queue", "Очередь");
                case lanvaria.Objects.ELineStateExt.StateReady:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.ready", "Готовы");
                case lanvaria.Objects.ELineStateExt.StateInTask:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.intask", "Используется задачей");
                case lanvaria.Objects.ELineStateExt.StateOff:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.off", "Выключены");
                case lanvaria.Objects.ELineStateExt.StateWaiting:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.waiting", "Ожидание");
                case lanvaria.Objects.ELineStateExt.StateFaxing:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.faxing", "Работа факса");
                case lanvaria.Objects.ELineStateExt.StateWaitingFax:
                    return lanvaria.Objects.Lang.Get(pfx + "sets.lstatefilter.waitfax", "Ожидание факса");
            }

            // Any enum value without a case, including an integer cast to the enum, gives an empty
            // string rather than an exception.
            return "";
        }
    }
}

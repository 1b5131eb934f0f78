/*
 * Builds the client's system-settings tree. CreateFromServer fills List with one SettingsFolder
 * per topic, and each folder with SettingsItem rows: checks, spins, texts, passwords, combos,
 * script pickers, file pickers, a time picker, separators, a label and embedded field controls.
 * Captions come from Lang.Get under the prefix m_LangPref plus "sys.". Each combo receives an
 * ArrayList of value/label entries and a default taken from that list. Rows and folders appear in
 * insertion order, and a few depend on a field flag and the current license. ReloadFromServer runs
 * only once the whole tree exists; any exception is logged and ends the build early.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml.XPath;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Tcp;
using lanvaria.Service.ScriptLogicSpace;
using static lanvaria.Service.Watcher;
using Timer = System.Windows.Forms.Timer;
using galriTra.Admin.Settings.Sub.Settings.Controls;
using galriTra.Controls;

namespace galriTra.Admin.Settings.Sub.Settings
{
    public partial class SystemSettingsControl : UserControl, IClientControl
    {
        /// <summary>
        /// Takes no arguments and returns nothing; all of its work is side effects. It changes
        /// List, configures field controls such as dbtcontrol_lc and dbtcontrol_ur, and subscribes
        /// two combo events. Nothing here clears List.Folders or detaches handlers first. A second
        /// call on the same instance would therefore append every folder again and attach both
        /// combo handlers a second time.
        /// </summary>
        private void CreateFromServer()
        {
            // One try block spans the entire build. If any step throws, every later step is
            // skipped, including the final ReloadFromServer. Folders already appended to List stay
            // there, possibly half-filled, and the catch at the end only logs the exception.
            try
            {
                // Every localisation key starts with this prefix, so the first header's key is
                // m_LangPref followed by "sys.pbx.header". With a prefix of "adm." that key would
                // be "adm.sys.pbx.header". Each Lang.Get call pairs such a key with the Russian
                // literal written beside it.
                string baseKey = m_LangPref + "sys.";

                // v and v1 serve only where one row needs two localised strings at once. The
                // cache-clearing spin uses them for its caption and second text. Each call-result
                // column editor uses them for a pair of labels.
                string v = String.Empty;
                string v1 = String.Empty;
                string v2 = String.Empty;

                string txt = String.Empty;
                // lst, ind and ob are scratch slots shared by every combo. The usual sequence is:
                // a new ArrayList, entries added in display order, IndexOf to find the default,
                // the found element stored in ob, then both passed to InitCombo. A new list is
                // built before nearly every combo, so no section sees an earlier section's
                // entries. The exception is the SIP caller-id combo: its list and default go
                // unchanged to the transfer-format combo after it.
                ArrayList lst = new ArrayList();
                int ind = 0;
                Object ob = null;

                // folder always refers to the most recently created SettingsFolder, and every
                // folder.Items.Add goes into it. The database-server region further down creates
                // no folder of its own, so its rows join the database-management folder created
                // just before it.
                SettingsFolder folder = null;
                SettingsItem items = null;

                const int MAXDIALOGHEIGHT = 400;
                Rectangle workingArea = CGraphic.GetScreenWorkingAreaOfMainform();
                // Caps the last size argument given to every InitFileFolder and InitIvrFileFolder
                // call below. The value is the smaller of 400 and half the main form's screen
                // working-area height minus 20, using integer division. A 1040-pixel area gives
                // 1040 / 2 - 20 = 500, so 400 is used. A 700-pixel area gives 330, and a 599-pixel
                // area gives 299 - 20 = 279.
                int maxdlgh = Math.Min(MAXDIALOGHEIGHT, workingArea.Height / 2 - 20);

                #region PBX Server

                txt = Lang.Get(baseKey + "pbx.header", "Сервер АТС");

                // Every folder is set up in the same three steps: construct it with its caption,
                // set ParentControl to List, append it to List.Folders. The folder is appended
                // before any of its rows, so List.Folders follows the order of these blocks in the
                // method. When a block is skipped, as the license-gated one can be, every later
                // folder sits one position earlier.
                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                // Every row is a fresh SettingsItem that receives exactly one Init* call and is
                // then appended to the current folder. In these check rows the caption is the
                // third argument, empty strings surround it and -1 comes last. The queue "announce
                // at once" row further down is the only check row built with a different layout.
                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.useroff", @"Переводить пользователя в состояние «Отсутствует» при неснятой трубке");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.lineoff", @"Переводить отдельную линию в состояние «Отсутствует» при неснятой трубке");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.blockanalog", @"Блокировать внутреннюю линию при неавторизованном пользователе");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.reserveext", @"Применять резервирование при выходе на внешние аналоговые линии");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.flashmode", @"Осуществлять переключение между ожидающими абонентами по FLASH");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.waitdialtone", @"Ожидать появления сигнала DialTone");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.flashdialtone", @"Воспроизводить PBX-DialTone после нажатия FLASH");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.filterdtmf", @"Фильтровать сигналы DTMF отличные от «1,2,3,4,5,6,7,8,9,0,*,#»");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.enableblf", @"Активировать поддержку SIP-BLF (busy light field)");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.translit", @"Производить транслитерацию CallerName по умолчанию");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.autoredirect3xx", @"Перенаправлять автоматически при получении SIP-ответов 3xx");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.usestrongpass", @"Требовать использования сложных паролей");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                // Lists the outgoing-call restriction choices in display order: none, short
                // numbers, forbidden mask, both, permitted mask only. Each entry pairs an
                // EPaidCallsMode value with its localised label. The label follows the language,
                // while the enum value stays fixed across languages.
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "pbx.blockpaidcalls_no", @"Нет");
                lst.Add(new CObjectString(EPaidCallsMode.none, txt));
                txt = Lang.Get(baseKey + "pbx.blockpaidcalls_len4", @"Блокировать короткие номера");
                lst.Add(new CObjectString(EPaidCallsMode.blocklesslength, txt));
                txt = Lang.Get(baseKey + "pbx.blockpaidcalls_mask", @"Блокировать номера по запрещенной маске");
                lst.Add(new CObjectString(EPaidCallsMode.blockaccordingtoexceptionalmask, txt));
                txt = Lang.Get(baseKey + "pbx.blockpaidcalls_all", @"Блокировать короткие номера и по запрещенной маске");
                lst.Add(new CObjectString(EPaidCallsMode.blockall, txt));
                txt = Lang.Get(baseKey + "pbx.blockpaidcalls_permitted", @"Пропускать только номера по разрешенной маске");
                lst.Add(new CObjectString(EPaidCallsMode.blockaccordingtopermittedmask, txt));
                // IndexOf builds a throwaway entry with the wanted value and an empty label, so
                // the lookup depends on CObjectString equality ignoring the label. Here it finds
                // blockall at index 3, making the fourth entry the default. If nothing matched,
                // IndexOf would return -1 and lst[-1] would throw ArgumentOutOfRangeException. The
                // outer catch would then log it and stop the build at this row.
                ind = lst.IndexOf(new CObjectString(EPaidCallsMode.blockall, String.Empty));
                ob = lst[ind] as CObjectString;
                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.blockpaidcalls", @"Ограничивать исходящие внешние вызовы");
                // The default handed to InitCombo is the very object stored in lst, not a new one.
                // The combo can therefore match it by reference as well as by equality.
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 250, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.digitalfinish", @"Отправлять номер на набор в Е1 и SIP комбинацией");
                // This InitText call passes a bool where the later text rows pass an initial
                // string, so it resolves to a different overload. It shares the 400 and 150
                // arguments with the two spins directly after it.
                items.InitText(List, txt, String.Empty, String.Empty, true, true, true, false, 400, 150);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.digitaltimeout", @"Отправлять номер на набор в Е1 и SIP по таймауту, с");
                // The numbers after the two leading flags follow one order on every spin in this
                // method: initial value, lower bound, upper bound, then a fourth number that is 1
                // on most rows. The port rows make the order plain, with 8080 inside 1..65535.
                // Here the timeout starts at 3 within 1..15. Every spin in the method keeps its
                // initial value inside its own bounds.
                items.InitSpin(List, txt, String.Empty, String.Empty, true, true, 3, 1, 15, 1, false, false, 400, 150, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.skiprings", @"Количество гудков перед входом в главный сценарий (аналог)");
                // The ring count starts at 1 within 0..4. Its lower bound of 0 is the lowest in
                // this folder. Unlike the spins on either side, both of its leading flags are
                // false.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 1, 0, 4, 1, false, false, 400, 150, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.autodisconnectsip", @"Разрывать SIP-соединение при отсутствии звука, минут");
                // The silent-SIP cut-off starts at 5 within 1..120. The caption counts minutes, so
                // the largest allowed value is two hours.
                items.InitSpin(List, txt, String.Empty, String.Empty, true, true, 5, 1, 120, 1, false, false, 400, 150, true, true, true);
                folder.Items.Add(items);

                lst = new ArrayList();
                txt = Lang.Get(baseKey + "pbx.sipcallerid_full", @"Полный (sip:account@domain)");
                lst.Add(new CObjectString(ESipCallerIdFormat.Full, txt));
                txt = Lang.Get(baseKey + "pbx.sipcallerid_account", "Только номер (account)");
                lst.Add(new CObjectString(ESipCallerIdFormat.Account, txt));
                // Full, at index 0, is the default. lst and ob are not reassigned after this
                // combo. The transfer-format row below therefore receives the same ArrayList
                // instance and the same default object.
                ind = lst.IndexOf(new CObjectString(ESipCallerIdFormat.Full, String.Empty));
                ob = lst[ind] as CObjectString;
                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.sipcallerid", @"Формат CallerId на SIP-каналах");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 250, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.siptransferformat", @"Формат Transfer-номера на SIP-каналах");
                // Shares lst and ob with the caller-id row above. If InitCombo keeps the list by
                // reference, any change to one combo's entries shows in the other. To give this
                // row its own choices, build a new ArrayList before it.
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 250, lst, false);
                folder.Items.Add(items);

                // Here the SettingsItem is created before its list, the reverse of the restriction
                // row. Order does not matter, because the item is untouched until InitCombo. The
                // default, Both, sits at index 2.
                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "pbx.intercept_group", @"Первый доступный из групповых");
                lst.Add(new CObjectString(EInterceptionType.Group, txt));
                txt = Lang.Get(baseKey + "pbx.intercept_number", @"По введенному значению");
                lst.Add(new CObjectString(EInterceptionType.Number, txt));
                txt = Lang.Get(baseKey + "pbx.intercept_both", @"Объединенный");
                lst.Add(new CObjectString(EInterceptionType.Both, txt));
                ind = lst.IndexOf(new CObjectString(EInterceptionType.Both, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "pbx.intercept", @"Способ перехвата звонка");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 250, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "pbx.fxocomm_voice", @"При обнаружении голоса");
                // The analog, E1 and SIP switching rows all use EConnectExtLineType with the same
                // two values, WaitForConnect and BackRing; only the labels change per line type.
                // In the SIP row, BackRing carries the Connect-or-Progress label. A stored value
                // therefore maps to a label only together with its row. Analog defaults to
                // BackRing at index 1; E1 and SIP default to WaitForConnect at index 0.
                lst.Add(new CObjectString(EConnectExtLineType.WaitForConnect, txt));
                txt = Lang.Get(baseKey + "pbx.fxocomm_backring", @"При обнаружении голоса или «BackRing»");
                lst.Add(new CObjectString(EConnectExtLineType.BackRing, txt));
                ind = lst.IndexOf(new CObjectString(EConnectExtLineType.BackRing, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "pbx.fxocomm", @"Момент коммутации по аналоговой линии");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 250, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "pbx.e1comm_connect", @"По сигналу «Connect»");
                lst.Add(new CObjectString(EConnectExtLineType.WaitForConnect, txt));
                txt = Lang.Get(baseKey + "pbx.e1comm_backring", @"По сигналу «Connect» или «BackRing»");
                lst.Add(new CObjectString(EConnectExtLineType.BackRing, txt));
                ind = lst.IndexOf(new CObjectString(EConnectExtLineType.WaitForConnect, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "pbx.e1comm", @"Момент коммутации по каналу потока E1");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 250, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "pbx.sipcomm_connect", @"По сигналу «Connect»");
                lst.Add(new CObjectString(EConnectExtLineType.WaitForConnect, txt));
                txt = Lang.Get(baseKey + "pbx.sipcomm_progress", @"По сигналу «Connect» или «Progress»");
                lst.Add(new CObjectString(EConnectExtLineType.BackRing, txt));
                ind = lst.IndexOf(new CObjectString(EConnectExtLineType.WaitForConnect, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "pbx.sipcomm", @"Момент коммутации по каналу SIP");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 250, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbx.recordpath", @"Путь к папке с записями разговоров");
                // The record-path picker gets an empty filter string, whereas the music rows pass
                // "*.wav;*.mp3". Like every picker in this method, it takes maxdlgh as its size
                // cap.
                items.InitFileFolder(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1,
                    true, true, true, false, string.Empty, maxdlgh);
                folder.Items.Add(items);

                #endregion

                #region PBX Scripts

                txt = Lang.Get(baseKey + "pbxscripts.header", @"Сценарии АТС");

                // This folder holds two groups of script pickers divided by a separator row: IVR
                // pickers first, then service pickers. Each picker is given the EScriptType of its
                // group.
                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.ivrmain", @"Сценарий IVR маршрутизации входящих звонков (главный)");
                // This main incoming picker and the password picker further down are the only two
                // in the folder that pass false as the fifth argument; every other picker here
                // passes true.
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1, EScriptType.IVR, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.ivrenterpbx",
                    @"Сценарий IVR маршрутизации исходящих звонков");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1,
                    EScriptType.IVR, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.ivrflash",
                    @"Сценарий IVR маршрутизации при переводе звонка");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.IVR, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.ivrexchange",
                    @"Сценарий IVR маршрутизации межсерверных звонков");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.IVR, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.ivrsiptransfer", @"Сценарий IVR sip-transfer-переключения");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.IVR, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.ivrinsteaddisconnectext",
                    @"Сценарий IVR вместо отбоя внешней линии");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1,
                    EScriptType.IVR, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.ivrpassword",
                    @"Сценарий IVR для запроса пароля");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1, EScriptType.IVR, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                // InitLine takes only List and adds a separator row. The separator still occupies
                // a position in folder.Items, so code that reaches rows by index has to count it.
                items.InitLine(List);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.svccallerid",
                    @"Служебный сценарий преобразования CallerId");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.Service, true);
                folder.Items.Add(items);

                // This service picker is created only when the flag is true at build time.
                // Changing the flag later neither adds nor removes the row. When the row is
                // absent, every picker after it sits one position earlier in the folder.
                if (m_enabledRosFirm)
                {
                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "pbxscripts.svcrosfirm",
                        @"Служебный сценарий получения данных из справочника РосФирм");
                    items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.Service, true);
                    folder.Items.Add(items);
                }

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.svcdial",
                    @"Служебный сценарий набора внешних/быстрых номеров");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.svccontent", @"Служебный сценарий обработки контента");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.svcsendemail", @"Служебный сценарий отправки электронной почты");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1,
                    EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.svcsendsms", @"Служебный сценарий отправки SMS-сообщения");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                // Three conference pickers follow one another: inviting internal numbers,
                // interrupting that dialing, and handling the end of a conference. All three are
                // service-type pickers, like the rest of this group.
                txt = Lang.Get(baseKey + "pbxscripts.svcconferencedialint",
                    @"Служебный сценарий набора внутренних номеров при приглашении в конференцию");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1,
                    EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.svcconferencestopdialint",
                    @"Служебный сценарий прерывания набора внутренних номеров в конференции");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1,
                    EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.svcconferencestop",
                    @"Служебный сценарий обработки завершения конференции");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1,
                    EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.svcsiptextmessage",
                    @"Служебный сценарий обработки текстового SIP-сообщения");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1,
                    EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.svcuserstate",
                    @"Служебный сценарий уведомления о смене основных состояний пользователя");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1,
                    EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.svcuserchanged",
                    @"Служебный сценарий уведомления об изменении учетной записи пользователя");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1,
                    EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                // The external-login picker and the authorisation-error picker are adjacent rows,
                // so a login hand-off and its failure path are set up next to each other.
                txt = Lang.Get(baseKey + "pbxscripts.svcuserlogin",
                    @"Служебный сценарий внешней авторизации пользователей");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1,
                    EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.svcautherror",
                    @"Служебный сценарий обработки ошибки авторизации");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "pbxscripts.svcgetrecord", @"Служебный сценарий поиска записи разговора");
                items.InitScriptsCombo(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.Service, true);
                folder.Items.Add(items);

                #endregion

                #region PBX Times

                txt = Lang.Get(baseKey + "times.header", @"Временные параметры АТС");

                // The timing folder contains only spins. Every spin in it passes 34 and 100 as its
                // size-style arguments and false, true as the flags before them.
                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "times.hookup", @"Время ожидания нажатия клавиш после поднятия трубки, секунды");
                // 1000 / 1000 is integer division evaluated at compile time, giving 1, the same
                // fourth number as the literal 1 used elsewhere. The hook-up wait starts at 30
                // seconds within 20..1800.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 30, 20, 1800, 1000 / 1000, false, true, 34, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "times.flashhookup", @"Время ожидания набора во флеш-режиме, секунды");
                // The flash-mode dialing wait copies the hook-up row's 30 within 20..1800, but its
                // first flag is true instead of false.
                items.InitSpin(List, txt, String.Empty, String.Empty, true, false, 30, 20, 1800, 1000 / 1000, false, true, 34, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "times.busy", @"Время звучания коротких гудков (занято), секунды");
                // The busy-tone duration starts at 30 seconds within 1..180. Its lower bound of 1
                // is well below the 20 of the two wait rows above.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 30, 1, 180, 1000 / 1000, false, true, 34, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "times.flash", @"Время flash-паузы, миллисекунды");
                // The only millisecond row in this folder starts at 600 within 100..1500, with a
                // fourth number of 10 instead of 1. A seconds row copied here would need its
                // bounds multiplied by 1000.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 600, 100, 1500, 10, false, true, 34, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "times.incomingcallhunt", @"Время ожидания поднятия трубки оператором HUNT-группы до размещения в общей очереди, секунды");
                // The HUNT wait starts at 60 seconds within 1..90. Its default is two-thirds of
                // the upper bound, a narrower margin than the 180-second limit on the rows after
                // it.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 60, 1, 90, 1, false, true, 34, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "times.clearbuffer", @"Время ожидания нажатия клавиш перед сбросом буфера, секунды");
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 60, 1, 180, 1, false, true, 34, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "times.clientclear", @"Допустимое время отсутствия отклика клиента перед очисткой, секунды");
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 60, 1, 180, 1, false, true, 34, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "times.maxcommtime", @"Ограничивать максимальное время коммутации, минуты");
                // The maximum switching time starts at 60 minutes within 1..300, which caps a call
                // at five hours. It is the only spin in this folder whose first flag is true apart
                // from the flash-mode wait.
                items.InitSpin(List, txt, String.Empty, String.Empty, true, false, 60, 1, 300, 1, false, true, 34, 100, true, true, true);
                folder.Items.Add(items);

                #endregion

                #region Music

                txt = Lang.Get(baseKey + "music.header", @"Музыкальное сопровождение (по умолчанию)");

                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                // Nine music rows follow. Seven use InitIvrFileFolder, which takes a trailing
                // Guid.Empty. The first-conference-participant and alternative rows use
                // InitFileFolder with the same leading arguments minus that Guid. All nine pass
                // the filter "*.wav;*.mp3", two patterns joined by a semicolon, and maxdlgh.
                items = new SettingsItem();
                txt = Lang.Get(baseKey + "music.queue", @"Ожидание в очереди");
                items.InitIvrFileFolder(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1,
                    true, false, true, true, "*.wav;*.mp3", maxdlgh, Guid.Empty);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "music.flash", @"Ожидание во FLASH-буфере");
                items.InitIvrFileFolder(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1,
                    true, false, true, true, "*.wav;*.mp3", maxdlgh, Guid.Empty);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "music.ivr", @"Ожидание IVR-переключения");
                items.InitIvrFileFolder(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1, true, false, true, true, "*.wav;*.mp3", maxdlgh, Guid.Empty);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "music.waitforoperator", @"Ожидание соединения с оператором");
                items.InitIvrFileFolder(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1,
                    true, false, true, true, "*.wav;*.mp3", maxdlgh, Guid.Empty);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "music.waitforabonent", @"Ожидание оператором при снятии трубки");
                items.InitIvrFileFolder(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1,
                    true, false, true, true, "*.wav;*.mp3", maxdlgh, Guid.Empty);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "music.waitfax", @"Ожидание ФАКС-сеанса");
                items.InitIvrFileFolder(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1,
                    true, false, true, true, "*.wav;*.mp3", maxdlgh, Guid.Empty);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "music.waitconference1", @"Мелодия для первого участника конференции");
                // The only music row whose fifth argument is true. It is also one of the two built
                // with InitFileFolder rather than InitIvrFileFolder.
                items.InitFileFolder(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1, true, false, true, true, "*.wav;*.mp3", maxdlgh);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "music.other", @"Прочие ожидания");
                items.InitIvrFileFolder(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1, true, false, true, true, "*.wav;*.mp3", maxdlgh, Guid.Empty);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "music.alternative", @"Альтернативная мелодия");
                items.InitFileFolder(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1, true, false, true, true, "*.wav;*.mp3", maxdlgh);
                folder.Items.Add(items);

                #endregion

                #region ACM

                txt = Lang.Get(baseKey + "acm.header", @"Автодозвон");

                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                // The retry count starts at 50 within 1..200. The caption key is split across two
                // source lines, but Lang.Get still receives one concatenated key.
                items = new SettingsItem();
                txt =
                    Lang.Get(baseKey + "acm.extcount", @"Количество попыток на автодозвон до внешнего номера");
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 50, 1, 200, 1, false, true, 34, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt =
                    Lang.Get(baseKey + "acm.extabsencepause",
                        @"Пауза при отсутствии свободных внешних линий, секунды");
                // The four pause rows in this folder share an identical shape: 5 seconds within
                // 1..60, with the same flags and sizes. Only the caption key tells them apart.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 5, 1, 60, 1, false, true, 34, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "acm.busypause", @"Пауза при ответе «Занято», секунды");
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 5, 1, 60, 1, false, true, 34, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "acm.notrespondpause",
                    @"Пауза при ответе «Не отвечает», секунды");
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 5, 1, 60, 1, false, true, 34, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "acm.otherpause", @"Пауза при прочих ответах внешней линии, секунды");
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 5, 1, 60, 1, false, true, 34, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "acm.svcdial", @"Служебный сценарий набора внешнего номера в АДЗ");
                // The external and internal auto-dial pickers that close this folder are both
                // service-type. They pass string.Empty in lowercase form, which is the same value
                // as String.Empty.
                items.InitScriptsCombo(List, txt, string.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "acm.svcdialint",
                    @"Служебный сценарий набора внутреннего номера в АДЗ");
                items.InitScriptsCombo(List, txt, string.Empty, String.Empty, true, false, String.Empty, false, 300, -1,
                    EScriptType.Service, true);
                folder.Items.Add(items);

                #endregion

                #region Queue

                txt = Lang.Get(baseKey + "queue.header", @"Менеджер очередей");

                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                // The queue folder opens with one check row, then the time limit and the two
                // default priorities.
                txt = Lang.Get(baseKey + "queue.usequeue", @"Помещать в очередь при неснятой трубке");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "queue.limittime", @"Ограничить очередь по времени, минуты");
                // The only queue spin with both leading flags true. It starts at 1 minute within
                // 1..30, so its initial value equals its lower bound.
                items.InitSpin(List, txt, String.Empty, String.Empty, true, true, 1, 1, 30, 1, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "queue.extpriority", @"Приоритет по умолчанию (внешние)");
                // The external and internal default priorities use identical arguments: 10 within
                // 0..100. A priority of 0 is allowed, unlike most ranges in this method.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 10, 0, 100, 1, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "queue.intpriority", @"Приоритет по умолчанию (внутренние)");
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 10, 0, 100, 1, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                lst = new ArrayList();
                // Lists the IVR wait-mode choices in display order: deny, available, everytime.
                // deny, at index 0, is the default, so the first label is preselected.
                txt = Lang.Get(baseKey + "queue.waitivrmode_queuerestricted", @"Только при запрете использования очереди");
                lst.Add(new CObjectString(EQLWaitMode.deny, txt));
                txt = Lang.Get(baseKey + "queue.waitivrmode_foundready", @"Только при обнаружении свободных абонентов");
                lst.Add(new CObjectString(EQLWaitMode.available, txt));
                txt = Lang.Get(baseKey + "queue.waitivrmode_everytime", @"Применять в любом случае");
                lst.Add(new CObjectString(EQLWaitMode.everytime, txt));
                ind = lst.IndexOf(new CObjectString(EQLWaitMode.deny, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "queue.waitivrmode", @"Применение ограничения времени ожидания при переключении из сценария IVR вовнутрь");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 250, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                // Four missed-call check rows follow, each a separate condition: answered by
                // another group member, passed through a queue, no call possible, and HUNT groups.
                // Each is a plain check row, so they can be switched on independently.
                txt = Lang.Get(baseKey + "queue.missedanswer", @"Считать пропущенным звонок, если он обработан другим абонентом группы");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "queue.missedworing", @"Считать пропущенным звонок, если он побывал в очереди абонента или группы");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "queue.missednobody", @"Считать пропущенным звонок, если вызов не состоялся (все абоненты отсутствуют или заняты при запрете очереди)");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "queue.missedhunt", @"Фиксировать пропущенные звонки в HUNT-группы");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                // This separator divides the missed-call checks from the position-announcement
                // rows below it.
                items = new SettingsItem();
                items.InitLine(List);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "queue.positioninterval", @"Период озвучивания позиции очереди, сек");
                // The announcement period starts at 60 seconds within 20..300, with 10 as its
                // fourth number.
                items.InitSpin(List, txt, String.Empty, String.Empty, true, false, 60, 20, 300, 10, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "queue.positionatstart", @"Озвучивать сразу при постановке");
                // Differs from every other check row: the caption is passed as the second argument
                // rather than the third, both flags are false, and the last argument is 274
                // instead of -1.
                items.InitCheck(List, txt, String.Empty, String.Empty, false, false, 274);
                folder.Items.Add(items);

                // Fetches the voice list from the server for the IVR script type with an empty
                // Guid and key. The as cast gives null if the result is not an ArrayList, and that
                // value is passed on to InitCombo unchanged.
                ArrayList voicelst = ClientStatic.CP.GetScriptDynamicList("voices", EScriptType.IVR, Guid.Empty, string.Empty) as ArrayList;
                items = new SettingsItem();
                txt = Lang.Get(baseKey + "queue.positionvoice", @"Голос озвучивания позиции");
                // Unlike the other combos, this default is String.Empty rather than an element of
                // the list, and the last argument is true. The list comes from the server call
                // above instead of being built here.
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 250, voicelst, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "queue.position2", @"Формат озвучивания позиции (п>=2)");
                // The four format rows alternate position and time text, first for positions of
                // two or more, then for position one. All four are created the same way, with an
                // empty initial string.
                items.InitText(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "queue.positiontime2", @"Формат озвучивания времени (п>=2)");
                items.InitText(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "queue.position1", @"Формат озвучивания позиции (п=1)");
                items.InitText(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "queue.positiontime1", @"Формат озвучивания времени (п=1)");
                items.InitText(List, txt, String.Empty, String.Empty, true, false, String.Empty, false, 300, -1);
                folder.Items.Add(items);

                #endregion

                #region Task Managers

                {
                    // The braces limit res and pr to this folder; the other scratch variables stay
                    // shared from the top of the method. ParentControl is set in an object
                    // initializer, which has the same effect as the separate assignment used for
                    // the other folders.
                    txt = Lang.Get(baseKey + "tm.header", @"Менеджер задач");
                    folder = new SettingsFolder(txt, true, 25) { ParentControl = List };
                    List.Folders.Add(folder);

                    items = new SettingsItem();
                    lst = new ArrayList();
                    txt = Lang.Get(baseKey + "tm.talkfinish_tillend", @"Довести сценарий до конца");
                    // The talk-finish entries appear in display order: run to the end, stop after
                    // the current card, abort at once. They map to ePerformOneCard,
                    // ePerformCardSeries and eNoPerformance respectively. The default,
                    // ePerformCardSeries, sits at index 1, so the second label is preselected.
                    lst.Add(new CObjectString(ETalkLogicPerformanceType.ePerformOneCard, txt));
                    txt = Lang.Get(baseKey + "tm.talkfinish_lastcard", @"Прервать после ввода текущей карточки");
                    lst.Add(new CObjectString(ETalkLogicPerformanceType.ePerformCardSeries, txt));
                    txt = Lang.Get(baseKey + "tm.talkfinish_abort", @"Сразу прервать ввод");
                    lst.Add(new CObjectString(ETalkLogicPerformanceType.eNoPerformance, txt));
                    ind = lst.IndexOf(new CObjectString(ETalkLogicPerformanceType.ePerformCardSeries, String.Empty));
                    ob = lst[ind] as CObjectString;
                    txt = Lang.Get(baseKey + "tm.talkfinish", @"Поведение сценария диалога после разъединения");
                    items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 250, lst, false);
                    folder.Items.Add(items);

                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "tm.stopdisconnects", @"Разъединять линии при нажатии СТОП");
                    items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                    folder.Items.Add(items);

                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "tm.formtopmost", @"Отображать карточку сценария поверх других окон");
                    items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                    folder.Items.Add(items);

                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "tm.stopformtopmost", @"Отображать стоп-карточку поверх других окон");
                    items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                    folder.Items.Add(items);

                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "tm.callbacktime", @"Макс. время обратного вызова оператора, сек");
                    // The callback limit starts at 5 within 1..60, and its fourth number is 20
                    // rather than 1.
                    items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 5, 1, 60, 20, false, false, 300, 100, true, true, true);
                    folder.Items.Add(items);

                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "tm.reserveoperpause", @"Пауза перед резерв. свободного оператора, сек");
                    // The reservation pause starts at 5 within 0..30. The dial pause that follows
                    // starts at its own lower bound, 0 within 0..10.
                    items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 5, 0, 30, 1, false, false, 300, 100, true, true, true);
                    folder.Items.Add(items);


                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "tm.dialpause", @"Пауза перед набором номера, сек");
                    items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 0, 0, 10, 1, false, false, 300, 100, true, true, true);
                    folder.Items.Add(items);


                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "tm.showreservenotify", @"Отображать окно уведомления о дозвоне");
                    items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                    folder.Items.Add(items);

                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "tm.talkonincoming", @"Начинать обработку сценария диалога сразу после начала вызова");
                    items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                    folder.Items.Add(items);

                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "tm.showfinishcard", @"Отображать карточку успешного диалога");
                    // Passes literal empty strings and a non-empty initial text. Apart from the
                    // web-server port rows, this is the only text row in the method whose initial
                    // content is not empty.
                    items.InitText(List, txt, "", "", true, true, "#Теперь Вы можете положить трубку", false, 300, 250);
                    folder.Items.Add(items);

                    items = new SettingsItem();
                    lst = new ArrayList();
                    txt = Lang.Get(baseKey + "tm.taskpriority_tm", @"В порядке, определенном менеджером задач");
                    // The integer codes are added in display order 0, 5, 6, 1, 3, 4, 2, so
                    // position and code differ. The third label, at index 2, carries code 6 (sort
                    // by code), and code 2 (proportional) is last, at index 6. Inserting a choice
                    // in the middle shifts positions but not codes.
                    lst.Add(new CIntString(0, txt));
                    txt = Lang.Get(baseKey + "tm.taskpriority_name", @"Сортировать по имени");
                    lst.Add(new CIntString(5, txt));
                    txt = Lang.Get(baseKey + "tm.taskpriority_code", @"Сортировать по коду");
                    lst.Add(new CIntString(6, txt));
                    txt = Lang.Get(baseKey + "tm.taskpriority_random", @"Случайная сортировка");
                    lst.Add(new CIntString(1, txt));
                    txt = Lang.Get(baseKey + "tm.taskpriority_resourceasc", @"По возрастанию объема ресурсов");
                    lst.Add(new CIntString(3, txt));
                    txt = Lang.Get(baseKey + "tm.taskpriority_resourcedesc", @"По убыванию объема ресурсов");
                    lst.Add(new CIntString(4, txt));
                    txt = Lang.Get(baseKey + "tm.taskpriority_resourceprop", @"Пропорционально объему ресурсов");
                    lst.Add(new CIntString(2, txt));

                    string res = Lang.Get(baseKey + "tm.taskpriority", @"Приоритет исходящих задач");
                    // The default is chosen by position, not by code lookup: lst[0] is the
                    // task-manager-order entry, code 0. The as cast gives a CIntString, whereas
                    // the combos above pass CObjectString defaults.
                    CIntString pr = lst[0] as CIntString;

                    items.InitCombo(List, res, String.Empty, String.Empty, false, false, pr, false, 300, 250, lst, false);
                    folder.Items.Add(items);

                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "tm.reserveextbeforequery", @"Резервировать внешнюю линию в пуле дозвона с запросом до отображения запроса");
                    items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                    folder.Items.Add(items);

                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "tm.skiptaskonpbxlines", @"Не осуществлять вход в задачу для внешних линий, подключенных к АТС");
                    items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                    folder.Items.Add(items);

                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "tm.usedividerspaceinnumbers", @"Считать пробел разделителем номеров телефонов в таблицах абонентов");
                    items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                    folder.Items.Add(items);

                    items = new SettingsItem();
                    // This spin takes two localised strings, v as the caption and v1 as the second
                    // text. It starts at 0, its own lower bound, within 0..100000. Its upper bound
                    // is the largest of any spin in the method.
                    v = Lang.Get(baseKey + "tm.clearcacheondeactivate", @"Очищать кэш при деактивации, объем более");
                    v1 = Lang.Get(baseKey + "tm.abonents", @"абонентов");
                    items.InitSpin(List, v, v1, String.Empty, true, true, 0, 0, 100000, 1, false, false, 300, 100, true, true, false);
                    folder.Items.Add(items);

                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "tm.svcdial", @"Служебный сценарий набора номера в МЗ");
                    items.InitScriptsCombo(List, txt, string.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.Service, true);
                    folder.Items.Add(items);
                }

                #endregion

                #region CallCenter

                txt = Lang.Get(baseKey + "cc.header", @"Call-центр");

                // The call-centre folder mixes plain rows with the two database-table controls
                // configured below. The tables become the folder's last two rows.
                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "cc.hidenumber", @"Скрывать номер абонента от оператора");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "cc.autoexitcc",
                    @"Автоматически выводить пользователя из режима «Сall-центр» при выходе");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "cc.eventtimersec",
                   @"Период таймера контрольных событий, секунды");
                // The control-event timer starts at 30 seconds within 1..300.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 30, 1, 300, 1, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "cc.svcsupervisorhelp",
                    @"Служебный сценарий запроса помощи супервизора");
                items.InitScriptsCombo(List, txt, string.Empty, String.Empty, true, false, String.Empty, false, 300, -1,
                    EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "cc.notifyworkstart",
                    @"Уведомлять о начале графика, мин");
                // The four notification spins and the forced-break spin after them share one
                // shape: 1 minute within 0..10, with both leading flags true. They differ only by
                // caption key.
                items.InitSpin(List, txt, String.Empty, String.Empty, true, true, 1, 0, 10, 1, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "cc.notifyworkstop",
                    @"Уведомлять о завершении графика, мин");
                items.InitSpin(List, txt, String.Empty, String.Empty, true, true, 1, 0, 10, 1, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "cc.notifylunchstart",
                    @"Уведомлять о перерыве, мин");
                items.InitSpin(List, txt, String.Empty, String.Empty, true, true, 1, 0, 10, 1, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "cc.notifylunchstop",
                    @"Уведомлять о завершении перерыва, мин");
                items.InitSpin(List, txt, String.Empty, String.Empty, true, true, 1, 0, 10, 1, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "cc.forcetolunch", @"Принудительно выводить в перерыв, мин");
                items.InitSpin(List, txt, String.Empty, String.Empty, true, true, 1, 0, 10, 1, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                // Both table controls are fields configured here and wrapped into rows only at the
                // end of this folder. Captions, widths and visibility are keyed by column name:
                // id, name and isdefault, plus isoutput and success for the results table.
                // isdefault is hidden in both. AutoColumnWidth is set alongside explicit widths,
                // with id at 30 in both tables.
                dbtcontrol_lc.TableName = "dbo.[A_TaskManager_CardLunchStates]";
                dbtcontrol_lc.HeaderText = Lang.Get(baseKey + "cc.lunchreasons", @"Типы предустановленных перерывов:");
                dbtcontrol_lc.AutoColumnWidth = true;
                dbtcontrol_lc.ColumnCaptions["id"] = Lang.Get(baseKey + "cc.lunchcode", @"Код");
                dbtcontrol_lc.ColumnCaptions["name"] = Lang.Get(baseKey + "cc.lunchvalue", @"Значение");
                dbtcontrol_lc.ColumnWidths["id"] = 30;
                dbtcontrol_lc.ColumnWidths["name"] = 250;
                dbtcontrol_lc.ColumnVisible["isdefault"] = false;

                // The results table gets four captions and four widths, against two of each for
                // the break table. Its isoutput and success columns receive custom editors next.
                dbtcontrol_ur.TableName = "dbo.[A_TaskManager_CardUserResults]";
                dbtcontrol_ur.HeaderText = Lang.Get(baseKey + "cc.userresults", @"Типы и назначения пользовательских результатов звонков:");
                dbtcontrol_ur.AutoColumnWidth = true;
                dbtcontrol_ur.ColumnCaptions["id"] = Lang.Get(baseKey + "cc.urcode", @"Код");
                dbtcontrol_ur.ColumnCaptions["name"] = Lang.Get(baseKey + "cc.urvalue", @"Значение");
                dbtcontrol_ur.ColumnCaptions["isoutput"] = Lang.Get(baseKey + "cc.urtasktype", @"Тип задачи");
                dbtcontrol_ur.ColumnCaptions["success"] = Lang.Get(baseKey + "cc.urresulttype", @"Тип результата");
                dbtcontrol_ur.ColumnWidths["id"] = 30;
                dbtcontrol_ur.ColumnWidths["name"] = 200;
                dbtcontrol_ur.ColumnWidths["isoutput"] = 70;
                dbtcontrol_ur.ColumnWidths["success"] = 70;
                dbtcontrol_ur.ColumnVisible["isdefault"] = false;

                // Editor for the success column: two CComboTextBool entries, false then true. Each
                // is given both labels, v for success and v1 for failure. DropDownRows is read
                // from Items.Count after both additions, which is 2. An entry added after this
                // line would not be counted.
                ORepositoryItemComboBox ch3;
                ch3 = new ORepositoryItemComboBox();
                dbtcontrol_ur.ColumnEditors["success"] = ch3;
                v = Lang.Get(baseKey + "cc.urresult_success", @"Успех");
                v1 = Lang.Get(baseKey + "cc.urresult_nosuccess", @"Неудача");
                ch3.Properties.Items.Add(new CComboTextBool(false, v, v1));
                ch3.Properties.Items.Add(new CComboTextBool(true, v, v1));
                ch3.Properties.DropDownRows = ch3.Properties.Items.Count;

                ORepositoryItemComboBox ch4;
                ch4 = new ORepositoryItemComboBox();
                // Same pattern for the isoutput column, with v as the outgoing label and v1 as the
                // incoming one. Reassigning v and v1 here leaves the ch3 entries unchanged: C#
                // strings are immutable, and the old values were already passed in.
                dbtcontrol_ur.ColumnEditors["isoutput"] = ch4;
                v = Lang.Get(baseKey + "cc.urtasktype_out", @"Исходящая");
                v1 = Lang.Get(baseKey + "cc.urtasktype_in", @"Входящая");
                ch4.Properties.Items.Add(new CComboTextBool(false, v, v1));
                ch4.Properties.Items.Add(new CComboTextBool(true, v, v1));
                ch4.Properties.DropDownRows = ch4.Properties.Items.Count;
                items = new SettingsItem();
                // InitArbitrary wraps a control that is already configured instead of building
                // one. The break-state table comes first and the call-result table second.
                items.InitArbitrary(List, dbtcontrol_lc);
                folder.Items.Add(items);

                items = new SettingsItem();
                items.InitArbitrary(List, dbtcontrol_ur);
                folder.Items.Add(items);


                #endregion

                #region Emergency

                txt = Lang.Get(baseKey + "emergency.header", @"Экстренные номера");

                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "emergency.svcdial",
                   @"Служебный сценарий набора экстренных номеров");
                items.InitScriptsCombo(List, txt, string.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                // The emergency folder has one service picker followed by the emergencyLines field
                // control.
                items.InitArbitrary(List, emergencyLines);
                folder.Items.Add(items);

                #endregion

                #region Web Server

                txt = Lang.Get(baseKey + "web.header", @"Настройки подключения к интернет");

                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "web.connectionmode_direct", @"Прямое подключение");
                // The connection mode stores a bool: false for direct, true for proxy. false, at
                // index 0, is preselected. The proxy rows below are created whatever mode is
                // chosen.
                lst.Add(new CObjectString(false, txt));
                txt = Lang.Get(baseKey + "web.connectionmode_proxy", @"Подключение через прокси-сервер");
                lst.Add(new CObjectString(true, txt));
                ind = lst.IndexOf(new CObjectString(false, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "web.connectionmode", @"Способ соединения с интернет");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 200, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "web.proxyprotocol_http", @"HTTP");
                // Proxy protocol entries, HTTP then SOCKS5. HTTP, at index 0, is the default.
                lst.Add(new CObjectString(EProxyProtocol.HTTP, txt));
                txt = Lang.Get(baseKey + "web.proxyprotocol_socks5", @"Socks5");
                lst.Add(new CObjectString(EProxyProtocol.SOCKS5, txt));
                ind = lst.IndexOf(new CObjectString(EProxyProtocol.HTTP, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "web.proxyprotocol", @"Протокол прокси-сервера");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 200, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "web.proxyaddress", @"Адрес прокси-сервера");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "web.proxyport", @"Порт прокси-сервера");
                // The proxy port starts at 8080 within 1..65535, the full TCP port range. It ends
                // with true, true, false like every other port spin in the method.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 8080, 1, 65535, 1, false, false, 300, 100, true, true, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "web.proxyauth", @"Использовать авторизацию на прокси-сервере");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "web.proxylogin", @"Логин для подключения к прокси-серверу");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "web.proxypassword", @"Пароль для подключения к прокси-серверу");
                // Every password in the method is built with InitTextPass using the same argument
                // shape as InitText: proxy, mail, SMS, messaging and integration accounts.
                items.InitTextPass(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                // A second folder opens within the same region, for the built-in web server. This
                // region therefore adds two folders to List.Folders.
                txt = Lang.Get(baseKey + "webs.header", @"Настройки web-сервера Lanvaria");

                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "webs.localwschannel_none", @"Неактивен");
                lst.Add(new CObjectString(EWebServerMode.none, txt));
                txt = Lang.Get(baseKey + "webs.localwschannel_nonsecure", @"HTTP & WebSocket");
                lst.Add(new CObjectString(EWebServerMode.Default, txt));
                txt = Lang.Get(baseKey + "webs.localwschannel_tls", @"HTTPS & WebSocketSecure (TLS)");
                lst.Add(new CObjectString(EWebServerMode.TLS, txt));
                // Web-server mode choices are none, Default and TLS. Default, at index 1, is
                // preselected.
                ind = lst.IndexOf(new CObjectString(EWebServerMode.Default, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "webs.localwschannel", @"Способ соединения с сервером Lanvaria");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 200, lst, false);
                folder.Items.Add(items);

                // Hooks the web server mode combo so that a change of mode runs
                // cbxwebsrv_SelectedValueChanged. This relies on the item's MainControl being a
                // lanvariaComboBox2. Otherwise the as cast yields null and the subscription throws.
                lanvariaComboBox2 itemscmb = items.Ctrl.MainControl as lanvariaComboBox2;
                itemscmb.SelectedValueChanged += cbxwebsrv_SelectedValueChanged;

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "webs.localwsports",
                    @"Порты веб-сервера Lanvaria для незащищенных соединений");
                // The ports are plain comma-separated text, not spins. "80, 4055" therefore holds
                // two ports, and this method applies no parsing or range checks to them, unlike
                // the spin-based port rows.
                items.InitText(List, txt, String.Empty, String.Empty, false, false, "80, 4055", false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "webs.localwsportstls",
                    @"Порты веб-сервера Lanvaria для защищенных соединений (TLS)");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, "443", false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "webs.linkdomain",
                    @"Домен для формирования ссылок на скачивание");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "webs.storagepath", @"Путь к папке-хранилищу закачанных документов");
                // The storage-path picker passes the same argument pattern as the record-path
                // picker in the first folder, with an empty filter and maxdlgh.
                items.InitFileFolder(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1, true,
                    true, true, false, String.Empty, maxdlgh);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "webs.svc404",
                    @"Служебный сценарий генерации 404 ошибки");
                items.InitScriptsCombo(List, txt, string.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.Service, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                items.InitLine(List);
                folder.Items.Add(items);

                items = new SettingsItem();
                // A separator precedes the webclient control, making that control the last row of
                // the web-server folder.
                items.InitArbitrary(List, webclient);
                folder.Items.Add(items);

                #endregion

                #region WC Web Integration

                txt = Lang.Get(baseKey + "websockcrm.header", @"Web-интеграция с CRM");

                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();

                // This folder holds a single row: the webcrmsettings control wrapped as-is.
                items.InitArbitrary(List, webcrmsettings);
                folder.Items.Add(items);

                #endregion

                #region X.509 Certificate Settings

                txt = Lang.Get(baseKey + "certx509.header", @"Сертификат X.509");

                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                // The certificate source stores a bool: true for the Windows LocalMachine store,
                // false for an uploaded certificate. The store entry is listed first.
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "certx509.src_winstore", @"Хранилище сертификатов Windows (LocalMachine)");
                lst.Add(new CObjectString(true, txt));
                txt = Lang.Get(baseKey + "certx509.src_upload", @"Сертификат подключенный к Lanvaria");
                lst.Add(new CObjectString(false, txt));
                txt = Lang.Get(baseKey + "certx509.source", @"Источник сертификата X.509");
                // The default is a new CObjectString(false, "") rather than an element fetched
                // with IndexOf, so this step has no lookup that could throw. Matching it to the
                // uploaded-certificate entry depends on the same label-ignoring equality the
                // IndexOf lookups use.
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, new CObjectString(false, ""), false, 300, 250, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "certx509.searchkey", @"Кому выдан (ключ для поиска в хранилище)");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 250);
                folder.Items.Add(items);

                items = new SettingsItem();

                items.InitArbitrary(List, certx509);
                folder.Items.Add(items);

                #endregion

                #region Email

                txt = Lang.Get(baseKey + "email.header", @"Настройки E-mail");

                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                lst = new ArrayList();
                // Mail protocol entries are bare EIncomingMailServerType values with no localised
                // label; imap comes first. The default is the enum value itself. A boxed enum's
                // Equals compares by value, so it matches the boxed imap entry in lst.
                lst.Add(EIncomingMailServerType.imap);
                lst.Add(EIncomingMailServerType.pop3);
                txt = Lang.Get(baseKey + "email.inprotocol", @"Протокол сервера входящей почты");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, EIncomingMailServerType.imap, false, 300, 100, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "email.inaddress", @"Адрес сервера входящей почты");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "email.inport", @"Порт сервера входящей почты");
                // The incoming port starts at 110 within 1..65535.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 110, 1, 65535, 1, false, false, 300, 100, true, true, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "email.inusessl", @"Использовать SSL-авторизацию на сервере входящей почты");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "email.inssllogin", @"Логин");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "email.insslpassword", @"Пароль");
                items.InitTextPass(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                // The separator splits incoming-mail rows above from outgoing SMTP rows below.
                items.InitLine(List);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "email.outaddress", @"Адрес сервера исходящей почты (SMTP)");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "email.outport", @"Порт сервера исходящей почты (SMTP)");
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 110, 1, 65535, 1, false, false, 300, 100, true, true, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "email.outfrom", @"Адрес отправителя");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt =
                    Lang.Get(baseKey + "email.outuseauth",
                        @"Использовать авторизацию на сервере исходящей почты (SMTP)");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "email.outusessl",
                    @"Использовать SSL-авторизацию на сервере исходящей почты (SMTP)");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "email.outssllogin", @"Логин (SMTP)");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "email.outsslpassword", @"Пароль (SMTP)");
                items.InitTextPass(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                // The emailtestControl row comes after all the SMTP fields and before the
                // attachment-folder picker.
                items.InitArbitrary(List, emailtestControl);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "email.pathattaches",
                    @"Папка для вложений входящей почты по умолчанию");
                // The attachment-folder picker is the last row of the mail folder. Unlike the
                // record and storage pickers, its fourth trailing flag is true.
                items.InitFileFolder(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1, true, true, true, true, string.Empty, maxdlgh);
                folder.Items.Add(items);

                #endregion

                #region Mobile

                txt = Lang.Get(baseKey + "sms.header", @"SMS-сервис");

                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "sms.zanzara", @"Zanzara (Россия)");
                // Provider entries carry integer payloads 0 and 1, and 0, at index 0, is the
                // default.
                lst.Add(new CObjectString(0, txt));
                txt = Lang.Get(baseKey + "sms.messagegroup", @"MessageGroup (Украина)");
                lst.Add(new CObjectString(1, txt));
                ind = lst.IndexOf(new CObjectString(0, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "sms.provider", @"Провайдер SMS-сервиса");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 200, lst, false);
                // Here the handler is attached before the row is added to the folder, the reverse
                // of the web-server combo. Either order works, because only the item's control is
                // needed. Any selection change that InitCombo makes happens before the
                // subscription, so it does not reach SMSProvider_SelectedIndexChanged.
                lanvariaComboBox2 cmb = items.Ctrl.MainControl as lanvariaComboBox2;
                cmb.SelectedIndexChanged += SMSProvider_SelectedIndexChanged;
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "sms.login", @"Логин");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "sms.password", @"Пароль");
                items.InitTextPass(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "sms.incomingnumber", @"Номер для входящих смс");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "sms.sendnumber", @"Номер отправителя (по умолчанию)");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();

                // The provider-specific field control closes the SMS folder, after the login,
                // password and the two number rows.
                items.InitArbitrary(List, zanzaraControl);
                folder.Items.Add(items);


                #endregion

                #region ICQ

                txt = Lang.Get(baseKey + "icq.header", @"ICQ-сервис");

                // This messaging folder and the next one share a thirteen-row layout: server
                // address, port, pool time, account, password, separator, proxy check, proxy
                // protocol, proxy address, proxy port, proxy auth check, proxy login, proxy
                // password.
                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "icq.address", @"Адрес ICQ-сервера");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "icq.port", @"Порт ICQ-сервера");
                // Server and proxy ports in both messaging folders start at 110 within 1..65535.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 110, 1, 65535, 1, false, false, 300, 100, true, true, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "icq.pooltimeout", @"Время пребывания в пуле, сек");
                // Pool time starts at 300 seconds within 60..1800, with 60 as the fourth number
                // rather than 1.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 300, 60, 1800, 60, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "icq.uin", @"Учетная запись по умолчанию (UIN)");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "icq.uinpass", @"Пароль учетной записи по умолчанию");
                items.InitTextPass(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                items.InitLine(List);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "icq.useproxy", @"Подключаться через прокси-сервер");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                lst = new ArrayList();
                // As in the mail folder, the entries are bare EIMProxyProtocol values, and the
                // default is the enum value HTTP itself. Boxed enum equality lets it match the
                // first entry.
                lst.Add(EIMProxyProtocol.HTTP);
                lst.Add(EIMProxyProtocol.SOCKS5);
                txt = Lang.Get(baseKey + "icq.proxyprotocol", @"Протокол прокси-сервера");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, EIMProxyProtocol.HTTP, false, 300, 100, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "icq.proxyaddress", @"Адрес прокси-сервера");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "icq.proxyport", @"Порт прокси-сервера");
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 110, 1, 65535, 1, false, false, 300, 100, true, true, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "icq.proxyauth", @"На прокси требуется авторизация");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "icq.proxylogin", @"Логин прокси-сервера");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "icq.proxypassword", @"Пароль прокси-сервера");
                items.InitTextPass(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                #endregion

                #region Jabber

                txt = Lang.Get(baseKey + "jabber.header", @"Jabber-сервис");

                // Same thirteen rows and argument values as the previous folder, under its own key
                // prefix.
                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "jabber.address", @"Адрес Jabber-сервера");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "jabber.port", @"Порт Jabber-сервера");
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 110, 1, 65535, 1, false, false, 300, 100, true, true, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "jabber.pooltimeout", @"Время пребывания в пуле, сек");
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 300, 60, 1800, 60, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "jabber.jid", @"Учетная запись по умолчанию (JID)");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "jabber.jidpass", @"Пароль учетной записи по умолчанию");
                items.InitTextPass(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                items.InitLine(List);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "jabber.useproxy", @"Подключаться через прокси-сервер");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                lst = new ArrayList();
                lst.Add(EIMProxyProtocol.HTTP);
                lst.Add(EIMProxyProtocol.SOCKS5);
                txt = Lang.Get(baseKey + "jabber.proxyprotocol", @"Протокол прокси-сервера");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, EIMProxyProtocol.HTTP, false, 300, 100, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "jabber.proxyaddress", @"Адрес прокси-сервера");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "jabber.proxyport", @"Порт прокси-сервера");
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 110, 1, 65535, 1, false, false, 300, 100, true, true, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "jabber.proxyauth", @"На прокси требуется авторизация");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "jabber.proxylogin", @"Логин прокси-сервера");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "jabber.proxypassword", @"Пароль прокси-сервера");
                items.InitTextPass(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                #endregion

                #region SpeechKit

                txt = Lang.Get(baseKey + "speechkit.header", @"Распознавание речи Yandex SpeechKit Cloud");

                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                // The OAuth token is entered in a plain InitText row rather than a password row.
                // The folder id follows, then an embedded control.
                items = new SettingsItem();
                txt = Lang.Get(baseKey + "speechkit.oauth", @"OAuth-токен");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "speechkit.folderid", @"Идентификатор каталога");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();

                items.InitArbitrary(List, speechkitControl);
                folder.Items.Add(items);

                #endregion

                #region Bpium

                txt = Lang.Get(baseKey + "bpium.header", @"Интеграция с Bpium");

                // This integration folder holds domain, login and password rows, a daily-sync
                // check, and an embedded control, in that order.
                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "bpium.url", @"Домен");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "bpium.login", @"Логин (email)");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "bpium.password", @"Пароль");
                items.InitTextPass(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "bpium.recache", @"Синхронизировать автоматически каждые сутки");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();

                items.InitArbitrary(List, bpium);
                folder.Items.Add(items);

                #endregion

                #region Client

                txt = Lang.Get(baseKey + "client.header", @"Клиентское приложение");

                // The client folder lists six check rows, the ring-notification combo, a
                // separator, then menu-related rows and the blockadmin control.
                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "client.showsavequeryinscripts", @"Отображать запрос сохранения свойств форм при смене вкладки в редакторе сценариев");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "client.pinginmap", @"Пытаться пинговать компьютеры при проверке карты офиса");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "client.dontcountresources", @"Не производить расчет статистики по БД в модуле «Ресурсы»");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "client.showlineresources", @"Отображать линии в модуле «Ресурсы»");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "client.blockchangemaxlinesincoming", @"Запрещать изменение установленного количества линий для входящих задач в модуле «Ресурсы»");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "client.blocklunchworeason", @"Запрещать выход в перерыв без указания причины");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "client.ringnotify_show", @"Отображать всегда");
                // Eight ring-notification modes are added in display order, from always-show to
                // replacing the number with code and name. SHOW, at index 0, is the default. This
                // combo's last size argument, 330, is the widest given to any combo.
                lst.Add(new CObjectString(ERingNotifyMode.SHOW, txt));
                txt = Lang.Get(baseKey + "client.ringnotify_dontshow", @"Не отображать никогда");
                lst.Add(new CObjectString(ERingNotifyMode.NO_SHOW, txt));
                txt = Lang.Get(baseKey + "client.ringnotify_nscript", @"Не отображать при вызове из сценариев");
                lst.Add(new CObjectString(ERingNotifyMode.NO_SHOW_SCRIPT, txt));
                txt = Lang.Get(baseKey + "client.ringnotify_ntask", @"Не отображать при вызове операторов из задач");
                lst.Add(new CObjectString(ERingNotifyMode.NO_SHOW_TASK, txt));
                txt = Lang.Get(baseKey + "client.ringnotify_ntaskscript", @"Не отображать при вызове из сценариев и задач");
                lst.Add(new CObjectString(ERingNotifyMode.NO_SHOW_TASK_SCRIPT, txt));
                txt = Lang.Get(baseKey + "client.ringnotify_changetaskast", @"При вызове из задачи менять номер на '****'");
                lst.Add(new CObjectString(ERingNotifyMode.T_CHANGE_AST, txt));
                txt = Lang.Get(baseKey + "client.ringnotify_ntaskabonent", @"При вызове из задачи не отображать абонента");
                lst.Add(new CObjectString(ERingNotifyMode.T_HIDE_ABONENT, txt));
                txt = Lang.Get(baseKey + "client.ringnotify_changetaskid", @"При вызове из задачи менять номер на код и имя");
                lst.Add(new CObjectString(ERingNotifyMode.T_CHANGE_ID, txt));
                ind = lst.IndexOf(new CObjectString(ERingNotifyMode.SHOW, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "client.ringnotify", @"Режим уведомлений о входящем вызове");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 330, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                items.InitLine(List);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "client.showmobile", @"Показывать в меню модули настройки и контроля мобильной статистики");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();

                // additionalMenu sits between the mobile-menu check and the menu-header text row.
                // The header row passes 330 as well, matching the combo above.
                items.InitArbitrary(List, additionalMenu);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "client.extmenuheader", @"Заголовок пункта меню списка доп. модулей");
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 330);
                folder.Items.Add(items);

                items = new SettingsItem();

                // The blockadmin control is the last row of the client folder.
                items.InitArbitrary(List, blockadmin);
                folder.Items.Add(items);



                #endregion

                #region GoodDeal1C

                // The 1C integration folder appears only when a license is loaded and the count
                // checked below is above zero. With no license, or a count of zero or less, the
                // folder is skipped, and every later folder sits one position earlier in
                // List.Folders.
                if (ClientStatic.CurrentLic != null)
                {
                    string intGD1C = "1CDE6E3FD-DF28-4FB1-808E-7D36707C0577";
                    // The fixed id string is passed as-is to GetIntegrationCountById on the
                    // current license parameters. The null check above guarantees CurrentLic
                    // exists before CurrentParams is read.
                    int cntGD1C = ClientStatic.CurrentLic.CurrentParams.GetIntegrationCountById(intGD1C);

                    if (cntGD1C > 0)
                    {
                        txt = Lang.Get(baseKey + "sysalix1c.header", @"Подключение к веб-сервису 1С");

                        folder = new SettingsFolder(txt, true, 25);
                        folder.ParentControl = List;
                        List.Folders.Add(folder);

                        items = new SettingsItem();
                        txt = Lang.Get(baseKey + "sysalix1c.uri", @"URI веб-сервиса 1С");
                        items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1);
                        folder.Items.Add(items);

                        items = new SettingsItem();
                        txt = Lang.Get(baseKey + "sysalix1c.login", @"Логин");
                        items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                        folder.Items.Add(items);

                        items = new SettingsItem();
                        txt = Lang.Get(baseKey + "sysalix1c.pass", @"Пароль");
                        items.InitTextPass(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, 200);
                        folder.Items.Add(items);
                    }
                }

                #endregion

                #region Work time

                txt = Lang.Get(baseKey + "worktime.header", @"График работы офиса");

                // The work-schedule folder contains only the weekworktimeControl field, wrapped as
                // a single row.
                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();

                items.InitArbitrary(List, weekworktimeControl);
                folder.Items.Add(items);

                #endregion

                #region Packers and Mixers

                txt = Lang.Get(baseKey + "mixer.header", @"Управление записями разговоров");

                // The recording folder starts with the PackMixer control and a separator, then two
                // retention spins, each followed by two delete checks.
                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();

                items.InitArbitrary(List, PackMixer);
                folder.Items.Add(items);

                items = new SettingsItem();
                items.InitLine(List);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "mixer.keeppbxdays", @"Хранить записи АТС, дней");
                // PBX recordings are kept 365 days within 7..2000. Call-centre recordings below
                // default to 14 within 1..2000, so the two kinds have different minimums.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 365, 7, 2000, 1, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "mixer.delpbxstat", @"Удалять статистику записей АТС");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "mixer.delpbxfiles", @"Удалять файлы записей АТС");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "mixer.keepccdays", @"Хранить записи Call-центра, дней");
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 14, 1, 2000, 1, false, false, 300, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "mixer.delccstat", @"Удалять статистику записей Call-центра");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "mixer.delccfiles", @"Удалять файлы записей Call-центра");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                #endregion

                #region Logs collector

                txt = Lang.Get(baseKey + "log.header", @"Сборка лог-журналов");

                // The log-collection folder contains only the logobtainer control.
                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();

                items.InitArbitrary(List, logobtainer);
                folder.Items.Add(items);

                #endregion


                #region Server Control

                txt = Lang.Get(baseKey + "server.header", @"Управление сервером");

                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "server.halexc_none", @"Не предпринимать действий");
                lst.Add(new CObjectString(EDeviceErrorAction.none, txt));
                txt = Lang.Get(baseKey + "server.halexc_restarthal", @"Перезагрузить модуль аппаратуры");
                lst.Add(new CObjectString(EDeviceErrorAction.restarthal, txt));
                txt = Lang.Get(baseKey + "server.halexc_restartserver", @"Перезагрузить серверное приложение");
                lst.Add(new CObjectString(EDeviceErrorAction.restartserver, txt));
                // Device-error actions are listed none, restart hardware module, restart server.
                // restartserver, the last entry at index 2, is the default.
                ind = lst.IndexOf(new CObjectString(EDeviceErrorAction.restartserver, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "server.halexc", @"Поведение сервера после ошибки оборудования");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 250, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "server.tcplistenerport", @"Порт слушателя клиентских TCP-подключений");
                // The client TCP listener port starts at 4060 within 1..65535.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 4060, 1, 65535, 1, false, false, 300, 100, true, true, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt =
                    Lang.Get(baseKey + "server.waitforcommfinish",
                        @"Ожидать момента завершения всех коммутаций и служебных сценариев перед перезапуском");
                // The wait-for-completion check is followed directly by the IVR picker used while
                // waiting for the restart.
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "server.ivrwaitforcommfinish",
                    @"Сценарий входа в АТС в ожидании перезапуска");
                items.InitScriptsCombo(List, txt, string.Empty, String.Empty, true, false, String.Empty, false, 300, -1, EScriptType.IVR, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                // srvcontrol sits between the restart picker and the separator that introduces the
                // logging rows.
                items.InitArbitrary(List, srvcontrol);
                folder.Items.Add(items);

                items = new SettingsItem();
                items.InitLine(List);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "server.serviceloglevel", @"Состав сервисного лог-журнала");
                // The service log composition is free text with an empty initial value; this
                // method checks nothing about its content.
                items.InitText(List, txt, String.Empty, String.Empty, false, false, String.Empty, false, 300, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "server.logresources_off", @"Выключено");
                // Five resource-logging modes are listed, from off to all threads.
                // ProcessWithTimeByMinutes, at index 1, is the default.
                lst.Add(new CObjectString(EResourceLogType.None, txt));
                txt = Lang.Get(baseKey + "server.logresources_procmin", @"По процессам, мин");
                lst.Add(new CObjectString(EResourceLogType.ProcessWithTimeByMinutes, txt));
                txt = Lang.Get(baseKey + "server.logresources_procsec", @"По процессам, сек");
                lst.Add(new CObjectString(EResourceLogType.Process, txt));
                txt = Lang.Get(baseKey + "server.logresources_actthrsec", @"По процессам и активным потокам, cек");
                lst.Add(new CObjectString(EResourceLogType.ProcessAndActiveThreads, txt));
                txt = Lang.Get(baseKey + "server.logresources_allthrsec", @"По процессам и всем потокам, сек");
                lst.Add(new CObjectString(EResourceLogType.ProcessAndAllThreads, txt));
                ind = lst.IndexOf(new CObjectString(EResourceLogType.ProcessWithTimeByMinutes, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "server.logresources", @"Логирование использования ресурсов");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 250, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "server.logperformance_off", @"Выключено");
                // Four performance-counter modes are listed. None, at index 0, is the default, so
                // counter logging starts switched off.
                lst.Add(new CObjectString(EPerformanceLogType.None, txt));
                txt = Lang.Get(baseKey + "server.logperformance_basic", @"Только базовые");
                lst.Add(new CObjectString(EPerformanceLogType.BaseCounters, txt));
                txt = Lang.Get(baseKey + "server.logperformance_custom", @"Только пользовательские");
                lst.Add(new CObjectString(EPerformanceLogType.CustomCounters, txt));
                txt = Lang.Get(baseKey + "server.logperformance_basicandcustom", @"Базовые и пользовательские");
                lst.Add(new CObjectString(EPerformanceLogType.BaseAndCustomCounters, txt));
                ind = lst.IndexOf(new CObjectString(EPerformanceLogType.None, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "server.logperformance", @"Логирование счетчиков производительности");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 250, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "server.logtactator_off", @"Выключено");
                // Six timer-logging modes are listed, from off to the five-second threshold.
                // Pause200ms, at index 2, is the default.
                lst.Add(new CObjectString(ETactatorLogType.None, txt));
                txt = Lang.Get(baseKey + "server.logtactator_g120", @"Задержки более 20 мс");
                lst.Add(new CObjectString(ETactatorLogType.Pause120ms, txt));
                txt = Lang.Get(baseKey + "server.logtactator_g200", @"Задержки более 100 мс");
                lst.Add(new CObjectString(ETactatorLogType.Pause200ms, txt));
                txt = Lang.Get(baseKey + "server.logtactator_g500", @"Задержки более 500 мс");
                lst.Add(new CObjectString(ETactatorLogType.Pause500ms, txt));
                txt = Lang.Get(baseKey + "server.logtactator_g1000", @"Задержки более 1 сек");
                lst.Add(new CObjectString(ETactatorLogType.Pause1s, txt));
                txt = Lang.Get(baseKey + "server.logtactator_g5000", @"Задержки более 5 сек");
                lst.Add(new CObjectString(ETactatorLogType.Pause5s, txt));
                ind = lst.IndexOf(new CObjectString(ETactatorLogType.Pause200ms, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "server.logtactator", @"Логирование сбоев тактирования таймера");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 300, 250, lst, false);
                folder.Items.Add(items);

                #endregion

                #region Database Managerment

                txt = Lang.Get(baseKey + "db.header", @"Управление базами данных");

                // The database-management folder takes its own rows and, because no later folder
                // is created before the next region, the database-server rows too.
                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                txt =
                    Lang.Get(baseKey + "db.usedbthreadlimitor",
                        @"Задействовать ограничение количества одновременных потоков пакетной обработки БД");
                // The thread limiter starts at 5 within 1..100. It passes -1 where the other spins
                // pass 34 or 300.
                items.InitSpin(List, txt, String.Empty, String.Empty, true, false, 5, 1, 100, 1, false, true, -1, 100, true, true, true);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.backupscriptxml",
                    @"Ограничить резервное копирование сценариев сохранением только xml файлов");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();

                items.InitArbitrary(List, dbmanagementcontrol);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.autooptimizedb", @"Производить ежедневную автоматическую оптимизацию БД");
                // Both array elements are separate DateTime.Now readings taken during the build,
                // so they may differ by a tick. The view type is ECalendarViewType.TimeOnly. The
                // 408 and 96 arguments match the database spin and combo below.
                items.InitDateTime(List, txt, String.Empty, String.Empty, true, false, new DateTime[2] { DateTime.Now, DateTime.Now }, false, 408, 96, ECalendarViewType.TimeOnly);
                folder.Items.Add(items);

                #endregion

                #region Database Many Servers

                // This region opens no folder. Its separator, label and rows are appended to the
                // database-management folder above, after the daily optimisation row.
                items = new SettingsItem();
                items.InitLine(List);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dboptimize", @"Оптимизационные настройки. Блокировка отдельных режимов работы с БД");
                // InitLabel adds a caption-only row, with -1 in both size arguments, that heads
                // the optimisation rows after it.
                items.InitLabel(List, txt, -1, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt =
                    Lang.Get(baseKey + "db.dbenablecubeoperators",
                        @"Активировать расчет пространственной таблицы состояний операторов");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbtimer",
                    @"Период таймера обработки БД сall-центра, мин");
                // The call-centre database timer starts at 1 minute within 1..1440, so the upper
                // bound is one day in minutes.
                items.InitSpin(List, txt, String.Empty, String.Empty, false, false, 1, 1, 1440, 1, false, false, 408, 96, true, true, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbenablecubequeue",
                    @"Активировать расчет пространственной таблицы состояний очереди");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                lst = new ArrayList();
                txt = Lang.Get(baseKey + "db.cubequeue_async", @"В асинхронном режиме");
                lst.Add(new CObjectString(ECubeQueueUsage.Async, txt));
                txt = Lang.Get(baseKey + "db.cubequeue_sync", @"В синхронном режиме");
                lst.Add(new CObjectString(ECubeQueueUsage.Direct, txt));
                // Cube-queue modes are Async then Direct. Direct, at index 1, is the default, so
                // the second label is preselected.
                ind = lst.IndexOf(new CObjectString(ECubeQueueUsage.Direct, String.Empty));
                ob = lst[ind] as CObjectString;
                txt = Lang.Get(baseKey + "db.cubequeue", @"Способ внесения данных о состоянии очереди в БД");
                items.InitCombo(List, txt, String.Empty, String.Empty, false, false, ob, false, 408, 200, lst, false);
                folder.Items.Add(items);

                items = new SettingsItem();
                // From here to the end of the region, every row is a plain check row, each
                // toggling one kind of database write or calculation.
                txt = Lang.Get(baseKey + "db.dbenabletalk",
                    @"Сохранять в БД статистику сценариев диалога");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbenablenotifies",
                    @"Производить сохранение уведомлений");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbenablecontrolevents",
                    @"Производить сохранение статистики контрольных событий");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbenabletaskstaterefresh",
                    @"Обновлять состояния задач при сохранении результатов каждой попытки");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbenableabonentstatedbcache",
                    @"Обновлять состояния абонентов задачи при каждом запросе к кэшу в БД");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbsavemissedcalls",
                    @"Cохранять информацию о пропущенных звонках");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbsavefailedcalls",
                    @"Cохранять информацию о неудачных исходящих звонках");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbsaveringtime",
                    @"Cохранять RingTime (времени вызова пользователей и операторов)");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);
                
                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbsavealldtmfext",
                    @"Сохранять в БД все получаемые по внешним линиям DTMF символы");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbsavealldtmfint",
                    @"Сохранять в БД все получаемые по внутренним линиям DTMF символы");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbsavechangeshistory",
                    @"Сохранять в БД историю изменений настроек системы");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbcomputevoices",
                    @"Рассчитывать время владения разговором участниками");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);
                // The voice-map row directly follows the voice-time row with no blank line
                // between; these two checks are the last rows of the database folder.
                items = new SettingsItem();
                txt = Lang.Get(baseKey + "db.dbcreatevoicemap",
                    @"Рассчитывать детальную карту владения разговором участниками");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                #endregion

                #region License

                txt = Lang.Get(baseKey + "key.header", @"Информация о лицензии");

                // The license folder is created unconditionally. Only its auto-confirm row depends
                // on license state.
                folder = new SettingsFolder(txt, true, 25);
                folder.ParentControl = List;
                List.Folders.Add(folder);

                items = new SettingsItem();
                // keycontrol is the first row, ahead of the notification check.
                items.InitArbitrary(List, keycontrol);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "key.notifylicperiodicalending",
                    @"Уведомлять заблаговременно о подходе к концу периода временных лицензий");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                // The auto-confirm checkbox is added when there is no current license. With a
                // license, it is added only when ProductUtil.IsIxtanix is false for the registered
                // product code. Its presence shifts the positions of the items after it.
                bool enableToShowLicenseUpdateCheckbox = false;

                if (ClientStatic.CurrentLic == null)
                {
                    enableToShowLicenseUpdateCheckbox = true;
                }
                else if (!ProductUtil.IsIxtanix(ClientStatic.CurrentLic.Registration.GeneralProductCode))
                {
                    enableToShowLicenseUpdateCheckbox = true;
                }

                if (enableToShowLicenseUpdateCheckbox)
                {
                    items = new SettingsItem();
                    txt = Lang.Get(baseKey + "key.allowlicenseautoconfirm",
                        @"Разрешить системе автоматически соединяться с сервером активаций для обновления лицензии");
                    items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                    folder.Items.Add(items);
                }

                // The statistics-sending row is always added. Its position in the folder is one
                // higher when the auto-confirm row above was added.
                items = new SettingsItem();
                txt = Lang.Get(baseKey + "key.allowautosendstat",
                    @"Разрешить системе автоматически отправлять на анализ статистические сведения о нагрузке и стабильности работы");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                txt = Lang.Get(baseKey + "key.shownews", @"Отображать уведомления о свежих новостях Lanvaria");
                items.InitCheck(List, String.Empty, txt, String.Empty, true, false, -1);
                folder.Items.Add(items);

                items = new SettingsItem();
                items.InitLine(List);
                folder.Items.Add(items);

                items = new SettingsItem();
                // extlicensing, after a separator, is the last row of the last folder built.
                items.InitArbitrary(List, extlicensing);
                folder.Items.Add(items);

                #endregion

                // Called only after every folder and row exists, so it runs against the complete
                // tree. It is skipped entirely if any earlier step threw.
                ReloadFromServer();
            }
            catch (Exception acc3)
            {
                // The exception is logged and swallowed. The caller is not told that the build
                // stopped, and List keeps whatever was added before the failure.
                ClientStatic.Log(acc3);
            }
        }
    }
}

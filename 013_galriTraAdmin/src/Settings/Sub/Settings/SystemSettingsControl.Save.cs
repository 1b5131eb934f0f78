/*
 * Reads the system settings editor's folders in a fixed order and turns each item's checkbox and
 * value into an entry of one Hashtable. It then sends that table to the server and merges the
 * result into the client's settings. The walk is positional: a folder index and an item index move
 * in step with the layout of List.Folders. Adding, removing or reordering a row in the editor
 * therefore needs the matching change here, or every later key reads the wrong control. Some child
 * editors are saved or queried during the walk, before the table itself is sent. Any exception
 * ends the walk, is logged and returns false, and the finally block clears the wait cursor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using lanvaria;
using lanvaria.Objects;

namespace galriTra.Admin.Settings.Sub.Settings
{
    public partial class SystemSettingsControl : UserControl, IClientControl
    {
        /// <summary>
        /// Returns true only when every read, the server call and the merge finish without
        /// throwing; any failure along the way returns false instead of propagating. Work already
        /// done by child editors earlier in the walk is not undone on failure.
        /// </summary>
        public bool SaveToServer()
        {
            // The token returned by CursorSet is kept so that the finally block can clear exactly
            // this wait cursor.
            Guid g = ClientStatic.CursorSet(Cursors.WaitCursor);
            try
            {
                // The server call takes a list, so the single settings table is wrapped in this
                // ArrayList just before sending.
                ArrayList object_array = new ArrayList();
                Hashtable ht = new Hashtable();

                // folder and item_index form the read cursor: each region loads
                // List.Folders[folder_index] and reads its items from item_index 0 upward,
                // advancing once per row.
                galriTra.Controls.SettingsFolder folder;
                int folder_index = 0;
                int item_index = 0;

                #region System

                // The System folder is the first one, at folder_index 0.
                folder = List.Folders[folder_index];
                // Boolean options travel as integers, with a ticked item stored as 1 and an
                // unticked one as 0. The index advances right after each read, so these lines must
                // follow the row order of the folder.
                ht["b_SetUserOffIfNotRespond"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_SetLineOffIfNotRespond"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_AnalogBlockWOUser"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_ToCityReserve"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_FlashModeBack"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_WaitDialtone"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_FlashDialtone"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_FilterABCDdtmf"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_EnableBLF"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_UseSipTranslit"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_AutoRedirect3xx"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_UseStrongPasswords"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                // Drop-down selections hold a CObjectString whose ObjIndex is unboxed to int. If
                // the control holds any other type, the cast throws and the whole save returns
                // false.
                ht["e_BlockPaidCalls"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;
                // The finish sequence is kept only while its row is ticked; an unticked row stores
                // an empty string even if text was entered.
                ht["s_E1FinishSequence"] = (folder.Items[item_index].Ctrl.Checked ? (string)folder.Items[item_index].Ctrl.Value : ""); item_index++;
                // This row carries both a tick and a number, so the index is not advanced here and
                // the next line reads the same item.
                ht["b_E1DialPause"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                // Convert.ToInt32 accepts boxed numbers and numeric strings, and a null value
                // gives 0. Text that is not a number throws FormatException and fails the save.
                ht["i_E1DialPauseSec"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value); item_index++;
                ht["i_IncomingCallEventCountBeforeIVR_Analog"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value); item_index++;
                // Flag and minute count share one row, read before a single advance.
                ht["b_DisconnectSipNoVoice"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["i_DisconnectSipNoVoiceMin"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value); item_index++;
                ht["e_SipCallerIdFormat"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;
                ht["e_SipTransferFormat"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;
                ht["e_InterceptionType"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;

                // The three connection-type selectors are consecutive rows, one each for analog,
                // E1 and SIP, read the same way as the other selectors.
                ht["e_ConnectTypeAnalog"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;
                ht["e_ConnectTypeE1"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;
                ht["e_ConnectTypeSIP"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;

                // A trailing backslash is appended when missing, so "D:\Rec" is stored as
                // "D:\Rec\" and "D:\Rec\" is left as it is. A null value makes EndsWith throw,
                // which ends in a false return.
                string s = (string)folder.Items[item_index].Ctrl.Value;
                if (!s.EndsWith("\\"))
                    s += "\\";
                ht["s_RecordedPath"] = s;
                item_index++;

                // Every region ends by moving to the next folder and resetting item_index, so each
                // folder's rows are counted from zero.
                folder_index++;

                item_index = 0;

                #endregion

                #region Services

                // In the Services folder most rows pair a "use" tick with a service or script name
                // taken from the same item's value.
                folder = List.Folders[folder_index];

                ht["s_IvrMainScript"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                ht["b_UseIvr_PBX"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_IvrServiceName_PBX"] = (string)folder.Items[item_index].Ctrl.Value;  item_index++;

                ht["b_UseIvr_Flash"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_IvrServiceName_Flash"] = (string)folder.Items[item_index].Ctrl.Value;  item_index++;

                ht["b_UseIvr_Exchange"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_IvrServiceName_Exchange"] = (string)folder.Items[item_index].Ctrl.Value;  item_index++;

                ht["b_UseIvr_Transfer"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_IvrServiceName_Transfer"] = (string)folder.Items[item_index].Ctrl.Value;  item_index++;

                ht["b_UseIvr_InsteadDisconnectExt"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_IvrServiceName_InsteadDisconnectExt"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;


                // The password service row has no tick; only its name is stored.
                ht["s_IvrServiceName_Password"] = (string)folder.Items[item_index].Ctrl.Value;  item_index++;

                // This row is passed over without producing a key, but it still counts toward the
                // positions of the rows after it.
                item_index++;

                ht["b_UseSvc_ModifyCallerId"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_SvcServiceName_ModifyCallerId"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                // The RosFirm row is read only when m_enabledRosFirm is set. Otherwise both keys
                // are absent from the table and item_index stays put, so the next read takes the
                // row at the current position.
                if (m_enabledRosFirm)
                {
                    ht["b_UseSvc_RosFirm"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                    ht["s_SvcServiceName_RosFirm"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                }

                ht["b_UseScriptDialFastExt"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_ScriptDialFastExt"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                ht["b_FinishSVC"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_FinishSVCName"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                ht["b_UseSvc_SendEmail"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_SvcServiceName_SendEmail"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                ht["b_UseSvc_SendSms"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_SvcServiceName_SendSms"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                ht["b_UseScriptDialConfInt"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_ScriptDialConfInt"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                ht["b_UseScriptStopDialConfInt"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_ScriptStopDialConfInt"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                ht["b_UseScriptStopConf"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_ScriptStopConf"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                ht["b_UseSvc_SipTextMessage"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_Svc_SipTextMessage"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                ht["b_UseScriptUserState"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_ScriptUserState"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                ht["b_UseScriptUserChanged"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_ScriptUserChanged"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                ht["b_UseScriptUserLogin"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_ScriptUserLogin"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                ht["b_UseScriptAuthError"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_ScriptAuthError"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                ht["b_UseScriptGetRecord"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_ScriptGetRecord"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                folder_index++;

                item_index = 0;

                #endregion

                #region System timers

                folder = List.Folders[folder_index];
                // The postfix increment inside the index reads the row and then advances. The
                // entered number is multiplied by 1000, so 30 is stored as 30000.
                ht["i_TimeHookUp"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value) * 1000;
                // The flash hook-up row holds both the enable tick and its time, and its time is
                // scaled by 1000 like the plain timers.
                ht["b_UseFlashHookupTimer"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["i_TimeFlashHookup"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value) * 1000; item_index++;

                ht["i_TimeBusy"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value) * 1000;
                // Unlike its neighbours, the flash time is stored as entered, without the factor
                // of 1000.
                ht["i_TimeFlash"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value);
                ht["i_TaskHuntBackRingDuration"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value) * 1000;
                ht["i_TimeDTMFactual"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value) * 1000;
                ht["i_TimeLostUser"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value) * 1000;

                // The commutation limit tick and its minute count share one row, and the minutes
                // are stored unscaled.
                ht["b_LimitCommutationTime"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["i_LimitCommutationLengthMin"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value);
                item_index++;

                folder_index++;

                item_index = 0;

                #endregion

                #region Music

                // The Music folder stores sound names as plain strings, one row per key, read in
                // row order.
                folder = List.Folders[folder_index];

                ht["s_MusicWaitQueueRule"] = (string)folder.Items[item_index].Ctrl.Value; ; item_index++;
                ht["s_MusicWaitFlash"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                ht["s_MusicWaitIVRCity"] = (string)folder.Items[item_index].Ctrl.Value; ; item_index++;
                ht["s_MusicWaitForOperator"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                ht["s_MusicOperatorInTask"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                ht["s_MusicWaitFax"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                // This conference row pairs an enable tick with the sound name in the same item.
                ht["b_UseMusicConferenceFor1"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_MusicConferenceFor1"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                ht["s_MusicOther"] = (string)folder.Items[item_index].Ctrl.Value; ; item_index++;
                ht["s_MusicAlternative"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                folder_index++;

                item_index = 0;

                #endregion

                #region Ext lines

                folder = List.Folders[folder_index];
                // Ext lines reads rows by literal position 0 to 6 instead of item_index. Inserting
                // a row here means renumbering every later literal.
                ht["i_AutoRingExtEffortCount"] = Convert.ToInt32(folder.Items[0].Ctrl.Value);
                ht["i_ACMTimeoutExtNotFound"] = Convert.ToInt32(folder.Items[1].Ctrl.Value) * 1000;
                ht["i_ACMTimeoutExtBusy"] = Convert.ToInt32(folder.Items[2].Ctrl.Value) * 1000;
                ht["i_ACMTimeoutExtNotRespond"] = Convert.ToInt32(folder.Items[3].Ctrl.Value) * 1000;
                ht["i_ACMTimeoutExtSelfHangOff"] = Convert.ToInt32(folder.Items[4].Ctrl.Value) * 1000;
                // Rows 5 and 6 each supply an enable tick and a script name.
                ht["b_UseScriptDialACM"] = (folder.Items[5].Ctrl.Checked ? 1 : 0);
                ht["s_ScriptDialACM"] = (string)folder.Items[5].Ctrl.Value;
                ht["b_UseScriptDialACMInt"] = (folder.Items[6].Ctrl.Checked ? 1 : 0);
                ht["s_ScriptDialACMInt"] = (string)folder.Items[6].Ctrl.Value;
                folder_index++;

                item_index = 0;

                #endregion

                #region Queue Waiting

                folder = List.Folders[folder_index];

                ht["b_RetryQueueAfter1loop"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);
                // The tick and the value come from one row: the tick is read without advancing,
                // then the postfix on the value read moves on. The value is scaled from minutes by
                // 60 and 1000, so 3 becomes 180000.
                ht["b_TimedQueue"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["i_TimeQueue"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value) * 60 * 1000;
                ht["i_DefaultQueuePriorityExt"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value);
                ht["i_DefaultQueuePriorityInt"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value);
                // The timer mode selector is read the same way as the other CObjectString
                // drop-downs and advanced afterwards.
                ht["e_QueueWaitTimerMode"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;
                ht["b_QueueMissedCallOtherAnswered"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);
                ht["b_QueueMissedCallWORing"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);
                ht["b_QueueMissedCallNotPerformed"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);
                ht["b_QueueMissedCallHunt"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);
                // One row after the missed-call flags is passed over without a key.
                item_index++;


                // The interval is read from the same row as the enable tick on the next line; only
                // the tick read advances the index.
                ht["i_QueueSayPos_Interval"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value);
                ht["b_QueueSayPos_Enabled"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);
                ht["b_QueueSayPos_SayOnEnter"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);
                ht["s_QueueSayPos_Voice"] = (string)folder.Items[item_index++].Ctrl.Value;

                // Each announcement text is read before its tick from the same row, and the
                // postfix on the tick read advances to the next pair.
                ht["s_QueueSayPos_PositionStr"] = (string)folder.Items[item_index].Ctrl.Value;
                ht["b_QueueSayPos_Position"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);

                ht["s_QueueSayPos_TimeStr"] = (string)folder.Items[item_index].Ctrl.Value;
                ht["b_QueueSayPos_Time"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);

                ht["s_QueueSayPos1_PositionStr"] = (string)folder.Items[item_index].Ctrl.Value;
                ht["b_QueueSayPos1_Position"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);

                ht["s_QueueSayPos1_TimeStr"] = (string)folder.Items[item_index].Ctrl.Value;
                ht["b_QueueSayPos1_Time"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);

                folder_index++;

                item_index = 0;

                #endregion

                #region Talk Logic

                folder = List.Folders[folder_index];

                // The Talk Logic folder mixes selectors, ticks and plain numbers, with most reads
                // advancing through a postfix increment inside the index.
                ht["e_TalkLogicPerformanceType"] = ((int)((CObjectString)folder.Items[item_index++].Ctrl.Value).ObjIndex);

                ht["b_TaskDisconnectAfterStopClicked"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);

                ht["b_ClientTopMostInfoCard"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);
                ht["b_ClientTopMostStopCard"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);

                // These counts and pauses are stored exactly as entered, with no scaling.
                ht["i_TaskOperatorBackRingDuration"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value);
                ht["i_TaskOperatorPause"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value);
                ht["i_TaskExtPauseBeforeHookUpSec"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value);

                ht["b_ShowTaskNotifyCall"] = folder.Items[item_index++].Ctrl.Checked ? 1 : 0;
                ht["b_ShowTalkWhenRingStart"] = folder.Items[item_index++].Ctrl.Checked ? 1 : 0;

                // The finish card tick and its text come from one row, advanced once afterwards.
                ht["b_TalkShowFinishSuccessCard"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_TalkFinishSuccessCardText"] = (string)folder.Items[item_index].Ctrl.Value;
                item_index++;

                // This selector holds a CIntString, and its Id is stored. Any other type gives
                // null from "as", and reading Id on null throws and fails the save.
                ht["e_OutTaskPriority"] = ((folder.Items[item_index++].Ctrl.Value as CIntString).Id);
                ht["b_ReserveExtLineBeforeQuestionPoolSimple"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);
                ht["b_SkipTaskWhenPBXLine"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);
                ht["b_UseDividerSpaceInNumbers"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);
                // The clear-subtasks tick and its minimum count share a row.
                ht["b_ClearSubtasksOnDeactivate"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["i_MinSubtaskCountToClearOnDeactivate"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value);
                item_index++;
                // The script row pairs an enable tick with a script name, advanced once.
                ht["b_UseScriptDialTM"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_ScriptDialTM"] = (string)folder.Items[item_index].Ctrl.Value;
                item_index++;

                folder_index++;
                item_index = 0;

                #endregion Talk Logic

                #region Call Center

                folder = List.Folders[folder_index];

                // The Call Center rows follow the same pattern: standalone ticks first, then rows
                // that carry a tick together with a number or a script name.
                ht["b_HideNumberToOperator"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_CCAutoExitOnDisconnect"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["i_ControlEventTimerIntervalSec"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value); item_index++;

                ht["b_UseScriptSupervisorHelp"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_ScriptSupervisorHelp"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                // Each notification row pairs a tick with a count read from its value, and the row
                // is advanced once for both keys.
                ht["b_UseNotifyOperatorStartWorkTimeTable"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["i_BeforeNotifyStartWorkTimeTable"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value); item_index++;
                ht["b_UseNotifyOperatorFinishWorkTimeTable"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["i_BeforeNotifyFinishWorkTimeTable"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value); item_index++;

                ht["b_UseNotifyOperatorStartLunchTimeTable"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["i_BeforeNotifyStartLunchTimeTable"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value); item_index++;
                ht["b_UseNotifyOperatorFinishLunchTimeTable"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["i_BeforeNotifyFinishLunchTimeTable"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value); item_index++;

                // The forced lunch-state row follows the same tick-plus-count pairing.
                ht["b_UseForceSetLunchState"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["i_BeforeForceSetLunchState"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value); item_index++;



                // Both table editors write their own data here, before the settings table is sent.
                // If a later read throws, these saves have already happened while the table is
                // never sent.
                this.dbtcontrol_lc.SaveToDB();
                this.dbtcontrol_ur.SaveToDB();


                folder_index++;

                item_index = 0;

                // This folder starts with the emergency script row, which pairs a tick with a
                // script name.
                folder = List.Folders[folder_index];
                ht["b_UseScriptDialEmergency"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); ;
                ht["s_ScriptDialEmergency"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                // Emergency lines go through their own server call, and only when edited. The
                // use-all key is added only in that case, and Modified is cleared so an unchanged
                // list is not sent again on the next save.
                if (emergencyLines.Modified)
                {
                    ht["b_UseAllLinesForEmergency"] = (emergencyLines.UseAllChecked ? 1 : 0);
                    ClientStatic.CP.Admin_Settings_SetEmergencyLines((ArrayList)emergencyLines.Value);
                    emergencyLines.Modified = false;
                }

                folder_index++;

                item_index = 0;
                #endregion

                #region Internet

                folder = List.Folders[folder_index];

                // Here ObjIndex is unboxed as a bool rather than an int, so this selector's
                // entries must carry boolean indices.
                ht["b_UseProxy"] = ((bool)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex ? 1 : 0); item_index++;
                ht["e_ProxyProtocol"] = (int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex; item_index++;
                ht["s_ProxyServerAddress"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                ht["i_ProxyServerPort"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value); item_index++;
                // The authorization option is read from Value as a bool, not from Checked.
                ht["b_ProxyAuth"] = (bool)folder.Items[item_index].Ctrl.Value ? 1 : 0; item_index++;
                ht["s_ProxyLogin"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                ht["s_ProxyPassword"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                folder_index++;
                item_index = 0;

                #endregion

                #region webServer

                // The web server folder stores its mode selector first, then ports, domain and
                // storage path as plain strings.
                folder = List.Folders[folder_index];

                ht["e_LocalWebServerMode"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;

                ht["s_LocalWebServerPorts"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                ht["s_LocalWebServerTlsPorts"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                ht["s_LocalWebServerDomain"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                ht["s_StoragePath"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                // The 404 service row pairs a tick with a service name; the row after it is passed
                // over.
                ht["b_UseSvc_Web404"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_Svc_Web404"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                item_index++;

                // folder_index has not changed, so this reloads the same web server folder.
                folder = List.Folders[folder_index];
                // The web client address and IP list are added only when webclient.SaveData
                // returns true; otherwise both keys are absent. The row index advances in either
                // case.
                if (webclient.SaveData())
                {
                    ht["s_WebClientAddress"] = (string)folder.Items[item_index].Ctrl.Value;
                    ht["al_string_WebClientIps"] = webclient.Ips;
                }
                item_index++;

                folder_index++;
                item_index = 0;

                // The CRM folder is loaded, but its values come from the webcrmsettings editor.
                // RefreshFields runs first, and its enum properties are stored as integers.
                folder = List.Folders[folder_index];
                webcrmsettings.RefreshFields();
                ht["e_CRM_ConnectionMode"] = Convert.ToInt32(webcrmsettings.ConnectionMode);
                ht["e_CRM_WebSocketProto"] = Convert.ToInt32(webcrmsettings.ProtoVersion);
                ht["s_CRM_AddressPort"] = webcrmsettings.CrmAddressPort;
                ht["s_CRM_Url"] = webcrmsettings.CrmUrl;
                ht["i_CRM_LocalPort"] = webcrmsettings.LocalPort;
                ht["e_CRM_AuthMode"] = Convert.ToInt32(webcrmsettings.AuthMode);
                ht["s_CRM_DigestUsername"] = webcrmsettings.AuthUsername;
                ht["s_CRM_DigestPassword"] = webcrmsettings.AuthPassword;
                ht["e_CRM_WebSockFormat"] = (int)(webcrmsettings.DataFormat);
                // This advance has no effect because item_index is reset two lines later.
                item_index++;

                folder_index++;
                item_index = 0;

                folder = List.Folders[folder_index];

                // The storage choice is a boolean ObjIndex stored as 1 or 0, even though its key
                // has the s_ prefix.
                ht["s_CertificateX509UseFromStorage"] = ((bool)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex ? 1 : 0); item_index++;
                ht["s_CertificateX509StorageCN"] = ((string)folder.Items[item_index].Ctrl.Value); item_index++;
                // The certificate file and password come from certx509 after RefreshFields, not
                // from folder rows.
                certx509.RefreshFields();
                ht["s_CertificateX509FileName"] = certx509.CertFile;
                ht["s_CertificateX509Pass"] = certx509.CertPass;
                item_index++;

                folder_index++;
                item_index = 0;
                #endregion

                #region Mail

                folder = List.Folders[folder_index];

                // The server type value is unboxed directly as EIncomingMailServerType and then
                // stored as its integer.
                ht["e_IncomingMailServerType"] = (int)(EIncomingMailServerType)folder.Items[item_index++].Ctrl.Value;

                ht["s_IncomingMailAddress"] = (string)folder.Items[item_index++].Ctrl.Value;
                ht["i_IncomingMailPort"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value);
                ht["b_IncomingMailUseSSLAuthorization"] = ((bool)folder.Items[item_index++].Ctrl.Value ? 1 : 0);
                ht["s_IncomingMailLogin"] = (string)folder.Items[item_index++].Ctrl.Value;
                ht["s_IncomingMailPassword"] = (string)folder.Items[item_index++].Ctrl.Value;
                // A row between the incoming mail block and the SMTP block is passed over.
                item_index++;

                ht["s_SMTPAddress"] = (string)folder.Items[item_index++].Ctrl.Value;
                ht["i_SMTPPort"] = Convert.ToInt32(folder.Items[item_index++].Ctrl.Value);
                ht["s_SMTPFrom"] = (string)folder.Items[item_index++].Ctrl.Value;
                ht["b_SMTPUseAuthorization"] = ((bool)folder.Items[item_index++].Ctrl.Value ? 1 : 0);
                ht["b_SMTPUseSSLAuthorization"] = ((bool)folder.Items[item_index++].Ctrl.Value ? 1 : 0);
                ht["s_SMTPLogin"] = (string)folder.Items[item_index++].Ctrl.Value;
                ht["s_SMTPPassword"] = (string)folder.Items[item_index++].Ctrl.Value;
                // A row between the SMTP block and the attachment directory is passed over.
                item_index++;

                ht["s_EmailAttachDir"] = (string)folder.Items[item_index++].Ctrl.Value;

                folder_index++;
                item_index = 0;

                #endregion

                #region SMS

                folder = List.Folders[folder_index];

                // The SMS provider selector stores its ObjIndex as an integer even though the key
                // uses the i_ prefix.
                ht["i_SMSProvider"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;
                ht["s_SMSLogin"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                ht["s_SMSPassword"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                ht["s_SMSIncomingNumber"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                ht["s_SMSDefaultOutNumber"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                // The row after the default outgoing number is passed over.
                item_index++;

                folder_index++;
                item_index = 0;

                #endregion

                #region ICQ

                folder = List.Folders[folder_index];

                // ICQ reads fixed positions 0 to 12 and never reads position 5. Jabber below uses
                // the same layout, so a row change must be mirrored in both.
                ht["s_ICQServerAddress"] = (string)folder.Items[0].Ctrl.Value;
                ht["i_ICQServerPort"] = Convert.ToInt32(folder.Items[1].Ctrl.Value);
                ht["i_ICQPoolTimeSec"] = Convert.ToInt32(folder.Items[2].Ctrl.Value);
                ht["s_UIN"] = (string)folder.Items[3].Ctrl.Value;
                ht["s_UINPassword"] = (string)folder.Items[4].Ctrl.Value;
                ht["b_ICQUseProxy"] = (bool)folder.Items[6].Ctrl.Value ? 1 : 0;
                // The protocol value is unboxed as EIMProxyProtocol and stored as its integer.
                ht["e_ICQServerProtocol"] = (int)(EIMProxyProtocol)folder.Items[7].Ctrl.Value;
                ht["s_ICQProxyAddress"] = (string)folder.Items[8].Ctrl.Value;
                ht["i_ICQProxyPort"] = Convert.ToInt32(folder.Items[9].Ctrl.Value);
                ht["b_ICQProxyUseAuthorization"] = (bool)folder.Items[10].Ctrl.Value ? 1 : 0;
                ht["s_ICQProxyLogin"] = (string)folder.Items[11].Ctrl.Value;
                ht["s_ICQProxyPassword"] = (string)folder.Items[12].Ctrl.Value;

                folder_index++;
                item_index = 0;

                #endregion

                #region Jabber

                folder = List.Folders[folder_index];

                // Same positional layout as ICQ, with position 5 again unread.
                ht["s_JbServerAddress"] = (string)folder.Items[0].Ctrl.Value;
                ht["i_JbServerPort"] = Convert.ToInt32(folder.Items[1].Ctrl.Value);
                ht["i_JbPoolTimeSec"] = Convert.ToInt32(folder.Items[2].Ctrl.Value);
                ht["s_JID"] = (string)folder.Items[3].Ctrl.Value;
                ht["s_JIDPassword"] = (string)folder.Items[4].Ctrl.Value;
                ht["b_JbUseProxy"] = (bool)folder.Items[6].Ctrl.Value ? 1 : 0;
                ht["e_JbServerProtocol"] = (int)(EIMProxyProtocol)folder.Items[7].Ctrl.Value;
                ht["s_JbProxyAddress"] = (string)folder.Items[8].Ctrl.Value;
                ht["i_JbProxyPort"] = Convert.ToInt32(folder.Items[9].Ctrl.Value);
                ht["b_JbProxyUseAuthorization"] = (bool)folder.Items[10].Ctrl.Value ? 1 : 0;
                ht["s_JbProxyLogin"] = (string)folder.Items[11].Ctrl.Value;
                ht["s_JbProxyPassword"] = (string)folder.Items[12].Ctrl.Value;

                folder_index++;
                item_index = 0;
                #endregion

                #region Yandex speech kit
                folder = List.Folders[folder_index];

                // Two text rows are stored, and the third row is passed over.
                ht["s_YandexSpeechKitOAuth"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                ht["s_YandexSpeechKitFolderId"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;
                item_index++;

                folder_index++;
                item_index = 0;
                #endregion

                #region Bpium
                {
                    // The Bpium rows are read in order with postfix increments, and the recache
                    // option comes from Value as a bool.
                    folder = List.Folders[folder_index];

                    ht["s_BpiumURL"] = (string)folder.Items[item_index++].Ctrl.Value;
                    ht["s_BpiumLogin"] = (string)folder.Items[item_index++].Ctrl.Value;
                    ht["s_BpiumPassword"] = (string)folder.Items[item_index++].Ctrl.Value;
                    ht["b_BpiumRecache"] = (bool)folder.Items[item_index++].Ctrl.Value ? 1 : 0;

                    folder_index++;
                    item_index = 0;
                }

                #endregion Bpium

                // Прочее
                {
                    folder = List.Folders[folder_index];

                    // In this folder booleans come from Value rather than Checked.
                    ht["b_AskSavePropsWhenTabChange"] = (bool)folder.Items[item_index++].Ctrl.Value ? 1 : 0;
                    ht["b_TryPingInMap"] = (bool)folder.Items[item_index++].Ctrl.Value ? 1 : 0;
                    // This option is stored inverted: a true value gives 0 and false gives 1. The
                    // same holds for the virtual-line dragging and empty lunch reason keys below.
                    ht["b_ResourceModuleShowStat"] = (bool)folder.Items[item_index++].Ctrl.Value ? 0 : 1;
                    ht["b_ResourceModuleShowLines"] = (bool)folder.Items[item_index++].Ctrl.Value ? 1 : 0;
                    ht["b_ClientResourcesCanDragVirtualLines"] = (bool)folder.Items[item_index++].Ctrl.Value ? 0 : 1;
                    ht["b_AllowEmptyLunchReason"] = (bool)folder.Items[item_index++].Ctrl.Value ? 0 : 1;
                    // The index advances twice here, once inside the read and once after it, so
                    // the row following the ring notify selector is passed over.
                    ht["e_RingNotify"] = (int)(lanvaria.Service.ERingNotifyMode)((CObjectString)folder.Items[item_index++].Ctrl.Value).ObjIndex; item_index++;
                    ht["b_ShowMobileStatModules"] = (bool)folder.Items[item_index++].Ctrl.Value ? 1 : 0;

                    // The additional menu row holds a three-element object array: enable flag,
                    // item name and web address. Convert.ToString turns null entries into empty
                    // strings, but a non-array value makes the indexing throw.
                    object[] item_AdditionalMenuArr = folder.Items[item_index++].Ctrl.Value as object[];
                    ht["b_ShowAdditionalMenu"] = Convert.ToBoolean(item_AdditionalMenuArr[0]) ? 1 : 0;
                    ht["s_MenuItemName"] = Convert.ToString(item_AdditionalMenuArr[1]);
                    ht["s_MenuItemWebAddress"] = Convert.ToString(item_AdditionalMenuArr[2]);

                    ht["s_ExtModulesName"] = (string)folder.Items[item_index++].Ctrl.Value;

                    // The block-admin password and tick come from one row, and b_BlockAdmin is
                    // stored as a bool rather than 1 or 0.
                    string sBlockAdmPass = (string)folder.Items[item_index].Ctrl.Value;
                    bool bBlockAdm = folder.Items[item_index].Ctrl.Checked;
                    if (bBlockAdm)
                    {
                        ht["b_BlockAdmin"] = true;
                        ht["s_BlockAdminPass"] = sBlockAdmPass;
                    }
                    else
                    {
                        // When blocking is off, the password is stored as an empty string,
                        // whatever text the row holds.
                        ht["b_BlockAdmin"] = false;
                        ht["s_BlockAdminPass"] = "";
                    }
                    item_index++;

                    folder_index++;
                    item_index = 0;
                }

                #region 1C
                {
                    // The 1C folder is read only when a licence is loaded and it grants at least
                    // one integration for this identifier. Otherwise folder_index is not advanced,
                    // so the next folder is read from the same position.
                    if (ClientStatic.CurrentLic != null)
                    {
                        #region Check the license for the integration
                        string my_id = "1CDE6E3FD-DF28-4FB1-808E-7D36707C0577";
                        int count = ClientStatic.CurrentLic.CurrentParams.GetIntegrationCountById(my_id);
                        #endregion Check the license for the integration
                        if (count > 0) // allow
                        {
                            folder = List.Folders[folder_index];

                            ht["s_Sysalix1cServerURI"] = (string)folder.Items[item_index++].Ctrl.Value;
                            ht["s_Sysalix1cServerLogin"] = (string)folder.Items[item_index++].Ctrl.Value;
                            ht["s_Sysalix1cServerPass"] = (string)folder.Items[item_index++].Ctrl.Value;

                            folder_index++;
                            item_index = 0;
                        }

                    }
                }

                #endregion 1C

                // The work-time folder's first row holds an ArrayList: element 0 is the work-time
                // string and element 1 the holidays object.
                folder = List.Folders[folder_index];

                // set o_WorkTime and o_HolidaysSettings
                {
                    ArrayList ar = (ArrayList)folder.Items[0].Ctrl.Value;
                    ht["o_WorkTime"] = (string)ar[0];
                    ht["o_HolidaysSettings"] = (CHolidaysObject)ar[1];
                }
                folder_index++;
                folder = List.Folders[folder_index];

                // The recording row's value is an object array read by position. Entries 0 to 8
                // are booleans, 9 is the backup directory length, 10 to 23 are start and stop
                // pairs, 24 is a boolean and 25 to 27 are integers.
                object[] arr = folder.Items[0].Ctrl.Value as object[];

                ht["b_Recording_PackGsm"] = (bool)arr[0] ? 1 : 0;
                ht["b_Recording_Mix"] = (bool)arr[1] ? 1 : 0;

                // Day flags d1 to d7 take array entries 2 to 8 in order.
                ht["b_Recording_d1"] = (bool)arr[2] ? 1 : 0;
                ht["b_Recording_d2"] = (bool)arr[3] ? 1 : 0;
                ht["b_Recording_d3"] = (bool)arr[4] ? 1 : 0;
                ht["b_Recording_d4"] = (bool)arr[5] ? 1 : 0;
                ht["b_Recording_d5"] = (bool)arr[6] ? 1 : 0;
                ht["b_Recording_d6"] = (bool)arr[7] ? 1 : 0;
                ht["b_Recording_d7"] = (bool)arr[8] ? 1 : 0;

                // Entry 9 is stored as the same object, without conversion.
                ht["i_Recording_BackDirLen"] = arr[9];

                // Day n takes its start from entry 8 + 2n and its stop from entry 9 + 2n, so day 1
                // uses entries 10 and 11 and day 7 uses entries 22 and 23.
                ht["d_Recording_Start1"] = arr[10];
                ht["d_Recording_Stop1"] = arr[11];
                ht["d_Recording_Start2"] = arr[12];
                ht["d_Recording_Stop2"] = arr[13];
                ht["d_Recording_Start3"] = arr[14];
                ht["d_Recording_Stop3"] = arr[15];
                ht["d_Recording_Start4"] = arr[16];
                ht["d_Recording_Stop4"] = arr[17];
                ht["d_Recording_Start5"] = arr[18];
                ht["d_Recording_Stop5"] = arr[19];
                ht["d_Recording_Start6"] = arr[20];
                ht["d_Recording_Stop6"] = arr[21];
                ht["d_Recording_Start7"] = arr[22];
                ht["d_Recording_Stop7"] = arr[23];
                ht["b_RecordingPackAtMoment"] = (bool)arr[24] ? 1 : 0;
                // Entries 25 to 27 are unboxed as int, which throws if the editor returns another
                // numeric type.
                ht["e_Recording_Codec"] = (int)arr[25];
                ht["i_MixerMomentThreadCount"] = (int)arr[26];
                ht["e_Recording_StereoMode"] = (int)arr[27];

                // The clean-up rows are read at fixed positions 2 to 7, and row 1 is not read.
                ht["i_PBXDeleteStatRecordsDays"] = Convert.ToInt32(folder.Items[2].Ctrl.Value);
                ht["b_PBXDeleteStatRecords"] = (bool)folder.Items[3].Ctrl.Value ? 1 : 0;
                ht["b_PBXDropFiles"] = (bool)folder.Items[4].Ctrl.Value ? 1 : 0;

                ht["i_CCDeleteStatRecordsDays"] = Convert.ToInt32(folder.Items[5].Ctrl.Value);
                ht["b_CCDeleteStatRecords"] = (bool)folder.Items[6].Ctrl.Value ? 1 : 0;
                ht["b_CCDropFiles"] = (bool)folder.Items[7].Ctrl.Value ? 1 : 0;
                // folder_index is advanced twice, so the folder right after the recording folder
                // is passed over.
                folder_index++;
                item_index = 0;

                folder_index++;
                item_index = 0;

                folder = List.Folders[folder_index];

                // dailyTimes is filled from the database folder's auto-optimize row further down.
                DateTime[] dailyTimes = null;

                // This folder's rows are read in order with a trailing advance after each.
                ht["e_DeviceErrorAction"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;
                ht["i_TcpListenerPort"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value); item_index++;
                ht["b_WaitForConv0BeforeRestart"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                // The restart row pairs an enable tick with a service name.
                ht["b_UseIvr_Restart"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["s_IvrServiceName_Restart"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                // Two rows after the restart service are passed over.
                item_index++;
                item_index++;

                ht["s_ServiceDebugStr"] = (string)folder.Items[item_index].Ctrl.Value; item_index++;

                // The three logging selectors each store their ObjIndex as an integer.
                ht["e_LogResourceUsage"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;
                ht["e_LogPerformanceCounters"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;
                ht["e_LogTactatorUsage"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;

                folder_index++;
                item_index = 0;

                folder = List.Folders[folder_index];

                // The thread limit tick and its count share one row.
                ht["b_LimitDbThreads"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                ht["i_LimitDbThreads"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value); item_index++;
                // The postfix reads the backup option and advances, and the next line passes over
                // one more row.
                ht["b_BackupScriptXmlOnly"] = (folder.Items[item_index++].Ctrl.Checked ? 1 : 0);
                item_index++;

                ht["b_AutoOptimizeDb"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                // Only the first entry's hour and minute are kept, placed on the fixed date
                // 2000-01-01 with zero seconds. For example, 03:30:45 is stored as 2000-01-01
                // 03:30:00. An empty array throws and fails the save.
                dailyTimes = (DateTime[])folder.Items[item_index].Ctrl.Value;
                ht["d_AutoOptimizeDbTime"] = new DateTime(2000, 1, 1,
                    dailyTimes[0].Hour, dailyTimes[0].Minute, 0);

                item_index++;

                // Two rows are passed over before the cube options.
                item_index++;
                item_index++;

                // cube
                ht["b_EnableDBCubeOperators"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                // The entered value is multiplied by 60, so 15 is stored as 900.
                ht["i_DBCubeTimerSec"] = Convert.ToInt32(folder.Items[item_index].Ctrl.Value) * 60; item_index++;

                ht["b_EnableDBCubeQueue"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                // The cube queue selector stores its ObjIndex as an integer.
                ht["e_UseCCCubeQueue"] = ((int)((CObjectString)folder.Items[item_index].Ctrl.Value).ObjIndex); item_index++;

                // The remaining rows in this folder are single ticks, each stored as 1 or 0 and
                // advanced once.
                ht["b_EnableDBTalkAlgorythm"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_EnableDBUserNotifies"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_EnableDBControlEvents"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;

                ht["b_EnableDBUpdateTaskStateOnEveryResult"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;

                ht["b_EnableDBRefreshContactInfoInDirectDbMode"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;

                // These save and compute flags follow the same one-tick-per-row pattern.
                ht["b_SaveDBMissedCalls"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_SaveDBFailedCalls"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_SaveDBRingTime"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_SaveDBAllDTMF"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_SaveDBAllDTMFInt"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_SaveChangeHistoryLog"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;

                ht["b_ComputeVoicePercentage"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;
                ht["b_ComputeVoiceMap"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0); item_index++;

                folder_index++;
                item_index = 0;

                // license
                folder = List.Folders[folder_index];
                // The first licence row is passed over without a key.
                item_index++;

                ht["b_LicNotifyBeforePeriodStop"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                item_index++;

                // The auto-confirm item is present only when no licence is loaded or when
                // IsIxtanix returns false for the product code. In every other case 0 is forced
                // and the index does not advance, so the later reads stay aligned.
                bool allowed = false;
                if (ClientStatic.CurrentLic == null)
                {
                    allowed = true;
                }
                else if (!lanvaria.Objects.ProductUtil.IsIxtanix(ClientStatic.CurrentLic.Registration.GeneralProductCode))
                {
                    allowed = true;
                }
                if (allowed)
                {
                    ht["b_AllowLicenseAutoConfirm"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                    item_index++;
                }
                else
                {
                    ht["b_AllowLicenseAutoConfirm"] = 0;
                }

                // This read follows whichever path the auto-confirm branch took, so it lands on
                // the row after auto-confirm when that row was read.
                ht["b_AllowSendStatistics"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                item_index++;

                ht["b_ShowNews"] = (folder.Items[item_index].Ctrl.Checked ? 1 : 0);
                item_index++;

                // The row after the news option is passed over.
                item_index++;

                // The codec row holds an object array whose entry 0 is the G729 flag and entry 1
                // the H264 flag.
                object[] codecs = folder.Items[item_index].Ctrl.Value as object[];
                ht["b_UseG729"] = (bool)codecs[0] ? 1 : 0;
                ht["b_UseH264"] = (bool)codecs[1] ? 1 : 0;

                // These final advances are not used by any later read.
                folder_index++;
                item_index = 0;

                // SAVE
                object_array.Add(ht);
                // The table is sent as the only element of the list, and MergeSettings runs only
                // after the server call returns.
                ClientStatic.CP.Admin_SettingsCommonSet(object_array);
                ClientStatic.MergeSettings();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, from a bad cast, a missing row or the server call, is logged and
                // reported as false.
                ClientStatic.Log(ex);
                return false;
            }
            finally
            {
                // This runs on both success and failure, clearing the cursor set at the start with
                // its token.
                ClientStatic.CursorClear(g);
            }
        }
    }
}

/*
 * Gathers every value shown in the system settings control into one Hashtable and sends it to the
 * server in a single call. SaveToServer walks List.Folders in a fixed order, keeping a folder
 * index and an item index, and reads each item's Checked flag, its Value, or both. Key prefixes
 * show the stored form: b_ is mostly 0 or 1, i_ an integer, s_ a string, e_ an enum index, d_ a
 * time or a price. A few sub-controls save or contribute on their own along the way. Every
 * position is hard-coded, so the folders and items in List must match this sequence exactly.
 */
using System;
using System.Collections;
using lanvaria.Objects;
using System.Windows.Forms;
using galriTra.Admin;
using galriTra.Controls;
using lanvaria.Service;

namespace galriTra.Admin.Settings.Sub.Settings
{
	public partial class SystemSettingsControl : System.Windows.Forms.UserControl, IClientControl
	{
        /// <summary>
        /// Returns true only after the whole Hashtable is built and sent and settings are merged.
        /// Any exception at any step is logged and gives false. Sub-controls that already saved
        /// before the failure are not rolled back.
        /// </summary>
        public bool SaveToServer()
        {
            // CursorSet returns a Guid token for the wait cursor. The finally block hands the same
            // token to CursorClear, so the cursor is restored on success and on exception.
            System.Guid cs = ClientStatic.CursorSet(Cursors.WaitCursor);
            try
            {
                // xms is the list sent to the server, and it ends up holding only the single
                // Hashtable h. h maps setting keys to values built from the controls.
                ArrayList xms = new ArrayList();
                Hashtable h = new Hashtable();
                SettingsFolder sf;
                // folderInd picks the current folder in List.Folders. ctrlInd picks the item
                // inside it. Each block below sets sf from folderInd, reads items by advancing
                // ctrlInd, then increments folderInd and resets ctrlInd to 0.
                int folderInd = 0;  //Основные
                int ctrlInd = 0;


                sf = List.Folders[folderInd];
                // The first folder reads one item twice: its Checked flag gives the enable switch,
                // and its Value gives the address.
                h["b_WebClientAllowed"] = sf.Items[ctrlInd].Ctrl.Checked?1:0;
                // Address and IP list are added only when webclient.SaveData() returns true. When
                // it returns false, those keys are left out of h, while b_WebClientAllowed is
                // still sent and ctrlInd still advances.
                if (webclient.SaveData())
                {
                    h["s_WebClientAddress"] = (string)sf.Items[ctrlInd].Ctrl.Value;
                    h["al_string_WebClientIps"] = webclient.Ips;
                }
                ctrlInd++;
                folderInd++;


                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Основные 2
                // Each line in this run maps a checkbox to 1 or 0 and then moves to the next item.
                // Inserting or removing an item in this folder shifts every later key onto the
                // wrong control.
                h["b_SetUserOffIfNotRespond"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; ctrlInd++;
                h["b_SetLineOffIfNotRespond"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; ctrlInd++;
                h["b_AnalogBlockWOUser"]      = sf.Items[ctrlInd].Ctrl.Checked?1:0; ctrlInd++;
                h["b_ToCityReserve"]          = sf.Items[ctrlInd].Ctrl.Checked?1:0; ctrlInd++;
                h["b_FlashModeBack"]          = sf.Items[ctrlInd].Ctrl.Checked?1:0; ctrlInd++;
                h["b_WaitDialtone"]           = sf.Items[ctrlInd].Ctrl.Checked?1:0; ctrlInd++;
                h["b_FlashDialtone"]          = sf.Items[ctrlInd].Ctrl.Checked?1:0; ctrlInd++;
                h["b_FilterABCDdtmf"]         = sf.Items[ctrlInd].Ctrl.Checked?1:0; ctrlInd++;
                h["b_EnableBLF"]              = sf.Items[ctrlInd].Ctrl.Checked?1:0; ctrlInd++;
                h["b_UseSipTranslit"]         = sf.Items[ctrlInd].Ctrl.Checked?1:0; ctrlInd++;
                // When the item is unchecked, an empty string is stored instead of its text. When
                // checked, Value is cast to String, so a non-string Value throws and aborts the
                // save.
                h["s_E1FinishSequence"]       = sf.Items[ctrlInd].Ctrl.Checked?(String)sf.Items[ctrlInd].Ctrl.Value:""; ctrlInd++;
                // This line and the next read the same item: its checkbox gives the enable flag
                // and its Value the number of seconds. ctrlInd advances only once for the pair.
                h["b_E1DialPause"]            = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["i_E1DialPauseSec"]         = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                h["i_IncomingCallEventCountBeforeIVR_Analog"] = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                // Same checkbox-plus-value pattern: one item supplies both the flag and the minute
                // count.
                h["b_DisconnectSipNoVoice"]   = sf.Items[ctrlInd].Ctrl.Checked?1:0;
                h["i_DisconnectSipNoVoiceMin"]= Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                // Combo items hold a CObjectString. Its ObjIndex is cast to int and stored as the
                // enum value, and the display text is not sent.
                h["e_SipCallerIdFormat"]      = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                h["e_SipTransferFormat"]      = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                h["e_InterceptionType"]       = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                
                h["e_ConnectTypeAnalog"]        = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                h["e_ConnectTypeE1"]        = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                h["e_ConnectTypeSIP"]        = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;

                // A null Value here makes EndsWith throw, which sends control to the catch block
                // and returns false.
                String sNewDir = (string)sf.Items[ctrlInd].Ctrl.Value;
                // The path is normalized to end with a backslash. For example, D:\Rec becomes
                // D:\Rec\, while D:\Rec\ is left unchanged.
                if (!sNewDir.EndsWith(@"\")) sNewDir +=@"\";
                h["s_RecordedPath"] = sNewDir; ctrlInd++;

                

                


                folderInd++;
                ctrlInd = 0;

                sf = List.Folders[folderInd]; //Сервисы
                
                h["s_IvrMainScript"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                // Each pair below reads one item twice: Checked gives the use flag and Value gives
                // the service or script name.
                h["b_UseIvr_PBX"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_IvrServiceName_PBX"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                
                h["b_UseIvr_Flash"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_IvrServiceName_Flash"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                h["b_UseIvr_Exchange"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_IvrServiceName_Exchange"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                h["b_UseIvr_Transfer"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_IvrServiceName_Transfer"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                h["b_UseIvr_InsteadDisconnectExt"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_IvrServiceName_InsteadDisconnectExt"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                h["s_IvrServiceName_Password"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                // This item is stepped over without being read, so it contributes no key.
                ctrlInd++;


                h["b_UseSvc_ModifyCallerId"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_SvcServiceName_ModifyCallerId"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                // The RosFirm item is read, and ctrlInd advanced, only when m_enabledRosFirm is
                // true. The folder must contain that item exactly when the flag is set, otherwise
                // every later key in this folder reads one item off.
                if (m_enabledRosFirm)
                {
                    h["b_UseSvc_RosFirm"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                    h["s_SvcServiceName_RosFirm"] = (string)sf.Items[ctrlInd].Ctrl.Value; 
                    ctrlInd++;
                }
                h["b_UseScriptDialFastExt"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_ScriptDialFastExt"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                

                h["b_FinishSVC"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_FinishSVCName"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                h["b_UseSvc_SendEmail"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_SvcServiceName_SendEmail"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                h["b_UseSvc_SendSms"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_SvcServiceName_SendSms"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                h["b_UseScriptDialConfInt"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_ScriptDialConfInt"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                h["b_UseScriptStopDialConfInt"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_ScriptStopDialConfInt"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                h["b_UseScriptStopConf"] = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_ScriptStopConf"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;



                folderInd++;
                ctrlInd = 0;



                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Таймеры
                // The control holds seconds, and the stored value is milliseconds. For example, 30
                // becomes 30 * 1000 = 30000.
                h["i_TimeHookUp"]               = (Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) * 1000); ctrlInd++;
                // Checkbox and seconds come from the same item, and the seconds are converted to
                // milliseconds.
                h["b_UseFlashHookupTimer"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                h["i_TimeFlashHookup"] = (Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) * 1000); ctrlInd++;
                h["i_TimeBusy"]                 = (Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) * 1000); ctrlInd++;
                // Unlike its neighbours, this value is stored as entered, with no multiplication
                // by 1000.
                h["i_TimeFlash"]                = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                h["i_TimeIncomingCall"]         = (Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) * 1000); ctrlInd++;
                h["i_TaskHuntBackRingDuration"] = (Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) * 1000); 
                ctrlInd++;
                h["i_TimeDTMFactual"]           = (Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) * 1000); ctrlInd++;
                h["i_TimeLostUser"]             = (Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) * 1000); ctrlInd++;
                h["i_TimeLostServer"]           = (Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) * 1000); ctrlInd++;
                h["b_LimitCommutationTime"]     = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                // The limit is stored in the control's units without conversion, paired with the
                // checkbox of the same item.
                h["i_LimitCommutationLengthMin"]= Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                folderInd++;
                ctrlInd = 0;


                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Музыка
                // Every music setting is a plain string cast from the item's Value. Only the
                // conference entry also carries a checkbox.
                h["s_MusicWaitQueueRule"]       = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["s_MusicWaitFlash"]           = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["s_MusicWaitIVRCity"]         = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["s_MusicWaitForOperator"]     = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["s_MusicOperatorInTask"]      = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["s_MusicWaitFax"]             = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                h["b_UseMusicConferenceFor1"]   = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_MusicConferenceFor1"]      = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                h["s_MusicOther"]               = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["s_MusicAlternative"]         = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

                folderInd++;
                ctrlInd = 0;


                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Автодвон
                // The attempt count is stored as entered. The four timeouts after it are seconds
                // converted to milliseconds, for example 20 becomes 20000.
                h["i_AutoRingExtEffortCount"]   = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                h["i_ACMTimeoutExtNotFound"]    = (Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) * 1000); ctrlInd++;
                h["i_ACMTimeoutExtBusy"]        = (Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) * 1000); ctrlInd++;
                h["i_ACMTimeoutExtNotRespond"]  = (Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) * 1000); ctrlInd++;
                h["i_ACMTimeoutExtSelfHangOff"] = (Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) * 1000); ctrlInd++;
                h["b_UseScriptDialACM"]  = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;   
                h["s_ScriptDialACM"]  = (string)sf.Items[ctrlInd].Ctrl.Value;  ctrlInd++;
                h["b_UseScriptDialACMInt"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                h["s_ScriptDialACMInt"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                folderInd++;
                ctrlInd = 0;


                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Очередь
                // This folder increments ctrlInd inside the indexer. Item 0 gives
                // b_RetryQueueAfter1loop, then item 1 gives both b_TimedQueue on the next line and
                // i_TimeQueue, and only the second read moves on.
                h["b_RetryQueueAfter1loop"]         = sf.Items[ctrlInd++].Ctrl.Checked?1:0; 
                h["b_TimedQueue"]                   = sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                // Minutes are converted to milliseconds. For example, 5 becomes 5 * 60000 =
                // 300000.
                h["i_TimeQueue"]                    = (Convert.ToInt32(sf.Items[ctrlInd++].Ctrl.Value) * 60000); 
                h["i_DefaultQueuePriorityExt"]      = Convert.ToInt32(sf.Items[ctrlInd++].Ctrl.Value); 
                h["i_DefaultQueuePriorityInt"]      = Convert.ToInt32(sf.Items[ctrlInd++].Ctrl.Value); 
                h["e_QueueWaitTimerMode"]           = (int)((CObjectString)sf.Items[ctrlInd++].Ctrl.Value).ObjIndex;
                
                h["b_QueueMissedCallOtherAnswered"] = sf.Items[ctrlInd++].Ctrl.Checked?1:0; 
                h["b_QueueMissedCallWORing"]        = sf.Items[ctrlInd++].Ctrl.Checked?1:0; 
                h["b_QueueMissedCallNotPerformed"]  = sf.Items[ctrlInd++].Ctrl.Checked?1:0; 
                h["b_QueueMissedCallHunt"]          = sf.Items[ctrlInd++].Ctrl.Checked?1:0;
                // One item between the missed-call flags and the position announcements is
                // skipped.
                ctrlInd++;
                // The interval is read without incrementing, so the next line takes
                // b_QueueSayPos_Enabled from the same item before moving on. The Str and flag
                // pairs below share items the same way.
                h["i_QueueSayPos_Interval"] = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value);
                h["b_QueueSayPos_Enabled"] = sf.Items[ctrlInd++].Ctrl.Checked ? 1 : 0;
                h["b_QueueSayPos_SayOnEnter"] = sf.Items[ctrlInd++].Ctrl.Checked ? 1 : 0;
                h["s_QueueSayPos_Voice"] = (String)sf.Items[ctrlInd++].Ctrl.Value;
                h["s_QueueSayPos_PositionStr"] = (String)sf.Items[ctrlInd].Ctrl.Value;
                h["b_QueueSayPos_Position"] = sf.Items[ctrlInd++].Ctrl.Checked ? 1 : 0;
                h["s_QueueSayPos_TimeStr"] = (String)sf.Items[ctrlInd].Ctrl.Value;
                h["b_QueueSayPos_Time"] = sf.Items[ctrlInd++].Ctrl.Checked ? 1 : 0;
                h["s_QueueSayPos1_PositionStr"] = (String)sf.Items[ctrlInd].Ctrl.Value;
                h["b_QueueSayPos1_Position"] = sf.Items[ctrlInd++].Ctrl.Checked ? 1 : 0;
                h["s_QueueSayPos1_TimeStr"] = (String)sf.Items[ctrlInd].Ctrl.Value;
                h["b_QueueSayPos1_Time"] = sf.Items[ctrlInd++].Ctrl.Checked ? 1 : 0;



                folderInd++;
                ctrlInd = 0;



                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Задачи Общие
                // The first item's combo index becomes the talk logic performance type, and the
                // following flags and numbers map one item each.
                h["e_TalkLogicPerformanceType"] = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                h["b_TaskDisconnectAfterStopClicked"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; ctrlInd++;
                h["b_ClientTopMostInfoCard"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; ctrlInd++;
                h["b_ClientTopMostStopCard"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; ctrlInd++;
                h["i_TaskOperatorBackRingDuration"] = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                h["i_TaskOperatorPause"] = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                h["i_TaskExtPauseBeforeHookUpSec"] = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                h["b_ShowTalkWhenRingStart"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; ctrlInd++;
                // The checkbox and the card text come from the same item.
                h["b_TalkShowFinishSuccessCard"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                h["s_TalkFinishSuccessCardText"] = (String)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                
                // Reads through this.List rather than sf, which is the same folder at this point.
                // The value is a CIntString, and its Id is stored rather than an ObjIndex.
                h["e_OutTaskPriority"] = (this.List.Folders[folderInd].Items[ctrlInd].Ctrl.Value as CIntString).Id;
                ctrlInd++;
                
                h["b_ReserveExtLineBeforeQuestionPoolSimple"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; ctrlInd++;
                h["b_SkipTaskWhenPBXLine"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; ctrlInd++;
                h["b_UseDividerSpaceInNumbers"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; ctrlInd++;

                // The checkbox and the minimum subtask count share one item.
                h["b_ClearSubtasksOnDeactivate"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                h["i_MinSubtaskCountToClearOnDeactivate"] = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                h["b_UseScriptDialTM"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                h["s_ScriptDialTM"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                folderInd++;
                ctrlInd = 0;

                




                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Центр Компетенции
                // The notification pairs below each come from one item: Checked enables the
                // notification and Value gives the lead time, stored as entered.
                h["b_HideNumberToOperator"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; ctrlInd++;
                h["b_CCAutoExitOnDisconnect"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; ctrlInd++;

                h["b_UseNotifyOperatorStartWorkTimeTable"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; 
                h["i_BeforeNotifyStartWorkTimeTable"] = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;

                h["b_UseNotifyOperatorFinishWorkTimeTable"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; 
                h["i_BeforeNotifyFinishWorkTimeTable"] = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;


                h["b_UseNotifyOperatorStartLunchTimeTable"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; 
                h["i_BeforeNotifyStartLunchTimeTable"] = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;

                h["b_UseNotifyOperatorFinishLunchTimeTable"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; 
                h["i_BeforeNotifyFinishLunchTimeTable"] = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;

                h["b_UseForceSetLunchState"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; 
                h["i_BeforeForceSetLunchState"] = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;

                // Both sub-controls write to the database right here, before the main settings are
                // sent. If a later step throws, these writes have already happened.
                dbtcontrol_lc.SaveToDB();
                dbtcontrol_ur.SaveToDB();

                folderInd++;
                ctrlInd = 0;



                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Экстренная линия
                h["b_UseScriptDialEmergency"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                h["s_ScriptDialEmergency"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;

              
				// Emergency lines are sent through their own server call, and only when the
				// control reports changes. b_UseAllLinesForEmergency is added to h only in that
				// case.
				if(emergencyLines.Modified)
				{
                    h["b_UseAllLinesForEmergency"] = emergencyLines.UseAllChecked?1:0;
                    ClientStatic.CP.Admin_Settings_SetEmergencyLines((ArrayList)emergencyLines.Value);
					// The flag is cleared only after the server call returns. If the call throws,
					// Modified stays true and the next save tries again.
					emergencyLines.Modified = false;
				}

                folderInd++;
                ctrlInd = 0;




                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Защита трафика
                h["b_CheckDialedNumber"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; ctrlInd++;
                h["b_AskPinCodeAlways"]  = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; ctrlInd++;
                // The control holds an integer in hundredths, and the stored value is a float. For
                // example, 250 becomes 250 / 100f = 2.5.
                h["d_PriceMobile"]       = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) / 100f; ctrlInd++;
                folderInd++;
                ctrlInd = 0;


                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Интернет
                // The proxy choice is a CObjectString whose ObjIndex holds a bool, which is turned
                // into 1 or 0.
                h["b_UseProxy"]               = ((bool)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex) ? 1 : 0; ctrlInd++;
                h["e_ProxyProtocol"]          = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                h["s_ProxyServerAddress"]     = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["i_ProxyServerPort"]        = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                // This item's Value is itself a bool, cast directly rather than read through
                // Checked.
                h["b_ProxyAuth"]              = ((bool)sf.Items[ctrlInd].Ctrl.Value)?1:0; ctrlInd++;
                h["s_ProxyLogin"]             = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["s_ProxyPassword"]          = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                folderInd++;
                ctrlInd = 0;





                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Web-сервер
                // The web server mode is an enum index from a combo, and the port is converted
                // from the control's value.
                h["e_LocalWebServer"] = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                h["i_LocalWebServerPort"] = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                h["s_LocalWebServerDigestUsername"]       = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["s_LocalWebServerDigestPassword"]       = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["s_LocalWebServerDomain"]       = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["s_StoragePath"] = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                folderInd++;
                ctrlInd = 0;


                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Почта
                // Here Value holds an EIncomingMailServerType directly, cast to the enum and then
                // to int, rather than a CObjectString.
                h["e_IncomingMailServerType"] = (int)(EIncomingMailServerType)sf.Items[ctrlInd++].Ctrl.Value;
           
                h["s_IncomingMailAddress"]        = (string)sf.Items[ctrlInd++].Ctrl.Value;
                h["i_IncomingMailPort"]           = Convert.ToInt32(sf.Items[ctrlInd++].Ctrl.Value);
                h["b_IncomingMailUseSSLAuthorization"]  = ((bool)sf.Items[ctrlInd++].Ctrl.Value)?1:0; 
                h["s_IncomingMailLogin"]          = (string)sf.Items[ctrlInd++].Ctrl.Value;
                h["s_IncomingMailPassword"]       = (string)sf.Items[ctrlInd++].Ctrl.Value; 
                // The item after the incoming-mail password is a button, so it is skipped without
                // being read.
                ctrlInd++; //Get Button
                h["s_SMTPAddress"]                = (string)sf.Items[ctrlInd++].Ctrl.Value;
                h["i_SMTPPort"]                   = Convert.ToInt32(sf.Items[ctrlInd++].Ctrl.Value);
                h["s_SMTPFrom"]                   = (string)sf.Items[ctrlInd++].Ctrl.Value; 
                h["b_SMTPUseAuthorization"]       = ((bool)sf.Items[ctrlInd++].Ctrl.Value)?1:0; 
                h["b_SMTPUseSSLAuthorization"]    = ((bool)sf.Items[ctrlInd++].Ctrl.Value) ? 1 : 0; 
                h["s_SMTPLogin"]                  = (string)sf.Items[ctrlInd++].Ctrl.Value;
                h["s_SMTPPassword"]               = (string)sf.Items[ctrlInd++].Ctrl.Value; 
                // The item after the SMTP password is also stepped over, so the attachment folder
                // is read from the next position.
                ctrlInd++; //TestSetup
                h["s_EmailAttachDir"]               = (string)sf.Items[ctrlInd++].Ctrl.Value;
          
                folderInd++;
                ctrlInd = 0;





                ctrlInd = 0;
                sf = List.Folders[folderInd];   //SMS
                // The provider is stored as the combo's ObjIndex under an i_ key, so the receiving
                // side sees an integer.
                h["i_SMSProvider"] = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                h["s_SMSLogin"]             = (string)sf.Items[ctrlInd].Ctrl.Value;
                ctrlInd++;
                h["s_SMSPassword"]          = (string)sf.Items[ctrlInd].Ctrl.Value;
                ctrlInd++;
                h["s_SMSIncomingNumber"]    = (string)sf.Items[ctrlInd].Ctrl.Value;
                ctrlInd++;
                h["s_SMSDefaultOutNumber"]  = (string)sf.Items[ctrlInd].Ctrl.Value;
                ctrlInd++;
                // Two increments after the default number skip one further item before the folder
                // ends, and ctrlInd is reset right after, so the count has no later effect.
                ctrlInd++;

                folderInd++;
                ctrlInd = 0;

                ctrlInd = 0;
                sf = List.Folders[folderInd];   //ICQ
                // ICQ items are addressed by fixed positions instead of ctrlInd. Index 5 is never
                // read, so the proxy settings start at 6.
                h["s_ICQServerAddress"]     = (string)sf.Items[0].Ctrl.Value;
                h["i_ICQServerPort"]        = Convert.ToInt32(sf.Items[1].Ctrl.Value);
                h["i_ICQPoolTimeSec"]       = Convert.ToInt32(sf.Items[2].Ctrl.Value);
                h["s_UIN"]                  = (string)sf.Items[3].Ctrl.Value;
                h["s_UINPassword"]          = (string)sf.Items[4].Ctrl.Value;
                
                h["b_ICQUseProxy"]                 = ((bool)sf.Items[6].Ctrl.Value)?1:0;
                // The protocol Value is an EIMProxyProtocol, cast to int.
                h["e_ICQServerProtocol"]           = (int)(EIMProxyProtocol)sf.Items[7].Ctrl.Value;
                h["s_ICQProxyAddress"]             = (string)sf.Items[8].Ctrl.Value;
                h["i_ICQProxyPort"]                = Convert.ToInt32(sf.Items[9].Ctrl.Value);
                h["b_ICQProxyUseAuthorization"]    = ((bool)sf.Items[10].Ctrl.Value)?1:0;
                h["s_ICQProxyLogin"]               = (string)sf.Items[11].Ctrl.Value;
                h["s_ICQProxyPassword"]            = (string)sf.Items[12].Ctrl.Value;

                folderInd++;
                ctrlInd = 0;

                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Jabber
                // Jabber uses the same fixed layout as ICQ: indices 0 to 4 for server and account,
                // 6 to 12 for proxy, and 5 skipped.
                h["s_JbServerAddress"]     = (string)sf.Items[0].Ctrl.Value;
                h["i_JbServerPort"]        = Convert.ToInt32(sf.Items[1].Ctrl.Value);
                h["i_JbPoolTimeSec"]       = Convert.ToInt32(sf.Items[2].Ctrl.Value);
                h["s_JID"]                  = (string)sf.Items[3].Ctrl.Value;
                h["s_JIDPassword"]          = (string)sf.Items[4].Ctrl.Value;
          
                h["b_JbUseProxy"]                 = ((bool)sf.Items[6].Ctrl.Value)?1:0;
                h["e_JbServerProtocol"]           = (int)(EIMProxyProtocol)sf.Items[7].Ctrl.Value;
                h["s_JbProxyAddress"]             = (string)sf.Items[8].Ctrl.Value;
                h["i_JbProxyPort"]                = Convert.ToInt32(sf.Items[9].Ctrl.Value);
                h["b_JbProxyUseAuthorization"]    = ((bool)sf.Items[10].Ctrl.Value)?1:0;
                h["s_JbProxyLogin"]               = (string)sf.Items[11].Ctrl.Value;
                h["s_JbProxyPassword"]            = (string)sf.Items[12].Ctrl.Value;



                folderInd++;
                ctrlInd = 0;


                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Система
                h["b_AskSavePropsWhenTabChange"]  = ((bool)sf.Items[ctrlInd++].Ctrl.Value)?1:0;
                h["b_TryPingInMap"]               = ((bool)sf.Items[ctrlInd++].Ctrl.Value)?1:0;
                // This line and the next two store the inverse of the control: a checked box gives
                // 0, an unchecked box gives 1.
                h["b_ResourceModuleShowStat"]     = ((bool)sf.Items[ctrlInd++].Ctrl.Value)?0:1;
                h["b_ClientResourcesCanDragVirtualLines"] = ((bool)sf.Items[ctrlInd++].Ctrl.Value) ? 0 : 1;
                h["b_AllowEmptyLunchReason"]      = ((bool)sf.Items[ctrlInd++].Ctrl.Value) ? 0 : 1;
                h["b_DenyChangeAutoHookup"]       = ((bool)sf.Items[ctrlInd++].Ctrl.Value)?1:0;
                // The ObjIndex is cast through ERingNotifyMode before becoming an int, so it must
                // hold a value of that enum type.
                h["e_RingNotify"]                 = (int)(ERingNotifyMode)((CObjectString)sf.Items[ctrlInd++].Ctrl.Value).ObjIndex;
                // One item after the ring notify mode is skipped.
                ctrlInd++;
                h["b_ShowMobileStatModules"]      = ((bool)sf.Items[ctrlInd++].Ctrl.Value)?1:0;
                // The item's Value is an object array of at least three entries: show flag, menu
                // name, web address. If the Value is not an object[], xMenuTags is null and
                // indexing throws.
                object[] xMenuTags = (sf.Items[ctrlInd++].Ctrl.Value)as object[];
                h["b_ShowAdditionalMenu"]         = Convert.ToBoolean(xMenuTags[0]) ? 1 : 0;
                h["s_MenuItemName"]               = Convert.ToString(xMenuTags[1]);
                h["s_MenuItemWebAddress"]         = Convert.ToString(xMenuTags[2]);
                h["s_ExtModulesName"]             = (string)sf.Items[ctrlInd++].Ctrl.Value;


                // The password and the checkbox come from the same item. b_BlockAdmin is stored as
                // a bool rather than 0 or 1, and an empty password is sent whenever the box is
                // unchecked.
                string sBlockPass = (string)sf.Items[ctrlInd].Ctrl.Value;
                var xBlockChecked = sf.Items[ctrlInd].Ctrl.Checked;
                if (xBlockChecked)
                {
                    h["b_BlockAdmin"] = true;
                    h["s_BlockAdminPass"] = sBlockPass;
                }
                else
                {
                    h["b_BlockAdmin"] = false;
                    h["s_BlockAdminPass"] = "";
                }
                ctrlInd++;


             

                folderInd++;
                ctrlInd = 0;


                ctrlInd = 0;
                sf = List.Folders[folderInd];   //CRM-Интеграция
                h["e_CRM_Mode"]                  = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                h["s_CRM_DigestUsername"]        = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["s_CRM_DigestPassword"]        = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                // ObjIndex holds a bool here, converted to 1 or 0.
                h["b_WebSockAllowSendMultiframe"]= ((bool)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex)?1:0 ; ctrlInd++; 
                h["s_CRM_WebSockServerAddress"]  = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["i_CRM_WebSockServerPort"]     = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                
                string sUrlAddr = (string)sf.Items[ctrlInd].Ctrl.Value; 
                if (sUrlAddr.IndexOf("//") < 0 && sUrlAddr.Trim()!="") sUrlAddr= "http://" + sUrlAddr;
                // The normalized address is written back into the control, so the UI shows what
                // was saved.
                sf.Items[ctrlInd].Ctrl.Value = sUrlAddr;
                h["s_CRM_WebServerUrl"]          = sUrlAddr; ctrlInd++;
                
                h["i_CRM_WebSockListenerPort"]   = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                h["s_CRM_ProtoName"]             = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["e_CRM_WebSockFormat"]         = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                folderInd++;
                ctrlInd = 0;

                ctrlInd = 0;
                sf = List.Folders[folderInd];   //Рабочее время//Выходные/Праздники
                // The single item's Value is an ArrayList: element 0 is the work time string and
                // element 1 a CHolidaysObject.
                ArrayList alWork  = ( (ArrayList)sf.Items[0].Ctrl.Value);
                h["o_WorkTime"]        = (string)alWork[0];
                h["o_HolidaysSettings"]  = (CHolidaysObject)alWork[1];
                folderInd++;

                sf = List.Folders[folderInd];   //Параметры записи разговоров
                // Item 0 yields an object array of at least 26 entries. Entries 0 to 8 and 24 are
                // bools, 9 is stored as is, 10 to 23 are start and stop pairs for seven periods,
                // and 25 is unboxed to int for the codec.
                object[] o = sf.Items[0].Ctrl.Value as object[];
                h["b_Recording_PackGsm"]  = (bool)o[0]?1:0;
                h["b_Recording_Mix"]      = (bool)o[1]?1:0;
                h["b_Recording_d1"]       = (bool)o[2]?1:0;
                h["b_Recording_d2"]       = (bool)o[3]?1:0;
                h["b_Recording_d3"]       = (bool)o[4]?1:0;
                h["b_Recording_d4"]       = (bool)o[5]?1:0;
                h["b_Recording_d5"]       = (bool)o[6]?1:0;
                h["b_Recording_d6"]       = (bool)o[7]?1:0;
                h["b_Recording_d7"]       = (bool)o[8]?1:0;
                h["i_Recording_BackDirLen"]     = o[9];
                h["d_Recording_Start1"] = o[10];
                h["d_Recording_Stop1"]  = o[11];
                h["d_Recording_Start2"] = o[12];
                h["d_Recording_Stop2"]  = o[13];
                h["d_Recording_Start3"] = o[14];
                h["d_Recording_Stop3"]  = o[15];
                h["d_Recording_Start4"] = o[16];
                h["d_Recording_Stop4"]  = o[17];
                h["d_Recording_Start5"] = o[18];
                h["d_Recording_Stop5"]  = o[19];
                h["d_Recording_Start6"] = o[20];
                h["d_Recording_Stop6"]  = o[21];
                h["d_Recording_Start7"] = o[22];
                h["d_Recording_Stop7"]  = o[23];
                h["b_RecordingPackAtMoment"] = (bool)o[24]?1:0;
                
                h["e_Recording_Codec"] = (int)o[25];

                //Хранение статистики
                h["i_PBXDeleteStatRecordsDays"] = Convert.ToInt32(sf.Items[2].Ctrl.Value);
                // The statistics settings are read from fixed items 2 to 7 of the same folder.
                // Item 1 is never read.
                h["b_PBXDeleteStatRecords"] = (bool)sf.Items[3].Ctrl.Value ? 1 : 0;
                h["b_PBXDropFiles"]  = (bool)sf.Items[4].Ctrl.Value ? 1 : 0;

                h["i_CCDeleteStatRecordsDays"] = Convert.ToInt32(sf.Items[5].Ctrl.Value);
                h["b_CCDeleteStatRecords"] = (bool)sf.Items[6].Ctrl.Value ? 1 : 0;
                h["b_CCDropFiles"]  = (bool)sf.Items[7].Ctrl.Value ? 1 : 0;



                // Two folders in a row are passed over without reading any item.
                folderInd++;
                ctrlInd = 0;



                folderInd++;
                ctrlInd = 0;

                //Сервисные
                ctrlInd = 0;
                sf = List.Folders[folderInd];
                // ix is declared here and only filled in the database folder below.
                DateTime[] ix = null;
                h["e_DeviceErrorAction"]                   = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                h["i_TcpListenerPort"]                     = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                h["b_WaitForConv0BeforeRestart"]           = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0; ctrlInd++;
                // The checkbox and the service name share one item.
                h["b_UseIvr_Restart"] =                      sf.Items[ctrlInd].Ctrl.Checked?1:0; 
                h["s_IvrServiceName_Restart"] =              (string)sf.Items[ctrlInd].Ctrl.Value; 
                ctrlInd++;
                              
                                // Two items after the restart service are skipped before the debug
                                // string.
                                ctrlInd++;
                                ctrlInd++;
                h["s_ServiceDebugStr"]                     = (string)sf.Items[ctrlInd].Ctrl.Value; ctrlInd++;
                h["e_LogResourceUsage"]                    = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                h["e_LogPerformanceCounters"]              = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                h["e_LogTactatorUsage"]                    = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                h["e_PrintMemoryMap"]                      = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex; ctrlInd++;
                
                
                
                
                folderInd++;
                ctrlInd = 0;




                
                /*Базы данных*/
                ctrlInd = 0;
                sf = List.Folders[folderInd];
                // The thread limit's checkbox and count share item 0, and item 1 is skipped.
                h["b_LimitDbThreads"]                       = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                h["i_LimitDbThreads"]                       = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value); ctrlInd++;
                                                                ctrlInd++;
                h["b_AutoOptimizeDb"]                   = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                // The Value must be a DateTime array. Only the hour and minute of its first
                // element are kept, on the fixed date 2000-01-01. For example, 03:30:45 becomes
                // 2000-01-01 03:30:00.
                ix = (DateTime[])sf.Items[ctrlInd].Ctrl.Value;
                h["d_AutoOptimizeDbTime"]               = new DateTime(2000, 1, 1, ix[0].Hour, ix[0].Minute, 0); 
                ctrlInd++;
                                                                ctrlInd++;
                                                                ctrlInd++;
                // After items 2, 3 and 4 are passed, ctrlInd is already 5. The explicit assignment
                // pins the cube settings to item 5 regardless of the increments above.
                ctrlInd = 5;
                h["b_EnableDBCubeOperators"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                ctrlInd++;
                // Minutes are converted to seconds. For example, 15 becomes 15 * 60 = 900.
                h["i_DBCubeTimerSec"] = Convert.ToInt32(sf.Items[ctrlInd].Ctrl.Value) * 60;
                ctrlInd++;
                h["b_EnableDBCubeQueue"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                ctrlInd++;
                h["e_UseCCCubeQueue"] = (int)((CObjectString)sf.Items[ctrlInd].Ctrl.Value).ObjIndex;
                ctrlInd++;
                h["b_EnableDBTalkAlgorythm"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                ctrlInd++;
                h["b_EnableDBUserNotifies"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                ctrlInd++;
                h["b_EnableDBControlEvents"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                ctrlInd++;
                h["b_EnableDBUpdateTaskStateOnEveryResult"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                ctrlInd++;
                h["b_EnableDBRefreshContactInfoInDirectDbMode"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                ctrlInd++;
                h["b_SaveDBMissedCalls"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                ctrlInd++;
                h["b_SaveDBRingTime"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                ctrlInd++;
                h["b_SaveDBAllDTMF"] = sf.Items[ctrlInd].Ctrl.Checked ? 1 : 0;
                ctrlInd++;
                folderInd++;
                ctrlInd = 0;
                
                /*Лицензия*/
                ctrlInd = 0;
                sf = List.Folders[folderInd];
                // Item 0 of this folder is not read.
                ctrlInd++; //токен
                h["b_LicNotifyBeforePeriodStop"] = sf.Items[ctrlInd++].Ctrl.Checked ? 1 : 0;

                //Для моно-продукта автоматическое подтверждение не доступно
                if (ClientStatic.CurrentLic == null || ClientStatic.CurrentLic.Registration.GeneralProductCode != 103)
                {
                    // The auto-confirm item is read, and ctrlInd advanced, only in this branch.
                    // When the product code is 103, 0 is stored and the item is not consumed, so
                    // the later items must sit one position earlier in that case.
                    h["b_AllowLicenseAutoConfirm"] = sf.Items[ctrlInd++].Ctrl.Checked ? 1 : 0;
                }
                else
                {
                    h["b_AllowLicenseAutoConfirm"] = 0;
                }

                
                h["b_AllowSendStatistics"] = sf.Items[ctrlInd++].Ctrl.Checked ? 1 : 0;
                h["b_ShowNews"] = sf.Items[ctrlInd++].Ctrl.Checked ? 1 : 0;
                // One item is skipped before the codec array. That array's Value is an object
                // array whose first two entries are bools for G729 and H264.
                ctrlInd++;
                object[] oc = sf.Items[ctrlInd++].Ctrl.Value as object[];
                h["b_UseG729"]                 = ((bool)oc[0])?1:0;
                h["b_UseH264"]                 = ((bool)oc[1])?1:0;
                folderInd++;
                ctrlInd = 0;





                // All settings travel as one Hashtable in a one-element list.
                xms.Add(h);

                // The server call comes before MergeSettings, so local merging happens only after
                // the server accepted the call without throwing.
                ClientStatic.CP.Admin_SettingsCommonSet(xms);
				ClientStatic.MergeSettings();


                return true;
            }
            catch (Exception exc)
            {
                // Any exception, including a wrong cast or an index outside a folder's items, ends
                // the save here. Keys collected so far are discarded, and nothing from h is sent.
                ClientStatic.Log(exc);
                return false;
            }
            finally
            {
                // Runs on both the success and failure paths, restoring the cursor set at the
                // start.
                ClientStatic.CursorClear(cs);
            }
        }

	}
}

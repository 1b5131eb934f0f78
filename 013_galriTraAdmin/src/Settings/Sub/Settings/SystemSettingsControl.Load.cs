/*
 * Copies a hashtable of system settings, keyed by prefixed names, into the settings panel's
 * folders of editor items and into several dedicated child controls. A single method walks the
 * folders in a fixed order, with a folder index and an in-folder position counter that must match
 * the panel's layout exactly. Keys starting with b_ hold ints that become booleans, i_ hold ints
 * that are sometimes rescaled, s_ hold strings, and e_ hold ints that are cast to enums and
 * matched against combo box items. Some folders and items exist only under runtime conditions, so
 * the counters advance conditionally. A flag marks the whole fill and is cleared in a finally
 * block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Tcp;
using static lanvaria.Service.Watcher;
using galriTra.Controls;

namespace galriTra.Admin.Settings.Sub.Settings
{
	public partial class SystemSettingsControl : UserControl, IClientControl
	{
		#region UI Actions
		/// <summary>
		/// Fills every folder from ht by position, so a new or removed item in the panel layout
		/// needs the matching pos or folderIndex step here, or later values land in the wrong
		/// editors. Each key is read with a direct cast, so a missing key or a value of another
		/// type throws. The remaining fields are then left as they were, and the flag is still
		/// reset.
		/// </summary>
		private void LoadFromHash(Hashtable ht)
		{
			// Stays true for the whole fill and is reset in the finally block, even when a cast
			// throws. Any code that reads m_IsSettingValues therefore sees true only while values
			// are being written here.
			m_IsSettingValues = true;
			try
			{
				var folderIndex = 0;
				var folder = List.Folders[folderIndex];
				var pos = 0;
				// Boolean keys are stored as ints, and any nonzero value maps to true: 0 gives
				// false, while both 1 and -1 give true.
				folder.Items[pos].Ctrl.Value = !((int)ht["b_SetUserOffIfNotRespond"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_SetLineOffIfNotRespond"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_AnalogBlockWOUser"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_ToCityReserve"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_FlashModeBack"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_WaitDialtone"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_FlashDialtone"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_FilterABCDdtmf"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_EnableBLF"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_UseSipTranslit"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_AutoRedirect3xx"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_UseStrongPasswords"] == 0);
				++pos;
				// Combo editors are not set from the raw value. The stored int is cast to the
				// enum, wrapped in a new CObjectString, and located with IndexOf. The list's own
				// item is then assigned, so the match depends on the new wrapper comparing equal
				// to an item already in the list.
				var cmi = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2);
				int ind = cmi.Properties.Items.IndexOf(new CObjectString((EPaidCallsMode)(int)ht["e_BlockPaidCalls"]));
				folder.Items[pos].Ctrl.Value = cmi.Properties.Items[ind];
				++pos;
				// The checkbox part is derived from the string itself: a non-empty sequence ticks
				// it, and an empty one leaves it clear while the text is still written.
				folder.Items[pos].Ctrl.Checked = ((string)ht["s_E1FinishSequence"] != String.Empty);
				folder.Items[pos].Ctrl.Value = (string)ht["s_E1FinishSequence"];
				++pos;
				// Paired items hold both a checkbox and a value, so the flag key and the value key
				// go into the same item before pos moves on.
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_E1DialPause"] == 0);
				folder.Items[pos].Ctrl.Value = (int)ht["i_E1DialPauseSec"];
				++pos;
				folder.Items[pos].Ctrl.Value = (int)ht["i_IncomingCallEventCountBeforeIVR_Analog"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_DisconnectSipNoVoice"] == 0);
				folder.Items[pos].Ctrl.Value = (int)ht["i_DisconnectSipNoVoiceMin"];
				++pos;
				cmi = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2);
				// Caller ID and transfer formats share the same enum type but come from two
				// different keys and go into two consecutive combos.
				ind = cmi.Properties.Items.IndexOf(new CObjectString((ESipCallerIdFormat)(int)ht["e_SipCallerIdFormat"]));
				folder.Items[pos].Ctrl.Value = cmi.Properties.Items[ind];
				++pos;
				cmi = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2);
				ind = cmi.Properties.Items.IndexOf(new CObjectString((ESipCallerIdFormat)(int)ht["e_SipTransferFormat"]));
				folder.Items[pos].Ctrl.Value = cmi.Properties.Items[ind];
				++pos;
				cmi = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2);
				ind = cmi.Properties.Items.IndexOf(new CObjectString((EInterceptionType)(int)ht["e_InterceptionType"]));
				folder.Items[pos].Ctrl.Value = cmi.Properties.Items[ind];
				++pos;
				cmi = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2);
				ind = cmi.Properties.Items.IndexOf(new CObjectString((EConnectExtLineType)(int)ht["e_ConnectTypeAnalog"]));
				folder.Items[pos].Ctrl.Value = cmi.Properties.Items[ind];
				++pos;
				cmi = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2);
				ind = cmi.Properties.Items.IndexOf(new CObjectString((EConnectExtLineType)(int)ht["e_ConnectTypeE1"]));
				folder.Items[pos].Ctrl.Value = cmi.Properties.Items[ind];
				++pos;
				cmi = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2);
				ind = cmi.Properties.Items.IndexOf(new CObjectString((EConnectExtLineType)(int)ht["e_ConnectTypeSIP"]));
				folder.Items[pos].Ctrl.Value = cmi.Properties.Items[ind];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_RecordedPath"];
				++pos;

				// Pre-incrementing folderIndex moves to the next folder, and pos restarts at 0
				// because item positions are counted within each folder.
				folder = List.Folders[++folderIndex];
				pos = 0;
				folder.Items[pos].Ctrl.Value = (string)ht["s_IvrMainScript"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseIvr_PBX"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_IvrServiceName_PBX"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseIvr_Flash"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_IvrServiceName_Flash"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseIvr_Exchange"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_IvrServiceName_Exchange"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseIvr_Transfer"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_IvrServiceName_Transfer"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseIvr_InsteadDisconnectExt"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_IvrServiceName_InsteadDisconnectExt"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_IvrServiceName_Password"];
				++pos;
				// This second increment skips one item in this folder, which receives no value
				// from the hashtable.
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseSvc_ModifyCallerId"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_SvcServiceName_ModifyCallerId"];
				++pos;
				// The item for these two keys exists only when m_enabledRosFirm is set, so pos
				// advances only inside the branch. Without it, the following script item takes
				// this position.
				if (m_enabledRosFirm)
				{
					folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseSvc_RosFirm"] == 0);
					folder.Items[pos].Ctrl.Value = (string)ht["s_SvcServiceName_RosFirm"];
					++pos;
				}
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseScriptDialFastExt"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_ScriptDialFastExt"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_FinishSVC"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_FinishSVCName"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseSvc_SendEmail"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_SvcServiceName_SendEmail"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseSvc_SendSms"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_SvcServiceName_SendSms"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseScriptDialConfInt"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_ScriptDialConfInt"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseScriptStopDialConfInt"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_ScriptStopDialConfInt"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseScriptStopConf"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_ScriptStopConf"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseSvc_SipTextMessage"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_Svc_SipTextMessage"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseScriptUserState"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_ScriptUserState"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseScriptUserChanged"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_ScriptUserChanged"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseScriptUserLogin"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_ScriptUserLogin"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseScriptAuthError"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_ScriptAuthError"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseScriptGetRecord"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_ScriptGetRecord"];
				++pos;

				folder = List.Folders[++folderIndex];
				pos = 0;
				// From here pos is often advanced inline with pos++. Each such line fills exactly
				// one item, while lines that set Checked and Value on the same item index with
				// plain pos and advance afterwards.
				folder.Items[pos++].Ctrl.Value = (int)ht["i_TimeHookUp"] / 1000;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseFlashHookupTimer"] == 0);
				folder.Items[pos].Ctrl.Value = (int)ht["i_TimeFlashHookup"] / 1000;
				++pos;
				folder.Items[pos++].Ctrl.Value = (int)ht["i_TimeBusy"] / 1000;
				folder.Items[pos++].Ctrl.Value = (int)ht["i_TimeFlash"];
				folder.Items[pos++].Ctrl.Value = (int)ht["i_TaskHuntBackRingDuration"] / 1000;
				folder.Items[pos++].Ctrl.Value = (int)ht["i_TimeDTMFactual"] / 1000;
				folder.Items[pos++].Ctrl.Value = (int)ht["i_TimeLostUser"] / 1000;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_LimitCommutationTime"] == 0);
				folder.Items[pos].Ctrl.Value = (int)ht["i_LimitCommutationLengthMin"];
				++pos;

				folder = List.Folders[++folderIndex];
				pos = 0;
				folder.Items[pos].Ctrl.Value = (string)ht["s_MusicWaitQueueRule"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_MusicWaitFlash"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_MusicWaitIVRCity"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_MusicWaitForOperator"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_MusicOperatorInTask"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_MusicWaitFax"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseMusicConferenceFor1"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_MusicConferenceFor1"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_MusicOther"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_MusicAlternative"];
				++pos;

				folder = List.Folders[++folderIndex];
				pos = 0;
				// This folder is addressed by fixed indexes 0 to 6 rather than by pos, so the pos
				// reset above has no effect on it. Items 5 and 6 each take a flag and a script
				// name.
				folder.Items[0].Ctrl.Value = (int)ht["i_AutoRingExtEffortCount"];
				folder.Items[1].Ctrl.Value = (int)ht["i_ACMTimeoutExtNotFound"] / 1000;
				folder.Items[2].Ctrl.Value = (int)ht["i_ACMTimeoutExtBusy"] / 1000;
				folder.Items[3].Ctrl.Value = (int)ht["i_ACMTimeoutExtNotRespond"] / 1000;
				folder.Items[4].Ctrl.Value = (int)ht["i_ACMTimeoutExtSelfHangOff"] / 1000;
				folder.Items[5].Ctrl.Checked = !((int)ht["b_UseScriptDialACM"] == 0);
				folder.Items[5].Ctrl.Value = (string)ht["s_ScriptDialACM"];
				folder.Items[6].Ctrl.Checked = !((int)ht["b_UseScriptDialACMInt"] == 0);
				folder.Items[6].Ctrl.Value = (string)ht["s_ScriptDialACMInt"];

				folder = List.Folders[++folderIndex];
				pos = 0;
				// The first item takes its boolean as Value, not Checked, so it is a plain boolean
				// editor rather than a checked value item.
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_RetryQueueAfter1loop"] == 0);
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_TimedQueue"] == 0);
				// The queue time is divided by 60000 with integer division, so 150000 shows as 2
				// and any remainder under 60000 is dropped.
				folder.Items[pos++].Ctrl.Value = (int)ht["i_TimeQueue"] / 60000;
				folder.Items[pos++].Ctrl.Value = (int)ht["i_DefaultQueuePriorityExt"];
				folder.Items[pos++].Ctrl.Value = (int)ht["i_DefaultQueuePriorityInt"];
				var cmi_C19_5 = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2); int ind_C19_6 = cmi_C19_5.Properties.Items.IndexOf(new CObjectString((EQLWaitMode)(int)ht["e_QueueWaitTimerMode"])); folder.Items[pos].Ctrl.Value = cmi_C19_5.Properties.Items[ind_C19_6];
				++pos;
				folder.Items[pos++].Ctrl.Checked = !((int)ht["b_QueueMissedCallOtherAnswered"] == 0);
				folder.Items[pos++].Ctrl.Checked = !((int)ht["b_QueueMissedCallWORing"] == 0);
				folder.Items[pos++].Ctrl.Checked = !((int)ht["b_QueueMissedCallNotPerformed"] == 0);
				folder.Items[pos++].Ctrl.Checked = !((int)ht["b_QueueMissedCallHunt"] == 0);
				// After the four missed-call checkboxes, one item is skipped before the position
				// announcement settings.
				++pos;
				// Value and Checked go to the same item here, with Value written first. The
				// post-increment in the Checked line is what moves to the next item.
				folder.Items[pos].Ctrl.Value = (int)ht["i_QueueSayPos_Interval"];
				folder.Items[pos++].Ctrl.Checked = !((int)ht["b_QueueSayPos_Enabled"] == 0);
				folder.Items[pos++].Ctrl.Checked = !((int)ht["b_QueueSayPos_SayOnEnter"] == 0);
					folder.Items[pos++].Ctrl.Value = (string)ht["s_QueueSayPos_Voice"];
				folder.Items[pos].Ctrl.Value = (string)ht["s_QueueSayPos_PositionStr"];
				folder.Items[pos++].Ctrl.Checked = !((int)ht["b_QueueSayPos_Position"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_QueueSayPos_TimeStr"];
				folder.Items[pos++].Ctrl.Checked = !((int)ht["b_QueueSayPos_Time"] == 0);

				// This second group of position and time strings and flags repeats the layout of
				// the group above under keys containing SayPos1, and fills the next two items.
				folder.Items[pos].Ctrl.Value = (string)ht["s_QueueSayPos1_PositionStr"];
				folder.Items[pos++].Ctrl.Checked = !((int)ht["b_QueueSayPos1_Position"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_QueueSayPos1_TimeStr"];
				folder.Items[pos++].Ctrl.Checked = !((int)ht["b_QueueSayPos1_Time"] == 0);

					folder = List.Folders[++folderIndex];
				pos = 0;
				var cmi_C21_1 = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2); int ind_C21_2 = cmi_C21_1.Properties.Items.IndexOf(new CObjectString((ETalkLogicPerformanceType)(int)ht["e_TalkLogicPerformanceType"])); folder.Items[pos].Ctrl.Value = cmi_C21_1.Properties.Items[ind_C21_2];
				++pos;
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_TaskDisconnectAfterStopClicked"] == 0);
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_ClientTopMostInfoCard"] == 0);
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_ClientTopMostStopCard"] == 0);
				folder.Items[pos++].Ctrl.Value = (int)ht["i_TaskOperatorBackRingDuration"];
				folder.Items[pos++].Ctrl.Value = (int)ht["i_TaskOperatorPause"];
				folder.Items[pos++].Ctrl.Value = (int)ht["i_TaskExtPauseBeforeHookUpSec"];
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_ShowTaskNotifyCall"] == 0);
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_ShowTalkWhenRingStart"] == 0);
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_TalkShowFinishSuccessCard"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_TalkFinishSuccessCardText"];
				++pos;
				// Unlike the other combos, this one is matched with a CIntString built from the
				// raw int, with no enum cast.
				var cmi_C21_9 = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2); int ind_C21_10 = cmi_C21_9.Properties.Items.IndexOf(new CIntString((int)ht["e_OutTaskPriority"])); folder.Items[pos].Ctrl.Value = cmi_C21_9.Properties.Items[ind_C21_10];
				++pos;
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_ReserveExtLineBeforeQuestionPoolSimple"] == 0);
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_SkipTaskWhenPBXLine"] == 0);
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_UseDividerSpaceInNumbers"] == 0);
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_ClearSubtasksOnDeactivate"] == 0);
				folder.Items[pos].Ctrl.Value = (int)ht["i_MinSubtaskCountToClearOnDeactivate"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseScriptDialTM"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_ScriptDialTM"];
				++pos;

				folder = List.Folders[++folderIndex];
				pos = 0;

				// These two items take only a checkbox state and no value.
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_HideNumberToOperator"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_CCAutoExitOnDisconnect"] == 0);
				++pos;

				folder.Items[pos].Ctrl.Value = (int)ht["i_ControlEventTimerIntervalSec"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseScriptSupervisorHelp"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_ScriptSupervisorHelp"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseNotifyOperatorStartWorkTimeTable"] == 0);
				folder.Items[pos].Ctrl.Value = (int)ht["i_BeforeNotifyStartWorkTimeTable"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseNotifyOperatorFinishWorkTimeTable"] == 0);
				folder.Items[pos].Ctrl.Value = (int)ht["i_BeforeNotifyFinishWorkTimeTable"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseNotifyOperatorStartLunchTimeTable"] == 0);
				folder.Items[pos].Ctrl.Value = (int)ht["i_BeforeNotifyStartLunchTimeTable"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseNotifyOperatorFinishLunchTimeTable"] == 0);
				folder.Items[pos].Ctrl.Value = (int)ht["i_BeforeNotifyFinishLunchTimeTable"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseForceSetLunchState"] == 0);
				folder.Items[pos].Ctrl.Value = (int)ht["i_BeforeForceSetLunchState"];
				++pos;
				// Both database-bound controls reload their own data directly and take nothing
				// from ht. They are refreshed at this point in the fill.
				dbtcontrol_lc.ReloadFromDB();
				dbtcontrol_ur.ReloadFromDB();

				folder = List.Folders[++folderIndex];
				pos = 0;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseScriptDialEmergency"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_ScriptDialEmergency"];
				++pos;
				// The emergency lines control sits outside the folder items. Its use-all flag
				// comes from ht, but its line list is fetched by a separate
				// Admin_Settings_GetEmergencyLines call through ClientStatic.CP.
				emergencyLines.UseAllChecked = !((int)ht["b_UseAllLinesForEmergency"] == 0);
				emergencyLines.Value = ClientStatic.CP.Admin_Settings_GetEmergencyLines();

				folder = List.Folders[++folderIndex];
				pos = 0;

				// This combo is keyed by a boolean: the int flag is turned into true or false and
				// wrapped for the IndexOf lookup.
				var cmi_B1_4 = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2); int ind_B1_5 = cmi_B1_4.Properties.Items.IndexOf(new CObjectString(!((int)ht["b_UseProxy"] == 0))); folder.Items[pos].Ctrl.Value = cmi_B1_4.Properties.Items[ind_B1_5];
				++pos;

				var cmi_2 = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2);
				// The shared ind variable declared in the first folder is reused here for the
				// protocol combo.
				ind = cmi_2.Properties.Items.IndexOf(new CObjectString((EProxyProtocol)(int)ht["e_ProxyProtocol"]));
				folder.Items[pos].Ctrl.Value = cmi_2.Properties.Items[ind];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_ProxyServerAddress"];
				++pos;
				folder.Items[pos].Ctrl.Value = (int)ht["i_ProxyServerPort"];
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_ProxyAuth"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_ProxyLogin"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_ProxyPassword"];
				++pos;

				folder = List.Folders[++folderIndex];
				pos = 0;
				var cmi_B1_17 = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2); int ind_B1_18 = cmi_B1_17.Properties.Items.IndexOf(new CObjectString((EWebServerMode)(int)ht["e_LocalWebServerMode"])); folder.Items[pos].Ctrl.Value = cmi_B1_17.Properties.Items[ind_B1_18];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_LocalWebServerPorts"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_LocalWebServerTlsPorts"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_LocalWebServerDomain"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_StoragePath"];
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseSvc_Web404"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_Svc_Web404"];
				++pos;
				// One item is skipped before the web client fields, which are written straight to
				// the webclient control. Refresh is then called to update its display.
				++pos;
				webclient.Url = (string)ht["s_WebClientAddress"];
				// The IP list is read with as, so a value that is not an ArrayList reaches
				// webclient.Ips as null instead of throwing.
				webclient.Ips = ht["al_string_WebClientIps"] as ArrayList;
				webclient.Refresh();
				++pos;

				// The CRM settings are held by the webcrmsettings control, not by folder items, so
				// only folderIndex is advanced and no folder is fetched. The nine properties are
				// set first, and RefreshView is called after all of them.
				++folderIndex;
				pos = 0;
				webcrmsettings.ConnectionMode = (EWebSockCRMConnectionMode)(int)ht["e_CRM_ConnectionMode"];
				// The protocol version enum is referenced by its full namespace path.
				webcrmsettings.ProtoVersion = (lanvaria.Tcp.WebSocket.EWebSocketProtoVersion)(int)ht["e_CRM_WebSocketProto"];
				webcrmsettings.CrmAddressPort = (string)ht["s_CRM_AddressPort"];
				webcrmsettings.CrmUrl = (string)ht["s_CRM_Url"];
				webcrmsettings.LocalPort = (int)ht["i_CRM_LocalPort"];
				webcrmsettings.AuthMode = (EHttpAuthType)(int)ht["e_CRM_AuthMode"];
				webcrmsettings.AuthUsername = (string)ht["s_CRM_DigestUsername"];
				webcrmsettings.AuthPassword = (string)ht["s_CRM_DigestPassword"];
				webcrmsettings.DataFormat = (EWebSockFormat)(int)ht["e_CRM_WebSockFormat"];
				webcrmsettings.RefreshView();
				++pos;

				folder = List.Folders[++folderIndex];
				pos = 0;

				// The first combo is matched on the result of Utils.IsNullBool for the storage
				// flag key. Unlike the b_ keys, this key is not cast to int.
				var cmi_B1_18 = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2); int ind_B1_19 = cmi_B1_18.Properties.Items.IndexOf(new CObjectString(Utils.IsNullBool(ht["s_CertificateX509UseFromStorage"]))); folder.Items[pos].Ctrl.Value = cmi_B1_18.Properties.Items[ind_B1_19];
				++pos;
				// This value is assigned as the raw object from the hashtable, without a cast.
				folder.Items[pos].Ctrl.Value = ht["s_CertificateX509StorageCN"];
				++pos;
				// The certificate file name and password go to the certx509 control, whose view is
				// refreshed after both are set.
				certx509.CertFile = (string)ht["s_CertificateX509FileName"];
				certx509.CertPass = (string)ht["s_CertificateX509Pass"];
				certx509.RefreshView();
				++pos;

				folder = List.Folders[++folderIndex];
				pos = 0;
				// The incoming server type is written as an enum value directly, not through a
				// combo item lookup.
				folder.Items[pos++].Ctrl.Value = (EIncomingMailServerType)(int)ht["e_IncomingMailServerType"];
				folder.Items[pos++].Ctrl.Value = (string)ht["s_IncomingMailAddress"];
				folder.Items[pos++].Ctrl.Value = (int)ht["i_IncomingMailPort"];
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_IncomingMailUseSSLAuthorization"] == 0);
				folder.Items[pos++].Ctrl.Value = (string)ht["s_IncomingMailLogin"];
				folder.Items[pos++].Ctrl.Value = (string)ht["s_IncomingMailPassword"];
				// Single pos increments after the incoming mail block and after the SMTP block
				// skip one item each, so the groups line up with the folder's layout.
				++pos;
				folder.Items[pos++].Ctrl.Value = (string)ht["s_SMTPAddress"];
				folder.Items[pos++].Ctrl.Value = (int)ht["i_SMTPPort"];
				folder.Items[pos++].Ctrl.Value = (string)ht["s_SMTPFrom"];
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_SMTPUseAuthorization"] == 0);
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_SMTPUseSSLAuthorization"] == 0);
				folder.Items[pos++].Ctrl.Value = (string)ht["s_SMTPLogin"];
				folder.Items[pos++].Ctrl.Value = (string)ht["s_SMTPPassword"];
				++pos;
				folder.Items[pos++].Ctrl.Value = (string)ht["s_EmailAttachDir"];
				++pos;

				folder = List.Folders[++folderIndex];
				pos = 0;
				var cmi_3 = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2);
				// Unlike the enum combos, the provider lookup wraps a raw int. When IndexOf finds
				// no matching item (it returns -1), the first list item is selected instead.
				ind = cmi_3.Properties.Items.IndexOf(new CObjectString((int)ht["i_SMSProvider"]));
				if (ind < 0 || ind >= cmi_3.Properties.Items.Count)
				{
					ind = 0;
				}
				folder.Items[pos].Ctrl.Value = cmi_3.Properties.Items[ind];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_SMSLogin"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_SMSPassword"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_SMSIncomingNumber"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_SMSDefaultOutNumber"];
				++pos;
				++pos;

				folder = List.Folders[++folderIndex];
				pos = 0;
				// These items are set by fixed index with index 5 left out, so the five server
				// fields and the proxy fields are separated by one item that receives nothing.
				folder.Items[0].Ctrl.Value = (string)ht["s_ICQServerAddress"];
				folder.Items[1].Ctrl.Value = (int)ht["i_ICQServerPort"];
				folder.Items[2].Ctrl.Value = (int)ht["i_ICQPoolTimeSec"];
				folder.Items[3].Ctrl.Value = (string)ht["s_UIN"];
				folder.Items[4].Ctrl.Value = (string)ht["s_UINPassword"];
				folder.Items[6].Ctrl.Value = !((int)ht["b_ICQUseProxy"] == 0);
				folder.Items[7].Ctrl.Value = (EIMProxyProtocol)(int)ht["e_ICQServerProtocol"];
				folder.Items[8].Ctrl.Value = (string)ht["s_ICQProxyAddress"];
				folder.Items[9].Ctrl.Value = (int)ht["i_ICQProxyPort"];
				folder.Items[10].Ctrl.Value = !((int)ht["b_ICQProxyUseAuthorization"] == 0);
				folder.Items[11].Ctrl.Value = (string)ht["s_ICQProxyLogin"];
				folder.Items[12].Ctrl.Value = (string)ht["s_ICQProxyPassword"];

				folder = List.Folders[++folderIndex];
				pos = 0;
				// This folder uses the same fixed layout as the previous one, with index 5
				// skipped, for its own server and proxy keys.
				folder.Items[0].Ctrl.Value = (string)ht["s_JbServerAddress"];
				folder.Items[1].Ctrl.Value = (int)ht["i_JbServerPort"];
				folder.Items[2].Ctrl.Value = (int)ht["i_JbPoolTimeSec"];
				folder.Items[3].Ctrl.Value = (string)ht["s_JID"];
				folder.Items[4].Ctrl.Value = (string)ht["s_JIDPassword"];
				folder.Items[6].Ctrl.Value = !((int)ht["b_JbUseProxy"] == 0);
				folder.Items[7].Ctrl.Value = (EIMProxyProtocol)(int)ht["e_JbServerProtocol"];
				folder.Items[8].Ctrl.Value = (string)ht["s_JbProxyAddress"];
				folder.Items[9].Ctrl.Value = (int)ht["i_JbProxyPort"];
				folder.Items[10].Ctrl.Value = !((int)ht["b_JbProxyUseAuthorization"] == 0);
				folder.Items[11].Ctrl.Value = (string)ht["s_JbProxyLogin"];
				folder.Items[12].Ctrl.Value = (string)ht["s_JbProxyPassword"];

				folder = List.Folders[++folderIndex];
				pos = 0;
				folder.Items[pos].Ctrl.Value = (string)ht["s_YandexSpeechKitOAuth"];
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_YandexSpeechKitFolderId"];
				++pos;
				// One trailing item in this folder is skipped before moving to the next folder.
				++pos;
				folder = List.Folders[++folderIndex];
				pos = 0;
				folder.Items[pos++].Ctrl.Value = (string)ht["s_BpiumURL"];
				folder.Items[pos++].Ctrl.Value = (string)ht["s_BpiumLogin"];
				folder.Items[pos++].Ctrl.Value = (string)ht["s_BpiumPassword"];
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_BpiumRecache"] == 0);
				// RefreshData is called on the field named bpium after the four fields above have
				// been set.
				bpium.RefreshData();
				
				folder = List.Folders[++folderIndex];
				pos = 0;
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_AskSavePropsWhenTabChange"] == 0);
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_TryPingInMap"] == 0);
				// This item and the two on later lines receive true when their stored flag is 0,
				// the reverse of the other b_ conversions in this folder.
				folder.Items[pos++].Ctrl.Value = ((int)ht["b_ResourceModuleShowStat"] == 0);
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_ResourceModuleShowLines"] == 0);
				folder.Items[pos++].Ctrl.Value = ((int)ht["b_ClientResourcesCanDragVirtualLines"] == 0);
				folder.Items[pos++].Ctrl.Value = ((int)ht["b_AllowEmptyLunchReason"] == 0);
				// After this ring notification combo, the next position is skipped before the
				// mobile statistics item.
				var cmi_C36_1 = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2); int ind_C36_2 = cmi_C36_1.Properties.Items.IndexOf(new CObjectString((ERingNotifyMode)(int)ht["e_RingNotify"])); folder.Items[pos].Ctrl.Value = cmi_C36_1.Properties.Items[ind_C36_2];
				++pos;
				++pos;
				folder.Items[pos++].Ctrl.Value = !((int)ht["b_ShowMobileStatModules"] == 0);
				// Convert is used here instead of direct casts. A null entry gives 0 and so false
				// for the flag, and an empty string for the two texts. The three values are then
				// passed together as one object array to a single item.
				bool boolValueC36_1 = Convert.ToBoolean(!(Convert.ToInt32(ht["b_ShowAdditionalMenu"]) == 0));
				string stringMenuItemName = Convert.ToString(ht["s_MenuItemName"]);
				string stringMenuWebAddress = Convert.ToString(ht["s_MenuItemWebAddress"]);
				folder.Items[pos++].Ctrl.Value = new object[] { boolValueC36_1, stringMenuItemName, stringMenuWebAddress };
				folder.Items[pos++].Ctrl.Value = (string)ht["s_ExtModulesName"];
				// The stored password is shown only when blocking is on; otherwise the item's
				// value is set to an empty string.
				bool blockAdmin = !((int)ht["b_BlockAdmin"] == 0);
				folder.Items[pos].Ctrl.Checked = blockAdmin;
				if (blockAdmin)
				{
					folder.Items[pos].Ctrl.Value = (string)ht["s_BlockAdminPass"];
				}
				else
				{
					folder.Items[pos].Ctrl.Value = "";
				}
				++pos;

				folder = List.Folders[++folderIndex];
				pos = 0;

				// Whether the next folder holds the three extra server fields depends on the
				// current license. If there is no license, or the integration count for the given
				// id is 0, those fields are skipped. The work time folder then becomes the current
				// one without another folder step.
				bool isVisible = false;
				if (ClientStatic.CurrentLic != null)
				{
					string guid1cde6e3 = "1CDE6E3FD-DF28-4FB1-808E-7D36707C0577";
					int cnt = ClientStatic.CurrentLic.CurrentParams.GetIntegrationCountById(guid1cde6e3);
					if (cnt > 0)
						isVisible = true;
				}
				if (isVisible)
				{
					folder.Items[pos++].Ctrl.Value = (string)ht["s_Sysalix1cServerURI"];
					folder.Items[pos++].Ctrl.Value = (string)ht["s_Sysalix1cServerLogin"];
					folder.Items[pos++].Ctrl.Value = (string)ht["s_Sysalix1cServerPass"];
					// Only when the extra fields are present is the next folder fetched, so
					// folderIndex matches the panel whether or not that folder exists.
					folder = List.Folders[++folderIndex];
					pos = 0;
				}
				// The work time and holiday objects are passed uncast, as one two-element
				// ArrayList.
				folder.Items[pos].Ctrl.Value = new ArrayList() { ht["o_WorkTime"], ht["o_HolidaysSettings"] };

				folder = List.Folders[++folderIndex];
				pos = 0;
				// The first item receives a single 28-element array whose order the receiving
				// editor depends on. It holds 9 recording flags, the directory length, 7 start and
				// stop time pairs, the pack-at-moment flag, the codec, the thread count and the
				// stereo mode. Item 1 is not filled here.
				folder.Items[0].Ctrl.Value = new object[] {
					!((int)ht["b_Recording_PackGsm"] == 0),
					!((int)ht["b_Recording_Mix"] == 0),
					!((int)ht["b_Recording_d1"] == 0),
					!((int)ht["b_Recording_d2"] == 0),
					!((int)ht["b_Recording_d3"] == 0),
					!((int)ht["b_Recording_d4"] == 0),
					!((int)ht["b_Recording_d5"] == 0),
					!((int)ht["b_Recording_d6"] == 0),
					!((int)ht["b_Recording_d7"] == 0),
					(int)ht["i_Recording_BackDirLen"],
					(DateTime)ht["d_Recording_Start1"],
					(DateTime)ht["d_Recording_Stop1"],
					(DateTime)ht["d_Recording_Start2"],
					(DateTime)ht["d_Recording_Stop2"],
					(DateTime)ht["d_Recording_Start3"],
					(DateTime)ht["d_Recording_Stop3"],
					(DateTime)ht["d_Recording_Start4"],
					(DateTime)ht["d_Recording_Stop4"],
					(DateTime)ht["d_Recording_Start5"],
					(DateTime)ht["d_Recording_Stop5"],
					(DateTime)ht["d_Recording_Start6"],
					(DateTime)ht["d_Recording_Stop6"],
					(DateTime)ht["d_Recording_Start7"],
					(DateTime)ht["d_Recording_Stop7"],
					!((int)ht["b_RecordingPackAtMoment"] == 0),
					(int)ht["e_Recording_Codec"],
					(int)ht["i_MixerMomentThreadCount"],
					(int)ht["e_Recording_StereoMode"]
				};
				folder.Items[2].Ctrl.Value = (int)ht["i_PBXDeleteStatRecordsDays"];
				// These flags use a greater-than-zero test, so a stored -1 gives false here, while
				// the nonzero test used elsewhere would give true.
				folder.Items[3].Ctrl.Value = ((int)ht["b_PBXDeleteStatRecords"] > 0);
				folder.Items[4].Ctrl.Value = ((int)ht["b_PBXDropFiles"] > 0);

				folder.Items[5].Ctrl.Value = (int)ht["i_CCDeleteStatRecordsDays"];
				folder.Items[6].Ctrl.Value = ((int)ht["b_CCDeleteStatRecords"] > 0);
				folder.Items[7].Ctrl.Value = ((int)ht["b_CCDropFiles"] > 0);

				// One folder is skipped entirely before the device and logging folder.
				++folderIndex;
				folder = List.Folders[++folderIndex];
				pos = 0;
				// Declared here but assigned only in the next folder, where it receives the
				// auto-optimize time pair.
				DateTime[] autoOptimizeDbValue = null;
				var cmi_C37_1 = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2); int ind_C37_2 = cmi_C37_1.Properties.Items.IndexOf(new CObjectString((EDeviceErrorAction)(int)ht["e_DeviceErrorAction"])); folder.Items[pos].Ctrl.Value = cmi_C37_1.Properties.Items[ind_C37_2];
				++pos;
				folder.Items[pos].Ctrl.Value = (int)ht["i_TcpListenerPort"];
				++pos;
				// This item takes only a checkbox, set when the stored int is greater than zero.
				folder.Items[pos].Ctrl.Checked = ((int)ht["b_WaitForConv0BeforeRestart"]) > 0;
				++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_UseIvr_Restart"] == 0);
				folder.Items[pos].Ctrl.Value = (string)ht["s_IvrServiceName_Restart"];
				++pos;
				// Two items are skipped between the restart script and the debug string.
				++pos;
				++pos;
				folder.Items[pos].Ctrl.Value = (string)ht["s_ServiceDebugStr"];
				++pos;
				var cmi_C37_13 = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2); int ind_C37_14 = cmi_C37_13.Properties.Items.IndexOf(new CObjectString((EResourceLogType)(int)ht["e_LogResourceUsage"])); folder.Items[pos].Ctrl.Value = cmi_C37_13.Properties.Items[ind_C37_14];
				++pos;
				var cmi_C37_15 = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2); int ind_C37_16 = cmi_C37_15.Properties.Items.IndexOf(new CObjectString((EPerformanceLogType)(int)ht["e_LogPerformanceCounters"])); folder.Items[pos].Ctrl.Value = cmi_C37_15.Properties.Items[ind_C37_16];
				++pos;
				var cmi_C37_17 = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2); int ind_C37_18 = cmi_C37_17.Properties.Items.IndexOf(new CObjectString((ETactatorLogType)(int)ht["e_LogTactatorUsage"])); folder.Items[pos].Ctrl.Value = cmi_C37_17.Properties.Items[ind_C37_18];
				++pos;
                
                folder = List.Folders[++folderIndex];
                pos = 0;
                // The thread limit item takes the flag as its checkbox and the count as its value.
                folder.Items[pos].Ctrl.Checked = ((int)ht["b_LimitDbThreads"]) > 0;
                folder.Items[pos].Ctrl.Value = (int)ht["i_LimitDbThreads"];
                ++pos;
                folder.Items[pos].Ctrl.Checked = ((int)ht["b_BackupScriptXmlOnly"]) > 0;
                // After the backup option, one item is skipped before the auto-optimize item.
                ++pos;
                ++pos;
				folder.Items[pos].Ctrl.Checked = !((int)ht["b_AutoOptimizeDb"] == 0);
				// The auto-optimize item receives a two-element array: the stored time of day, and
				// the current moment taken when this line runs.
				autoOptimizeDbValue = new DateTime[2] { (DateTime)ht["d_AutoOptimizeDbTime"], DateTime.Now };
				folder.Items[pos].Ctrl.Value = autoOptimizeDbValue;
				++pos;
				// Two items are skipped between auto-optimize and the first database feature
				// switch.
				++pos;
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_EnableDBCubeOperators"] == 0);
				++pos;
				// The cube timer is stored in seconds and shown divided by 60 with integer
				// division, so 90 shows as 1.
				folder.Items[pos].Ctrl.Value = (int)ht["i_DBCubeTimerSec"]/60;
				++pos;
                // The cube queue checkbox is forced off when the stored usage is None, whatever
                // b_EnableDBQueue holds. The combo cannot show None and shows Auto instead. For
                // example, e_UseCCCubeQueue = None and b_EnableDBCubeQueue = 1 give an unticked
                // box with Auto selected. The box must be computed before cubeQueue is replaced.
                ECubeQueueUsage cubeQueue = (ECubeQueueUsage)(int)ht["e_UseCCCubeQueue"];
                bool dbcubequeue = !((int)ht["b_EnableDBCubeQueue"] == 0);
                if(cubeQueue == ECubeQueueUsage.None) dbcubequeue = false;
                folder.Items[pos].Ctrl.Value = dbcubequeue; 
				++pos;
                if (cubeQueue == ECubeQueueUsage.None) cubeQueue = ECubeQueueUsage.Auto;
                var cmi_cubequeue = (folder.Items[pos].Ctrl.MainControl as lanvariaComboBox2); int ind_cubequeue = cmi_cubequeue.Properties.Items.IndexOf(new CObjectString(cubeQueue)); folder.Items[pos].Ctrl.Value = cmi_cubequeue.Properties.Items[ind_cubequeue];
                ++pos;
                folder.Items[pos].Ctrl.Value = !((int)ht["b_EnableDBTalkAlgorythm"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_EnableDBUserNotifies"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_EnableDBControlEvents"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_EnableDBUpdateTaskStateOnEveryResult"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_EnableDBRefreshContactInfoInDirectDbMode"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_SaveDBMissedCalls"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_SaveDBFailedCalls"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_SaveDBRingTime"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_SaveDBAllDTMF"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_SaveDBAllDTMFInt"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_SaveChangeHistoryLog"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_ComputeVoicePercentage"] == 0);
				++pos;
				folder.Items[pos].Ctrl.Value = !((int)ht["b_ComputeVoiceMap"] == 0);
				++pos;
				

				folder = List.Folders[++folderIndex];
				pos = 0;
				// The first item here is handled by keycontrol reloading its own information, and
				// nothing from ht is used for it.
				keycontrol.ReloadInfo();
				++pos;
				folder.Items[pos].Ctrl.Checked = ((int)ht["b_LicNotifyBeforePeriodStop"]) > 0;
				++pos;
				// The auto-confirm checkbox exists when there is no license, or when
				// ProductUtil.IsIxtanix returns false for the license's general product code.
				// Otherwise it is absent, and the statistics checkbox takes its position.
				bool isShowAutoConfirmCheckBox = false;
				if (ClientStatic.CurrentLic == null)
				{
					isShowAutoConfirmCheckBox = true;
				}
				else
				{
					if (!ProductUtil.IsIxtanix(ClientStatic.CurrentLic.Registration.GeneralProductCode))
						isShowAutoConfirmCheckBox = true;
				}
				if (isShowAutoConfirmCheckBox)
				{
					folder.Items[pos].Ctrl.Checked = ((int)ht["b_AllowLicenseAutoConfirm"]) > 0;
					++pos;
				}
				folder.Items[pos].Ctrl.Checked = ((int)ht["b_AllowSendStatistics"]) > 0;
				++pos;
				folder.Items[pos].Ctrl.Checked = ((int)ht["b_ShowNews"]) > 0;
				++pos;
				// One item is skipped before the codec item, which receives a two-element array of
				// the G729 and H264 flags in that order.
				++pos;
				bool dbG729 = ((int)ht["b_UseG729"]) > 0;
				bool dbH264 = ((int)ht["b_UseH264"]) > 0;
				folder.Items[pos].Ctrl.Value = new object[] { dbG729, dbH264 };
				++pos;
				// These final steps leave folderIndex and pos past the last filled folder; nothing
				// reads them afterwards.
				++folderIndex;
				pos = 0;
			}
			finally
			{
				// Runs on both normal completion and exceptions, so the flag never stays set after
				// this method returns.
				m_IsSettingValues = false;
			}
		}
		#endregion
	}
}

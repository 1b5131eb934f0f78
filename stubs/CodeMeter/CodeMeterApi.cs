// Stand-in for the WIBU CodeMeter .NET API (WibuCmNET.dll), a hardware licence key.
// It holds only the members lanvaria's KeyManagerWIBU calls, and it behaves as a machine on which
// no CodeMeter key is plugged in: every access finds no key and the last error says so, so the
// product's key check stays in force and fails.
using System;

namespace CodeMeter
{
	public enum ErrorCodes
	{
		CERR_OKAY = 0,
		CERR_NO_KEY_FOUND = 200,
	}

	public enum CmAccessOption { CM_SINGLE_ENTRY }
	public enum CmGetBoxesOption { CM_GB_ANY_BOX }
	public enum CmGetInfoOption { CM_GE_INFO_FIRST_ENTRY_ONLY }
	public enum GlobalProgrammingOption { CM_CTRL_BOX }

	public class HCMSysEntry
	{
	}

	public class CmAccess
	{
		public enum Option : uint { CM_ACCESS_NOUSERLIMIT }
		public Option Ctrl;
		public uint FirmCode;
		public uint ProductCode;
	}

	public class CmBoxControl
	{
		public ushort IndicatorFlags;
	}

	public class CmProgramBoxControl
	{
		public enum Option : uint { CM_PROG_BOX_INDIC }
		public Option Ctrl;
		public ushort IndicatorFlags;
		public ushort Reserve;
	}

	public class CmBoxInfo
	{
		public uint SerialNumber;
	}

	public class CmEntryData
	{
		public uint Ctrl;
		public byte[] Data;
	}

	/// <summary>
	/// The key API: no key is present, so access gives no entry and the error is "no key found".
	/// </summary>
	public class Api
	{
		private ErrorCodes m_LastError = ErrorCodes.CERR_OKAY;

		public HCMSysEntry CmAccess(CmAccessOption option, CmAccess access)
		{
			m_LastError = ErrorCodes.CERR_NO_KEY_FOUND;
			return null;
		}

		public void CmProgram(HCMSysEntry entry, GlobalProgrammingOption option, byte[] data)
		{
			m_LastError = ErrorCodes.CERR_NO_KEY_FOUND;
		}

		public CmBoxInfo[] CmGetBoxes(HCMSysEntry entry, CmGetBoxesOption option)
		{
			m_LastError = ErrorCodes.CERR_NO_KEY_FOUND;
			return new CmBoxInfo[0];
		}

		public object CmGetInfo(HCMSysEntry entry, CmGetInfoOption option)
		{
			m_LastError = ErrorCodes.CERR_NO_KEY_FOUND;
			return new CmEntryData[0];
		}

		public void CmRelease(HCMSysEntry entry)
		{
		}

		public ErrorCodes CmGetLastErrorCode()
		{
			return m_LastError;
		}
	}
}

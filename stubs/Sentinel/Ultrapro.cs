// Stand-in for the Sentinel UltraPro .NET wrapper over the native key driver, a hardware licence
// key. It holds only the members lanvaria's KeyManagerSent calls and behaves as a machine on which
// no Sentinel key is plugged in: the library starts, but no licence, cell or key type is found,
// so the product's key check stays in force and fails.
using System;

public class Ultrapro
{
	/// <summary>The status every key access answers: no key unit was found.</summary>
	public const UInt16 SP_UNIT_NOT_FOUND = 3;

	public UInt16 SFNTsntlInitialize() { return 0; }
	public UInt16 SFNTsntlSetProtocol(int protocol) { return 0; }
	public UInt16 SFNTsntlSetContactServer(string server) { return 0; }
	public UInt16 SFNTsntlSetSharedLicense(int mode, string reserved) { return 0; }
	public void SFNTsntlCleanup() { }

	public UInt16 SFNTsntlGetLicense(UInt16 developerId, UInt16 designId, UInt16 reserved) { return SP_UNIT_NOT_FOUND; }
	public UInt16 SFNTsntlReleaseLicense(int licenseHandle, ref UInt16 numUserLicense) { return SP_UNIT_NOT_FOUND; }

	public UInt16 SFNTsntlReadString(int cellAddress, byte[] buffer, UInt16 length) { return SP_UNIT_NOT_FOUND; }
	public UInt16 SFNTsntlReadValue(int cellAddress, out UInt32 value) { value = 0; return SP_UNIT_NOT_FOUND; }
	public UInt16 SFNTsntlGetKeyType(out UInt16 family, out UInt16 formFactor, out UInt16 memorySize)
	{
		family = 0; formFactor = 0; memorySize = 0;
		return SP_UNIT_NOT_FOUND;
	}
	public UInt16 SFNTsntlDecrementCounter(int cellAddress, UInt16 writePassword, UInt16 decrement) { return SP_UNIT_NOT_FOUND; }
	public UInt16 SFNTsntlWriteValue(int cellAddress, UInt32 data, byte accessCode, UInt16 writePassword) { return SP_UNIT_NOT_FOUND; }
	public UInt16 SFNTsntlUnlockData(int cellAddress, UInt16 writePassword, UInt16 overwritePassword1, UInt16 overwritePassword2) { return SP_UNIT_NOT_FOUND; }
	public UInt16 SFNTsntlLockData(int cellAddress, UInt16 writePassword) { return SP_UNIT_NOT_FOUND; }
}

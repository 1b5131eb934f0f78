/*
 * Contract for a key device: taking and releasing a license, reading memory cells and IDs, and
 * writing, counting down, locking and unlocking cells.
 */
namespace lanvaria.KeyManager
{
    public interface IKeyManager
    {
        void Logoff();
        int DsnId { get; }
        int DsnN { get; }
        int GetLicense();
        /// <summary>
        /// ulic is passed by ref, so the implementation may change the caller's variable.
        /// </summary>
        int ReleaseLicense(ref ushort ulic);
        int InitFirstCall();
        int InitApi();
        int TryOtherContactServer();
        int ReadString(int celladdress, byte[] buffer, ushort length);
        /// <summary>
        /// Methods other than Logoff return an int status, and the read methods hand their values
        /// back through out parameters.
        /// </summary>
        int ReadInt(int celladdress, out uint val);
        int ReadSerial(out uint val);
        int ReadDeveloperId(out uint val);
        int ReadDesignId(out uint val);
        int GetKeyType(out ushort family, out ushort factor, out ushort memorysize);
        int DecrementCounter(int celladdress, ushort wp, ushort decrementvalue);
        int WriteValue(int celladdress, uint data, byte flag, ushort wp);
        int Unlock(int celladdress, ushort wp, ushort owp1, ushort owp2);
        int Lock(int celladdress, ushort wp);
    }
}

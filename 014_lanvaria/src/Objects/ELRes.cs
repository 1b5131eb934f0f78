/*
 * Load results: Success is 0, followed by failures in the file, loading, encryption, format,
 * header and signatures.
 */
namespace lanvaria.Objects
{
    public enum ELRes
    {
        Success,
        FileNotExists,
        ExceptionLoad,
        ErrorFile,
        ErrorCode,
        ExceptionCrypt,
        WrongXmlFormat,
        WrongHeader,
        WrongSign1,
        WrongSign2,
    }
}

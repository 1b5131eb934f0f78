/*
 * Three modes with explicit values: Reader 0, Async 1, WriterThread 2.
 */
namespace Lanvaria.WebServerLibrary
{
    public enum ESendSyncThreadMode
    {
        Reader = 0,
        Async = 1,
        WriterThread=2
    }
}

/*
 * Line-based log output that can be flushed, closed and sized through Length.
 */
namespace lanvaria.LogServer.Object
{
    public interface ILogWriter
    {
        void WriteLine(string text);
        void Flush();
        void Close();
        long Length { get; }
    }
}

/*
 * Declares a log sink for plain, warning and error messages, plus Close.
 */
namespace Lanvaria.Common.Logging
{
    public interface ILog
    {
        void Write(string message, params object[] args);
        void Warning(string message, params object[] args);
        void Error(string message, params object[] args);
        void Close();
    }
}

/*
 * Line-based text log sink with flush, close and a length.
 */
using System;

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

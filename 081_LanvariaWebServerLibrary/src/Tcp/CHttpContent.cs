using System;

namespace Lanvaria.WebServerLibrary.Tcp
{
    /// <summary>
    /// Body of an HTTP request or response. The body is held in memory in ContentBytes;
    /// ContentFilePath names a file holding the body instead, and stays null for bodies read by
    /// this library.
    /// </summary>
    public class CHttpContent
    {
        public byte[] ContentBytes;
        public string ContentFilePath;

        public CHttpContent()
        {
            ContentBytes = new byte[0];
        }

        /// <summary>
        /// Keeps the caller's array itself; null means an empty body.
        /// </summary>
        public CHttpContent(byte[] content)
        {
            ContentBytes = content ?? new byte[0];
        }

        public int ContentLen
        {
            get { return ContentBytes.Length; }
        }

        /// <summary>
        /// Up to count bytes from the start of the body, as a new array.
        /// </summary>
        public byte[] GetFirstBytes(int count)
        {
            int len = Math.Min(count, ContentBytes.Length);
            byte[] res = new byte[len];
            Array.Copy(ContentBytes, res, len);
            return res;
        }
    }
}

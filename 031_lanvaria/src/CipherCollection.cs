/*
 * Holds HTTP message bodies and URL parts for the Tcp layer. CHttpContent keeps a body either as
 * an in-memory byte array or as a file path. Incoming chunks pass through AppendBytes into a
 * queue, spill into a temp file once more than 65,536 bytes sit in memory, and AppendFinalize
 * turns them into ContentBytes or a closed file with ContentLen set. Dispose finalizes any open
 * append stream and then deletes a temp file. CUrlData splits a URL string into protocol,
 * credentials, host, port, page and query, and rebuilds strings from them; the other classes only
 * hold fields.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace lanvaria
{
  namespace Tcp
  {

    public class CHttpContent : IDisposable
    {
      private long m_ContentLen;
      private byte[] m_ContentBytes;
      /// <summary>
      /// Marks the file at ContentFilePath as one created by AppendedFlushToDisk, which is the only
      /// case in which RemoveTemp deletes it.
      /// </summary>
      private volatile bool m_ContentFileIsTemp = false;
      /// <summary>
      /// When set, GetFirstBytes reads only the window of ReadLength bytes that starts at offset
      /// ReadFrom.
      /// </summary>
      private bool m_ReadPartial = false;
      private int m_ReadFrom = 0;
      private int m_ReadLength = 0;
      /// <summary>
      /// Chunks from AppendBytes wait here until AppendedFlushToDisk writes them to the file or
      /// AppendFinalize joins them into one array.
      /// </summary>
      private System.Collections.Concurrent.ConcurrentQueue<byte[]> m_AppendedBytes;
      private System.IO.FileStream m_AppendedFileStream;
      /// <summary>
      /// Total counts every appended byte, including flushed ones, and becomes ContentLen; Memory
      /// counts only bytes still queued and drops to 0 on each flush.
      /// </summary>
      private volatile int m_AppendedBytesTotal = 0;
      private volatile int m_AppendedBytesMemory = 0;

      public long ContentLen
      {
        get { return m_ContentLen; }
        set { m_ContentLen = value; }
      }
      public byte[] ContentBytes
      {
        get { return m_ContentBytes; }
        set { m_ContentBytes = value; }
      }
      public string ContentFilePath
      {
        get { return m_ContentFilePath; }
        set { m_ContentFilePath = value; }
      }
      public bool ContentFileIsTemp
      {
        get { return m_ContentFileIsTemp; }
        set { m_ContentFileIsTemp = value; }
      }
      public bool ReadPartial
      {
        get { return m_ReadPartial; }
        set { m_ReadPartial = value; }
      }
      public int ReadFrom
      {
        get { return m_ReadFrom; }
        set { m_ReadFrom = value; }
      }
      public int ReadLength
      {
        get { return m_ReadLength; }
        set { m_ReadLength = value; }
      }

      /// <summary>
      /// Prefers the in-memory array, then the file path, else returns an empty array.
      /// </summary>
      public byte[] GetFirstBytes(int count)
      {
        if (m_ContentBytes != null)
        {
          if (m_ReadPartial)
          {
            // Example: with a 12-byte array, ReadFrom 10, ReadLength 5 and count 100, copy =
            // min(min(100, 5), 12 - 10) = 2 bytes taken from index 10; Max(0, ...) gives an empty
            // result when ReadFrom is past the end.
            int copy = Math.Min(Math.Min(count, m_ReadLength), Math.Max(0, m_ContentBytes.Length - m_ReadFrom));
            byte[] result = new byte[copy];
            if (copy > 0)
              Array.Copy(m_ContentBytes, m_ReadFrom, result, 0, copy);
            return result;
          }
          else if (m_ContentBytes.Length <= count)
            return m_ContentBytes;
          byte[] result2 = new byte[count];
          Array.Copy(m_ContentBytes, 0, result2, 0, count);
          return result2;
        }
        else if (!string.IsNullOrEmpty(m_ContentFilePath))
        {
          if (m_ReadPartial)
            return lanvaria.Objects.FileOperator.GetFileData(m_ContentFilePath, m_ReadFrom, Math.Min(count, m_ReadLength)) ?? new byte[0];
          else
            return lanvaria.Objects.FileOperator.GetFileData(m_ContentFilePath, 0, count) ?? new byte[0];
        }
        else
          return new byte[0];
      }

      public void RemoveTemp()
      {
        // A path set by a caller with the temp flag false is left on disk.
        if (!string.IsNullOrEmpty(m_ContentFilePath) && m_ContentFileIsTemp)
        {
          if (System.IO.File.Exists(m_ContentFilePath))
          {
            // A failed delete is ignored, but the path and flag are still cleared, so a later call
            // does not retry.
            try
            { System.IO.File.Delete(m_ContentFilePath);}
            catch { }
          }
          m_ContentFilePath = "";
          m_ContentFileIsTemp = false;
        }
      }

      /// <summary>
      /// Starts as an empty string so the IsNullOrEmpty checks treat "no file" the same before any
      /// path is set.
      /// </summary>
      private string m_ContentFilePath = "";

      public CHttpContent()
        : base()
      {
      }

      public CHttpContent(byte[] bytes)
        : base()
      {
        // A null argument leaves the body empty with ContentLen 0.
        if (bytes != null)
        {
          m_ContentBytes = bytes;
          m_ContentLen = bytes.Length;
          m_ReadPartial = false;
        }
      }

      /// <summary>
      /// The finalizer calls the same Dispose without touching the appended stream, which may
      /// already be finalized, so a body that was never disposed still gets its temp file deleted
      /// when possible.
      /// </summary>
      ~CHttpContent()
      {
        m_AppendedFileStream = null;
        // With the stream nulled first, Dispose skips the flush-and-finalize branch, so queued
        // chunks are not written and only RemoveTemp runs.
        Dispose();
      }

      public void Dispose()
      {
        if (m_AppendedFileStream != null) //если они Appended тогда все зависит от AppendFinalize()
        {
          // Queued chunks reach the file first, AppendFinalize then closes it and resets the
          // append state, and RemoveTemp below deletes that temp file.
          AppendedFlushToDisk();
          AppendFinalize();
        }
        RemoveTemp();
        // ContentLen keeps its value after the array reference is dropped.
        m_ContentBytes = null;
      }

      public void AppendBytes(byte[] bytes)
      {
        if (m_AppendedBytes == null)
          m_AppendedBytes = new System.Collections.Concurrent.ConcurrentQueue<byte[]>();
        // bytes must not be null, since its Length is read after it is queued.
        m_AppendedBytes.Enqueue(bytes);
        m_AppendedBytesMemory += bytes.Length;
        m_AppendedBytesTotal += bytes.Length;
        // The test is strictly greater, so exactly 65,536 bytes stay in memory. Example: three
        // 30,000-byte chunks reach 90,000 on the third, which flushes the queue and leaves Memory
        // 0 and Total 90,000.
        if (m_AppendedBytesMemory > 65536) //для больших выгружаем на диск
          AppendedFlushToDisk();
      }

      public void AppendFinalize()
      {
        try
        {
          // No append was ever made, so the body becomes an empty array of length 0.
          if (m_AppendedBytes == null && m_AppendedFileStream == null)
          {
            m_ContentLen = 0;
            m_ContentBytes = new byte[0];
          }
          else
          {
            m_ContentLen = m_AppendedBytesTotal;
            if (m_AppendedFileStream != null) //работа с файлом
            {
              // Writes the last queued chunks before closing. ContentFilePath stays set with the
              // temp flag true, and ContentBytes is not filled.
              if (m_AppendedBytesMemory > 0)
                AppendedFlushToDisk();
              m_AppendedFileStream.Close();
            }
            else //работа в памяти
            {
              // No flush happened on this path, so Memory equals Total and the array fits the
              // queued chunks exactly.
              m_ContentBytes = new byte[m_AppendedBytesMemory];
              byte[] bytes;
              int pos = 0;
              while (m_AppendedBytes.TryDequeue(out bytes))
              {
                Array.Copy(bytes, 0, m_ContentBytes, pos, bytes.Length);
                pos += bytes.Length;
              }
            }
          }
        }
        finally
        {
          // Runs even if closing throws, so the next AppendBytes always starts a new queue and
          // counts from zero.
          m_AppendedBytes = null;
          m_AppendedFileStream = null;
          m_AppendedBytesTotal = 0;
          m_AppendedBytesMemory = 0;
        }
      }

      private void AppendedFlushToDisk()
      {
        if (m_AppendedFileStream == null)
        {
          // The first flush creates the temp file and marks it as owned. Read sharing lets other
          // readers open the file while it is still being written.
          m_ContentFilePath = System.IO.Path.GetTempFileName();
          m_ContentFileIsTemp = true;
          m_AppendedFileStream = new System.IO.FileStream(m_ContentFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write, System.IO.FileShare.Read);
        }
        byte[] bytes;
        while (m_AppendedBytes.TryDequeue(out bytes))
        {
          m_AppendedFileStream.Write(bytes, 0, bytes.Length);
          // Each chunk is flushed as it is written, so the file on disk grows chunk by chunk.
          m_AppendedFileStream.Flush();
        }
        m_AppendedBytesMemory = 0;
      }

    }

    /// <summary>
    /// Holds per-request state: the socket, outgoing headers and body, and read settings. The value
    /// -1 in the length fields and an empty contenttype are the defaults.
    /// </summary>
    public class CHttpContext
    {
      public ISocketLike isock = null;
      public System.Collections.Specialized.StringCollection outheaders = null;
      public CHttpContent outcontent = null;
      public int timeout = 10000;
      public bool isChunked = false;
      public bool oneread = false;
      public int defaultcontentlen = -1;
      public int contentlength = -1;
      public string contenttype = "";

      public CHttpContext()
        : base()
      {
      }
    }

    public class CPartialData
    {
      public byte[] data;
      /// <summary>
      /// Keeps the passed array reference as it is.
      /// </summary>
      public CPartialData(byte[] initialdata)
      {
        data = initialdata;
      }
    }

    public class CWebSocketServerHandshakeContext
    {
      public string[] AllowedProtos;
      public CHttpAuth AuthMode;
      public System.Collections.Specialized.StringCollection ReceivedHeaders;
      public CHttpContent ReceivedContent;

      public bool IsRedirectToTls = false;
      public bool RedirectThrough301Moved = false;

      public string WebSocketVersion = "";
      public string Proto = "";
      public string RedirectTlsPort = "";
      public string RedirectLocation = "";
      public string RedirectOrigin = "";

      /// <summary>
      /// Sets only the auth mode, allowed protocols, version and protocol; headers, content and
      /// redirect fields are left for the caller.
      /// </summary>
      public CWebSocketServerHandshakeContext(CHttpAuth authmode, string[] allowedprotos, string wsver, string proto)
      {
        AuthMode = authmode;
        AllowedProtos = allowedprotos;
        WebSocketVersion = wsver;
        Proto = proto;
      }
    }

    public class CUrlData
    {
      private string m_Proto = "http";
      private string m_Login = "";
      private string m_Password = "";
      private string m_Domain = "";
      private string m_Port = "80";
      private string m_Page = "/";
      private string m_Parameters = "";

      public CUrlData()
        : base()
      {
      }

      /// <summary>Протокол URL-запроса (без ://)</summary>
      public string Proto
      {
        get { return m_Proto; }
        set { m_Proto = value; }
      }

      /// <summary>Логин аутентификации для URL-запроса </summary>
      public string Login
      {
        get { return m_Login; }
        set { m_Login = value; }
      }

      /// <summary>Пароль аутентификации для URL-запроса</summary>
      public string Password
      {
        get { return m_Password; }
        set { m_Password = value; }
      }

      /// <summary>Домен (сервер) в URL</summary>
      public string Domain
      {
        get { return m_Domain; }
        set { m_Domain = value; }
      }

      /// <summary>TCP-порт в URL</summary>
      public string Port
      {
        get { return m_Port; }
        set { m_Port = value; }
      }

      /// <summary>Страница (ресурс) из URL</summary>
      public string Page
      {
        get { return m_Page; }
        set { m_Page = value; }
      }

      /// <summary>Параметры HTTP-запроса</summary>
      public string Parameters
      {
        get { return m_Parameters; }
        set { m_Parameters = value; }
      }

      /// <summary>Разобрать строку как URL с дефолтным протоколом http</summary>
      public static CUrlData ParseUrl(string url)
      {
        return ParseUrl(url, "http");
      }

      /// <summary>Разобрать строку как URL с переданным дефолтным протоколом</summary>
      public static CUrlData ParseUrl(string url, string defaultproto)
      {
        int pos = -1;
        CUrlData result = new CUrlData();
        string parsenow = url;
        pos = parsenow.IndexOf("://");
        if (pos >= 0)
        {
          // The protocol is lower-cased; without "://" the defaultproto is used as given.
          result.Proto = parsenow.Substring(0, pos).ToLower();
          parsenow = parsenow.Remove(0, pos + 3);
        }
        else
          result.Proto = defaultproto;
        // The first '@' before any '/' or '?' separates credentials, and the first ':' inside
        // them separates the password.
        pos = parsenow.IndexOf("@");
        int hostend = parsenow.IndexOfAny(new char[] { '/', '?' });
        // Example: in "a.com/u@b" the '@' is at index 7, after the '/' at 5, so no credentials are
        // split out.
        if (hostend >= 0 && pos > hostend)
          pos = -1;
        if (pos >= 0) //есть параметры аутентификации
        {
          result.Login = parsenow.Substring(0, pos).Trim();
          parsenow = parsenow.Remove(0, pos + 1);
          // Only the first ':' splits, so any later colons stay in the password.
          pos = result.Login.IndexOf(":"); //есть пароль
          if (pos >= 0)
          {
            result.Password = result.Login.Remove(0, pos + 1).Trim();
            result.Login = result.Login.Substring(0, pos).Trim();
          }
        }
        pos = parsenow.IndexOfAny(new char[] { '/', '?' }); //отделили домейн
        if (pos >= 0)
        {
          result.Domain = parsenow.Substring(0, pos).ToLower().Trim();
          parsenow = parsenow.Remove(0, pos + 1);
        }
        else
        {
          result.Domain = parsenow;
          parsenow = "";
        }
        pos = result.Domain.IndexOf(":");
        if (pos >= 0) //порт точно есть
        {
          result.Port = result.Domain.Remove(0, pos + 1).Trim();
          result.Domain = result.Domain.Substring(0, pos).Trim();
        }
        else //порта нет
        {
          switch (result.Proto)
          {
            case "http":
            case "ws":
              result.Port = "80";
              break;
            case "https":
            case "wss":
              result.Port = "443";
              break;
          }
        }
        // Everything after the first '?' becomes Parameters, with that '?' dropped.
        pos = parsenow.IndexOf("?"); //отделили страницу от параметров
        if (pos >= 0)
        {
          result.Page = parsenow.Substring(0, pos).Trim();
          result.Parameters = parsenow.Remove(0, pos + 1).Trim();
        }
        else
        {
          result.Page = parsenow.Trim();
          parsenow = "";
        }
        return result;
      }

      /// <summary>Собрать URL из данных класса</summary>
      public string BuildUrl()
      {
        System.Text.StringBuilder result = new System.Text.StringBuilder();
        result.Append(string.Format("{0}://", m_Proto));
        if (m_Login != "" && m_Password != "")
          result.Append(string.Format("{0}:{1}@", m_Login, m_Password));
        result.Append(m_Domain);
        if (m_Port != "")
          result.Append(string.Format(":{0}", m_Port));
        if (m_Page != "" && m_Page != "/")
          result.Append(string.Format("/{0}", m_Page.TrimStart(new char[] { '/' })));
        if (m_Parameters != "")
          result.Append(string.Format("?{0}", m_Parameters.TrimStart(new char[] { '?' })));
        return result.ToString();
      }

      /// <summary>Собрать только страницу и параметры (/page?params) из данных класса</summary>
      public string BuildPage()
      {
        // The page gets a '/' prefix as stored, so a parsed "chat" becomes "/chat". Empty query
        // parameters add nothing.
        System.Text.StringBuilder result = new System.Text.StringBuilder();
        if (m_Page != "" && m_Page != "/")
          result.Append(string.Format("/{0}", m_Page));
        else
          result.Append("/");
        if (m_Parameters != "")
          result.Append(string.Format("?{0}", m_Parameters));
        return result.ToString();
      }

      /// <summary>Собрать источник для HTTP/WS запроса</summary>
      public string BuildOrigin()
      {
        System.Text.StringBuilder result = new System.Text.StringBuilder();
        result.Append(string.Format("{0}://", m_Proto));
        result.Append(m_Domain);
        if (m_Port != "")
          result.Append(string.Format(":{0}", m_Port));
        return result.ToString();
      }

      /// <summary>Перевести строковый порт в число</summary>
      public ushort GetPort()
      {
        // A parseable Port string wins. Otherwise only http and https fall back to 80 and 443, so
        // "ws" with port "abc" gives 0.
        ushort pt = 0;
        switch (m_Proto)
        {
          case "http":
            pt = 80;
            break;
          case "https":
            pt = 443;
            break;
        }
        ushort parsed;
        if (ushort.TryParse(m_Port, out parsed))
          pt = parsed;
        return pt;
      }
    }

  } //namespace Tcp
} //namespace lanvaria

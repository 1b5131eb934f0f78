/*
 * Parses an HTTP request step by step from raw bytes pushed by a connection, moving a stage value
 * from waiting for a header, through reading a body, to a ready-to-handle or error stage.
 * PushIncomingBytes passes each buffer to the header or body reader that matches the current
 * stage. Each reader returns the bytes it did not consume, or null, so one buffer can carry a
 * header and the start of a body. Whenever a request is complete or has failed, the stage and
 * ErrorResult are set and the owning connection's PushQuery is called. Timers keyed on this
 * instance end bodies that have no declared length and turn stalled reads into errors, and Init
 * resets the state for the next request on the same connection.
 */
using lanvaria.LogServer;
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using lanvaria.Service;
using lanvaria.Objects;
using lanvaria.Tcp;
using lanvaria.Tcp.Binary;

namespace lanvaria.Tcp.WSEngine
{
  public class ReadHelper : IDisposable
  {
    /// <summary>
    /// Owning connection; every completion, error and timeout is reported through its PushQuery.
    /// </summary>
    private CHttpConnection m_Conn = null;
    
    /// <summary>
    /// The two header stages go to Read_Header and the two content stages to Read_Content; in any
    /// other stage PushIncomingBytes ignores incoming bytes.
    /// </summary>
    public enum HttpReadStage
    {
      None,
      WaitHeader,
      ReadHeader,
      WaitContent,
      ReadContent,
      BeforeHandle,
      WaitSendAnswer,
      Error
    }

    public HttpReadStage Stage
    {
      get;
      set;
    }

    public string ErrorResult
    {
      get;
      set;
    }

    /// <summary>
    /// Number of bytes held in BinaryData, kept by AppendBinaryData.
    /// </summary>
    public int ReadBytes
    {
      get;
      set;
    }

    /// <summary>
    /// Environment.TickCount at the last push, cast to uint.
    /// </summary>
    public uint LastDataTick
    {
      get;
      set;
    }

    /// <summary>
    /// Buffer for an incomplete header, chunk-size line or chunk terminator; null when nothing is
    /// pending.
    /// </summary>
    public byte[] BinaryData
    {
      get;
      set;
    }

    public TcpHeaderInfo Header
    {
      get;
      set;
    }

    public CHttpContent Content
    {
      get;
      set;
    }

    public CHttpConnection Conn
    {
      get
      {
        return m_Conn;
      }
    }

    public ReadHelper(CHttpConnection conn)
    {
      this.m_Conn = conn;
      this.Init();
    }

    /// <summary>
    /// Returns to waiting for a header and drops any partial buffer, header and content references.
    /// </summary>
    public void Init()
    {
      this.Stage = HttpReadStage.WaitHeader;

      this.BinaryData = null;
      this.ReadBytes = 0;
      this.Header = null;
      this.Content = null;
    }

    public void StartWaitQueryTimer(int timeoutms)
    {
      // Keep-alive wait between requests; on expiry Timer_NoQuery reports an error with an empty
      // ErrorResult.
      GlobalTimer.StartTimerSilent(this, timeoutms, new Action(this.Timer_NoQuery));
    }

    public void StopTimer()
    {
      GlobalTimer.StopTimer(this);
    }

    public EReadResult PushIncomingBytes(byte[] bytes)
    {
      this.LastDataTick = (uint) Environment.TickCount;

      try
      {
        // Each reader returns the leftover after what it consumed, which is fed back under the new
        // stage. For example, a header followed by 10 body bytes yields those 10 bytes, which go
        // to the content reader on the next pass.
        while (bytes != null)
        {
          switch (this.Stage)
          {
            case HttpReadStage.WaitHeader:
            case HttpReadStage.ReadHeader:
              bytes = this.Read_Header(bytes);
              break;

            case HttpReadStage.WaitContent:
            case HttpReadStage.ReadContent:
              bytes = this.Read_Content(bytes);
              break;

            // Ready, waiting-for-answer and error stages take no more input; any remaining bytes
            // are dropped.
            default:
              return EReadResult.None;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Write(ex.ToString());
        // Any exception while parsing becomes an error stage with an empty ErrorResult.
        this.Stage = HttpReadStage.Error;
        this.ErrorResult = "";
        this.m_Conn.PushQuery();
      }
      return EReadResult.None;
    }

    /// <summary>
    /// The first piece is stored by reference; later pieces are concatenated into a new array.
    /// Returns the total buffered length, e.g. 6 buffered and 4 new gives 10.
    /// </summary>
    private int AppendBinaryData(byte[] bytes)
    {
      int totalLength = 0;
      if (this.BinaryData != null)
      {
        byte[] previousData = this.BinaryData;
        this.BinaryData = new byte[previousData.Length + bytes.Length];
        Array.Copy(previousData, 0, this.BinaryData, 0, previousData.Length);
        Array.Copy(bytes, 0, this.BinaryData, previousData.Length, bytes.Length);
        this.ReadBytes += bytes.Length;
        totalLength = this.ReadBytes;
      }
      else
      {
        this.BinaryData = bytes;
        this.ReadBytes = bytes.Length;
        totalLength = bytes.Length;
      }
      return totalLength;
    }

    private byte[] Read_Header(byte[] bytes)
    {
      int totalLength = this.AppendBinaryData(bytes);
      if (totalLength >= 4)
      {
        byte[] data = this.BinaryData;
        // Only the new bytes, plus 3 before them, are scanned, because an end marker that spans
        // old and new data starts at most 3 bytes earlier. With 100 buffered and 20 new bytes,
        // indexes 97 to 116 of the 120 are checked.
        int searchFrom = Math.Max(data.Length - bytes.Length - 3, 0);
        int searchTo = data.Length - 4;
        int headerEnd = -1;
        for (int index = searchFrom; index <= searchTo; ++index)
        {
          // CR LF CR LF, the blank line that ends the header.
          if (data[index] == 13 && data[index + 1] == 10 && data[index + 2] == 13 && data[index + 3] == 10)
          {
            headerEnd = index;
            break;
          }
        }
        if (headerEnd >= 0)
        {
          this.BinaryData = null;
          int headerLength = headerEnd + 4;
          byte[] headerBytes;
          byte[] rest = null;
          // When the header fills the buffer exactly, it is used without copying and there is no
          // leftover.
          if (headerLength == data.Length)
          {
            headerBytes = data;
          }
          else
          {
            headerBytes = new byte[headerLength];
            Array.Copy(data, 0, headerBytes, 0, headerLength);
            rest = new byte[data.Length - headerLength];
            Array.Copy(data, headerLength, rest, 0, rest.Length);
          }
          // Splitting on both CR and LF and dropping empty entries leaves one entry per header
          // line.
          string[] strArray = Encoding.UTF8.GetString(headerBytes).Split(new char[]
          {
            '\r',
            '\n'
          }, StringSplitOptions.RemoveEmptyEntries);
          StringCollection SolvedHeaders = new StringCollection();
          SolvedHeaders.AddRange(strArray);
          TcpLog.Write(string.Format("Read header ({0}):\r\n\t{1}", this.m_Conn.RemoteEP, string.Join("\r\n\t", strArray)));
          TcpHeaderInfo hdr = TcpHeaderInfo.ParseHeaders(SolvedHeaders);
          if (hdr == null)
          {
            this.Stage = HttpReadStage.Error;
            this.ErrorResult = TcpConnection.http_400BadRequest;
            this.m_Conn.PushQuery();
            return null;
          }
          this.Header = hdr;
          // Only these methods are served; any other method gives 405.
          switch (hdr.Method.ToUpper())
          {
            case "CONNECT":
            case "POST":
            case "GET":
            case "PUT":
            case "HEAD":
              // The body mode is chosen in order: explicit length zero, positive length, chunked
              // encoding, then an implicit body. For example, a POST with a Content-Type but no
              // length or encoding falls to the implicit case.
              if (hdr.ContentLength == 0)
              {
                this.Stage = HttpReadStage.BeforeHandle;
                this.m_Conn.PushQuery();
                break;
              }
              if (hdr.ContentLength > 0)
              {
                this.Stage = HttpReadStage.WaitContent;
                this.m_ContentReadMode = EContentReadMode.Predefined;
                this.m_RemainContentLength = hdr.ContentLength;
                // Allows 30 seconds for the first body bytes; each later piece restarts the timer
                // with 10 seconds.
                GlobalTimer.StartTimerSilent(this, 30000, new Action(this.Timer_DefinedContent));
                break;
              }
              if (hdr.TransferEncoding.Trim().ToLower() == "chunked")
              {
                this.Stage = HttpReadStage.WaitContent;
                this.m_ContentReadMode = EContentReadMode.Chunked;
                GlobalTimer.StartTimerSilent(this, 30000, new Action(this.Timer_ChunkedContent));
                break;
              }
              // An implicit body applies to methods other than GET and CONNECT when a content type
              // is given or bytes follow the header. It ends once 100 ms pass with no new data.
              if (hdr.Method != "GET" && hdr.Method != "CONNECT" && (!string.IsNullOrEmpty(hdr.ContentType) || rest != null))
              {
                this.Stage = HttpReadStage.WaitContent;
                this.m_ContentReadMode = EContentReadMode.Undefined;
                GlobalTimer.StartTimerSilent(this, 100, new Action(this.Timer_UndefinedContent));
                break;
              }
              this.Stage = HttpReadStage.BeforeHandle;
              this.m_Conn.PushQuery();
              break;
            default:
              this.Stage = HttpReadStage.Error;
              this.ErrorResult = TcpConnection.http_405NotAllowed;
              this.m_Conn.PushQuery();
              return null;
          }
          // Bytes after the header, or null, go back to PushIncomingBytes for the next stage.
          return rest;
        }
        // With no end marker yet, up to 16536 buffered bytes wait for more input; beyond that the
        // request fails with 413.
        if (this.ReadBytes <= 16536)
          return null;
        TcpLog.Write(string.Format("Read too large header. Error ({0})", this.m_Conn.RemoteEP));
        this.Stage = HttpReadStage.Error;
        this.ErrorResult = TcpConnection.http_413RequestEntityTooLarge;
        this.m_Conn.PushQuery();
        return null;
      }
      return null;
    }

    public enum EContentReadMode
    {
      None,
      Predefined,
      Chunked,
      Undefined
    }

    /// <summary>
    /// Chosen in Read_Header from the parsed header and used by Read_Content for every later piece.
    /// </summary>
    public ReadHelper.EContentReadMode m_ContentReadMode;
    /// <summary>
    /// Body bytes still expected in explicit-length mode.
    /// </summary>
    private volatile int m_RemainContentLength;
    /// <summary>
    /// Data bytes still expected in the current chunk.
    /// </summary>
    private volatile int m_RemainChunkedPortionLength;
    /// <summary>
    /// True when the CRLF after a chunk's data, or after the zero-size line, must come next.
    /// </summary>
    private volatile bool m_RemainChunkedPortionRN;
    private volatile int m_ChunkedPartNum;
    private volatile int m_ChunkedPartLen;
    /// <summary>
    /// Set when a zero-size chunk is read; the body finishes once its CRLF arrives.
    /// </summary>
    private volatile bool m_ChunkedFinalized;

    private byte[] Read_Content(byte[] bytes)
    {
      if (this.Content == null)
        this.Content = new CHttpContent();

      try
      {
        switch (this.m_ContentReadMode)
        {
          case EContentReadMode.Predefined:
          {
            GlobalTimer.StartTimerSilent(this, 10000, new Action(this.Timer_DefinedContent));
            // For example, with 100 remaining and 30 arriving, the 30 are appended, 70 remain and
            // nothing is returned.
            if (bytes.Length < this.m_RemainContentLength)
            {
              this.Content.AppendBytes(bytes);
              this.m_RemainContentLength -= bytes.Length;
              return null;
            }
            byte[] rest = null;
            if (bytes.Length == this.m_RemainContentLength)
            {
              this.Content.AppendBytes(bytes);
              this.m_RemainContentLength = 0;
            }
            else
            {
              // For example, with 70 remaining and 100 arriving, 70 complete the body and the
              // other 30 are returned as leftover.
              int contentPartLength = this.m_RemainContentLength;
              byte[] contentPart = new byte[contentPartLength];
              Array.Copy(bytes, 0, contentPart, 0, contentPart.Length);
              this.Content.AppendBytes(contentPart);
              this.m_RemainContentLength = 0;
              rest = new byte[bytes.Length - contentPartLength];
              Array.Copy(bytes, contentPartLength, rest, 0, rest.Length);
            }
            this.Content.AppendFinalize();
            TcpLog.Write(string.Format("Read explicit content ({0}) {1} bytes", this.m_Conn.RemoteEP, this.Content.ContentLen));
            this.Stage = HttpReadStage.BeforeHandle;
            this.m_Conn.PushQuery();
            return rest;
          }
          case EContentReadMode.Chunked:
          {
            GlobalTimer.StartTimerSilent(this, 30000, new Action(this.Timer_ChunkedContent));
            if (this.m_RemainChunkedPortionLength > 0)
            {
              // When a piece exactly finishes the chunk, the trailing CRLF is expected next.
              if (bytes.Length <= this.m_RemainChunkedPortionLength)
              {
                this.Content.AppendBytes(bytes);
                this.m_RemainChunkedPortionLength -= bytes.Length;
                if (this.m_RemainChunkedPortionLength == 0)
                  this.m_RemainChunkedPortionRN = true;
                return null;
              }
              int portionLength = this.m_RemainChunkedPortionLength;
              byte[] portion = new byte[portionLength];
              Array.Copy(bytes, 0, portion, 0, portion.Length);
              this.Content.AppendBytes(portion);
              this.m_RemainChunkedPortionLength = 0;
              byte[] rest = new byte[bytes.Length - portionLength];
              Array.Copy(bytes, portionLength, rest, 0, rest.Length);
              this.m_RemainChunkedPortionRN = true;
              return rest;
            }
            if (this.m_RemainChunkedPortionRN)
            {
              int dataLength = this.AppendBinaryData(bytes);
              // Waits until at least 2 bytes are buffered before checking for the CRLF.
              if (dataLength < 2)
                return null;
              // Anything other than CRLF after the chunk data gives 400.
              if (this.BinaryData[0] != 13 || this.BinaryData[1] != 10)
              {
                this.Stage = HttpReadStage.Error;
                this.ErrorResult = TcpConnection.http_400BadRequest;
                this.m_Conn.PushQuery();
                return null;
              }
              this.m_RemainChunkedPortionRN = false;
              byte[] afterLineEnd = null;
              if (dataLength - 2 > 0)
              {
                afterLineEnd = new byte[dataLength - 2];
                Array.Copy(this.BinaryData, 2, afterLineEnd, 0, afterLineEnd.Length);
              }
              this.BinaryData = null;
              // A CRLF after the zero-size chunk completes the body.
              if (this.m_ChunkedFinalized)
              {
                this.Content.AppendFinalize();
                TcpLog.Write(string.Format("Read chunked content ({0}) {1} bytes", this.m_Conn.RemoteEP, this.Content.ContentLen));
                this.Stage = HttpReadStage.BeforeHandle;
                this.m_Conn.PushQuery();
              }
              else
                TcpLog.Write(string.Format("Read chunked content part {0} ({1}) {2} bytes", this.m_ChunkedPartNum, this.m_Conn.RemoteEP, this.m_ChunkedPartLen));
              return afterLineEnd;
            }
            this.AppendBinaryData(bytes);
            byte[] data = this.BinaryData;
            // CR is searched only at positions 0 to 10, so a size line longer than ten characters
            // fails with 400 once 12 bytes are buffered; with fewer bytes buffered it waits for
            // more.
            int lastIndex = Math.Min(10, data.Length - 2);
            int lineEnd = -1;
            for (int index = 0; index <= lastIndex; ++index)
            {
              if (data[index] == 13 && data[index + 1] == 10)
              {
                lineEnd = index;
                break;
              }
            }
            if (lineEnd < 0)
            {
              if (lastIndex <= 9)
                return null;
              this.Stage = HttpReadStage.Error;
              this.ErrorResult = TcpConnection.http_400BadRequest;
              this.m_Conn.PushQuery();
              return null;
            }
            string sizeText = Encoding.UTF8.GetString(data, 0, lineEnd);
            int chunkSize = -1;
            // The size text must parse wholly as hexadecimal, e.g. "1A" gives 26; a value above
            // 100000000 gives 400.
            if (!int.TryParse(sizeText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out chunkSize) || chunkSize > 100000000)
            {
              this.Stage = HttpReadStage.Error;
              this.ErrorResult = TcpConnection.http_400BadRequest;
              this.m_Conn.PushQuery();
              return null;
            }
            ++this.m_ChunkedPartNum;
            this.m_ChunkedPartLen = chunkSize;
            this.m_RemainChunkedPortionLength = chunkSize;
            // A zero size marks the last chunk and expects its CRLF right away, with no data.
            bool isLastChunk = chunkSize == 0;
            this.m_ChunkedFinalized = isLastChunk;
            this.m_RemainChunkedPortionRN = isLastChunk;
            this.BinaryData = null;
            // Bytes after the size line's CRLF are returned as the start of the chunk data.
            int restLength = data.Length - lineEnd - 2;
            if (restLength != 0)
            {
              byte[] rest = new byte[restLength];
              Array.Copy(data, lineEnd + 2, rest, 0, rest.Length);
              return rest;
            }
            return null;
          }
          case EContentReadMode.Undefined:
            // Every piece is appended and the 100 ms quiet timer restarted, so the body ends only
            // when input pauses.
            GlobalTimer.StopTimer(this);
            this.Content.AppendBytes(bytes);
            GlobalTimer.StartTimerSilent(this, 100, new Action(this.Timer_UndefinedContent));
            return null;
          default:
            return null;
        }
      }
      finally
      {
        // Runs after every branch, including early returns; a body over 105381888 bytes fails with
        // 413.
        if (this.Content.ContentLen > 105381888L)
        {
          this.Stage = HttpReadStage.Error;
          this.ErrorResult = TcpConnection.http_413RequestEntityTooLarge;
          this.m_Conn.PushQuery();
        }
      }
    }

    private void Timer_NoQuery()
    {
      TcpLog.Write(string.Format("Timeout keep-alive. Closing ({0})", this.m_Conn.RemoteEP));
      this.Stage = HttpReadStage.Error;
      // An empty ErrorResult marks a keep-alive timeout, the same value used for parse exceptions.
      this.ErrorResult = "";
      this.m_Conn.PushQuery();
    }

    private void Timer_HeaderTimeout()
    {
      TcpLog.Write(string.Format("Read header timeout. Error ({0})", this.m_Conn.RemoteEP));
      this.Stage = HttpReadStage.Error;
      // Header timeout, reported as 408.
      this.ErrorResult = TcpConnection.http_408RequestTimeout;
      this.m_Conn.PushQuery();
    }

    private void Timer_UndefinedContent()
    {
      // Content is still null when no body bytes arrived within the 100 ms; the request still goes
      // on with no body.
      if (this.Content != null)
      {
        this.Content.AppendFinalize();
        TcpLog.Write(string.Format("Read implicit content ({0}) {1} bytes", this.m_Conn.RemoteEP, this.Content.ContentLen));
      }
      else
        TcpLog.Write(string.Format("Implicit content not found ({0})", this.m_Conn.RemoteEP));
      this.Stage = HttpReadStage.BeforeHandle;
      this.m_Conn.PushQuery();
    }

    private void Timer_DefinedContent()
    {
      TcpLog.Write(string.Format("Read explicit content timeout. Error ({0})", this.m_Conn.RemoteEP));
      // No further explicit-length body bytes arrived within the timer's window; reported as 408.
      this.Stage = HttpReadStage.Error;
      this.ErrorResult = TcpConnection.http_408RequestTimeout;
      this.m_Conn.PushQuery();
    }

    private void Timer_ChunkedContent()
    {
      TcpLog.Write(string.Format("Read chunked content timeout. Error ({0})", this.m_Conn.RemoteEP));
      // No chunked body data arrived within 30 seconds; reported as 408.
      this.Stage = HttpReadStage.Error;
      this.ErrorResult = TcpConnection.http_408RequestTimeout;
      this.m_Conn.PushQuery();
    }

    public void Dispose()
    {
      // Stops the timer keyed on this instance before the body is disposed.
      this.StopTimer();
      if (this.Content != null)
      {
        this.Content.Dispose();
        this.Content = null;
      }
      this.Header = null;
    }
  }
}

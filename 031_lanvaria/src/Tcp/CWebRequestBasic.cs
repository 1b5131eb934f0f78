/*
 * Runs a request whose work is driven by messages posted to its own threaded queue.
 * RegisterMessage enqueues a message, and the queue passes it to OnQueueMessage. The subclass's
 * CheckInterrupt then decides whether that message ends the request. When it does, Finish stops
 * the timer, works out a result code and hands a hashtable of the collected state to the result
 * invoker.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using lanvaria.Objects;
using lanvaria.Service;
namespace lanvaria.Tcp
{
	public abstract class CWebRequestBasic
	{
		protected Guid m_Id = Guid.NewGuid();
		protected string m_Idhc = "";
		protected bool m_SaveUseCookies = true;
		protected string m_StartDomainURL = "";
		protected string m_DomainURL = "";
		protected int m_MaxRedirs = 20;
		protected string m_RedirectAddress = "";
		private ThreadedQueue m_Queue;

		protected Hashtable m_Data;
		protected string m_ResponseContent = "";
		protected string m_ResponseHeaders = "";

		protected volatile bool b_TimerStarted;
		protected bool m_ShouldReturn;
		protected Hashtable m_CookieDictionary;
		protected List<string> m_ExcLog = new List<string>();
		protected List<string> m_ComponentLog = new List<string>();
		protected List<string> m_ScriptLog = new List<string>();
		protected volatile int m_RedirectIteration;
		protected int m_ResultCode;
		protected MethodInvokerHash m_ResultInvoker;
		protected volatile bool m_IsTimeout;
		protected volatile bool m_IsAlreadyExited;
		protected volatile bool m_IsRequestAborted;
		protected int m_ErrorCode;
		public CWebRequestBasic()
		{
			this.m_Queue = new ThreadedQueue(new MethodInvokerObject(this.OnQueueMessage));
		}
		protected virtual void OnQueueMessage(object message)
		{
			bool flag = this.CheckInterrupt(message);
			if (flag)
			{
				this.Finish();
			}
		}
		protected abstract bool CheckInterrupt(object message);
		protected void RegisterMessage(object message)
		{
			this.m_Queue.RegisterMessage(message);
		}
		protected void Generate_Restart()
		{
			// The restart is only queued here, so any handling happens later in the subclass's
			// CheckInterrupt.
			this.RegisterMessage("XMLRequest_RestartPrepare");
		}
		protected void StartTimer(double intervalms, Delegate handler)
		{
			this.b_TimerStarted = true;
			// GlobalTimer is keyed by this instance, which is how StopTimer can cancel the same
			// timer without a handle.
			GlobalTimer.StartTimer(this, intervalms, handler);
		}
		protected void StopTimer()
		{
			this.b_TimerStarted = false;
			GlobalTimer.StopTimer(this);
		}
		protected Encoding GetCharset(string text, Encoding defenc)
		{
			string enc = "";
			var mCharsetEl = Regex.Match(text, "<meta(?:\\s+|\\s+.*['\\;\\s\"])content\\s*=\\s*['\"].*charset\\s*=\\s*['\"]?([^'\"]+)['\"]?['\"].*>", RegexOptions.IgnoreCase);
			var mCharsetXmlDeclaration = Regex.Match(text, "<\\?xml(?:\\s+|\\s+.*['\\;\\s\"])encoding\\s*=\\s*\"([^\"]+)\".*\\?>", RegexOptions.IgnoreCase);
			if (mCharsetEl.Success && mCharsetXmlDeclaration.Success)
			{
				// When both patterns match, the declaration whose captured value first occurs
				// earlier in the text wins. For example, a meta charset of utf-8 that appears
				// before an xml encoding of windows-1251 gives "UTF-8".
				if (text.IndexOf(mCharsetEl.Groups[1].Value) < text.IndexOf(mCharsetXmlDeclaration.Groups[1].Value))
				{
					enc = mCharsetEl.Groups[1].Value.ToUpper();
				}
				else
				{
					enc = mCharsetXmlDeclaration.Groups[1].Value.ToUpper();
				}
			}
			else if (mCharsetEl.Success)
			{
				enc = mCharsetEl.Groups[1].Value.ToUpper();
			}
			else if (mCharsetXmlDeclaration.Success)
			{
				enc = mCharsetXmlDeclaration.Groups[1].Value.ToUpper();
			}
			// If neither pattern matches, an empty name is passed, and the choice is left to
			// Utils.DefineCharset with defenc.
			return Utils.DefineCharset(enc, -1, defenc);
		}
		protected void Finish()
		{
			this.StopTimer();
			// A timeout takes precedence, so a timed-out request reports 1 even if m_ErrorCode is
			// nonzero; otherwise the code is 0 when there is no error and 2 when there is.
			if (this.m_IsTimeout)
			{
				this.m_ResultCode = 1;
			}
			else if (this.m_ErrorCode == 0)
			{
				this.m_ResultCode = 0;
			}
			else
			{
				this.m_ResultCode = 2;
			}
			Hashtable hashtable = new Hashtable();
			hashtable["domain"] = this.m_DomainURL;
			hashtable["id"] = this.m_Id;
			hashtable["errorcode"] = this.m_ErrorCode;
			hashtable["resultcode"] = this.m_ResultCode;
			hashtable["responsecontent"] = Crypt.ToB64(this.m_ResponseContent);
			hashtable["responseheaders"] = this.m_ResponseHeaders;
			hashtable["returnprepare"] = this.m_ShouldReturn;
			hashtable["cookies"] = this.m_CookieDictionary;
			hashtable["exclog"] = this.m_ExcLog;
			hashtable["scriptlog"] = this.m_ScriptLog;
			hashtable["componentlog"] = this.m_ComponentLog;
			try
			{
				if (this.m_ResultInvoker != null)
				{
					this.m_ResultInvoker.Invoke(hashtable);
				}
				// Clearing the invoker after a successful call means a repeated Finish does not
				// deliver the result twice.
				this.m_ResultInvoker = null;
			}
			catch (Exception e)
			{
				LogServer.Log.Write(e.ToString());
			}
		}
	}
}

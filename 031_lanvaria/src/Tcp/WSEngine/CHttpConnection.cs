/*
 * Each HTTP socket gets one of these objects. A ReadHelper collects the incoming bytes. PushQuery
 * hands a completed reader to a threaded queue shared by all connections and starts a fresh
 * reader. The queue calls OnQueueMessage for this connection's Id. That method answers read
 * errors, hands websocket upgrades to HttpProtocol, and replies to CONNECT. Any other request
 * becomes a WebRequestParam with decoded parameters, goes to OnRequestMulti, and its response is
 * written back. After a response the socket is either stopped or kept, with a 30000 wait timer
 * rearmed when the connection is idle.
 */
using System;
using System.Net;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Text;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using lanvaria.LogServer;
using lanvaria.Objects;
using lanvaria.Classes;
using lanvaria.Service;
using lanvaria.Tcp;
using lanvaria.Tcp.Binary;

namespace lanvaria.Tcp.WSEngine
{
	public class CHttpConnection : CBinaryTcpConnection
	{
		public HttpProtocol ProtoManager = null;
		public IPEndPoint RemoteEP = null;
		public Guid Id = Guid.NewGuid();
		/// <summary>
		/// Environment.TickCount cast to uint, so it wraps after about 49.7 days; it is refreshed
		/// each time a request is queued.
		/// </summary>
		public uint LastMessageTick = 0;
		public long RecvQueryCount = 0;
		public volatile bool Started = false;
		public object Tag = null;
		public object Tag1 = null;
		public object Tag2 = null;
		
		/// <summary>
		/// Shared by every CHttpConnection. Each instance subscribes under its own Id, so its
		/// finished readers come back to its own OnQueueMessage. The thread limit is read from
		/// HTTP_MaxThreadCount, with 50 passed as the fallback.
		/// </summary>
		static protected ThreadedSubscribedQueue ReadyQueryQueue = null;
		static CHttpConnection()
		{
			int maxthreadcount = Utils.IsNullInt(AppConfiguration.AppSettings["HTTP_MaxThreadCount"], 50);
			ReadyQueryQueue = new ThreadedSubscribedQueue(maxthreadcount, true);
		}
		
		public Hashtable Cache = null;
		
		public ReadHelper Reader = null;

		/// <summary>
		/// Counts readers taken from the queue, error ones included. Only the first may be treated
		/// as a websocket upgrade, and the value reaches the handler as readiteration.
		/// </summary>
		public int QueryIteration = 0;
		
		public WebServerListener Listener = null;
		
		public WebRequestMultiInvoker OnRequestMulti = null;

		public CHttpConnection()
		{
			Cache = new Hashtable();
			Reader = new ReadHelper(this);

			// The first request gets a 10000 wait, while idle waits between later requests use
			// 30000.
			Reader.StartWaitQueryTimer(10000);
			ReadyQueryQueue.Subscribe(Id, new MethodInvokerObject(OnQueueMessage));
		}
		
		/// <summary>
		/// Removes this Id from the shared queue that the constructor subscribed it to.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			
			if(Reader != null)
			{
				Reader.Dispose();
			}
			
			ReadyQueryQueue.Unsubscribe(Id);
		}
		
		/// <summary>
		/// Called when the current reader holds a full request. The timer stops, the filled reader
		/// is queued for this Id, and a new reader replaces it, so bytes that arrive meanwhile
		/// start the next request.
		/// </summary>
		public void PushQuery()
		{
			LastMessageTick = (uint)Environment.TickCount;

			lock(this)
			{
				Reader.StopTimer();
				ReadyQueryQueue.RegisterMessageFor(Id, Reader);
				Reader = new ReadHelper(this);
			}
		}
		
		private void OnQueueMessage(object msg)
		{
			ReadHelper readobj = msg as ReadHelper;
			
			// A reader still waiting for its header gets no response and is dropped here.
			if(readobj.Stage == ReadHelper.HttpReadStage.WaitHeader)
				return;
			
			TcpConnection tcp = new TcpConnection();

			try
			{
			
			if(UnderlyingSocket == null || !UnderlyingSocket.Connected)
				return;
			
			QueryIteration++;
			
			if(readobj.Stage == ReadHelper.HttpReadStage.Error)
			{
				if(!String.IsNullOrWhiteSpace(readobj.ErrorResult))
				{
					tcp.Sock_HttpSendResponse(UnderlyingSocket, readobj.ErrorResult);
				}
				tcp.SocketAutoStop(UnderlyingSocket);
				
				return;
			}
			
			// This is websocket
			if(QueryIteration <= 1 && readobj.Header.Upgrade.ToLower() == "websocket")
			{
				TcpLog.Write(String.Format("Found websocket ({0})", RemoteEP));
				
				// We are going to detach this connection and reuse as websocket
				
				TcpHeaderInfo tmphi = readobj.Header;
				CHttpContent tmphc = readobj.Content;
				
				// Header and content are taken out of readobj, which the finally block disposes.
				// The websocket hand-off then runs on its own thread, so the queue thread returns
				// at once.
				readobj.Header = null;
				readobj.Content = null;
				
				ResourceCounter.StartThread(
				    delegate()
				    {
				    	ProtoManager.PushConnectionToWebsocket(this, tmphi, tmphc, tcp);
				    }
				);
				
				return;
			}
			
			
			
			// Without a handler, the client gets a 500 and the socket is stopped.
			if(OnRequestMulti == null)
			{
				tcp.Sock_HttpSendResponse(UnderlyingSocket, TcpConnection.http_500InternalError);
				
				tcp.SocketAutoStop(UnderlyingSocket);
				return;
			}
			
			TcpLog.Write(String.Format("Processing http ({0}) i={1}", RemoteEP, QueryIteration));

			switch(readobj.Header.Method)
			{
				case "GET":
				case "POST":
				case "PUT":
				case "HEAD":
					break;
				// CONNECT is answered with 200 and never reaches the handler. The wait timer is
				// rearmed only when nothing more is queued for this Id and the current reader
				// holds no header and no bytes.
				case "CONNECT":
					tcp.Sock_HttpSendResponse(UnderlyingSocket, TcpConnection.http_200Connected);
					if(ReadyQueryQueue.GetSubscriberDelayedQueueCount(Id) == 0 && Reader.Header == null && Reader.ReadBytes == 0)
						Reader.StartWaitQueryTimer(30000);
					return;
				default:
					break;
			}

			// Defaults to closing. A Connection header containing keep-alive keeps the socket
			// open, subject to the handler's flags below.
			bool closeconnection = true;

			CHttpContent content = readobj.Content;
			if(content == null)
			{
				content = new CHttpContent();
			}

			string hconnection = readobj.Header.Connection.ToLower();
		
			if(hconnection.IndexOf("keep-alive") >= 0)
			{
				closeconnection = false;
			}
			else if(hconnection.IndexOf("close") >= 0)
			{
				closeconnection = true;
			}
			
			
			WebRequestParam param = new WebRequestParam();
			param.listenerport = ((IPEndPoint)UnderlyingSocket.LocalEndPoint).Port;
			param.page = readobj.Header.Page;
			param.pagefull = readobj.Header.PageFull;
			param.inheaders = readobj.Header.Headers;
			param.incontent = content;
			// Only the first 64 KB of the body are copied, and form parsing below reads only these
			// bytes.
			param.incontentbytes = content.GetFirstBytes(64 * 1024);
			param.readiteration = QueryIteration;
			param.connectionid = Id;
			param.UnderlyingSocket = UnderlyingSocket;
			param.remoteep = UnderlyingSocket.RemoteEndPoint as IPEndPoint;
			param.cache = Cache;
			param.pageparameters = readobj.Header.Parameters;
			param.Listener = Listener;

			string postquery = param.pageparameters;
			Encoding enc = Encoding.UTF8;
			
			// Query-string parameters take precedence. The body is parsed as a form only when the
			// URL has none and the Content-Type is a urlencoded type. The header name is matched
			// in lower case, but the type value is compared case-sensitively.
			if(postquery == "")
			{
				string ctype = "";
				for(int k = 0; k < readobj.Header.Headers.Count; k++)
				{
					if(readobj.Header.Headers[k].ToLower().StartsWith("content-type:"))
					{
						// 13 is the length of content-type: including the colon.
						ctype = readobj.Header.Headers[k].Remove(0, 13).Trim();
						break;
					}
				}
				
				if(
				    ctype.Equals("application/www-form-urlencoded") ||
				    ctype.StartsWith("application/www-form-urlencoded;") ||
				    ctype.Equals("application/x-www-form-urlencoded") ||
				    ctype.StartsWith("application/x-www-form-urlencoded;")
				  )
				{
					postquery = Encoding.UTF8.GetString(param.incontentbytes);
					
					// Example: application/x-www-form-urlencoded; charset=windows-1251; x=y is cut
					// after charset= and at the next ; to leave windows-1251. That encoding then
					// decodes the percent-escapes, with UTF-8 as the fallback.
					int charsetpos = ctype.IndexOf("charset=");
					if(charsetpos >= 0)
					{
						string charset = ctype.Remove(0, charsetpos + 8);
						charsetpos = charset.IndexOf(";");
						if(charsetpos >= 0)
						{
							charset = charset.Substring(0, charsetpos);
						}
						enc = Utils.DefineCharset(charset, Encoding.UTF8);
					}
				}
			}

			// Example: a=1&B=%20x&c&d=1=2 gives a mapped to 1 and b mapped to a space plus x. The
			// pair c is skipped because it has no =, and d=1=2 is skipped because it splits into
			// three parts. A repeated name keeps its last value in paramhash, while paramlist
			// keeps every pair.
			string[] paramAssosiated = postquery.Split('&');
			param.paramhash = new Hashtable();
			param.paramlist = new ArrayList();
			for(int k = 0; k < paramAssosiated.Length; k++)
			{
				string[] onePair = paramAssosiated[k].Split('=');
				if(onePair.Length == 2)
				{
					string paramName = onePair[0].Trim().ToLower();
					string paramVal = onePair[1].Trim();
					paramVal = Crypt.FromUrlEncode(paramVal, enc);
					
					param.paramhash[paramName] = paramVal;
					param.paramlist.Add(new string[]{paramName, paramVal});
				}
			}
			
			string httpstatus = OnRequestMulti(param);
			// An empty status from the handler means it put the status line into param.response
			// instead.
			if(httpstatus == "")
			{
				httpstatus = param.response;
			}
			StringCollection headers = param.outheaders;
			byte[] outcontentbytes = param.outcontentbytes;
			CHttpContent outcontent = param.outcontent;
			if(outcontent == null)
				outcontent = new CHttpContent(outcontentbytes);
			
			bool waitrepeatrequest = param.waitrepeatrequest;
			bool closecorrs = param.closeconnection;
			
			bool isok = false;

			// With no headers and no content, only the status is passed to the send. Otherwise a
			// UTF-8 HTML Content-Type is added when the handler set none.
			if(headers == null && outcontent.ContentLen == 0)
			{
				isok = tcp.Sock_HttpSendResponse(UnderlyingSocket, httpstatus);
			}
			else
			{
				if(headers == null)
				{
					headers = new StringCollection();
				}
				
				bool existcontenttype = false;
				int existcontentlength = -1;
				
				for(int i = 0; i < headers.Count; i++)
				{
					if(headers[i].ToLower().StartsWith("content-type:"))
					{
						existcontenttype = true;
					}
					else if(headers[i].ToLower().StartsWith("content-length:"))
					{
						existcontentlength =  i;
					}
				}
				
				if(!existcontenttype)
				{
					headers.Add("Content-Type: text/html; charset=UTF-8");
				}
				// For HEAD the body is dropped and Content-Length becomes 0. Only the last
				// Content-Length header found is removed.
				if(readobj.Header.Method == "HEAD")
				{
					outcontent = null;
					if(existcontentlength >= 0)
					{
						headers.RemoveAt(existcontentlength);
					}
					
					headers.Add("Content-Length: 0");
				}
				
				isok = tcp.Sock_HttpSendResponse(UnderlyingSocket, httpstatus, headers, outcontent, int.MaxValue);
			}
			
			if(isok)
			{
				// && binds before ||. The socket stops when the client did not ask for keep-alive
				// and the handler did not set waitrepeatrequest, or whenever the handler set
				// closeconnection. A failed send always stops it.
				if(closeconnection && !waitrepeatrequest || closecorrs)
				{
					tcp.SocketAutoStop(UnderlyingSocket);
				}
			}
			else
			{
				tcp.SocketAutoStop(UnderlyingSocket);
			}
			
			// The next 30000 wait starts only if no further request for this Id is already queued
			// and the replacement reader is still empty.
			if(ReadyQueryQueue.GetSubscriberDelayedQueueCount(Id) == 0 && Reader.Header == null && Reader.ReadBytes == 0)
				Reader.StartWaitQueryTimer(30000);
			
			} // try
			catch(Exception ex)
			{
				// Any failure while handling is logged and the socket is stopped. The finally
				// block disposes readobj on every path that enters the try.
				Log.Write(ex.ToString());
				TcpLog.Write(String.Format("Caught error: {0}. Close ({1})", ex.Message, RemoteEP));
				
				tcp.SocketAutoStop(UnderlyingSocket);
			}
			finally
			{
				readobj.Dispose();
			}
		}
		
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

using lanvaria.LogServer;
using lanvaria.Classes;
using lanvaria.Objects;


namespace lanvaria.Tcp.WSEngine
{
	/// <summary>
	/// Сервер XML/HTTP запросов
	/// Клиенская часть на языке JavaScript
	/// <see cref="WebBoundProvider"/>
	/// </summary>
	public class WebServerEngine
	{
		static WebServerEngine m_WS = null;
		static WebServerEngine m_WS80 = null;

		/// <summary>
		/// Активный экземпляр WebServer, Singleton pattern
		/// </summary>
		public static WebServerEngine WS
		{
			get { return WebServerEngine.m_WS; }
		}

		/// <summary>
		/// Активный экземпляр WebServer, Singleton pattern
		/// Работает на порту 80
		/// </summary>
		public static WebServerEngine WS80
		{
			get { return WebServerEngine.m_WS80; }
		}

		/// <summary>
		/// Создание экземпляра WebServer, Singleton pattern, 
		/// без инициализации порта
		/// </summary>
		public static void Init()
		{
			if ( m_WS == null )
			{
				m_WS = new WebServerEngine();
			}
		}

		/// <summary>
		/// Инициализация сервера, 
		/// прослушивание указанного интерфейса и порта
		/// </summary>
		/// <param name="ipinterface">локальный интерфейс</param>
		/// <param name="port">локальный порт</param>
		public static void Init( IPAddress ipinterface, int port )
		{
			if ( m_WS == null )
			{
				m_WS = new WebServerEngine( ipinterface, port );
			}
		}

		/// <summary>
		/// Инициализация сервера на порту 80
		/// </summary>
		public static void Init80()
		{
			if ( m_WS80 == null )
			{
				m_WS80 = new WebServerEngine();
				m_WS80.m_IsHttp80 = true;
			}
		}

		/// <summary>
		/// Инициализация сервера на указанном интерфейсе, порт берется из настройки WebServer80Port (по умолчанию 80)
		/// </summary>
		/// <param name="ipinterface">локальный интерфейс</param>
		public static void Init80( IPAddress ipinterface )
		{
			if ( m_WS80 == null )
			{
                int port = Utils.IsNullInt( AppConfiguration.AppSettings[ "WebServer80Port" ], 80);
				m_WS80 = new WebServerEngine( ipinterface, port );
				m_WS80.m_IsHttp80 = true;
			}
		}

		/// <summary>
		/// Событие - получение HTTP запроса на получение данных.
		/// В данном случае запрос рассматривается как простая передача данных, 
		/// к ответу применяются минимальные требования по корректности.
		/// </summary>
		public event WebRequestContentInvoker OnRequestContent;
		
		/// <summary>Событие - получение HTTP запроса</summary>
		public event WebRequestMultiInvoker OnRequestMulti;

		/// <summary>Событие запроса на подключение</summary>
		/// <description>клиент может отменить подключение возвратив true</description>
		public event WebConnectionFilter OnConnectRemoteEP;


		/// <summary>метод надо вызывать при закрытии программы чтобы избежать утечку памяти и ресурсов</summary>
		public void CleanupEvents()
		{
			if( OnRequestContent != null )
			{
				Delegate[] dd = this.OnRequestContent.GetInvocationList();
				// GetInvocationList returns a snapshot, so removing handlers while walking it
				// cannot disturb the loop.
				for( int i = dd.Length-1; i >= 0; i-- )
				{
					this.OnRequestContent -= (WebRequestContentInvoker)dd[i];
				}
			}

			//RequestMulti
			if( OnRequestMulti != null )
			{
				Delegate[] dd = this.OnRequestMulti.GetInvocationList();
				for( int i = dd.Length-1; i >= 0; i-- )
				{
					this.OnRequestMulti -= (WebRequestMultiInvoker)dd[i];
				}
			}

			//ConnectRemoteEP
			if( OnConnectRemoteEP != null )
			{
				Delegate[] dd = this.OnConnectRemoteEP.GetInvocationList();
				for( int i = dd.Length-1; i >= 0; i-- )
				{
					this.OnConnectRemoteEP -= (WebConnectionFilter)dd[i];
				}
			}
		}

		#region TLS
		private bool m_useTLS = false;

        /// <summary>
        /// по умолчанию включает или выключает https
        /// </summary>
		[DefaultValue(false)]
		public bool UseTls
		{
			get { return this.m_useTLS; }
			set { this.m_useTLS = value; }
		}

        /// <summary>
        /// серификат для https
        /// </summary>
		public X509Certificate Certificate { get; set; }
		#endregion

		#region WebSocket
		private WebSockProtocol m_WebSock = null;

		/// <summary>
		/// Start( ipinterface, port, wsport ) also opens a WebSocket listener when this is set.
		/// </summary>
		public bool UseWebsocket { get; set; }

		/// <summary>
		/// Receives the text messages of the WebSocket listener.
		/// </summary>
		public IncomingWebSockMessageInvoker WebsocketOnMessage { get; set; }

		/// <summary>
		/// Starts the HTTP listener on port and, when UseWebsocket is set, a WebSocket listener on
		/// wsport with the same TLS settings, whose text messages go to WebsocketOnMessage.
		/// </summary>
		public void Start( IPAddress ipinterface, int port, int wsport )
		{
			Start( ipinterface, port );
			if( UseWebsocket && m_WebSock == null )
			{
				m_WebSock = new WebSockProtocol();
				m_WebSock.ListenerPort = (ushort)wsport;
				m_WebSock.UseTls = UseTls;
				m_WebSock.Certificate = Certificate;
				m_WebSock.OnIncomingMessage += delegate( object obj, string smessage, WebSocket.CWebSockConnection conn )
				{
					IncomingWebSockMessageInvoker handler = WebsocketOnMessage;
					if( handler != null ) handler( obj, smessage, conn );
				};
				m_WebSock.StartListener();
			}
		}
		#endregion

		#region constructor
		/// <summary>
		/// Конструктор для Singleton pattern
		/// </summary>
		private WebServerEngine()
		{
		}

		/// <summary>
		/// Конструктор для Singleton pattern
		/// </summary>
		/// <param name="ipinterface">Интерфейс</param>
		/// <param name="port">Порт</param>
		private WebServerEngine( IPAddress ipinterface, int port )
		{
			int serviceport = Utils.IsNullInt( AppConfiguration.AppSettings[ "WebServer80Port" ], 80 );

			CreateListener();  //создание экземпляра класса, еще не начало прослушивания
			InitListener(ipinterface, m_IsHttp80 ? serviceport: port ); //инициализация TCP порта
			StartListener(); //старт прослушивания
		}

		private void CreateListener()
		{
			//создается класс-секретарь, задачей котрого является распознование и обслуживание входящих подключений
			m_TcpSocket = new TcpSocketListener();
			m_TcpSocket.HandleClientConnInvoker = new HandleClientTcpConnectionInvoker( HandleConnection );
		}

		/// <summary>
		/// Инициализация WS обработчика на конкретном интерфейсе и порту
		/// </summary>
		/// <param name="ipinterface">ip-интерфейс</param>
		/// <param name="port">локальный порт</param>
		private void InitListener( IPAddress ipinterface, int port )
		{
			if( m_TcpSocket == null)
			{
				throw new ArgumentNullException( "TcpSocket is null" );
			}
			//настраиваем класс-секретарь, который будет обрабатывать входящие TCP подключения
			m_TcpSocket.LocalPort = port;  //   номер порта
			m_TcpSocket.IpInterface = ipinterface; //локальный интерфейс
			// For example, port 8080 gives the thread name ":8080(wsrv)".
			m_TcpSocket.Name = string.Format( ":{0}(wsrv)", port );  //имя потока

			// TLS settings are copied into the listener here, so changing UseTls or Certificate
			// later does not affect a listener that is already running.
			m_TcpSocket.UseTls = UseTls;
			m_TcpSocket.Certificate = Certificate;
		}

		/// <summary>
		/// Начало прослушивания
		/// </summary>
		private void StartListener()
		{
			if( m_TcpSocket == null )
			{
				throw new ArgumentNullException( "TcpSocket is null" );
			}
			m_TcpSocket.Start();
		}

		/// <summary>
		/// Остановить прослушивания порта
		/// </summary>
		private void StopListener()
		{
			if( m_TcpSocket == null )
			{
				throw new ArgumentNullException( "TcpSocket is null" );
			}
			m_TcpSocket.Stop();
		}

        TcpSocketListener m_TcpSocket = null;

		/// <summary>
		/// A listener that is already running is kept; otherwise a new listener replaces m_TcpSocket.
		/// </summary>
		public void Start( IPAddress ipinterface, int port )
		{
			if( m_TcpSocket != null && m_TcpSocket.IsRunning )
			{
				return;
			}
			CreateListener();  //Создаем объект управления сокетами

			if( m_TcpSocket == null )
			{
				throw new ArgumentNullException( "TcpSocket is null" );
			}
			if( m_TcpSocket.IsRunning )
			{
				return;
			}

			InitListener( ipinterface, port ); //запускаем его на конкретном порту
			StartListener(); //включаем прослушивание порта
		}

		//stop listening TCP port
		/// <summary>Остановка TCP обработчика</summary>
		public void Stop()
		{
			if( m_TcpSocket == null )
			{
				throw new ArgumentNullException( "TcpSocket is null" );
			}
			if( m_WebSock != null )
			{
				m_WebSock.StopListener();
				m_WebSock = null;
			}
			if( ! m_TcpSocket.IsRunning )
			{
				return;
			}

			StopListener();
		}

		/// <summary> является ли сервер запущенным </summary>
		public bool IsStarted
		{
			get 
			{
				return m_TcpSocket == null ? false : m_TcpSocket.IsRunning;
			}
		}
		#endregion

		#region server
        private bool m_IsHttp80 = false;

		/// <summary>
		/// TCP обработчки TcpListener, передает обработку клиентского подключения функции HandleClientConnectionAsync
		/// </summary>
		private void HandleConnection( TcpSocketListener sender, ISocketLike isock )
		{
			object[] param = new object[ 1 ] { isock };
			HandleClientConnectionAsync( param );
		}

		/// <summary>
		/// True means the caller is refused, and with no subscriber everyone is allowed. With
		/// several subscribers only the last one's return value counts.
		/// </summary>
		private bool FilterRemoteEP( IPEndPoint remoteep )
		{
			if( OnConnectRemoteEP != null )
			{
				return OnConnectRemoteEP( remoteep );
			}
			return false;
		}


		/// <summary>
		/// Асинхронная обработка HTTP подключения.
		/// </summary>
		private void HandleClientConnectionAsync( object[] param )
		{
			ISocketLike isock = param[0] as ISocketLike;

			TcpConnection tcon = new TcpConnection( );  //создали обработчик подключения
			IPEndPoint remoteep;
			try
			{
				if( isock.Connected )
				{
					remoteep = isock.RemoteEndPoint as IPEndPoint;
					if( FilterRemoteEP( remoteep ) )
					{
						TcpLog.Write( string.Format( "WebServer connection denied ({0})", remoteep.ToString() ) );
						tcon.SocketClosing( isock);
						return;
					}
				}
				else
				{
					return;
				}
			}
			catch( Exception x )
			{
				Log.Write( x.ToString() );
				return;
			}

			// The budget drops by one on every pass and is given back after each reply sent
			// successfully, so only passes that end in an error reply (400, 405 or CONNECT) use it
			// up; five of those end the connection.
			int iteration = 5; //число повторов чтения
			int readiteration = 0;
			// The same id and cache are handed to every request on this connection, so handlers
			// can keep per-connection state across keep-alive requests.
			Guid connectionid = Guid.NewGuid(); //признак сессии

			Hashtable cache = new Hashtable(); //кэш данных (уникальный на сессию)

			string msg = " @@@ ---------------------------------------------------------------  ";

			try
			{
				//обработка HTTP сообщения
				TcpLog.Write( string.Format( "-> TCP Listener {0}. Start reading... \n{1}", m_TcpSocket.LocalPort.ToString(), msg ) );

				// Starts as close; a keep-alive header clears it, and the value carries over to
				// later requests that send neither token.
				bool sockclosing = true; //сокет будет только закрыт.( sockclosing==false) - обслуживаем keep-alive

				bool sendingerror;

				StringCollection headers;
				TcpHeaderInfo httphead;
				CHttpContent httpcontent;
				EHttpConnectionResult res;
				//чтение подключения. Пробуем несколько раз переподключиться в keep-aive режиме
				do   //while( iteration > 0 ) - ограничение переподключений
				{
					TcpLog.Write( string.Format( "...Waiting for data from socket..." ) );
					iteration--;
					readiteration++;
					sendingerror = false;

					//читаем и отдаем ответ
					headers = new StringCollection();
					httphead = null;
					httpcontent = null;
					
					res = tcon.Sock_ReadHttpDataAsync( isock, 30000, out headers, out httpcontent );
					//если сокет было успешно прочитан
					switch( res )
					{
						//если сокет был закрыт чтением, то выходим из обработки подключения
						case EHttpConnectionResult.SockWasClosed:
							TcpLog.Write( string.Format( "Received 0. Stop connection asked." ));
							tcon.SocketGracefulClosing2( isock ); //корректно закрываем сокет
							return;
						
						//нечего читать, истек таймаут, закрываем подключение
						case EHttpConnectionResult.ReceiveTimeout:
							TcpLog.Write( string.Format( "Receive Timeout. Closing" ) );
							tcon.SocketClosing( isock );
							return;
							
						case EHttpConnectionResult.Success:
							//парсим заголовки
							httphead = TcpHeaderInfo.ParseHeaders( headers );

							//обработка по методу HTTP
							if( httphead != null )
							{
								switch( httphead.Method.ToUpper() )
								{
									case "CONNECT":
									{
										TcpLog.Write( string.Format( "CONNECT. Proxy connect. Responsing 200 Connected" ) );
										if( ! tcon.Sock_HttpSendResponse( isock, TcpConnection.http_200Connected ) ) 
										{
											return;
										}
										// The 200 Connected reply stands in for a handler; the
										// loop then reads the next request from the same socket.
										sendingerror = true; //ответ уже отправлен, запрос не обрабатываем
										break;
									}
									case "GET":
									{
										// content - parameters
										httpcontent = new CHttpContent( Encoding.UTF8.GetBytes( httphead.Parameters ) );
										break;
									}
									case "POST":
									{
										if( httpcontent == null || httpcontent.ContentLen == 0 ) // empty content
										{
											//отвечаем 400 Bad Request
											TcpLog.Write( string.Format( "POST. Receive Error. Responsing 400 Bad Request" ) );
											if( ! tcon.Sock_HttpSendResponse( isock, TcpConnection.http_400BadRequest ) ) 
											{
												return;
											}
											sendingerror = true; //ответ уже отправлен, запрос не обрабатываем
										}
										break;
									}
									default:
									{
										TcpLog.Write( string.Format( "Unknown method query: {0}. Responsing 405 Method Not Allowed", httphead.Method ) );
										//отвечаем 405 Method Not Allowed
										if( ! tcon.Sock_HttpSendResponse( isock, TcpConnection.http_405NotAllowed ) ) 
										{
											return;
										}
										sendingerror = true; //ответ уже отправлен, запрос не обрабатываем

										break;
									}
								}
							}
							
							break;
						//была ошибка при чтении тела сообщения - отвечаем Bad Request
						case EHttpConnectionResult.ReceiveError:
						default:
							TcpLog.Write( string.Format( "Receive Error. Responsing 400 Bad Request" ) );
							//отвечаем 400 Bad Request
							if( ! tcon.Sock_HttpSendResponse( isock, TcpConnection.http_400BadRequest ) ) 
							{
								return;
							}
							sendingerror = true; //ответ уже отправлен, запрос не обрабатываем
							break;
					}

					if( ! sendingerror )
					{
						string pagefull = httphead.PageFull;
						string page = httphead.Page;

						// Only the first 1200 bytes are decoded, and at most 250 characters are
						// logged. A 4000-byte body logs 250 characters followed by "... [4000]".
						String szLog = Encoding.UTF8.GetString( httpcontent.GetFirstBytes( 1200 ) );
                        String strr = szLog.Substring( 0, Math.Min( 250, szLog.Length ) );
                        if ( strr.Length < szLog.Length )
                            strr += String.Format( "... [{0}]", httpcontent.ContentLen );                            

						TcpLog.Write( string.Format( "Read content: {0}{1}", "\n\t", strr ) );

						//проверки - для безопасности, вычитывается данные из сокета до конца, 
						//из буфера NetworkStream даные передаваться не должны, если были посланы корректные запросы
						byte[] buffer = tcon.Sock_ReadToEnd( isock );
						if( buffer != null )
						{
							String szLog2 = Encoding.UTF8.GetString( buffer ) ;
                            String strr_ = szLog2.Substring( 0, Math.Min( 250, szLog2.Length ) );
                            if ( strr_.Length < szLog2.Length )
                                strr_ += String.Format( "... [{0}]", szLog2.Length );                            
							
							TcpLog.Write( string.Format( "Read after: {0}{1}", "\n\t", strr_ ) );
						}
						//конец проверок по чтению

						//проверка на keep-alive соединение
						string connectioncommand = httphead.Connection.ToLower();
						// Keep-alive is tested first, so a header holding both tokens keeps the
						// connection open.
						if( connectioncommand.IndexOf( "keep-alive" ) >= 0 )
						{
							sockclosing = false;
						}
						else if( connectioncommand.IndexOf( "close" ) >= 0 )
						{
							sockclosing = true;
						}//else leave value

						//параметры ответа
						string answer = TcpConnection.http_200OK; //код ответа HTTP			
						byte[] outdata = null; //исходящие данные - content
						StringCollection outheaders = null;
						bool waitrepeatrequest = false;
						bool closeconnection = false;
						sendingerror = true; //пока ответ не отправлен

						if( httpcontent == null )
						{
                            httpcontent = new CHttpContent();
						}

						// OnRequestContent takes precedence: when it is subscribed, OnRequestMulti
						// is never raised. With neither subscribed, sendingerror stays true and
						// the connection closes without a reply.
						if( OnRequestContent != null )
						{
							// The handler sees at most the first 64 KB of the body.
							answer = OnRequestContent( page, pagefull, httpcontent.GetFirstBytes( 65536 ), ref outdata );
							if( outdata == null )
							{
								StringCollection replyheaders = new StringCollection();
								replyheaders.Add( "Access-Control-Allow-Origin: *" );
								sendingerror = ! tcon.Sock_HttpSendResponse( isock, answer, replyheaders, null );
							}
							else
							{
								// client may override it in his code
								StringCollection replyheaders = new StringCollection();
								replyheaders.Add( "Content-Type: text/html; charset=UTF-8" );
								replyheaders.Add( "Access-Control-Allow-Origin: *" );

								CHttpContent ct = new CHttpContent( outdata );
								sendingerror = ! tcon.Sock_HttpSendResponse( isock, answer, replyheaders, ct, Int32.MaxValue );

							}
						}
						else if( OnRequestMulti != null )
						{
							WebRequestParam wrpm = new WebRequestParam();
							wrpm.listenerport = m_TcpSocket.LocalPort;
							wrpm.page = page;
							wrpm.pagefull = pagefull;

							wrpm.inheaders = headers;
							wrpm.incontent = httpcontent;
							// Only the first 64 KB; the full body is available through incontent.
							wrpm.incontentbytes = httpcontent.GetFirstBytes( 65536 );
							wrpm.readiteration = readiteration;
							wrpm.connectionid = connectionid;
							wrpm.UnderlyingSocket = isock;
							wrpm.remoteep = isock.RemoteEndPoint as IPEndPoint;
							wrpm.cache = cache;

							wrpm.pageparameters = httphead.Parameters;
							string parameters = wrpm.pageparameters;
							// The body is parsed as form data only when the URL carried no query
							// string.
							if( parameters == "" )
							{
								string contenttype = "";
								for( int i = 0 ; i < headers.Count; i++ )
								{
									
									if( headers[ i ].ToLower().StartsWith( "content-type:" ) )
									{
										// 13 is the length of "content-type:", so this leaves only
										// the value.
										contenttype = headers[ i ].Remove( 0, 13 ).Trim() ;
										break;
									}
								}
								// Exact, case-sensitive match; a suffix such as "; charset=UTF-8"
								// is accepted through the StartsWith forms.
								if( contenttype.Equals( "application/www-form-urlencoded") 
									|| contenttype.StartsWith( "application/www-form-urlencoded;" ) 
									|| contenttype.Equals( "application/x-www-form-urlencoded")
									|| contenttype.StartsWith( "application/x-www-form-urlencoded;" ) )
								{
									parameters = Encoding.UTF8.GetString( wrpm.incontentbytes );
								}
							}
						
							string[] parampart = parameters.Split( '&' ); //разделили параметры по &
							wrpm.paramhash = new Hashtable(); //хэш - для быстрого поиска значения по имени
							wrpm.paramlist = new ArrayList(); //для последовательного перебора
							for( int i = 0; i < parampart.Length; i++ )
							{
								string[] paramargvaal = parampart[ i ].Split( '=' );
								// Pieces without '=' or with more than one '=' are dropped.
								// "a=1&B=2&c" gives a="1" and b="2". For a repeated name the hash
								// keeps the last value while the list keeps all of them.
								if( paramargvaal.Length == 2 )
								{
									string name = paramargvaal[ 0 ].Trim().ToLower(); //нижний регистр для автоматической коррекции имен параметров
									string valinstring = paramargvaal[ 1 ].Trim();

									valinstring =  Crypt.FromUrlEncodeUTF8( valinstring );
									
									wrpm.paramhash[ name ] = valinstring;
									wrpm.paramlist.Add( new string[] { name, valinstring } );
								}
							}

							answer = OnRequestMulti( wrpm );//получаем ответ
							// An empty return lets the handler supply the status line through
							// wrpm.response instead.
							if( answer == "" )
							{
								answer = wrpm.response;
							}

							outheaders = wrpm.outheaders;
							outdata = wrpm.outcontentbytes;
							waitrepeatrequest = wrpm.waitrepeatrequest;
							closeconnection = wrpm.closeconnection;


							CHttpContent outcontent = wrpm.outcontent;
							if( outcontent == null ) 
							{
								outcontent = new CHttpContent( outdata );
							}


							// With no headers and no body, only the status line is sent.
							if( outheaders == null && outcontent.ContentLen == 0 )
							{
								sendingerror = ! tcon.Sock_HttpSendResponse( isock, answer );
							}
							else
							{
								if( outheaders == null )
								{
									outheaders = new StringCollection();
								}
								bool thereiscontenttype = false;
								for( int i = 0; i < outheaders.Count; i++ ) //	"Content-Type", "text/html; charset=UTF-8"
								{
									if( outheaders[ i ].ToLower().StartsWith( "content-type:" ) )
									{
										thereiscontenttype = true;
									}
								}
								if( ! thereiscontenttype )
								{
									// Content-Type defaults to UTF-8 HTML only when the handler
									// supplied none.
									outheaders.Add( "Content-Type: text/html; charset=UTF-8" );
								}
								sendingerror = ! tcon.Sock_HttpSendResponse( isock, answer, outheaders, outcontent, Int32.MaxValue );
							}
						}

						TcpLog.Write( string.Format( "Sending '{0}'", (answer) ) );
						if( ! sendingerror )
						{
							//keep-alive: ждем следующий запрос, иначе завершаем
							if( ( sockclosing && ! waitrepeatrequest ) || closeconnection )
							{
								break;
							}
							iteration++;
						}
						else
						{
							//ошибка при отправке, существует угроза потери данных, требуется отключиться
							tcon.SocketClosing( isock);
							return;
						}
					}
				}
				while( iteration > 0 );
				// Reached when the loop ends by break or by running out of its budget.
				tcon.SocketClosingProxy( isock ); //обнуляем события
			}
			catch( Exception x )
			{
				Log.Write( x.ToString() );
				TcpLog.Write( "Error on TCP socket. " + x.Message );
				
				tcon.SocketClosing( isock );
			}
			finally
			{

				TcpLog.Write( string.Format( "<- TCP Listener {0}. Socket finished -------------------", m_TcpSocket.LocalPort.ToString() ) ); 
			}
		}
		#endregion
	}//WebServerEngine
}

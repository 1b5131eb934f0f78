using System;
using System.Collections.Specialized;

using lanvaria.Objects;

namespace lanvaria.Tcp.WSEngine
{
	#region TcpHeaderInfo (class)
	/// <summary>
	/// Структура заполняется при разборе заголовков
	/// </summary>
	public class TcpHeaderInfo
	{
		/// <summary>Метод HTTP</summary>
		public string Method = "";
		/// <summary>Полный путь, включая параметры</summary>
		public string PageFull = "";
		/// <summary>Путь без параметров</summary>
		public string Page = "";
		/// <summary>Строка запроса</summary>
		public string Parameters = "";
		
		/// <summary>Параметр Host</summary>
		public string Host = "";
		/// <summary>Параметр UserAgent</summary>
		public string UserAgent = "";
		
		//хост-аутеннтиффикация и прокси-аутентификация
		/// <summary>Признак Basic-аутентификации на хосте (заголовок Authorization)</summary>
		public bool HostBaseAuth;
		/// <summary>Логин из заголовка Authorization (Basic)</summary>
		public string HostLogin = "";
		/// <summary>Пароль из заголовка Authorization (Basic)</summary>
		public string HostPassword = "";
		/// <summary>Признак Basic-аутентификации на прокси (заголовок Proxy-Authorization)</summary>
		public bool ProxyBaseAuth;
		/// <summary>Логин из заголовка Proxy-Authorization (Basic)</summary>
		public string ProxyLogin = "";
		/// <summary>Пароль из заголовка Proxy-Authorization (Basic)</summary>
		public string ProxyPassword = "";
			
		// "Connection", "keep-alive", 
		// "Connection", "close",
		/// <summary>Параметр Connection</summary>
		public string Connection = ""; 
		/// <summary>Признак keep-alive в параметре Connection</summary>
		public bool KeepAlive;

		/// <summary>TE Параметр кодировка</summary>
		public string TE = "";
		/// <summary>тип контента</summary>
		public string ContentType = "";
		/// <summary>размер контента</summary>
		public int ContentLength = -1;
		/// <summary>параметр transfer-encoding </summary>
		public string TransferEncoding = "";
		/// <summary>параметр Upgrade</summary>
		public string Upgrade = "";

		//Cookie: OktZyxSessionId=...; OktZyxService=...
		/// <summary>параметр Cookie</summary>
		public string Cookie = "";
		/// <summary>параметр OktZyxSessionId</summary>
		public string CookieSession = "";
		/// <summary>параметр OktZyxService</summary>
		public string CookieService = "";

		/// <summary>ссылка на строку с заголовками</summary>
		public StringCollection Headers;

		/// <summary>Разбор строки заголовков</summary>
		/// <param name="headers">строка заголовков</param>
		/// <returns>разобранная структура</returns>
		public static TcpHeaderInfo ParseHeaders( StringCollection headers )
		{
			// Null means no request line, and the caller then sends no method-specific reply.
			if( headers == null || headers.Count == 0 )
			{
				return null;
			}
			TcpHeaderInfo headerinfo = new TcpHeaderInfo();

			string firstheader = headers[ 0 ]; //первый заголовок содержит Method URL Http/1.0
			// Tokens are read up to the protocol token (the one starting with http_ or https_, in
			// any case); empty tokens from repeated spaces are skipped.
			string[] firstparts = firstheader.Split( ' ' ); //разобрали по пробелу
			int fppos = 0;

			//парсим первую строку 
			for( int i = 0; i < firstparts.Length; i++ )
			{
				//извлекаем метод
				string fpstring = firstparts[ i ].Trim();
				if( fpstring == "" )
				{
					continue;
				}
				string fpstringupp = fpstring.ToUpper();
				//находим элемент с протоколом - дальше не разбираем

                if ( fpstringupp.StartsWith( TcpConnection.http_.ToUpper() ) ||  fpstringupp.StartsWith( TcpConnection.https_.ToUpper() ) )
				{
					break;
				}
					
				switch( fppos )
				{
						//в первом параметре первой строчки находится метод
					case 0:
					{
						headerinfo.Method = fpstring;
						// fppos advances only after the method, so every later token before the
						// protocol token overwrites the path.
						fppos++;
						break;
					}
						//во втором параметре - путь и url
					case 1:
					{
						headerinfo.PageFull = fpstring;
						headerinfo.Page = fpstring;
						// Split at the first '?'. "/a/b?x=1&y=2" gives Page "/a/b" and Parameters
						// "x=1&y=2"; with no '?', Parameters stays empty.
						int posquest = fpstring.IndexOf( "?" );
						if( posquest >= 0 )
						{
							headerinfo.Page = fpstring.Substring( 0, posquest );
							headerinfo.Parameters = fpstring.Substring( posquest + 1, fpstring.Length - posquest - 1 );
						}
						break;
					}
				}
			}

			headerinfo.Headers = headers; //сохраняем ссылку на заголовки

			//разбираем дальше заголовки
			string[] basicparts = null;
			for( int i = 1; i < headers.Count; i++ )
			{
				string oneheader = headers[ i ];
				// Split at the first colon so that values may contain colons, such as "Host:
				// h:8080". The name is not trimmed, so it has to end right at the colon to match.
				int posdoubledot = oneheader.IndexOf( ":" );
				if( posdoubledot >= 0 )
				{
					string headername = oneheader.Substring( 0, posdoubledot );
					string headervalue = oneheader.Substring( posdoubledot + 1, oneheader.Length - posdoubledot - 1 ).Trim();
					// Names are matched case-insensitively; when a header repeats, the last value
					// wins.
					switch( headername.ToLower() )
					{
						case "connection":
						{
							// The connection loop tests Connection itself rather than this flag.
							headerinfo.KeepAlive = ( headervalue.ToLower().IndexOf( "keep-alive" ) >= 0 );
							headerinfo.Connection = headervalue;
							break;
						}
						case "host":
						{
							headerinfo.Host = headervalue;
							break;
						}
						case "user-agent":
						{
							headerinfo.UserAgent = headervalue;
							break;
						}
						case "content-type":
						{
							headerinfo.ContentType = headervalue;
							break;
						}
						case "content-length":
						{
							headerinfo.ContentLength = Utils.IsNullInt( headervalue, -1 );
							break;
						}
						case "transfer-encoding":
						{
							headerinfo.TransferEncoding = headervalue;
							break;
						}
						case "te":
						{
							headerinfo.TE = headervalue;
							break;
						}
						case "upgrade":
						{
							headerinfo.Upgrade = headervalue;
							break;
						}
							//Authorization: Basic <base64 login:password>
						case "authorization":
						case "www-authenticate":
						{
							//разбирается только Basic-аутентификация
							basicparts = headervalue.Split( ' ' );
							if( basicparts.Length >= 2 )
							{
                                if ( basicparts[0].ToLower() == "basic" )
								{
									//декодируем Base64
									string decoded = Crypt.FromB64( basicparts[ 1 ] );

									// Split at the first colon only, so the password keeps any
									// colons it contains.
									string[] logpwd = decoded.Split( new char[] { ':' }, 2 );
									if( logpwd.Length >= 2 )
									{
										headerinfo.HostBaseAuth = true;
										headerinfo.HostLogin = logpwd[ 0 ];
										headerinfo.HostPassword = logpwd[ 1 ];
									}
								}
							}
							break;
						}
						case "proxy-authorization":
						{
							//разбирается только Basic-аутентификация
							basicparts = headervalue.Split( ' ' );
							if( basicparts.Length >= 2 )
							{
								if( basicparts[ 0 ].ToLower() == "basic" )
								{
									//декодируем Base64
									string decoded = Crypt.FromB64( basicparts[ 1 ] );
									string[] logpwd = decoded.Split( new char[] { ':' }, 2 );
									if( logpwd.Length >= 2 )
									{
										headerinfo.ProxyBaseAuth = true;
										headerinfo.ProxyLogin = logpwd[ 0 ];
										headerinfo.ProxyPassword = logpwd[ 1 ];

									}
								}
							}
							break;
						}
							//разбор Cookie
						case "cookie":
						{
							headerinfo.Cookie = headervalue;
							string[] cookies = headervalue.Split( ';' );
							for( int ic = 0; ic < cookies.Length; ic++ )
							{
								// The value ends at the next '=', so anything after a second '='
								// is dropped. Cookie names are matched case-sensitively.
								string[] cookie = cookies[ ic ].Trim().Split( '=' );
								if( cookie.Length >= 2 )
								{
									string cookiename = cookie[ 0 ].Trim();
									string cookievalue = cookie[ 1 ].Trim();
									switch( cookiename )
									{
										case "OktZyxSessionId":
										{
											headerinfo.CookieSession = cookievalue.Trim();
											break;
										}
										case "OktZyxService":
										{
											headerinfo.CookieService = cookievalue.Trim();
											break;
										}
									}
								}

							}
							break;
						}
					}
				}
			}
			return headerinfo;
		}

	}//TcpHeaderInfo
	#endregion
}

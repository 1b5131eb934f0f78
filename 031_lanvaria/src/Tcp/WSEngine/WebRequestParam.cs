using System;
using System.Collections;
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using lanvaria.Objects;
using System.Security.Cryptography;

namespace lanvaria.Tcp.WSEngine
{
	/// <summary>Структура для работы с веб-запросами: параметры запроса и ответа на него</summary>
	public class WebRequestParam
	{
		//readonly

		/// <summary>порт-прослушиватель TCP-подключений</summary>
		public int listenerport;
		/// <summary>заголовки HTTP запроса</summary>
		public System.Collections.Specialized.StringCollection inheaders;
		/// <summary>первые 64Кб content-тела HTTP запроса</summary>
		public byte[] incontentbytes;
		/// <summary>content-тела HTTP</summary>
		public CHttpContent incontent;

		//settable

		/// <summary>page requested - GET calribdata.html<p/></summary>
		public string page = "";
		/// <summary>page requested with parameters - GET calribdata.html?Port=COM1<p/></summary>
		public string pagefull = "";
		/// <summary>parameters - ?ThrowOnError=True</summary>
		public string pageparameters = "";
		/// <summary>параметры запроса в хеше</summary>
		public System.Collections.Hashtable paramhash;
		/// <summary>параметры запроса в листе</summary>
		public System.Collections.ArrayList paramlist;
		/// <summary>ID обработчика подключения</summary>
		public Guid connectionid = Guid.Empty;


		/// <summary>число чтений из TCP подсоединения на текущей транзакции;
		/// многоразовое чтение используется например для keep-alive и ожидания более объемного чтения
		/// </summary>
		public int readiteration;

		/// <summary> просто ссылка на базовый TCP-сокет, например нужно для удаленного чтения,
		/// если будет принято решение подключить поток в качестве удаленного подключения вместо сокета
		/// </summary>
		public ISocketLike UnderlyingSocket;
		/// <summary>ссылка на обработчик системы</summary>
		public WebServerListener Listener;

		/// <summary>удаленный адрес</summary>
		public IPEndPoint remoteep;
		/// <summary>кэш данных (только для этого подключения)</summary>
		public Hashtable cache;

		/// <summary>заголовки ответа HTTP</summary>
		public System.Collections.Specialized.StringCollection outheaders;
		/// <summary>content-тело ответа в виде массива байт</summary>
		public byte[] outcontentbytes;
		/// <summary>content-тело ответа; если не задано, используется outcontentbytes</summary>
		public CHttpContent outcontent;

		/// <summary>код ответа HTTP, если обработчик вернул пустую строку</summary>
		public string response = "";


		/// <summary>конструктор</summary>
		public WebRequestParam()
		{
		}

		//writing to socket
		/// <summary>ждать повторного запроса, установлено только в обработчиках AJAX</summary>
		public bool waitrepeatrequest;	

		/// <summary>закрыть подключение после ответа</summary>
		public bool closeconnection;
	}
}

namespace Lanvaria.SipStack.Protocol
{
	/// <summary>
	/// Перечисление кодов состояния SIP-сообщения
	/// 
	/// Вдохновлено: http://www.iptel.org/ser/doc/sip/uac_18.html
	/// Дополнено на основании: http://www.shapers.ru/articles/19/#10
	/// </summary>
	public enum EStatusCode
	{
		///<summary>Код отсутствует ввиду непонятности SIP-сообщения</summary>
		CODE_0_BAD_CODE = 0,

		///<summary> Попытка установки соединения</summary>
		CODE_100_TRYING = 100,
		/// <summary>Осуществляется дозвон</summary>
		CODE_180_RINGING = 180,
		/// <summary> Осуществляется переадресация</summary>
		CODE_181_CALL_IS_BEING_FORWARDED = 181,
		/// <summary> Запрос в очереди</summary>
		CODE_182_QUEUED = 182,
		/// <summary> Сессия начата</summary>
		CODE_183_SESSION_PROGRESS = 183,

		///<summary> Успешно</summary>
		CODE_200_OK = 200,

		///<summary> Неоднозначность</summary>
		CODE_300_MULTIPLE_CHOICES = 300,
		/// <summary> Перемещен навсегда</summary>
		CODE_301_MOVED_PERMANENTLY = 301,
		/// <summary> Перемещен временно</summary>
		CODE_302_MOVED_TEMPORARILY = 302,
		/// <summary> Использовать прокси</summary>
		CODE_305_USE_PROXY = 305,
		/// <summary> Альтернативный сервис</summary>
		CODE_380_ALTERNATIVE_SERVICE = 380,

		///<summary> Неверный формат</summary>
		CODE_400_BAD_REQUEST = 400,
		/// <summary> Требуется авторизация</summary>
		CODE_401_UNAUTHORIZED = 401,
		/// <summary> Требуется оплата</summary>
		CODE_402_PAYMENT_REQUIRED = 402,
		/// <summary> Запрет действий</summary>
		CODE_403_FORBIDDEN = 403,        
		/// <summary> Пользователь не найден</summary>
		CODE_404_NOT_FOUND = 404,
		/// <summary>
		/// The numeric values equal the SIP status codes, so a cast from the wire number gives the
		/// member directly, e.g. (EStatusCode)486 is CODE_486_BUSY_HERE.
		/// </summary>
		CODE_405_METHOD_NOT_ALLOWED = 405,
		/// <summary> Запрос неприемлем</summary>
		CODE_406_NOT_ACCEPTABLE = 406,
		/// <summary> Требуется прокси авторизация</summary>
		CODE_407_PROXY_AUTHENTICATION_REQUIRED = 407,
		/// <summary> Таймаут запроса</summary>
		CODE_408_REQUEST_TIMEOUT = 408,
		/// <summary> Gone</summary>
		CODE_410_GONE = 410,
		/// <summary> Слишком большое тело запроса</summary>
		CODE_413_REQUEST_ENTITY_TOO_LARGE = 413,
		/// <summary> Слишком длинная строка запроса SIP-URI</summary>
		CODE_414_REQUEST_URI_TOO_LONG = 414,
		/// <summary> Неверный формат запроса</summary>
		CODE_415_UNSUPPORTED_MEDIA_TYPE = 415,

		///<summary> Неподдерживаемый протокол в SIP-URI: не SIP, sips, tel, TEL, или абсолютный URI</summary>     
		CODE_416_UNSUPPORTED_URI_SCHEME = 416,
		/// <summary> Недопустимое расширения</summary>
		CODE_420_BAD_EXTENSION = 420,
		/// <summary> Необходимо расширение</summary>
		CODE_421_EXTENSION_REQUIRED = 421,
		/// <summary> Интервал слишком короткий</summary>
		CODE_423_INTERVAL_TOO_BRIEF = 423,
		/// <summary> Временно недоступен</summary>
		CODE_480_TEMPORARILY_UNAVAILABLE = 480,
		/// <summary> Транзакция вызова не существует</summary>
		CODE_481_CALL_TRANSACTION_DOES_NOT_EXIST = 481,
		/// <summary> Обнаружена циклическая ссылка</summary>
		CODE_482_LOOP_DETECTED = 482,
		/// <summary> Слишком много переходов (hops)</summary>
		CODE_483_TOO_MANY_HOPS = 483,
		/// <summary> Неполный адрес</summary>
		CODE_484_ADDRESS_INCOMPLETE = 484,
		/// <summary> Неразборчиво - несколько совпадений</summary>
		CODE_485_AMBIGUOUS = 485,
		/// <summary> Занято здесь</summary>
		CODE_486_BUSY_HERE = 486,
		/// <summary> Запрос отменен</summary>
		CODE_487_REQUEST_TERMINATED = 487,
		/// <summary> Неприемлемо здесь</summary>
		CODE_488_NOT_ACCEPTABLE_HERE = 488,
		/// <summary> Запрос в ожидании</summary>
		CODE_491_REQUEST_PENDING = 491,
		/// <summary> Неразборчиоо (не может быть дешифровано)</summary>
		CODE_493_UNDECIPHERABLE = 493,

		///<summary> Внутренняя ошибка</summary>
		CODE_500_SERVER_INTERNAL_ERROR = 500,
		/// <summary> Не реализовано</summary>
		CODE_501_NOT_IMPLEMENTED = 501,
		/// <summary> Плохой шлюз</summary>
		CODE_502_BAD_GATEWAY = 502,
		/// <summary> Сервис не доступен</summary>
		CODE_503_SERVICE_UNAVAILABLE = 503,
		/// <summary> Таймаут сервера</summary>
		CODE_504_SERVER_TIMEOUT = 504,
		/// <summary> Версия SIP-протокола не поддерживается</summary>
		CODE_505_VERSION_NOT_SUPPORTED = 505,
		/// <summary> Сообщения слишком большое</summary>
		CODE_513_MESSAGE_TOO_LARGE = 513,

		///<summary> Занято везде</summary>
		CODE_600_BUSY_EVERYWHERE = 600,
		/// <summary> Declined</summary>
		CODE_603_DECLINE = 603,
		/// <summary> Пользователь не существует</summary>
		CODE_604_DOES_NOT_EXIST_ANYWHERE = 604,
		/// <summary> Не приемлемо</summary>
		CODE_606_NOT_ACCEPTABLE = 606,
	} ;
}

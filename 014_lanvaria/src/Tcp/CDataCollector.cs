using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;
using lanvaria.Service;

namespace lanvaria.Tcp
{
	/// <summary>
	/// Summary description for CDataCollector.
	/// </summary>
	public class CDataCollector
	{
		//Дата прихода первого пакета (в милисекундах системного таймера с предыдущего перезапуска)
		public uint TickFirstArrive; 
		//Дата прихода последнего пакета (в милисекундах системного таймера с предыдущего перезапуска)
		public uint TickLastArrive;
		//Запрос(ответ), которые пришли эти пакеты
		public long 			QueryNum;
		//Размер запроса(ответа)
		public int 			QuerySize;
		//Приоритет запроса(ответа)
		public byte			QueryPriority;
		//Количество пакетов
		public int				PacketCount=0;
		
		//Коллекция пакетов
		public ArrayList Packets = new ArrayList();
		/// <summary>
		/// Packets are kept both in order and by key.
		/// </summary>
		public Hashtable PacketsHash = new Hashtable();

		public CDataCollector()
		{
		}
        public short Proto;
		
	}

	public class CResponseWaiter
	{
		public CResponseWaiter()
		{
			this.mre=ResourceCounter.CreateEvent(false);
		}

		/// <summary>
		/// The finalizer calls Dispose, so the event is released even if the owner never disposes
		/// it.
		/// </summary>
		~CResponseWaiter()
		{
			Dispose();
		}

		public void Dispose()
		{
			IsDisposed= true;
			if(mre != null)
				ResourceCounter.DisposeEvent(ref mre);
		}

		/// <summary>
		/// Failures while signalling are swallowed, so a waiter disposed on another thread does not
		/// throw here.
		/// </summary>
		public void SetEvent()
		{
			try
			{
				if(mre!=null)
					mre.Set();
			}
			catch
			{}
		}

		public long QueryNum;
		public uint QuerySize=0;
		public uint TickQuerySent=0;
		public System.Threading.ManualResetEvent mre;
		public object ResponseObject=null;
		public object[] ResponseParams=null;
		
		public Exception ToThrow;
		
		public volatile bool IsDisposed=false; 
	}

	public class CQueryPerformer
	{
		public long			QueryNum;
		public Thread		PerformerThread;
		public uint			TickPerformStart;
	}

	public class CSyncWaiter
	{
		public CSyncWaiter()
		{
			mresync=ResourceCounter.CreateEvent(false);
			// Start tick in milliseconds since reboot; Environment.TickCount is cast to uint, so
			// it wraps after about 49.7 days.
			tickstart= (uint)Environment.TickCount;
		}

		~CSyncWaiter()
		{
			Dispose();
		}

		public void Dispose()
		{
			isDisposed= true;
			if(mresync!= null)
				ResourceCounter.DisposeEvent(ref mresync);
		}

		/// <summary>
		/// Any exception from Set is ignored for the same reason as in CResponseWaiter.
		/// </summary>
		public void SetEvent()
		{
			try
			{
				if(mresync != null)
					mresync.Set();

			}
			catch
			{}
		}

		public long							QueryNum;
		
		public System.Threading.ManualResetEvent mresync;
		public volatile EQueryType			synctype;
		public byte[]						syncdata;
		public uint							tickstart;      //< время старта (движения в очереди)
		public volatile bool				isDisposed=false;
	}
}

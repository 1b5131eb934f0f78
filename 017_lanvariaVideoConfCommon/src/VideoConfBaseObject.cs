/*
 * Base class for a message-driven service. MessageReceived parses incoming text and queues it. One
 * background worker, woken by a ManualResetEvent, drains the queue into the derived
 * processMessage. Replies leave through sendMessage, which raises SendMessage with the serialized
 * text. Start calls the derived start before creating the worker, and Stop signals and joins the
 * worker before calling the derived stop.
 */
using System;
using System.Threading;
using System.Collections;
using System.Net;
using System.Runtime.CompilerServices;

namespace lanvaria.VideoConf.Common
{
	/// <summary>
	/// Message text carries these values by name, so renaming one changes what Parse accepts.
	/// </summary>
	public enum EVConfMethod
	{
		NONE ,
		OK , 
		FAILED , 

		ENTER_CONF , 
		EXIT_CONF ,
		
		USER_ADDED ,
		USER_REMOVED ,

		SET_VISIBLE ,
		SET_INVISIBLE ,

		SET_MUTED , 
		SET_UNMUTED ,

		USER_MUTED , 
		USER_UNMUTED , 

		SRV_REMOVE_USER_EVERYWHERE , 

		CLI_ENTER_CONF , 
		CLI_EXIT_CONF ,

		CLI_SET_VISIBLE ,
		CLI_SET_INVISIBLE ,

		CLI_MUTED , 
		CLI_UNMUTED , 
	}

	public abstract class VideoConfBaseObject
	{
		public delegate void SendMessageHandler( string conferenceId , string userId , string message );
		public event SendMessageHandler SendMessage;
		

		private Thread		m_workerThread = null;
		private volatile bool	m_started = false;
		private volatile bool	m_stopping = false;
		private ManualResetEvent m_event = null;
		private Queue	m_msgQueue = new Queue();

		protected abstract bool		start( string logPath , string traceFlags , bool copyFlagsToHal );
		protected abstract void		stop();
		protected abstract void		threadStarting();
		protected abstract void		threadStopping();
		protected abstract void		processMessage( VConfMessage msg );
		


		/// <summary>
		/// If the derived start fails, no worker is created and m_started stays false. m_started
		/// becomes true only after the thread starts, and enqueueMessage drops messages that arrive
		/// before then.
		/// </summary>
		public bool		Start( string logPath , string traceFlags , bool copyFlagsToHal )
		{
			Log.Write( "" , "Start -- " );

			if ( m_started )
			{
				return true;
			}

			if ( ! start( logPath , traceFlags , copyFlagsToHal ) )
			{
				return false;
			}
			m_msgQueue.Clear();
			m_stopping = false;
			m_event = new ManualResetEvent( false );
			m_workerThread = new Thread( new ThreadStart( ThreadProc ) );
			m_workerThread.IsBackground = true;
			m_workerThread.Start();

			m_started =  true;
			return true;
		}

		/// <summary>
		/// Setting m_stopping before signalling makes the worker exit on its next wake without
		/// draining. Any messages still queued are discarded. Join waits for threadStopping to
		/// finish before stop runs.
		/// </summary>
		public void		Stop()
		{
			Log.Write( "" , "Stop -- " );

			m_stopping = true;
			if ( null != m_event )
			{
				m_event.Set();
			}
			if ( null != m_workerThread )
			{
				m_workerThread.Join();
			}
			m_workerThread = null;
			stop();
			m_msgQueue.Clear();
			m_started = false;
		}

		/// <summary>
		/// Runs on the caller's thread. Input shorter than four lines is ignored, and parse
		/// exceptions are logged and swallowed.
		/// </summary>
		public void		MessageReceived( string message , IPAddress recvAddress )
		{
			try
			{
				VConfMessage msg = VConfMessage.Parse( message );
				if ( null != msg )
				{
					msg.RecvAddress = recvAddress;
					enqueueMessage( msg );
				}
			}
			catch( Exception e )
			{
				Log.Write( "" , "MessageReceived --\r\n" + e.ToString() );
			}
		}

		/// <summary>
		/// threadStarting and threadStopping run on this thread. Reset happens before draining, so
		/// a message enqueued during processMessage sets the event again and the next WaitOne
		/// returns at once.
		/// </summary>
		private void		ThreadProc()
		{
			threadStarting();
			while ( true )
			{
				m_event.WaitOne();
				m_event.Reset();
				if ( m_stopping )
				{
					break;
				}
				for ( ;; )
				{
					VConfMessage msg = dequeueMessage();
					if ( null == msg )
					{
						break;
					}
					processMessage( msg );
				}
			}
			threadStopping();
			m_msgQueue.Clear();
		}

		// Protected ----------------------------------------------
		protected void sendMessage( VConfMessage msg )
		{
			Log.Write( "" , "sendMessage --\r\n" + msg.ToString() );
			try
			{
				SendMessageHandler handler = SendMessage;
				if ( null != handler )
				{
					handler( msg.ConferenceID, msg.UserID , msg.ToString() );
				}
			}
			catch( Exception e)
			{
				Log.Write( "" , "sendMessage --EXCEPTION:" + e.ToString() );
			}
		}

		/// <summary>
		/// Drops the message while the service is not started. The event is set outside the queue
		/// lock.
		/// </summary>
		protected void		enqueueMessage( VConfMessage msg )
		{
			if ( m_started )
			{
				lock ( m_msgQueue )
				{
					m_msgQueue.Enqueue( msg );
				}
				m_event.Set();
			}
		}

		/// <summary>
		/// Returns null on an empty queue, which ends the worker's drain loop.
		/// </summary>
		private VConfMessage	dequeueMessage()
		{
			VConfMessage msg = null;
			lock ( m_msgQueue )
			{
				if ( m_msgQueue.Count > 0 )
				{
					msg = (VConfMessage) m_msgQueue.Dequeue();
				}
			}
			return msg;
		}

	}
}

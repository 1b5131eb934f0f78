/*
 * Receives fully collected TCP queries and answers on a worker thread. It reassembles and
 * deserializes each one into a [protocol, name, parameters] array, then either runs the named
 * method or property on the connection's query object through reflection, or hands an answer to
 * the caller waiting for it. QueryPusherThreadFunc is the receive path: it can hand a query over
 * to another message type's queue through m_RedirectHash, registers the running call in
 * conn.QueryPerformers, caches resolved MethodInfo per query object in conn.MethodInfoHash, and in
 * its finally block removes the collector and clears the series info. SearchMethods is the
 * overload filter it uses. The ExecRemoteMethod and ExecRemoteProperty overloads are the send
 * path: they pack the same three-element array, serialize it and pass it to internal_SendQuery.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Diagnostics;

using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.IObjects;
using lanvaria.Service;

using lanvaria.Objects.ClientManagement;

namespace lanvaria.Tcp
{
	public partial class TcpSocketProtocol
	{
		/// <summary>
		/// Worker body for one collected message; a param that is not a CAsyncThreadParam makes it
		/// return at once without touching any connection state.
		/// </summary>
		private void QueryPusherThreadFunc(object param)
		{
			CAsyncThreadParam asyncparam = param as CAsyncThreadParam;
			if( null == asyncparam )
				return;

			// Values are copied out first; asyncparam.msgtype may later be replaced by the
			// redirect step, while the local msgtype keeps the value it arrived with and is the
			// one used for the Ping check.
			COkTcpConnection conn = asyncparam.conn;
			CDataCollector collector = asyncparam.coll;
			long querynum = asyncparam.querynum;
			EQueryType querytype = asyncparam.querytype;
			int iteration = asyncparam.iteration;
			CSeriesInfo serinfo = asyncparam.serinfo;
			byte archivator = asyncparam.archivator;
			ETcpMsgType msgtype = asyncparam.msgtype;
			
			// The outer try exists so the finally cleanup runs on every exit, including early
			// returns, the Ping return and the redirect hand-off.
			try
			{
				try
				{
					if( collector == null )
						return;

					#region filling deserialized info(2)
					// Records which thread is processing this series; the finally block and the
					// Ping branch reset these fields.
					if( serinfo != null )
					{
						serinfo.thread = Thread.CurrentThread;
						serinfo.threadid = Utils.GetCurrentThreadId();
					}
					object deserialized = asyncparam.deserializedinfo;
					// A non-null value means this is a second pass after a redirect (set below),
					// so packet assembly, sync acknowledgement, decompression and deserialization
					// are all skipped.
					if( null == deserialized )
					{
						#region reading all parts of the incoming query
						// Packets are copied in index order, each adding PacketSize bytes at the
						// running offset; three packets of 1000, 1000 and 500 bytes land at
						// offsets 0, 1000 and 2000 and fill 2500 bytes. The copy throws if the
						// sizes add up to more than QuerySize.
						byte[] serdata = new byte[collector.QuerySize];
						int offset = 0;

						// With one packet its byte array is used as is, so serdata takes that
						// array's length rather than QuerySize.
						if( collector.PacketCount == 1 )
						{
							CDataPacket datapack = collector.PacketsHash[ 0 ] as CDataPacket;
							if( datapack == null )
								throw new Exception("Error on forming data array. Missing packet 0");
							serdata = datapack.Bytes;
							// Clearing both collections releases the packet buffers once the
							// payload is assembled.
							collector.Packets.Clear();
							collector.PacketsHash.Clear();
						}
						else
						{
							for( int i = 0; i < collector.PacketCount; i++ )
							{
								CDataPacket datapack = collector.PacketsHash[ i ] as CDataPacket;
								if( datapack == null )
									throw new Exception("Error on forming data array. Missing packet "+i);

								Array.Copy( datapack.Bytes, 0, serdata, offset, datapack.PacketSize );
								offset += datapack.PacketSize;
							}
							collector.Packets.Clear();
							collector.PacketsHash.Clear();
						}
						#endregion
						if( conn.LogDebug )
							LogServer.TcpLog.Write("    Send normal sync. qn:"+querynum+". packets:"+collector.PacketCount );

						// Передача синхронизируемого сообщения
						switch( collector.Proto )
						{
							// Messages with this Proto value get no sync acknowledgement; any
							// other value sends one with an empty parameter array, the query or
							// answer variant chosen by querytype, and query types not listed send
							// nothing.
							case 8793:
								break;
							default:
							{
								byte[] parambytes = new byte[0];
								switch(querytype)
								{
									case EQueryType.Method:
									case EQueryType.MethodOneWay:
									case EQueryType.Get:
									case EQueryType.Set:
									case EQueryType.QueryFinal:
										internal_SendSync_GotNormalQuery(conn, querynum, iteration, parambytes);
										break;
									case EQueryType.Answer:
									case EQueryType.AnswerFinal:
										internal_SendSync_GotNormalAnswer(conn, querynum, iteration, parambytes);
										break;
								}
								break;
							}
						}

						// Обработка пришедшего сообщения
						switch( querytype )
						{
							case EQueryType.Answer:
							case EQueryType.AnswerFinal:
								if( serinfo != null )
								{
									// Для Answer'а запихиваем время, когда при обработке получения файла
									// Выделяется фантомное время в Log Server'e, чтобы передача считалась продолжающейся
									serinfo.ticklastping = (uint)System.Environment.TickCount - (uint)m_PerformedLifeSpan + 10000;
								}
								if( conn.LogDebug && querytype == EQueryType.Answer )
									LogServer.TcpLog.Write( "    Response len:"+serdata.Length+" bytes. md5:"+Crypt.GetMD5(serdata)+", qn:"+querynum );
								break;
						}

						// Only archivator value 1 means the payload is ArrayCompressor-encoded;
						// every other value passes the bytes through unchanged.
						switch(archivator)
						{
							case 1:
							{
								serdata = ArrayCompressor.Decode(serdata);
								break;
							}
						}

						deserialized = internal_Deserialize(serdata, conn);

						// A payload that does not deserialize to an object array is dropped with
						// no answer; the finally block still removes its collector.
						if( !(deserialized is object[]) )
							return;
		
						if( m_LogMethods )
						{
							object[] des = deserialized as object[];
							string nametyped = des[ 1 ] as string;

							// Size is logged in whole kilobytes by integer division, so payloads
							// under 1024 bytes show as 0.
							LogServer.TcpLog.Write( string.Format( "Recv {0} KB from {1}. {2}: '{3}' ", serdata.Length/1024, conn.endpointr.ToString(), querytype, nametyped ) );
						}
					}
					else if( m_LogMethods )
					{
						// On the second pass the raw size is no longer known, hence the
						// placeholder in the message.
						object[] des = deserialized as object[];
						string nametyped = des[ 1 ] as string;

						lanvaria.LogServer.TcpLog.Write( string.Format( "Recv X KB from {0}. {1}: '{2}' ", conn.endpointr.ToString(), querytype, nametyped ) );
					}
					#endregion
					#region processing deserialized info(3)
					// Expected layout is [0] boxed int protocol, [1] method or property name, [2]
					// parameter array; for answers [2] holds [result, ref/out array or Exception].
					// A shorter array or a non-int at [0] throws here and is handled by the catch
					// below.
					object[] arr = deserialized as object[];
					int proto = (int)arr[ 0 ];
					string method = arr[ 1 ] as string;
					object[] parameters = arr[ 2 ] as object[];
					
					// Normalising to empty values keeps the redirect lookup, the cache key and
					// Invoke from receiving null.
					if( method == null ) method = "";
					if( parameters == null ) parameters = new object[0];

					switch( querytype )
					{
						case EQueryType.Method:
						case EQueryType.MethodOneWay:
						case EQueryType.Get:
						case EQueryType.Set:
						{
							#region Switching to upload/download
							object tmp = null;
							// Redirects are only looked up on the first pass, so a message that
							// was already handed over cannot be handed over again; a missing key
							// yields null from the Hashtable.
							if( null == asyncparam.deserializedinfo && m_RedirectHash.Count > 0 )
								tmp = m_RedirectHash[ method ];

							if( null != tmp )
							{
								ETcpMsgType newmsg = (ETcpMsgType)tmp;
								// When the mapped message type differs, the deserialized array is
								// stored on the param and QueryPusherFunc takes over; this thread
								// returns, and its finally block still runs.
								if( asyncparam.msgtype != newmsg )
								{
									// Закрытие потока-обработчика на автомате через finally
									asyncparam.msgtype = newmsg;
									asyncparam.deserializedinfo = deserialized;
									QueryPusherFunc( asyncparam );
									return; // Т.к. уже выполняется в очереди upload/download
								}
							}
							#endregion
							break;
						}
					}

					if( conn.LogDebug && querytype != EQueryType.Answer )
						LogServer.TcpLog.Write( "$$$ <--- Executing method: "+method+", qn:"+querynum );

					// aw, when non-null, is called with the raw array before any method or
					// property is executed or any answer is delivered.
					if( aw != null )
						aw( arr );

					#region Обработка метода
					switch( querytype )
					{
						case EQueryType.Method:
						case EQueryType.MethodOneWay:
						case EQueryType.Get:
						case EQueryType.Set:
						{
							object performresult = null;

							// The performer is registered under querynum for the duration of the
							// reflective call, holding the executing thread and start tick; the
							// finally below clears the thread and removes the entry even when the
							// call throws.
							CQueryPerformer performer = new CQueryPerformer();
							performer.QueryNum = querynum;
							performer.PerformerThread = Thread.CurrentThread;
							performer.TickPerformStart = (uint)System.Environment.TickCount;
							lock( conn.QueryPerformers.SyncRoot )
							{
								conn.QueryPerformers[ querynum ] = performer;
							}
							try
							{
								Type objtype = conn.QueryObject.GetType();
								switch( querytype )
								{
									case EQueryType.Method:
									case EQueryType.MethodOneWay:
									{
										#region получение метода по типу (ищем в кэше)
										// Составление массива типов
										StringBuilder strparams = new StringBuilder();
										// Lookup types come from the runtime values, with null
										// treated as object and tagged ":null" in the key; calling
										// Foo("a", null) builds the key
										// "Foo?System.String,System.Object:null".
										Type[] rttparams = new Type[ parameters.Length ];
										for( int i=0; i<parameters.Length; i++ )
										{
											if( i>0 )
												strparams.Append(",");
											if( parameters[ i ] != null )
											{
												Type type = parameters[ i ].GetType();
												strparams.Append( type.ToString() );
												rttparams[ i ] = type;
											}
											else
											{
												Type type = typeof(object);
												strparams.Append( type.ToString() + ":null" );
												rttparams[ i ] = type;
											}
										}
										string strparamarr = strparams.ToString();

										// Попытка получить метод из кэша 
										MethodInfo meth = null;
										object keymeth = method+"?"+strparamarr;
										// The cache has two levels, first the query object and
										// then the name-plus-types key, and this read takes no
										// lock.
										Hashtable typemeths = conn.MethodInfoHash[ conn.QueryObject ] as Hashtable;
										if( typemeths != null )
											meth = typemeths[ keymeth ] as MethodInfo;
										#endregion
										if( null == meth )
										{
											#region Поиск метода
											MemberFilter Member = new MemberFilter( SearchMethods );
											// Public instance methods win; static ones are
											// considered only when no instance method matches.
											// More than one match at either stage raises
											// AmbiguousMatchException, and no match raises
											// NullReferenceException naming the method and
											// parameter types.
											MemberInfo[] m1 = objtype.FindMembers( MemberTypes.Method, BindingFlags.Public | BindingFlags.Instance , Member, new Object[] { method, rttparams, parameters } );
											MemberInfo[] m2 = objtype.FindMembers( MemberTypes.Method, BindingFlags.Public | BindingFlags.Static, Member, new Object[] { method, rttparams, parameters } );

											if(m1.Length > 1)
												throw new AmbiguousMatchException( "Method name '"+method+"' is ambiguous for type "+(objtype)+" and specified parameters ("+strparamarr+")", null );
											if( m1.Length == 1 )
												meth = m1[0] as MethodInfo;
											else
											{
												if(m2.Length > 1)
													throw new AmbiguousMatchException( "Method name '"+method+"' is ambiguous for type "+(objtype)+" and specified parameters ("+strparamarr+")", null );
												if( m2.Length == 1 )
													meth = m2[0] as MethodInfo;
												else
													throw new NullReferenceException( "Method '"+method+"' not found for specified parameters ("+strparamarr+") in type "+(objtype) );
											}
											#endregion Поиск

											if(meth != null)
											{
												// Если надо добавляем хешт-таблицу для инфо об объекте
												System.Threading.Monitor.Enter(conn.MethodInfoHash.SyncRoot);
												try
												{
													typemeths = conn.MethodInfoHash[ conn.QueryObject ] as Hashtable;
													if( null == typemeths )
													{
														typemeths = new Hashtable();
														conn.MethodInfoHash[ conn.QueryObject ] = typemeths;
													}
												}
												finally {
													System.Threading.Monitor.Exit(conn.MethodInfoHash.SyncRoot);
												}

												System.Threading.Monitor.Enter( typemeths.SyncRoot );
												try
												{
													typemeths[ keymeth ] = meth;
												}
												finally
												{
													System.Threading.Monitor.Exit(typemeths.SyncRoot);
												}
											}
										}
										// Exceptions thrown by the target arrive wrapped in
										// TargetInvocationException and go to the catch below.
										performresult = meth.Invoke( conn.QueryObject, parameters );
										// Ping calls discard the result, reset the series info and
										// send no answer.
										if( msgtype == ETcpMsgType.Ping )
										{
											if( serinfo != null )
											{
												lock( serinfo )
												{
													serinfo.ticklastping = 0;
													serinfo.queryinprocess = false;
													serinfo.thread = null;
													serinfo.threadid = 0;
												}
											}
											return;
										}
										// Возврат - массив из результата + ref и out параметров
										performresult = new object[]{ performresult, parameters };
										// Usefull code: the zero arrays for in parameters

										ParameterInfo[] minfs = meth.GetParameters();
										// After Invoke the parameters array holds the values
										// written back to ref and out parameters; this loop nulls
										// every plain in-parameter, and since performresult
										// references the same array, only ref and out values
										// travel back. For Foo(int a, ref string b) the answer
										// carries [null, newB].
										for(int parnum=0; parnum<minfs.Length; parnum++)
										{
											ParameterInfo mii = minfs[parnum];
											if(mii.IsOut || mii.ParameterType.IsByRef)
												continue;
											parameters[parnum]=null;
										}
										break;
									}
									case EQueryType.Get:
									{
										// Get answers with [value, null]. Set takes parameters[0]
										// as the new value and answers [null, null]; if no value
										// was sent, parameters[0] throws and the error path
										// reports it.
										PropertyInfo propinfo = objtype.GetProperty( method );
										if( null == propinfo)
											throw new NullReferenceException( "Property '"+ method +"' not found in type "+ objtype );
										performresult = propinfo.GetValue( conn.QueryObject, null );
										performresult = new object[]{ performresult, null };
										break;
									}
									case EQueryType.Set:
									{
										PropertyInfo propinfo = objtype.GetProperty( method );
										if( null == propinfo)
											throw new NullReferenceException( "Property '"+ method +"' not found in type "+ objtype );
										propinfo.SetValue( conn.QueryObject, parameters[ 0 ], null );
										performresult = null;
										performresult = new object[]{ performresult, null };
										break;
									}
								}
							}
							finally
							{
								// Cleanup runs whether or not the call succeeded, so
								// QueryPerformers only holds calls that are still running.
								lock( performer )
								{
									performer.PerformerThread = null;
								}
								lock( conn.QueryPerformers.SyncRoot )
								{
									conn.QueryPerformers.Remove( querynum );
								}
							}

							// запись ответа на выполненное действие
							if( querytype == EQueryType.MethodOneWay )
								break;
							/*
							 * Результат вызова по третьему индексу
							 * Все остальные параметры - что успело понаменяться по альтернативным индексам
							*/
							object[] msgWithParams
								= new object[]{ 1, "", performresult };

							// The answer array is [1, "", [result, params]]; this overload is
							// passed the message type, so LiveUpdate answers may take the
							// helper-process route.
							byte[] serialized = internal_Serialize( msgWithParams, conn, method, asyncparam.msgtype, true );
							if( conn.LogDebug )
								LogServer.TcpLog.Write( "    Answer len: "+serialized.Length+" bytes. md5:"+Crypt.GetMD5(serialized)+", qn:"+querynum );

							bool needadd = false;
							ThreadedSubscribedQueue tq = null;
							// Large answers on the Download, GetDataLarge, GetData or LiveUpdate
							// queues raise that queue's thread limit by one while they transmit.
							// This happens only when the current limit is under 100, under ten
							// times the basic limit, and fewer than 400 threads are active; with
							// basic 4 and current 12 the check passes because 12 < 40.
							if( serialized.Length > m_MaxPackSize )
							{
								tq = asyncparam.tqueue;
								switch( asyncparam.msgtype )
								{
									case ETcpMsgType.Download:
									case ETcpMsgType.GetDataLarge:
									case ETcpMsgType.GetData:
									case ETcpMsgType.LiveUpdate:
										break;
									default:
										tq = null;
										break;
								}
								if( tq != null )
								{
									// Контролируем передачу
									int tqcurr = tq.GetCurrentMaxThreadCount();
									int tqbasic = tq.GetBasicMaxThreadCount();
									if( tqcurr < 100 && tqcurr < (tqbasic*10) &&
										ResourceCounter.CountThreadsActive < 400 )
										needadd = true;
								}
							}

							// The decrement in finally undoes the increment even if sending
							// throws.
							try
							{
								if( needadd )
								{
									tq.IncrementMaxThreadCount();
								}
								internal_SendAnswer( conn, querynum, collector.Proto, method, serialized );
							}
							finally
							{
								if( needadd )
									tq.DecrementMaxThreadCount();
							}
							break;
						}
						case EQueryType.Answer:
						{
							if( conn.LogDebug )
								LogServer.TcpLog.Write( "### <--- Answer received (qn:"+querynum+")" );
							// A missing or disposed waiter means nobody is waiting any more, so
							// the answer is dropped. parameters[1] is either the ref/out array or
							// an Exception, and the `as` casts leave whichever field does not
							// match as null. SetEvent releases the waiting caller.
							CResponseWaiter qwaiter = conn.ResponseWaiters[ querynum ] as CResponseWaiter;
							if( null == qwaiter || qwaiter.IsDisposed )
							{
								if( conn.LogTransport )
									LogServer.TcpLog.Write( "    Response for nothing (qn:"+querynum+")" );
								return;
							}
							qwaiter.ResponseObject = parameters[ 0 ];
							qwaiter.ResponseParams = parameters[ 1 ] as object[];
							qwaiter.ToThrow = parameters[ 1 ] as Exception;
							qwaiter.SetEvent();
							if( conn.LogDebug )
								LogServer.TcpLog.Write( "    QWaiter.Set ["+Utils.GetWaitHandle(qwaiter.mre).ToInt32()+"], qn:"+querynum );
							break;
						}
					}
					#endregion
					#endregion
				}
				#region catch exceptions(4)
				catch( ThreadAbortException )
				{
					// A thread abort is only logged; no error answer is sent.
					if( conn.LogDebug )
						LogServer.TcpLog.Write("     $$$ Aborted. qn:"+querynum);
				}
				catch( Exception e )
				{
					// When the series was marked aborted, the failure is expected and is neither
					// logged as an error nor answered.
					if( serinfo != null && serinfo.isaborted )
					{
						if( conn.LogDebug )
							LogServer.TcpLog.Write( "     $$$ Aborted. qn:"+querynum );
						return;
					}

					if( conn.LogDebug )
						LogServer.TcpLog.Write( e.ToString() );

					try
					{
						try
						{
							// Error answers go back only for Method, Get and Set; MethodOneWay
							// callers expect no reply. The payload [1, "", [null, ex]] matches the
							// Answer handling, where [1] is read as an Exception.
							switch( querytype )
							{
								case EQueryType.Method:
								case EQueryType.Get:
								case EQueryType.Set:
									if( conn.LogPerformExceptions )
										LogServer.TcpLog.Write( "    Query qn:"+querynum+" ex1. "+ e.ToString() );
									if( conn.sock != null )
									{
										Exception ex = e;
										// Unwrapping lets the caller see the target method's own
										// exception rather than the reflection wrapper.
										if( m_FilterTargetInvocationException )
										{
											if( ex is System.Reflection.TargetInvocationException )
												if( null != ex.InnerException )
													ex = ex.InnerException;
										}

										object[] errserialized0 =
											new object[]{ 1,
											"",
											new object[]{ null, ex }};
										byte[] errserialized = internal_Serialize( errserialized0, conn, "exception", true );
										internal_SendAnswer( conn, querynum, collector.Proto, "?unknown", errserialized );
									}
									break;
								case EQueryType.Answer:
								{
									if( conn.LogTransportErrors )
										LogServer.TcpLog.Write( "    Query qn:"+querynum+" ex1. "+ e.ToString() );
									// On a failed answer the waiter is released with the
									// exception, so the caller is not left blocked until its
									// timeout.
									CResponseWaiter qwaiter = conn.ResponseWaiters[ querynum ] as CResponseWaiter;
									if( null == qwaiter || qwaiter.IsDisposed )
									{
										if( conn.LogTransport )
											LogServer.TcpLog.Write( "    Response for nothing ex1 (Query qn:"+querynum+")" );
										return;
									}
									qwaiter.ResponseObject = null;
									qwaiter.ToThrow = e;
									qwaiter.SetEvent();
									if( conn.LogDebug )
										LogServer.TcpLog.Write( "    QWaiter.Set ["+Utils.GetWaitHandle(qwaiter.mre).ToInt32()+"] qn:"+querynum+" ex1" );
									break;
								}
							}
						}
						catch( Exception ex)
						{
							// A failure while reporting the error is only logged, and the empty
							// outer catch keeps even logging failures from escaping the worker.
							switch( querytype )
							{
								case EQueryType.Method:
								case EQueryType.Get:
								case EQueryType.Set:
									if( conn.LogPerformExceptions )
										LogServer.TcpLog.Write( "    Query qn:"+querynum+" ex1. "+ e.ToString() );
									break;
								case EQueryType.Answer:
									if( conn.LogTransportErrors )
										LogServer.TcpLog.Write( "    Query qn:"+querynum+" ex2. "+ ex.ToString() );
									break;
							}
						}
					}
					catch
					{
					}
				}
				#endregion
			}
            finally
            {
                // Collectors are removed for Method, MethodOneWay, Get, Set and Answer; entries
                // for QueryFinal and AnswerFinal are not removed here.
                switch (querytype)
                {
                    case EQueryType.Method:
                    case EQueryType.MethodOneWay:
                    case EQueryType.Get:
                    case EQueryType.Set:
                        {
                            conn.QueryCollectors.Remove(querynum);
                            break;
                        }
                    case EQueryType.Answer:
                        {
                            conn.ResponseCollectors.Remove(querynum);
                            break;
                        }
                }
                if (serinfo != null)
                {
                    lock (serinfo)
                    {
                        serinfo.queryinprocess = false;
                        serinfo.thread = null;
                        serinfo.threadid = 0;
                    }
                }
            }
		}

		/// <summary>
		/// MemberFilter used by FindMembers; criteria is [name, runtime types, values]. A method
		/// matches when the name is equal (case-sensitive), the parameter counts are equal, and
		/// each parameter accepts its argument by assignability, by the by-ref element type, or
		/// because the value is null and the type is a class.
		/// </summary>
		bool SearchMethods( MemberInfo member, object criteria )
		{
			if( member.MemberType != MemberTypes.Method )
				return false;
			MethodInfo mi = member as MethodInfo;
			if( mi == null )
				return false;

			object[] criteriaArray = criteria as Object[];
			String strcomp = criteriaArray[0] as String;
			Type[] rttcomp = criteriaArray[1] as Type[];
			object[] parameters = criteriaArray[2] as object[];

			if( !mi.Name.Equals( strcomp ) )
				return false;

			ParameterInfo[] minfs = mi.GetParameters();
			if( minfs.Length != parameters.Length )
				return false;

			for( int i=0; i<minfs.Length; i++ )
			{
				Type objtype = rttcomp[i];
				object obj = parameters[i];
				Type type = minfs[ i ].ParameterType;

				Type utype = type;

				// A null argument was typed as object, so it usually fails this check and relies
				// on the null-into-class rule below; null passed to a string parameter is
				// accepted, null to an int is not.
				if( type.IsAssignableFrom( objtype ) )
					continue;

				if( type.IsByRef )
				{
					// The by-ref element type is found by stripping '&' from the full name and
					// looking it up in the parameter type's assembly, so ref string compares
					// against string.
					string ns = type.UnderlyingSystemType.FullName.Replace("&","");
					utype = type.Assembly.GetType( ns );
					if( utype.IsAssignableFrom( objtype ) )
						continue;
				}
				// The rejection applies to a non-null value of an incompatible type, or a null
				// aimed at a value type; for ref int, a null value fails because int is not a
				// class.
				if( obj != null || !utype.IsClass )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Standard serialization; payloads larger than m_DebugLogTcpBufferSize are logged in whole
		/// kilobytes with an "answ:" marker for answers.
		/// </summary>
		protected byte[] internal_Serialize( object msg, COkTcpConnection conn, string method, bool answer )
		{
			byte[] result = SerializeHelper.SerializeBytes(msg);

			if( result.Length > m_DebugLogTcpBufferSize )
				LogServer.DebugLog.Write( string.Format( "Tcp.Send {0} KB to {1} ({2}'{3}')", result.Length/1024, conn.endpointr, answer ? "answ:" : "", method ) );

			return result;
		}

		protected byte[] internal_Serialize( object msg, COkTcpConnection conn, string method, ETcpMsgType msgtype, bool answer )
		{
			byte[] result = null;

			// Only LiveUpdate answers to this one method take the helper-process route. The answer
			// is rebuilt with its first six ref/out values plus the current local time string as a
			// seventh; fewer than six values throw, the error is logged, and msg0 stays null.
			if(msgtype == ETcpMsgType.LiveUpdate)
				if(method.Equals("GetUpdateFileArchivePartialZip"))
					try
					{
						object[] msg0 = null;
						try
						{
							object[] cmsg = msg as object[];
							object[] msg00 = cmsg[2] as object[];
							object[] cpars = msg00[1] as object[];
							msg0 = new object[]{cmsg[0], cmsg[1],
							new object[]{msg00[0],
							new object[]{
														 cpars[0]
														,cpars[1]
														,cpars[2]
														,cpars[3]
														,cpars[4]
														,cpars[5]
														,DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
													}}};
						}
						catch(Exception ex)
						{
							LogServer.Log.Write(ex.ToString());
						}
						if(msg0 != null)
						{
							// Если вызов оформлен верно
							byte[] imsg = SerializeHelper.SerializeBytes(msg0);
							// The bytes are converted to a string with the system default encoding
							// and written to the helper's standard input, preceded by the
							// character count as eight zero-padded digits (1234 becomes
							// "00001234").
							string serout = Encoding.Default.GetString(imsg);
							ProcessStartInfo psi = new ProcessStartInfo();
							psi.WindowStyle = ProcessWindowStyle.Hidden;
							psi.CreateNoWindow = true;
							psi.UseShellExecute = false;
							psi.RedirectStandardInput = true;
							psi.RedirectStandardOutput = true;
							psi.FileName = Path.Combine(LanvariaApp.StartupDirectory,"lanvaria.SerializeUpdate11Helper.exe");
							Process stubProc = Process.Start(psi);
							if(stubProc != null)
							{
								StreamWriter sw = stubProc.StandardInput;
								int ilen = serout.Length;
								sw.Write(ilen.ToString("00000000"));// длина аргументов
								stubProc.StandardInput.Write(serout);
								StringBuilder sb = new StringBuilder();
								byte[] ba = new byte[16384];
								bool timeout = false;
								// Output is read in 16 KB chunks while the process runs, and
								// whatever remains after exit is read with ReadToEnd.
								while ( !stubProc.HasExited )
								{
									IAsyncResult iar = stubProc.StandardOutput.BaseStream.BeginRead(ba,0,16384,null,null);
									while ( !iar.AsyncWaitHandle.WaitOne(1000,false) )
									{
										if(timeout)
											break;
									}
									if(timeout)
									{
										stubProc.StartInfo.RedirectStandardOutput = false;
										stubProc.StandardOutput.Close();
										break;
									}
									int avail = stubProc.StandardOutput.BaseStream.EndRead(iar);
									sb.Append(Encoding.Default.GetString(ba,0,avail));
								}
								if(!timeout)
								{
									string s2 = stubProc.StandardOutput.ReadToEnd();
									sb.Append(s2);
								}
								// Empty output or the literal "ERROR" leaves result null, so the
								// standard serialization below is used instead.
								serout = sb.ToString();
								// Если вычитали что-то, и это что-то - поток, то декодирум
								if(serout != "" && serout != "ERROR")
									result = Encoding.Default.GetBytes(serout);
							}
						}
					} catch(Exception ex)
					{
						LogServer.Log.Write(ex.ToString());
					}
			// Если не получилось сериализовать
			if(result == null)
				result = SerializeHelper.SerializeBytes(msg);

			if( result.Length > m_DebugLogTcpBufferSize )
			{
				LogServer.DebugLog.Write( string.Format( "Tcp.Send {0} KB to {1} ({2}'{3}')", result.Length/1024, conn.endpointr, answer ? "answ:" : "", method ) );
			}

			return result;
		}

		/// <summary>
		/// Counterpart of internal_Serialize for received payloads, with the same size threshold
		/// for debug logging.
		/// </summary>
		protected object internal_Deserialize(byte[] bytes, COkTcpConnection conn)
		{
			if( bytes.Length > m_DebugLogTcpBufferSize )
			{
				LogServer.DebugLog.Write( string.Format( "Tcp.Recv {0} KB from {1}", bytes.Length/1024, conn.endpointr ) );
			}
				
			return SerializeHelper.DeserializeBytes(bytes);
		}

		/// <summary>
		/// Выполняет удаленный вызов метода объекта
		/// </summary>
		/// <returns>результат выполнения</returns>
		public object ExecRemoteMethod( CRemoteExecParam e )
		{
			// Serializes only when no bytes are present yet, so a caller that already holds the
			// serialized form can pass it in.
			if( e.seriaziled == null )
			{
				object[] formed = new object[]{ (int)e.querytype, e.method, e.methodparams };
				
				e.seriaziled = internal_Serialize( formed, e.conn, e.method, false );
			}

			bool needincrement = false;
			try
			{
				#region Контролируем передачу
				// Same thread-limit raise as on the answer side, applied only when a queue is
				// supplied; the finally block undoes it after internal_SendQuery returns or
				// throws.
				if( e.tqueue != null && e.seriaziled.Length > m_MaxPackSize )
				{
					int tqcurr = e.tqueue.GetCurrentMaxThreadCount();
					int tqbasic = e.tqueue.GetBasicMaxThreadCount();
					if( tqcurr < 100 && tqcurr < tqbasic*10 &&
						ResourceCounter.CountThreadsActive < 400 )
					{
						needincrement = true;
						e.tqueue.IncrementMaxThreadCount();
					}
				}
				#endregion

				return internal_SendQuery( e );
			}
			finally
			{
				if( needincrement )
					e.tqueue.DecrementMaxThreadCount();
			}
		}
		/// <summary>
		/// Множество вызовов упрощенного характера на коротких соединениях
		/// </summary>
		public object ExecRemoteMethod( string method, object[] param, COkTcpConnection conn )
		{
			// Waits for the response using the connection's TimeoutWaitResponse, with msgtype
			// None.
			CRemoteExecParam cep = new CRemoteExecParam();

			cep.querytype = EQueryType.Method;
			cep.conn = conn;
			cep.method = method;
			cep.methodparams = param;
			cep.waitresponse = true;
			cep.oneway = false;
			cep.timeoutwaitresponse = conn.TimeoutWaitResponse;

			object[] formed = new object[]{ (int)cep.querytype, method, param };

			cep.seriaziled = internal_Serialize( formed, conn, method, false );
			cep.msgtype = ETcpMsgType.None;

			return internal_SendQuery( cep );
		}
		/// <summary>
		/// Множество вызовов упрощенного характера на коротких соединениях
		/// </summary>
		public object ExecRemoteMethod( string method, object[] param, COkTcpConnection conn, int timeout )
		{
			// Same as the previous overload but with a caller-chosen response timeout.
			CRemoteExecParam cep = new CRemoteExecParam();

			cep.querytype = EQueryType.Method;
			cep.conn = conn;
			cep.method = method;
			cep.methodparams = param;
			cep.waitresponse = true;
			cep.oneway = false;
			cep.timeoutwaitresponse = timeout;

			object[] formed = new object[]{ (int)cep.querytype, method, param };

			cep.seriaziled = internal_Serialize( formed, conn, method, false );
			cep.msgtype = ETcpMsgType.None;

			return internal_SendQuery( cep );
		}
		/// <summary>
		/// Множество вызовов упрощенного характера на коротких соединениях
		/// </summary>
		public object ExecRemoteMethod( string method, object[] param, COkTcpConnection conn, bool waitresponse )
		{
			// The caller decides whether internal_SendQuery waits for the response; the timeout is
			// the connection's default.
			CRemoteExecParam cep = new CRemoteExecParam();

			cep.querytype = EQueryType.Method;
			cep.conn = conn;
			cep.method = method;
			cep.methodparams = param;
			cep.waitresponse = waitresponse;
			cep.oneway = false;
			cep.timeoutwaitresponse = conn.TimeoutWaitResponse;

			object[] formed = new object[]{ (int)cep.querytype, method, param };

			cep.seriaziled = internal_Serialize( formed, conn, method, false );
			cep.msgtype = ETcpMsgType.None;

			return internal_SendQuery( cep );
		}
		/// <summary>
		/// Множество вызовов упрощенного характера на коротких соединениях
		/// </summary>
		public object ExecRemoteMethod_OneWay( string method, object[] param, COkTcpConnection conn )
		{
			// MethodOneWay makes the receiving side run the method without sending any answer, so
			// no wait and a zero timeout are requested.
			CRemoteExecParam cep = new CRemoteExecParam();

			cep.querytype = EQueryType.MethodOneWay;
			cep.conn = conn;
			cep.method = method;
			cep.methodparams = param;
			cep.waitresponse = false;
			cep.oneway = true;
			cep.timeoutwaitresponse = 0;

			object[] formed = new object[]{ (int)cep.querytype, method, param };

			cep.seriaziled = internal_Serialize( formed, conn, method, false );
			cep.msgtype = ETcpMsgType.None;

			return internal_SendQuery( cep );
		}
		
		public object ExecRemotePropertyGet( string propname, COkTcpConnection conn )
		{
			return ExecRemoteProperty( propname, true, null, conn );
		}

		public object ExecRemotePropertyGet( string propname, COkTcpConnection conn, int timeout )
		{
			return ExecRemoteProperty( propname, true, null, conn, timeout );
		}

		public object ExecRemotePropertySet( string propname, object val, COkTcpConnection conn )
		{
			return ExecRemoteProperty( propname, false, val, conn );
		}
		public object ExecRemotePropertySet( string propname, object val, COkTcpConnection conn, int timeout )
		{
			return ExecRemoteProperty( propname, false, val, conn, timeout );
		}

		/// <summary>
		/// The value is wrapped in a one-element array even for Get, where it is null; on the
		/// receiving side a Set reads it as parameters[0], while cep.methodparams stays null.
		/// </summary>
		private object ExecRemoteProperty( string propname, bool getset, object val, COkTcpConnection conn )
		{
			CRemoteExecParam cep = new CRemoteExecParam();

			cep.querytype = getset ? EQueryType.Get : EQueryType.Set;
			cep.conn = conn;
			cep.method = propname;
			cep.methodparams = null;
			cep.waitresponse = true;
			cep.oneway = false;
			cep.timeoutwaitresponse = conn.TimeoutWaitResponse;

			object[] val2 = new object[]{val};
			object[] formed = new object[]{ (int)cep.querytype, propname, val2 };

			cep.seriaziled = internal_Serialize( formed, conn, propname, false );
			cep.msgtype = ETcpMsgType.None;

			return internal_SendQuery( cep );
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using lanvaria.LogServer;
using lanvaria.Service;
using lanvaria.Objects;
using lanvaria.Classes;
//
// Управление callback-ом файл: SrvCallback.cs
//
namespace galriTra
{
	/// Класс управляет callback-ом
	public class SrvCallback
	{
		/// Конструктор
		/// В этом конструкторе оставить присваивание!!!
		public SrvCallback()
		{
			bExitCallback=false;
		}


		/// Стартуем сервер
		public void Start()
		{
			// With direct eventing no polling thread is started; events arrive through ServerEvent
			// after Reattach and are drained by the sequence thread, so only the abort flag is
			// reset here.
			if (ClientStatic.CP is SCProvider_B && (ClientStatic.CP as SCProvider_B).IsDirectEventing()) {
				m_SequenceThreadAbort=false;
				return;
			}
			// Background thread, so it never keeps the process alive if Exit is not called.
			bExitCallback=false;
			m_CallbackThread=new Thread(new ThreadStart(CallbackThreadFunc));
			m_CallbackThread.IsBackground=true;
			m_CallbackThread.Name="CallbackThread";
			m_CallbackThread.Start();
		}


		// Завершаем поток callback-а
		public void Exit()
		{
			// In direct-eventing mode only the sequence thread is told to stop; it checks the flag
			// under the queue lock before taking the next message.
			if (ClientStatic.CP is SCProvider_B && (ClientStatic.CP as SCProvider_B).IsDirectEventing()) {
				m_SequenceThreadAbort=true;
				return;
			}
			// Set before telling the server, so the loop stops after the current
			// Callback_GetMessage returns.
			bExitCallback=true;
			try {
				// сообщить серверу (вызвать метод Callback_Exit)
				//
				if (ClientStatic.CP!=null) {
					ClientStatic.CP.Callback_Exit();
					ClientStatic.Timeout(1000); // обеспечим возможность системе корректно завершить обработку кала
				}
			} catch {
				// may be server does not have Callback_Exit
			}
			//
			// и замочится сам
			if (m_CallbackThread!=null) {
				// Gives the loop one second to end on its own; the thread clears m_CallbackThread
				// when it leaves, and only a thread still running then is aborted.
				ClientStatic.Timeout(1000);
				if (m_CallbackThread!=null) {
					m_CallbackThread.Abort();
				}
			}
		}

		// Первяем callback
		public void Reattach()
		{
			SCProvider_B sc=ClientStatic.CP as SCProvider_B;
			if (sc!=null) {
				// Zero means "no sequence seen yet", so the first event after reattach is accepted
				// whatever its number.
				m_SequenceId=0;
				// Each call adds another subscription; calling it twice delivers every event
				// twice.
				sc.ServerEvent+=new lanvaria.Objects.CommonHandler(OnServerEvent);
				sc.PingAsync();
			}
		}


		/// Функция потока обработки
		/// Крутится отдельный хрен для обработки callback-кала!
		private void CallbackThreadFunc()
		{
			#region Цикл обработки callback-кала
			ClientStatic.Log("RemoteCall was loaded");


			try {
				while(!bExitCallback)
				{
					#region Получаем сообщение сервера
					try {
						if (ClientStatic.CP!=null) {
							object oMessage=ClientStatic.CP.Callback_GetMessage();

							if (oMessage is object[]) {
								try {
									InvokeEvent(oMessage as object[]);	
								} catch (Exception ex) {
									ClientStatic.Log("Invoke call", ex);
								}
							} else {
								ClientStatic.Log("Callback returns unknown object");
							}
						} else {
							ClientStatic.Log("Callback thread. CP is null !!");
							bExitCallback=true;
						}
					} catch(Exception ex) {
						// Abort during unload ends the loop quietly.
						if (ex is ThreadAbortException) break;		// выходим на выгрузке
						else if (ex is SocketException) {
							ClientStatic.Log("RemotingCallback. "+ex.Message);
							if (ClientStatic.StopEvent!=null) {
								// While a StopEvent exists the loop waits and retries instead of
								// exiting; with no StopEvent a socket failure ends the thread.
								ClientStatic.Timeout(1000); // даем системе время обработать StopEvent
							} else break;
						} else if (ex is RemotingException) {
							ClientStatic.Log("RemotingCallback. "+ex.Message);
							if (ClientStatic.StopEvent!=null) {
								ClientStatic.Timeout(1000);// обеспечиваем возмжность
								// системе корректно выгрузиться. Даем ей время обработать StopEvent, а не
								// кричать тут об ошибках.
							} else break;
							// A remoting error always ends the loop, whether or not StopEvent is
							// set.
							break;
						} else {
							ClientStatic.Log(ex);		// остальные события логируем тут
						}
					}
					#endregion
				}
			} catch(ThreadAbortException) {
			}
			// Cleared on every exit path so Exit does not abort a thread that already finished.
			m_CallbackThread=null;
			#endregion
			ClientStatic.Log("RemoteCall has exited");
		}


		/// Информация по обработкам событий
		public Hashtable internal_GetCodeHash() {return m_CodeHash;}
		/// Установить обработку событий
		public void internal_SetCodeHash(Hashtable CH)
		{
			m_CodeHash=CH;
		}


		#region Обработка событий
		/// Подключить событие
		public void HandleEvent(EMessageFromServerToClient type,CommonHandler func)
		{
			// The handler list is changed outside m_HandleLock; only the server call is locked.
			ArrayList arr=m_CodeHash[type] as ArrayList;
			if (arr==null) {
				arr=new ArrayList();
				m_CodeHash[type]=arr;
			}
			// The server is asked to send this event again for every added handler, even when the
			// list already existed.
			arr.Add(func);
			lock(m_HandleLock)
			{
				ClientStatic.CP.Callback_HandleEvent(type);
			}
		}
		/// Отключить событие
		public void UnhandleEvent(EMessageFromServerToClient type,CommonHandler func)
		{
			ArrayList arr=m_CodeHash[type] as ArrayList;
			if (arr!=null) {
				int i;
				for (i=0; i<arr.Count; i++) {
					if (arr[i].Equals(func)) {
						arr.RemoveAt(i);
						break;
					}
				}
				// The server subscription is dropped only when the last handler for the type goes.
				if (arr.Count==0) {
					lock(m_HandleLock)
					{
						ClientStatic.CP.Callback_UnhandleEvent(type);
					}
					m_CodeHash.Remove(type);
				}
			}
		}
		/// Вызвать событие
		private void InvokeEvent(object[] message)
		{
			// A message is [command, args] or [command, sequence id, args]; the two-element form
			// leaves Id at 0.
			EMessageFromServerToClient Command=(EMessageFromServerToClient)message[0];
			uint Id=0;
			object[] Args=null;
			switch (message.Length) {
				case 2:
					Args=message[1] as object[];
				break;
				case 3:
					Id=(uint)message[1];
					Args=message[2] as object[];
				break;
			}
			// A gap is only logged here; reordering is done by SequenceThreadFunc before this
			// call.
			if (Id!=m_SequenceId+1 && m_SequenceId!=0) {
				CommonLog.Write("cb","---  srv event wrong sequence");
			}
			m_SequenceId=Id;
			m_SequenceLastTick=(uint)Environment.TickCount;
							
			// Stops the polling loop after this message is dispatched.
			if (Command==EMessageFromServerToClient.ExitCallback) {
				bExitCallback=true;
			}
			// An event with no handlers still updates m_SequenceId and the tick above.
			ArrayList arr=m_CodeHash[Command] as ArrayList;
			if (arr==null) {
				return;
			}
			CommonLog.Write("cb",$"---> srv event: {Command} ({Id})");
			for (int i=0; i<arr.Count; i++) {
				CommonHandler ch=arr[i] as CommonHandler;
				// These commands run synchronously on the callback thread in arrival order; all
				// others each get their own thread, so their order is not kept.
				switch (Command) {
					case EMessageFromServerToClient.BreakCallback:
					case EMessageFromServerToClient.CampaignPauseChanged:
					case EMessageFromServerToClient.CampaignProgressChanged:
					case EMessageFromServerToClient.CampaignStateChanged:
					case EMessageFromServerToClient.ExternalChatMessage:
					case EMessageFromServerToClient.FileReceived:
					case EMessageFromServerToClient.FileSendResult:
					case EMessageFromServerToClient.GoOn:
					case EMessageFromServerToClient.InternalChatMessage:
					case EMessageFromServerToClient.LinkInfoChanged:
					case EMessageFromServerToClient.QualityControlMessage:
					case EMessageFromServerToClient.ServerError:
					case EMessageFromServerToClient.SrvQueueChanged:
					case EMessageFromServerToClient.SrvQueueDelete:
					case EMessageFromServerToClient.SrvQueueNew:
					case EMessageFromServerToClient.SrvQueueReorder:
					case EMessageFromServerToClient.StatisticResult:
					case EMessageFromServerToClient.UserMessage:
						ch(Args);
						break;
					default:
						ResourceCounter.StartThread(ch,Args);
						break;
				}
			}
			CommonLog.Write("cb","<--- srv event");
		}


		/// Функция потока очереди обработки
		private void SequenceThreadFunc()
		{
			int cnt=0;
			uint firstsequence=0;
			while(true)
			{
                try {
                    object[] localmessage=null;
                    // The running flag is cleared under the same lock OnServerEvent uses, so a
                    // message added right after the queue empties starts a new thread.
                    lock(m_SequenceQueue.SyncRoot) {
                        if (m_SequenceThreadAbort) {
                            m_SequenceThreadRunning=false;
                            break;
                        }
                        #region Get current message
                        if (m_SequenceQueue.Count>0) {
                            localmessage=m_SequenceQueue[0] as object[];
                            m_SequenceQueue.RemoveAt(0);
                        }
                        if (localmessage==null) {
                            m_SequenceThreadRunning=false;
                            break;
                        }
                        #endregion
                    }
                    if (Utils.IsNullBool(AppConfiguration.AppSettings["SrvEventSequence"],true)
                        && localmessage.Length==3
                        ) {
                        // если какое-то сообщение потерялось или задерживается - очередь накапливается.
                        // при этом если долго ожидать приема пропущенных a-la "перепосылка" - очередь сильно разрастется и
                        // сильно возрастет потребление памяти (и из-за разрастания списка происходит торможение поиска
                        // приема очередной позиции в списке).
                        // поэтому будем суметь выводить из очереди уже полученные пакеты,
                        // чтобы фоновая работа по доставке пропущенного проходила в фоне.
                        // для это при поиске пропуска делаем сортировку всей очереди.
                        // таймаут итераций цикла обработки тестил при разном потреблении cpu, и
                        //  уже заметный лаг при 30 мс, поэтому решил остваить тут 10 мс.
                        uint curseq=(uint)localmessage[1];
                        // A message ahead of the expected number is put back at the end of the
                        // queue, and the loop tries the next message.
                        if (curseq>m_SequenceId+1 && m_SequenceId!=0) {
                            lock(m_SequenceQueue.SyncRoot) {
                                m_SequenceQueue.Add(localmessage);
                            }
                            // After more than 30 passes of waiting for the same gap, the queue is
                            // sorted and the expected id is set to one less than the lowest queued
                            // id, so that message goes next and the missing ones are skipped.
                            if (cnt>30) {
                                uint curseq2=m_SequenceId;
                                m_SequenceId=SortSequenceQueue();
                                m_SequenceId-=1;
                                ClientStatic.LogCommon("cb",
                                    $"---  srv event resume by timeout (wait {curseq2}, resumed {m_SequenceId})");
                                continue;
                            }
                            // cnt counts passes: it first rises when a gap message is seen, then
                            // each time that same message comes round again, with a 10 ms pause
                            // per pass.
                            if (firstsequence==0) {
                                cnt++;
                                firstsequence=curseq;
                            } else if(firstsequence==curseq) {
                                cnt++;
                                ClientStatic.Timeout(10);
                            }
                            ClientStatic.LogCommon("cb",
                                $"---  srv event skip (wait {m_SequenceId}, got {curseq})");
                            continue;
                        } else if (cnt>0 && m_SequenceQueue.Count>10) {
                            SortSequenceQueue();
                        }
                    }// sequence skip allow
                    // Both in-order and old or repeated ids are dispatched; only ids ahead of the
                    // expected one are held back.
                    InvokeEvent(localmessage);
                    firstsequence=0;
                    cnt=0;
                } catch (Exception ex) {
                    Log.Write(ex.ToString());
                }
			}
		}


		class CSequenceComparer:IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{
				object[] xx=x as object[];
				object[] yy=y as object[];
				uint xv=(uint)xx[1];
				uint yv=(uint)yy[1];

				// Handles wrap of the 32-bit counter: a value below 65535 sorts after one above
				// 0xFFFF0000, so 4294967295 comes before 3.
				if (xv<ushort.MaxValue && yv>0xFFFF0000u) return 1; // это когда currsequrnce переходит через 0!!!!
				if (yv<ushort.MaxValue && xv>0xFFFF0000u) return -1;
				return xv.CompareTo(yv);
			}

			#endregion
		}


		/// Сортируем очередь сообщений. При этом пробуем понять какое сообщение является верным текущим
		/// для этого срезаем номер первого сообщения в отсортированном массиве
		uint SortSequenceQueue()
		{
			// The queue lock is taken here because OnServerEvent may add to the queue, and the queue
			// must not be empty or [0] throws.
			lock(m_SequenceQueue.SyncRoot) {
				m_SequenceQueue.Sort(new CSequenceComparer());
				object[] o=m_SequenceQueue[0] as object[];
				return (uint)o[1];
			}
		}


		/// Обработка событий из callback
		void OnServerEvent(object[] message)
		{
            try {
                // Adding and checking the running flag under one lock keeps to at most one
                // sequence thread.
                lock(m_SequenceQueue.SyncRoot) {
                    m_SequenceQueue.Add(message);

                    if (!m_SequenceThreadRunning) {
                        ResourceCounter.CThreadStartInfo info = new lanvaria.Service.ResourceCounter.CThreadStartInfo();
                        info.Invoker=new ThreadStart(SequenceThreadFunc);
                        info.ModuleLogPoint="Callback";
                        info.Log=false;
                        ResourceCounter.StartThread(info);

                        m_SequenceThreadRunning=true;
                    }
                }
            } catch(Exception ex) {
                ClientStatic.Log("Invoke call",ex);
            }
		}
		#endregion


		#region Поля
		/// Поток обработки callback-а
		private Thread m_CallbackThread=null;
		/// Останавливает поток обработки callback-а
		bool bExitCallback;
		/// Последний номер последовательности
		volatile uint m_SequenceId;
		uint m_SequenceLastTick;

		/// обработка событий
		private Hashtable m_CodeHash=new Hashtable();

		/// Блокируемся при подключении/отключении событий
		private object m_HandleLock=new object();

		/// Очередь в потоке с последовательными сообщениями
		ArrayList m_SequenceQueue=new ArrayList();
		/// Создана ли очередь
		volatile bool m_SequenceThreadRunning=false;
		volatile bool m_SequenceThreadAbort=false;
		#endregion
	}
}

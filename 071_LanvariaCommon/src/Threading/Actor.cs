/*
 * Runs posted work one item at a time, in posting order, on thread-pool tasks. Post may be called
 * from any thread because the queue is a ConcurrentQueue. Each Post overload wraps its delegate in
 * a QueueItem, enqueues it and calls StartTaskIfPossible, which starts a worker only when m_State
 * moves from IDLE to EXECUTING. The worker, TaskProc, handles one item under the actor's
 * SynchronizationContext, then either chains a new task for the next item or releases the state.
 * That context's Post also enqueues, so await continuations inside queued code come back as
 * further queue items instead of running on arbitrary threads.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;

namespace Lanvaria.Common.Threading
{
    public class Actor : IActor
    {
        #region ActorSynchronizationContext

        /// <summary>
        /// Routes every posted continuation into the owning queue through the supplied callback.
        /// Send is not overridden, so it keeps the base SynchronizationContext behaviour of running
        /// synchronously on the caller.
        /// </summary>
        internal class ActorSynchronizationContext : SynchronizationContext
        {
            private Action<SendOrPostCallback, object> m_Callback = null;

            public ActorSynchronizationContext(Action<SendOrPostCallback, object> callback)
            {
                m_Callback = callback;
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                m_Callback(callback, state);
            }
        }

        #endregion

        #region QueueItem

        internal abstract class QueueItem
        {
            public abstract void Handle();
        }

        #endregion

        #region EmptyAction:QueueItem

        internal class EmptyAction : QueueItem
        {
            public Action Invoker { get; set; }

            public override void Handle()
            {
                Invoker();
            }
        }

        #endregion

        #region FuncThatReturnsTResult<TResult>:QueueItem

        /// <summary>
        /// Runs the delegate synchronously and moves its result or exception into the task returned
        /// by Post, so an exception never escapes Handle.
        /// </summary>
        internal class FuncThatReturnsTResult<TResult> : QueueItem
        {
            public Func<TResult> Invoker { get; set; }

            public TaskCompletionSource<TResult> TaskCompletionSource { get; set; }

            public override void Handle()
            {


                try
                {
                    TResult result = Invoker();
                    TaskCompletionSource.TrySetResult(result);
                }
                catch (Exception exc)
                {
                    TaskCompletionSource.TrySetException(exc);                    
                }
            }
        }

        #endregion

        #region FuncThatReturnsTask:QueueItem

        /// <summary>
        /// Handle ends as soon as Invoker returns its task, usually at the first await, so the next
        /// queue item can run before this async work finishes. Its continuations arrive later as
        /// separate items, which means ordering holds between items but not across awaits.
        /// </summary>
        internal class FuncThatReturnsTask : QueueItem
        {
            public Func<Task> Invoker { get; set; }

            public TaskCompletionSource<bool> TaskCompletionSource { get; set; }

            public override void Handle()
            {
                try
                {
                    // A null task or a synchronous throw from Invoker lands in the catch below and
                    // faults the returned task.
                    Invoker().ContinueWith(
                        t =>
                        {
                            if (t.IsFaulted)
                            {
                                // InnerExceptions unwraps the AggregateException so callers see
                                // the original exceptions. ExecuteSynchronously completes the
                                // returned task on the thread where the inner task finished.
                                TaskCompletionSource.TrySetException(t.Exception.InnerExceptions);
                            }
                            else if (t.IsCanceled)
                            {
                                TaskCompletionSource.TrySetCanceled();
                            }
                            else
                            {
                                TaskCompletionSource.TrySetResult(true);
                            }
                        }, TaskContinuationOptions.ExecuteSynchronously);
                }
                catch (Exception exc)
                {
                    TaskCompletionSource.TrySetException(exc);
                }
            }
        }

        #endregion

        #region FuncThatReturnsTResultTask<TResult>:QueueItem

        /// <summary>
        /// Same flow as FuncThatReturnsTask, but it forwards the inner task's result.
        /// </summary>
        internal class FuncThatReturnsTResultTask<TResult> : QueueItem
        {
            public Func<Task<TResult>> Invoker { get; set; }

            public TaskCompletionSource<TResult> TaskCompletionSource { get; set; }

            public override void Handle()
            {
                try
                {
                    Invoker().ContinueWith(
                        task =>
                        {
                            if (task.IsFaulted)
                            {
                                TaskCompletionSource.TrySetException(task.Exception.InnerExceptions);
                            }
                            else if (task.IsCanceled)
                            {
                                TaskCompletionSource.TrySetCanceled();
                            }
                            else
                            {
                                TaskCompletionSource.TrySetResult(task.Result);
                            }
                        }, TaskContinuationOptions.ExecuteSynchronously);
                }
                catch (Exception exc)
                {
                    TaskCompletionSource.TrySetException(exc);
                }
            }
        }

        #endregion

        #region SyncronizationContextCallback:QueueItem

        internal class SyncronizationContextCallback : QueueItem
        {
            public SendOrPostCallback Callback { get; set; }
            public object Parameter { get; set; }

            public override void Handle()
            {
                Callback(Parameter);
            }
        }

        #endregion

        #region SynchronizationContextSwitcher

        /// <summary>
        /// Sets the ambient context for the current thread and restores the previous one on
        /// Dispose, so it must be created and disposed on the same thread, inside a using block.
        /// </summary>
        internal class SynchronizationContextSwitcher : IDisposable
        {
            private SynchronizationContext m_OldContext = null;

            public SynchronizationContextSwitcher(SynchronizationContext newContext)
            {
                m_OldContext = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(newContext);
            }

            public void Dispose()
            {
                SynchronizationContext.SetSynchronizationContext(m_OldContext);
            }
        }

        #endregion

        /// <summary>
        /// m_State is changed only through Interlocked.Exchange, and EXECUTING means one worker
        /// chain owns the queue.
        /// </summary>
        private const int IDLE      = 0;
        private const int EXECUTING = 1;

        private ConcurrentQueue<QueueItem> m_Queue = new ConcurrentQueue<QueueItem>();
        
        private int m_State = IDLE;
        private ActorSynchronizationContext m_ActorSynchronizationContext = null;

        /// <summary>
        /// The context is bound to the private Post overload, so SynchronizationContext posts
        /// become SyncronizationContextCallback queue items.
        /// </summary>
        public Actor()
        {
            m_ActorSynchronizationContext = new ActorSynchronizationContext(Post);
        }

        /// <summary>
        /// Fire-and-forget: an exception thrown by invoker is not delivered to the caller. It
        /// escapes Handle and faults only the worker task, and TaskProc still releases or
        /// reschedules in its finally block.
        /// </summary>
        public void Post(Action invoker)
        {
            EmptyAction item;
            
            // ReSharper disable once RedundantAssignment
            item = new EmptyAction
                {
                    Invoker = invoker
                };

            m_Queue.Enqueue(item);
            StartTaskIfPossible();
        }

        public Task<TResult> Post<TResult>(Func<TResult> invoker)
        {
            FuncThatReturnsTResult<TResult> item;

            // ReSharper disable once RedundantAssignment
            item = new FuncThatReturnsTResult<TResult>
                {
                    Invoker = invoker,
                    TaskCompletionSource = new TaskCompletionSource<TResult>()
                };

            m_Queue.Enqueue(item);
            StartTaskIfPossible();

            return item.TaskCompletionSource.Task;
        }

        public Task Post(Func<Task> invoker)
        {
            FuncThatReturnsTask item;

            // ReSharper disable once RedundantAssignment
            item = new FuncThatReturnsTask
                {
                    Invoker = invoker,
                    TaskCompletionSource = new TaskCompletionSource<bool>()
                };

            m_Queue.Enqueue(item);
            StartTaskIfPossible();

            return item.TaskCompletionSource.Task;
        }

        public Task<TResult> Post<TResult>(Func<Task<TResult>> invoker)
        {
            FuncThatReturnsTResultTask<TResult> item;

            // ReSharper disable once RedundantAssignment
            item = new FuncThatReturnsTResultTask<TResult>
                {
                    Invoker = invoker,
                    TaskCompletionSource = new TaskCompletionSource<TResult>()
                };

            m_Queue.Enqueue(item);
            StartTaskIfPossible();

            return item.TaskCompletionSource.Task;
        }

        /// <summary>
        /// Runs invoker synchronously with no ambient context, so any await reached inside it
        /// captures none and resumes on the thread pool instead of in this actor's queue. The
        /// previous context is restored even if invoker throws.
        /// </summary>
        public void RunInDefaultSynchronizationContext(Action invoker)
        {
            using (new SynchronizationContextSwitcher(null))
            {
                invoker.Invoke();                
            }
        }

        private void Post(SendOrPostCallback callback, object state)
        {
            SyncronizationContextCallback item;

            // ReSharper disable once RedundantAssignment
            item = new SyncronizationContextCallback
                {
                    Callback = callback,
                    Parameter = state
                };

            m_Queue.Enqueue(item);
            StartTaskIfPossible();
        }

        private void StartTaskIfPossible()
        {
            if (TryCaptureActor())
            {
                StartTask();
            }
        }

        /// <summary>
        /// Exchange writes EXECUTING unconditionally. Only the caller that saw IDLE may start a
        /// worker, and writing EXECUTING over EXECUTING changes nothing.
        /// </summary>
        private bool TryCaptureActor()
        {
            int oldState = Interlocked.Exchange(ref m_State, EXECUTING);
            return oldState == IDLE;
        }

        private void ReleaseActor()
        {
            Interlocked.Exchange(ref m_State, IDLE);
        }

        private void StartTask()
        {
            Task.Factory.StartNew(() => { TaskProc(); });
        }

        /// <summary>
        /// Handles at most one item per task, then hands the actor to a new task instead of
        /// looping.
        /// </summary>
        private void TaskProc()
        {
            bool taskStarted = false;

            try
            {
                QueueItem item = null;
                if (m_Queue.TryDequeue(out item))
                {
                    using (new SynchronizationContextSwitcher(m_ActorSynchronizationContext))
                    {
                        item.Handle();
                    }
                }

                if (!m_Queue.IsEmpty)
                {
                    // The state stays EXECUTING, which passes ownership straight to the new task
                    // without another capture.
                    StartTask();
                    taskStarted = true;
                }                
            }            
            finally
            {
                // Reached on an empty queue or when Handle threw. The actor must be released here,
                // or every later Post would see EXECUTING and never start a worker.
                if (!taskStarted)
                {
                    ReleaseActor();

                    // Covers a post that arrived between the IsEmpty check and the release: its
                    // TryCaptureActor saw EXECUTING and did nothing, so this recheck starts the
                    // worker instead.
                    if (!m_Queue.IsEmpty)
                    {
                        StartTaskIfPossible();
                    }
                }
            }
        }
    }
}

/*
 * Implements IActor by hand, reusing Actor's queue item types and synchronization context but
 * never starting a thread. Posted work waits in a plain queue until InvokeNext or InvokeAll runs
 * it on the calling thread. Returned tasks therefore stay incomplete until their item is invoked,
 * and await continuations inside handled code are posted back into the same queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lanvaria.Common.Threading
{
    public class MockActor : IActor
    {
        private Queue<Actor.QueueItem> m_Queue = new Queue<Actor.QueueItem>();
        
        /// <summary>
        /// Its callback is the private Post below, so continuations captured while an item runs
        /// join m_Queue.
        /// </summary>
        private Actor.ActorSynchronizationContext m_SynchronizationContext = null;
        

        public MockActor()
        {
            m_SynchronizationContext = new Actor.ActorSynchronizationContext(Post);
        }

        public void Post(Action invoker)
        {
            Actor.EmptyAction item;

            // ReSharper disable once RedundantAssignment
            item = new Actor.EmptyAction
            {
                Invoker = invoker
            };

            m_Queue.Enqueue(item);
        }

        public Task<TResult> Post<TResult>(Func<TResult> invoker)
        {
            Actor.FuncThatReturnsTResult<TResult> item;

            // ReSharper disable once RedundantAssignment
            item = new Actor.FuncThatReturnsTResult<TResult>
            {
                Invoker = invoker,
                TaskCompletionSource = new TaskCompletionSource<TResult>()
            };

            m_Queue.Enqueue(item);

            return item.TaskCompletionSource.Task;
        }

        public Task Post(Func<Task> invoker)
        {
            Actor.FuncThatReturnsTask item;

            // ReSharper disable once RedundantAssignment
            item = new Actor.FuncThatReturnsTask
            {
                Invoker = invoker,
                TaskCompletionSource = new TaskCompletionSource<bool>()
            };

            m_Queue.Enqueue(item);

            return item.TaskCompletionSource.Task;
        }

        public Task<TResult> Post<TResult>(Func<Task<TResult>> invoker)
        {
            Actor.FuncThatReturnsTResultTask<TResult> item;

            // ReSharper disable once RedundantAssignment
            item = new Actor.FuncThatReturnsTResultTask<TResult>
            {
                Invoker = invoker,
                TaskCompletionSource = new TaskCompletionSource<TResult>()
            };

            m_Queue.Enqueue(item);

            return item.TaskCompletionSource.Task;
        }

        public void RunInDefaultSynchronizationContext(Action invoker)
        {
            // Only the queueing Post overloads are emulated, and this call always throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs exactly one queued item under the mock context and reports whether there was one.
        /// An exception from Handle reaches the caller after the previous context is restored, and
        /// the item is already removed by then.
        /// </summary>
        public bool InvokeNext()
        {
            if (m_Queue.Count > 0)
            {
                using (new Actor.SynchronizationContextSwitcher(m_SynchronizationContext))
                {
                    m_Queue.Dequeue().Handle();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps going until the queue is empty, so items enqueued while draining, such as await
        /// continuations, also run. Code that keeps reposting never lets it return.
        /// </summary>
        public void InvokeAll()
        {
            while (InvokeNext())
            {
                //Do nothing
            }
        }

        private void Post(SendOrPostCallback callback, object state)
        {

            m_Queue.Enqueue(new Actor.SyncronizationContextCallback
                {
                    Callback = callback,
                    Parameter = state
                });
            
        }


    }
}

/*
 * Declares how to queue work on an actor, as fire-and-forget, value-returning or async delegates,
 * and how to run code outside the actor's context.
 */
using System;
using System.Threading.Tasks;

namespace Lanvaria.Common.Threading
{
    public interface IActor
    {
        void Post(Action invoker);
        
        Task<TResult> Post<TResult>(Func<TResult> invoker);
        
        Task Post(Func<Task> invoker);
        
        Task<TResult> Post<TResult>(Func<Task<TResult>> invoker);

        void RunInDefaultSynchronizationContext(Action invoker);
    }
}

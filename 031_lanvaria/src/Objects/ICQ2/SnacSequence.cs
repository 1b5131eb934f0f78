/*
 * Base for request/response exchanges over an ISnacConnection, where a subclass sends one SNAC at
 * a time with SendSnac and names the method that handles the reply. While a request is
 * outstanding, the sequence listens on the connection's SnacReceived event, ignores SNACs with
 * other request IDs, and hands the matching one to the callback. Completed and Error end the
 * sequence, and both detach the listener first. Their handler lists are updated with lock-free
 * compare-and-swap loops.
 */
using System;
using System.Collections.Generic;

namespace lanvaria.Objects.ICQ2
{
    public abstract class SnacSequence
    {
        private ISnacConnection connection;
        private bool allowMultipleResponses;

        /// <summary>
        /// Zero means no request is outstanding, and SendSnac refuses to start a new request while
        /// it is not zero.
        /// </summary>
        private uint requestId;
        private SnacEventHandler callback;

        public ISnacConnection Connection
        {
            get
            {
                return connection;
            }
        }

        public SnacSequence(ISnacConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            this.connection = connection;
        }

        protected bool AllowMultipleResponses
        {
            get
            {
                return allowMultipleResponses;
            }

            set
            {
                allowMultipleResponses = value;
            }
        }

        /// <summary>
        /// The previous request must be answered or ended first. The listener is attached before
        /// Send, so a reply that arrives during Send is still caught.
        /// </summary>
        protected void SendSnac(Snac snac, SnacEventHandler callback)
        {
            if (requestId != 0)
            {
                throw new InvalidOperationException("Cannot send SNAC before answer to old SNAC has been received!");
            }

            requestId = snac.RequestID;
            this.callback = callback;

            connection.SnacReceived += new SnacEventHandler(SnacReceived);
            connection.Send(snac);
        }

        private void SnacReceived(object sender, SnacEventArgs e)
        {
            if (e.Snac.RequestID != requestId)
            {
                return;
            }

            // With AllowMultipleResponses set, the listener stays attached while the SNAC says
            // more parts follow, and the last part detaches it. Detaching before the callback
            // resets requestId, which lets the callback call SendSnac for the next step, as
            // AuthenticationSequence does.
            if (!allowMultipleResponses || !e.Snac.MoreFollowing)
            {
                UnregisterListener();
            }
            
            callback(this, e);
        }

        protected void UnregisterListener()
        {
            // A fresh delegate for the same instance method compares equal, so this removes the
            // one added in SendSnac.
            connection.SnacReceived -= new SnacEventHandler(SnacReceived);
            requestId = 0;
        }

        private EventHandler errorHandler;
        public event EventHandler Error
        {
            add
            {
                // Retries until no other thread has changed the list between the read and the
                // swap.
                EventHandler ea = errorHandler;
                EventHandler eb;
                do
                {
                    eb = ea;
                    EventHandler ec = (EventHandler)System.Delegate.Combine(eb, value);
                    ea = System.Threading.Interlocked.CompareExchange<EventHandler>(ref errorHandler, ec, eb);
                }

                while ((object)ea != (object)eb);
            }
            remove
            {
                EventHandler ea = errorHandler;
                EventHandler eb;
                do
                {
                    eb = ea;
                    EventHandler ec = (EventHandler)System.Delegate.Remove(eb, value);
                    ea = System.Threading.Interlocked.CompareExchange<EventHandler>(ref errorHandler, ec, eb);
                }

                while ((object)ea != (object)eb);
            }
        }


        protected void OnError(EventArgs e)
        {
            UnregisterListener();

            if (errorHandler != null)
            {
                errorHandler(this, e);
            }
        }

        private SnacEventHandler completedHandler;
        public event SnacEventHandler Completed
        {
            add
            {
                SnacEventHandler ea = completedHandler;
                SnacEventHandler eb;
                do
                {
                    eb = ea;
                    SnacEventHandler ec = (SnacEventHandler)System.Delegate.Combine(eb, value);
                    ea = System.Threading.Interlocked.CompareExchange<SnacEventHandler>(ref completedHandler, ec, eb);
                }

                while ((object)ea != (object)eb);
            }
            remove
            {
                SnacEventHandler ea = completedHandler;
                SnacEventHandler eb;
                do
                {
                    eb = ea;
                    SnacEventHandler ec = (SnacEventHandler)System.Delegate.Remove(eb, value);
                    ea = System.Threading.Interlocked.CompareExchange<SnacEventHandler>(ref completedHandler, ec, eb);
                }

                while ((object)ea != (object)eb);
            }
        }


        /// <summary>
        /// Detaches first, so a later SNAC with the same request ID is no longer passed to the
        /// callback.
        /// </summary>
        protected void OnCompleted(SnacEventArgs e)
        {
            UnregisterListener();

            if (completedHandler != null)
            {
                completedHandler(this, e);
            }
        }
    }
}

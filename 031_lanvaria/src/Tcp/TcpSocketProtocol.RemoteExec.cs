/*
 * Runs the remote-call protocol in both directions over a COkTcpConnection. On the receiving side,
 * a worker thread takes one CAsyncThreadParam, joins the collector's packets into one buffer,
 * sends a sync, decodes and deserializes the buffer into a [query type, name, params] array, and
 * then takes one of two paths. For calls, it invokes a property or method on conn.QueryObject by
 * reflection and sends the result back. For answers, it fills the matching CResponseWaiter and
 * wakes it. The sending side builds the same three-element array, serializes it and passes it to
 * internal_SendQuery. Both sides share the connection's performer, waiter, collector and
 * MethodInfo tables, and serinfo state guarded by locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using lanvaria.Tcp;
using lanvaria.Service;
using lanvaria.Objects;
using lanvaria.LogServer;
using lanvaria.Classes;
using System.ServiceModel;

namespace lanvaria.Tcp
{
    /// <summary>   Transmission Control Protocol socket protocol. </summary>

    public partial class TcpSocketProtocol
    {
        /// <summary>   Processes a received query or answer on a worker thread. </summary>
        /// <param name="param">    The parameter. </param>

        private void QueryPusherThreadFunc(object param)
        {
            object locker;
            // An argument that is not a CAsyncThreadParam ends the thread at once, before the try
            // block, so no collector entry is removed and serinfo is not touched.
            CAsyncThreadParam par = param as CAsyncThreadParam;
            if (par == null)
                return;

            COkTcpConnection conn = par.conn;
            CDataCollector coll = par.coll; 
            Int64 querynum = par.querynum;
            EQueryType querytype = par.querytype;
            int iteration = par.iteration;

            CSeriesInfo serinfo = par.serinfo;
            byte archivator = par.archivator;
            // msgtype keeps the message type this run started with, while par.msgtype can be
            // replaced by the redirect branch below; the Ping check uses the local, the answer
            // serialization uses par.msgtype.
            ETcpMsgType msgtype = par.msgtype;

            // Stays null unless an answer exceeds m_MaxPackSize and its message type is one that
            // may temporarily raise the queue's thread limit.
            ThreadedSubscribedQueue tqueue = null;

            try
            {
                object deserinfo;
                // Returning inside the try still runs the finally block, so the query's collector
                // entry is removed and serinfo is reset even here.
                if (coll == null)
                    return;

                // The running thread is recorded on serinfo for the duration of the query and
                // cleared again in the finally block.
                if (serinfo != null)
                {
                    serinfo.thread = Thread.CurrentThread;
                    serinfo.threadid = Utils.GetCurrentThreadId();
                }

                // deserializedinfo is filled by the redirect branch below before the query is
                // re-dispatched; when present, packet assembly, sync, decoding and deserialization
                // are all skipped.
                deserinfo = par.deserializedinfo;
                if(deserinfo == null)
                {
                    //build data array...
                    byte[] dataarray = new byte[coll.QuerySize];
                    int offset = 0;
                    // With one packet its Bytes array is used directly, so the buffer length is
                    // that array's length, not PacketSize.
                    if(coll.PacketCount == 1)
                    {
                        CDataPacket p = coll.PacketsHash[0] as CDataPacket; 
                        if(p == null)
                            throw new Exception("Error on forming data array. Missing packet " + 0);
                        dataarray = p.Bytes;

                        // Clearing the collector drops its references to the packet buffers once
                        // their data are held in dataarray.
                        coll.Packets.Clear();
                        coll.PacketsHash.Clear();
                    }
                    else
                    {
                        // Packets are fetched by index 0 to PacketCount-1, so arrival order does
                        // not matter; any missing index throws and is handled by the catch below.
                        // Example: sizes 1000, 1000 and 500 are copied at offsets 0, 1000 and
                        // 2000, filling 2500 bytes, which must fit within QuerySize.
                        for(int i = 0; i < coll.PacketCount; i++)
                        {
                            CDataPacket p = coll.PacketsHash[i] as CDataPacket; 
                            if(p == null)
                                throw new Exception("Error on forming data array. Missing packet " + i);
                            Array.Copy(p.Bytes, 0, dataarray, offset, p.PacketSize);
                            offset += p.PacketSize;
                        }

                        coll.Packets.Clear();
                        coll.PacketsHash.Clear();
                    }

                    // Unless the collector's Proto is 8793, an empty sync is sent back before the
                    // message is processed. Call types send the query sync and Answer or
                    // AnswerFinal send the answer sync; any other type sends none.
                    if(coll.Proto != 8793)
                    {
                        if(conn.LogDebug)
                            TcpLog.Write(String.Format("    Send normal sync. qn:{0}. packets:{1}", querynum, coll.PacketCount));

                        byte[] syncdata = new byte[0];
                        switch(querytype)
                        {
                            case EQueryType.Method:
                            case EQueryType.Get:
                            case EQueryType.Set:
                            case EQueryType.QueryFinal:
                            case EQueryType.MethodOneWay:
                                internal_SendSync_GotNormalQuery(conn, querynum, iteration, syncdata);
                                break;
                            case EQueryType.Answer:
                            case EQueryType.AnswerFinal:
                                internal_SendSync_GotNormalAnswer(conn, querynum, iteration, syncdata);
                                break;
                        }
                    }

                    if(par.querytype == EQueryType.Answer || par.querytype == EQueryType.AnswerFinal)
                    {
                        // Computed as TickCount minus m_PerformedLifeSpan plus 10000, then cast to
                        // uint. Example: TickCount 50000 and lifespan 30000 give 30000; a negative
                        // difference wraps to a large unsigned value.
                        if(serinfo != null)
                            serinfo.ticklastping = (uint)(Environment.TickCount - m_PerformedLifeSpan + 10000);
                    }

                    // Length and MD5 are logged only for Answer, not AnswerFinal, and are taken
                    // before any decoding.
                    if(conn.LogDebug && par.querytype == EQueryType.Answer)
                        TcpLog.Write(String.Format("    Response len:{0} bytes. md5:{1}, qn:{2}", dataarray.Length, Crypt.GetMD5(dataarray), querynum));

                    // An archivator value of 1 decodes the payload with ArrayCompressor before
                    // deserializing; 0 and any other value leave the bytes as they arrived.
                    switch(archivator)
                    {
                        case 1:
                            byte[] fromDecodebytes = ArrayCompressor.Decode(dataarray);
                            dataarray = fromDecodebytes;
                            break;

                        case 0:
                            break;
                    }

                    // A payload that does not deserialize to an object array ends the thread
                    // quietly; the finally block still cleans up.
                    deserinfo = internal_Deserialize(dataarray, conn);
                    if(!(deserinfo is object[]))
                        return;

                    // Size is shown in whole kilobytes by integer division, so 1500 bytes logs as
                    // 1 KB; element 1 of the array is the method name.
                    if(m_LogMethods)
                    {
                        object[] otemp = deserinfo as object[];
                        string logmethod = otemp[1] as string;
                        TcpLog.Write(String.Format("Recv {0} KB from {1}. {2}='{3}' (qn={4})", dataarray.Length / 1024, conn.endpointr.ToString(), querytype, logmethod, querynum));
                    }
                }
                else
                {
                    // On a redirected pass the raw byte count is no longer available, so the log
                    // shows X in place of the size.
                    if(m_LogMethods)
                    {
                        object[] otemp = deserinfo as object[];
                        string logmethod = otemp[1] as string;
                        TcpLog.Write(String.Format("Recv X KB from {0}. {1}='{2}' (qn={3})", conn.endpointr.ToString(), querytype, logmethod, querynum));
                    }
                }
                // Array layout: element 0 is the query type as an int, element 1 the method or
                // property name, element 2 the parameter array. Dispatch below uses par.querytype,
                // not the type read from the payload.
                object[] info = deserinfo as object[];
                EQueryType msgtype1 = (EQueryType)(int)info[0];
                string method = info[1] as string;
                object[] callparams = info[2] as object[];
                
                // Null name and parameters are normalised so the reflection lookup, key building
                // and Length checks below work.
                if(method == null) method = "";
                if(callparams == null) callparams = new object[0];

                // Redirection applies only to incoming calls, only on the first pass
                // (deserializedinfo still null), and only when the redirect table has entries.
                if(par.querytype == EQueryType.Method || par.querytype == EQueryType.Get || par.querytype == EQueryType.Set || par.querytype == EQueryType.MethodOneWay)
                {
                    if(par.deserializedinfo == null && m_RedirectHash.Count > 0)
                    {
                        object redirect = m_RedirectHash[method];
                        if(redirect != null)
                        {
                            ETcpMsgType newmsgtype = (ETcpMsgType)redirect;
                            // When the method maps to a different message type, the
                            // already-deserialized array travels with par into QueryPusherFunc and
                            // this run returns. Its finally block still removes the query
                            // collector and resets serinfo. The second pass cannot redirect again
                            // because deserializedinfo is then set.
                            if(par.msgtype != newmsgtype)
                            {
                                par.msgtype = newmsgtype;
                                par.deserializedinfo = deserinfo;
                                this.QueryPusherFunc(par);
                                return;
                            }
                        }
                    }
                }

                if(conn.LogDebug && par.querytype != EQueryType.Answer)
                    TcpLog.Write(String.Format("$$$ <--- Executing method: {0}, qn:{1}", method, querynum));

                // Subscribers receive the whole deserialized array before anything is executed,
                // for answers as well as calls.
                if(OnIncomingMessage != null)
                    OnIncomingMessage.Invoke(info);

                switch(par.querytype)
                {
                    case EQueryType.Method:
                    case EQueryType.Get:
                    case EQueryType.Set:
                    case EQueryType.MethodOneWay:
                        {
                            // The performer is registered under the query number with its thread
                            // and start tick while the call runs; the inner finally removes it
                            // whether the call succeeds or throws.
                            object execretval = null;
                            CQueryPerformer qp = new CQueryPerformer();
                            qp.QueryNum = querynum;
                            qp.PerformerThread = Thread.CurrentThread;
                            qp.TickPerformStart = (uint)Environment.TickCount;

                            lock(locker = conn.QueryPerformers.SyncRoot)
                            {
                                conn.QueryPerformers[querynum] = qp;
                            }

                            try
                            {

                                // Members are resolved against the runtime type of the
                                // connection's query object, not a declared interface.
                                Type t = conn.QueryObject.GetType();

                                switch(par.querytype)
                                {
                                    // A missing public property throws NullReferenceException,
                                    // which the outer catch sends back to the caller as an
                                    // exception answer. The value is wrapped as [value, null] so
                                    // property answers have the same two-element shape as method
                                    // answers.
                                    case EQueryType.Get:
                                        {
                                            PropertyInfo pinfo = t.GetProperty(method);
                                            if(pinfo == null)
                                                throw new NullReferenceException(String.Format("Property '{0}' not found in type {1}", method, t));

                                            execretval = pinfo.GetValue(conn.QueryObject, null);
                                            execretval = new object[] { execretval, null };
                                        }
                                        break;
                                    // Set takes its value from element 0 of the parameters;
                                    // ExecRemoteProperty sends them as a one-element array holding
                                    // the value. The answer is [null, null].
                                    case EQueryType.Set:
                                        {
                                            PropertyInfo pinfo = t.GetProperty(method);
                                            if(pinfo == null)
                                                throw new NullReferenceException(String.Format("Property '{0}' not found in type {1}", method, t));

                                            pinfo.SetValue(conn.QueryObject, callparams[0], null);
                                            execretval = null;
                                            execretval = new object[] { execretval, null };
                                        }
                                        break;

                                    // Reached for Method and MethodOneWay.
                                    default:
                                        {
                                            //процедура поиска метода по параметрам понадобилась для реализации перегрузок методов,
                                            //со старым не работало, так как new Type(void), например не равно System.Void
                                            StringBuilder sb = new StringBuilder();
                                            // Parameter types come from the runtime types of the
                                            // received arguments. A null argument is typed as
                                            // object and marked ":null" in the key, so a null and
                                            // a real object argument give different keys.
                                            Type[] ptypes = new Type[callparams.Length];
                                            for(int i = 0; i < callparams.Length;i ++)
                                            {
                                                if(i > 0)// addcomma
                                                    sb.Append(",");

                                                if(callparams[i] != null)
                                                {
                                                    Type ptype = callparams[i].GetType();
                                                    sb.Append(ptype.ToString());
                                                    ptypes[i] = ptype;
                                                }
                                                else
                                                {
                                                    Type ptype = typeof(object);
                                                    sb.Append(ptype.ToString() + ":null");
                                                    ptypes[i] = ptype;
                                                }
                                            }

                                            string skeycrit = sb.ToString();
                                            MethodInfo mi = null;
                                            // The cache key is the name plus the argument type
                                            // list. Example: Foo called with ("abc", null, 5)
                                            // gives
                                            // "Foo?System.String,System.Object:null,System.Int32".
                                            // A cache hit skips the FindMembers search.
                                            object hashkey = method + "?" + skeycrit;
                                            Hashtable typekeys = conn.MethodInfoHash[conn.QueryObject] as Hashtable;
                                            if(typekeys != null)
                                                mi = typekeys[hashkey] as MethodInfo;
                                            if(mi == null)
                                            {
                                                // Public instance and public static methods are
                                                // searched separately with SearchMethods as the
                                                // filter, using the name, argument types and
                                                // argument values.
                                                MemberFilter filter = new MemberFilter(SearchMethods);
                                                object[] criteria = new object[] {method, ptypes, callparams};
                                                MemberInfo[] minfos1 = t.FindMembers(MemberTypes.Method, BindingFlags.Instance|BindingFlags.Public, filter, criteria);
                                                MemberInfo[] minfos2 = t.FindMembers(MemberTypes.Method, BindingFlags.Static|BindingFlags.Public, filter, criteria);
                                                // One instance match wins even if static matches
                                                // exist; several matches in either set throw
                                                // AmbiguousMatchException; no match at all throws
                                                // NullReferenceException, reported back like any
                                                // other failure.
                                                if(minfos1.Length > 1)
                                                    throw new AmbiguousMatchException(String.Format("Method name '{0}' is ambiguous for type {1} and specified parameters ({2})", method, t, skeycrit));

                                                if(minfos1.Length == 1)
                                                    mi = minfos1[0] as MethodInfo;
                                                else
                                                    if(minfos2.Length > 1)
                                                        throw new AmbiguousMatchException(String.Format("Method name '{0}' is ambiguous for type {1} and specified parameters ({2})", method, t, skeycrit));
                                                    else
                                                        if(minfos2.Length == 1)
                                                            mi = minfos2[0] as MethodInfo;
                                                        else
                                                            throw new NullReferenceException(String.Format("Method '{0}' not found for specified parameters ({1}) in type {2}", method, skeycrit, t));

                                                if(mi != null)
                                                {
                                                    // The per-object table is created under the outer
                                                    // table's lock and re-read there, so two threads
                                                    // cannot both install one; the entry itself is
                                                    // written under the inner table's lock. Keys are
                                                    // object instances, so a new query object starts
                                                    // with an empty cache.
                                                    lock(locker = conn.MethodInfoHash.SyncRoot)
                                                    {
                                                        typekeys = conn.MethodInfoHash[conn.QueryObject] as Hashtable;
                                                        if(typekeys == null)
                                                        {
                                                            typekeys = new Hashtable();
                                                            conn.MethodInfoHash[conn.QueryObject] = typekeys;
                                                        }
                                                    }
                                                    lock(locker = typekeys.SyncRoot)
                                                    {
                                                        typekeys[hashkey] = mi;
                                                    }
                                                }
                                            }
                                            // The call may write ref and out results back into
                                            // callparams. Exceptions from the target arrive
                                            // wrapped in TargetInvocationException and are handled
                                            // by the outer catch.
                                            execretval = mi.Invoke(conn.QueryObject, callparams);
                                            // For a thread started with the Ping message type,
                                            // serinfo's ping state is reset and the thread returns
                                            // without sending any answer; the finally blocks still
                                            // remove the performer and collector.
                                            if(msgtype == ETcpMsgType.Ping)
                                            {
                                                if(serinfo != null)
                                                {
                                                    lock(locker = serinfo)
                                                    {
                                                        serinfo.ticklastping = 0;
                                                        serinfo.queryinprocess = false;
                                                        serinfo.thread = null;
                                                        serinfo.threadid = 0;
                                                    }
                                                }

                                                return;
                                            }
                                            // The answer carries the return value plus the
                                            // parameter array. Slots of plain by-value parameters
                                            // are then nulled, so only ref and out values travel
                                            // back. Example: M(int a, ref string b) returns
                                            // [result, [null, b after the call]].
                                            execretval = new object[] { execretval, callparams };
                                            ParameterInfo[] parse = mi.GetParameters();
                                            for(int i = 0; i < parse.Length; i++)
                                            {
                                                ParameterInfo pinfo = parse[i];
                                                if(!pinfo.IsOut && !pinfo.ParameterType.IsByRef)//in
                                                    callparams[i] = null;
                                            }

                                        };
                                        break;
                                }
                            }
                            finally
                            {
                                // The performer's thread is cleared under its own lock before
                                // removal; this runs on success and on failure alike.
                                lock(locker = qp)
                                {
                                    qp.PerformerThread = null;
                                }

                                lock(locker = conn.QueryPerformers.SyncRoot)
                                {
                                    conn.QueryPerformers.Remove(querynum);
                                }
                            }

                            // One-way calls never send an answer, and their failures are not
                            // reported back either, because the catch below handles only Method,
                            // Get and Set.
                            if(par.querytype == EQueryType.MethodOneWay)
                                return;

                            // Answer envelope [1, "", execretval]. The receiving Answer case reads
                            // element 2 as callparams, so callparams[0] is the return value and
                            // callparams[1] is the ref/out array or an exception.
                            object[] res = new object[] { 1, "", execretval };
                            // par.msgtype may be the redirected type here; it decides whether the
                            // LiveUpdate special case in internal_Serialize applies.
                            byte[] buffer = internal_Serialize(res, conn, method, par.msgtype, true);

                            if(conn.LogDebug)
                                TcpLog.Write(String.Format("    Answer len: {0} bytes. md5:{1}, qn:{2}", buffer.Length, Crypt.GetMD5(buffer), querynum));

                            // An oversized answer of a bulk message type may raise the subscribed
                            // queue's thread limit by one while it is sent. This needs the current
                            // limit to be under 100 and under ten times the basic limit, and fewer
                            // than 400 active threads. Example: basic 2 and current 5 qualify (5 <
                            // 100, 5 < 20). Other message types clear tqueue, so no increase
                            // happens.
                            bool tempincrement = false;
                            if(buffer.Length > m_MaxPackSize)
                            {
                                tqueue = par.tqueue;
                                switch(par.msgtype)
                                {
                                    case ETcpMsgType.Download:
                                    case ETcpMsgType.GetDataLarge:
                                    case ETcpMsgType.GetData:
                                    case ETcpMsgType.LiveUpdate:
                                        break;
                                    default:
                                        tqueue = null;//::Blocking for this type
                                        break;
                                }
                                if(tqueue != null)
                                {
                                    int currentmaxthread = tqueue.GetCurrentMaxThreadCount();
                                    int basicmaxthread = tqueue.GetBasicMaxThreadCount();
                                    if(currentmaxthread < 100 && currentmaxthread < basicmaxthread * 10)
                                        if(ResourceCounter.CountThreadsActive < 400)
                                        {
                                            tempincrement = true;
                                        }
                                }
                            }

                            // The decrement in finally pairs with the increment even if sending
                            // throws.
                            try
                            {
                                if(tempincrement)
                                    tqueue.IncrementMaxThreadCount();

                                internal_SendAnswer(conn, querynum, coll.Proto, method, buffer);
                            }
                            finally
                            {
                                if(tempincrement)
                                    tqueue.DecrementMaxThreadCount();
                            }
                        }
                        break;

                    // Only Answer is routed to a waiter; AnswerFinal, QueryFinal and other types
                    // end with no action after the OnIncomingMessage event.
                    case EQueryType.Answer:
                        {
                            if(conn.LogDebug)
                                TcpLog.Write(String.Format("### <--- Answer received (qn:{0})", querynum));

                            // A missing or disposed waiter means nobody is waiting for this number
                            // any more, so the answer is only logged and dropped.
                            CResponseWaiter waiter = conn.ResponseWaiters[querynum] as CResponseWaiter;
                            if(waiter == null || waiter.IsDisposed)
                            {
                                if(conn.LogTransport)
                                    TcpLog.Write(String.Format("    Response for nothing (qn:{0})", querynum));
                            }
                            else
                            {
                                // callparams[1] is either the returned ref/out array or an
                                // exception, so at most one of ResponseParams and ToThrow ends up
                                // non-null.
                                waiter.ResponseObject = callparams[0];
                                waiter.ResponseParams = callparams[1] as object[];
                                waiter.ToThrow = callparams[1] as Exception; 
                                // Marked, so the caller can tell the peer's error from a failure of the link.
                                if(waiter.ToThrow != null)
                                    waiter.ToThrow.Data[RemoteExceptionKey] = true;
                                // The wait-handle lookup serves only the log line; any failure in
                                // it is swallowed so it cannot prevent the waiter from being
                                // signalled.
                                if(conn.LogDebug)
                                    try
                                    {
                                        int waitHandleNum = 0;
                                        if(waiter.mre != null)
                                            waitHandleNum = Utils.GetWaitHandle(waiter.mre).ToInt32();
                                        TcpLog.Write(String.Format("    QWaiter.Set [{0}], qn:{1}", waitHandleNum, querynum));
                                    }
                                    catch
                                    {
                                    }
                                // Signals the waiter, releasing the thread that waits on it for
                                // this query number.
                                waiter.SetEvent();
                            }
                        }
                        break;
                }
            }
            catch(ThreadAbortException)
            {
                // The abort is only logged; the runtime raises ThreadAbortException again at the
                // end of this catch, and the finally block still runs.
                if(conn.LogDebug)
                    TcpLog.Write(String.Format("     $$$ Aborted. qn:{0}", querynum));
            }
            catch(Exception ex)
            {
                // If serinfo is marked aborted, the failure is treated as an abort: nothing is
                // sent back and no waiter is signalled.
                if(serinfo != null)
                    if(serinfo.isaborted)
                    {
                        if(conn.LogDebug)
                            TcpLog.Write(String.Format("     $$$ Aborted. qn:{0}", querynum));
                        return;
                    }

                if(conn.LogDebug)
                    TcpLog.Write(ex.ToString());

                try
                {
                    // A failed Method, Get or Set is answered with [null, exception] in the usual
                    // envelope so the caller's waiter receives it as ToThrow, but only while the
                    // connection still has a socket.
                    switch(par.querytype)
                    {
                        case EQueryType.Method:
                        case EQueryType.Get:
                        case EQueryType.Set:
                            {
                                if(conn.LogPerformExceptions)
                                    TcpLog.Write(String.Format("    Query qn:{0} ex1. {1}", querynum, ex.ToString()));

                                if(conn.UnderlyingSocket != null)
                                {
                                    // With m_FilterTargetInvocationException set, the reflection
                                    // wrapper is removed so the peer receives the exception thrown
                                    // by the target method itself.
                                    Exception toexc = ex;
                                    //peel
                                    if(m_FilterTargetInvocationException && toexc is TargetInvocationException && toexc.InnerException != null)
                                        toexc = toexc.InnerException;

                                    object[] aresult = new object[] { 1, "", new Object[] { null, toexc } };
                                    // Uses the four-argument serializer, so the LiveUpdate special
                                    // case never applies to error answers.
                                    byte[] buffer = internal_Serialize(aresult, conn, "exception", true);
                                    internal_SendAnswer(conn, querynum, coll.Proto, "?unknown", buffer);
                                }
                            }
                            break;

                        // Processing of an incoming answer failed, for example through a missing
                        // packet or a deserialization error. The waiter is released with this
                        // local exception instead of being left to time out.
                        case EQueryType.Answer:
                            {
                                if(conn.LogTransportErrors)
                                    TcpLog.Write(String.Format("    Query qn:{0} ex1. {1}", querynum, ex.ToString()));

                                CResponseWaiter waiter = conn.ResponseWaiters[querynum] as CResponseWaiter;
                                if(waiter == null || waiter.IsDisposed)
                                {
                                    if(conn.LogTransport)
                                        TcpLog.Write(String.Format("    Response for nothing ex1 (Query qn:{0})", querynum));
                                }
                                else
                                {
                                    waiter.ResponseObject = null;
                                    // This exception is not marked with RemoteExceptionKey, since
                                    // it arose on this side of the link.
                                    waiter.ToThrow = ex;
                                    if(conn.LogDebug)
                                        try
                                        {
                                            int waitHandleNum = 0;
                                            if(waiter.mre != null)
                                                waitHandleNum = Utils.GetWaitHandle(waiter.mre).ToInt32();
                                            TcpLog.Write(String.Format("    QWaiter.Set [{0}], qn:{1} ex1", waitHandleNum, querynum));
                                        }
                                        catch
                                        {
                                        }

                                    waiter.SetEvent();
                                }
                            }
                            break;
                    }
                }
                catch(Exception ex1)
                {
                    // If reporting the failure itself throws, only logging is attempted and any
                    // error from that is swallowed, so this thread never rethrows. The call branch
                    // logs the original exception and the answer branch logs the second one.
                    try
                    {
                        switch(par.querytype)
                        {
                            case EQueryType.Method:
                            case EQueryType.Get:
                            case EQueryType.Set:
                                {
                                    if(conn.LogPerformExceptions)
                                        TcpLog.Write(String.Format("    Query qn:{0} ex1. {1}", querynum, ex.ToString()));
                                }
                                break;
                            case EQueryType.Answer:
                                {
                                    if(conn.LogTransportErrors)
                                        TcpLog.Write(String.Format("    Query qn:{0} ex2. {1}", querynum, ex1.ToString()));
                                }
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                // The collector for this query number is removed from the table matching its type,
                // so a later message with the same number starts fresh. QueryFinal and AnswerFinal
                // entries are not removed here.
                switch(par.querytype)
                {
                    case EQueryType.Method:
                    case EQueryType.Get:
                    case EQueryType.Set:
                    case EQueryType.MethodOneWay:
                        conn.QueryCollectors.Remove(querynum);
                        break;
                    case EQueryType.Answer:
                        conn.ResponseCollectors.Remove(querynum);
                        break;
                }

                // Runs on every exit path, including early returns, the Ping return and the
                // redirect, leaving serinfo idle with no thread attached.
                if(serinfo != null)
                {
                    lock(locker = serinfo)
                    {
                        serinfo.queryinprocess = false;
                        serinfo.thread = null;
                        serinfo.threadid = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Filter for Type.FindMembers. criteria is [name, argument types, argument values] as
        /// built in QueryPusherThreadFunc, and the method returns true when the member can accept
        /// that call.
        /// </summary>
        private bool SearchMethods(MemberInfo member, object criteria)
        {
            if(member.MemberType != MemberTypes.Method)
                return false;

            MethodInfo mi = member as MethodInfo;
            if(mi == null)
                return false;

            object[] crits = criteria as object[];
            string meth = crits[0] as string;
            Type[] ptypes = crits[1] as Type[];
            object[] param = crits[2] as object[];

            // A method whose CLR name differs still matches when the first MethodNameAttribute
            // declared on it carries the requested name.
            if(!mi.Name.Equals(meth))
            {
                object[] atmeths = mi.GetCustomAttributes(typeof(MethodNameAttribute), false);
                if(atmeths == null || atmeths.Length == 0)
                    return false;

                MethodNameAttribute atmeth = atmeths[0] as MethodNameAttribute;
                if(!atmeth.MethodName.Equals(meth))
                    return false;
            }

            ParameterInfo[] mparams = mi.GetParameters();
            // Parameter counts must be equal; optional parameters and params arrays are not taken
            // into account.
            if(mparams.Length != param.Length)
                return false;

            for(int i = 0; i < mparams.Length; i++)
            {
                Type ptype = ptypes[i];
                object pp = param[i];

                Type mptype = mparams[i].ParameterType;
                Type mptype2 = mptype;
                // Each argument type must be assignable to the declared parameter type; only on a
                // mismatch are the by-ref and null rules below tried.
                if(!mptype.IsAssignableFrom(ptype))
                {
                    // For ref and out parameters the trailing "&" is stripped and the element type
                    // is looked up in the parameter type's assembly, then compared again. Example:
                    // ref int is "System.Int32&" and becomes "System.Int32".
                    if(mptype.IsByRef)
                    {
                        string uts = mptype.UnderlyingSystemType.FullName.Replace("&", "");
                        mptype2 = mptype.Assembly.GetType(uts);
						if(mptype2.IsAssignableFrom(ptype))
							continue;
                    }

                    // A null argument is typed as object and so fails the assignability test for
                    // most parameter types; it is still accepted for any class-typed parameter.
                    // Example: null for a string parameter matches, while null for an int
                    // parameter is rejected.
                    if(!(pp == null && mptype2.IsClass))
                        return false;
                }
            }
            return true;
        }
        #region serialization
        /// <summary>
        /// Plain serialization; payloads larger than m_DebugLogTcpBufferSize are logged in whole
        /// kilobytes, with "answ:" marking answers.
        /// </summary>
        protected byte[] internal_Serialize(object msg, COkTcpConnection conn, string method, bool answer)
        {
            byte[] bytes = SerializeHelper.SerializeBytes(msg);
            if(bytes.Length > m_DebugLogTcpBufferSize)
                DebugLog.Write(String.Format("Tcp.Send {0} KB to {1} ({2}'{3}')", bytes.Length / 1024, conn.endpointr, answer ? "answ:" : "", method));
            return bytes;
        }
        /// <summary>
        /// Only a LiveUpdate answer for GetUpdateFileArchivePartialZip goes through the external
        /// helper; every other message, and every failure on that path, falls through to
        /// SerializeHelper.
        /// </summary>
        protected byte[] internal_Serialize(object msg, COkTcpConnection conn, string method, ETcpMsgType msgtype, bool answer)
        {
            byte[] res = null;
            if(msgtype == ETcpMsgType.LiveUpdate && method.Equals("GetUpdateFileArchivePartialZip"))
            {
                try
                {
                    object[] msgtemp = null;
                    try
                    {
                        // The message must have the shape [a, b, [ret, [at least six items]]]. It
                        // is rebuilt keeping the first six inner items and appending the current
                        // local time as text; any shape mismatch is logged and msgtemp stays null.
                        object[] ot1 = msg as object[];

                        object[] ot2 = ot1[2] as object[];
                        object[] ot3 = ot2[1] as object[];

                        msgtemp = new object[] { ot1[0], ot1[1], new object[] { ot2[0], new object[] { ot3[0], ot3[1], ot3[2], ot3[3], ot3[4], ot3[5], DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")} } };
                    }
                    catch(Exception ex1)
                    {
                        Log.Write(ex1.ToString());
                    }

                    if(msgtemp != null)
                    {
                        // The serialized bytes are turned into text with Encoding.Default so they
                        // can be written to the helper's redirected standard input.
                        byte[] bytes = SerializeHelper.SerializeBytes(msgtemp);
                        string s = Encoding.Default.GetString(bytes);

                        ProcessStartInfo si = new ProcessStartInfo();
                        {
                            si.WindowStyle = ProcessWindowStyle.Hidden;
                            si.CreateNoWindow = true;
                            si.UseShellExecute = false;
                            si.RedirectStandardInput = true;
                            si.RedirectStandardOutput = true;
                            // The helper executable is expected in the application's startup
                            // directory; it runs hidden, without a shell, with input and output
                            // redirected.
                            si.FileName = System.IO.Path.Combine(lanvaria.Objects.LanvariaApp.StartupDirectory, @"lanvaria.SerializeUpdate11Helper.exe");
                        }
                        Process psexeServer = Process.Start(si);

                        if(psexeServer != null)
                        {
                            // The input is framed as an eight-digit zero-padded length followed by
                            // the text. Example: a length of 1234 is sent as "00001234".
                            psexeServer.StandardInput.Write(s.Length.ToString("00000000"));
                            psexeServer.StandardInput.Write(s);

                            StringBuilder output = new StringBuilder();
                            byte[] buf = new byte[16384];
                            bool cancelprocess = false;
                            // While the helper runs, its output is read in chunks of up to 16384
                            // bytes. Each pending read is waited on in one-second slices until it
                            // completes, then its bytes are appended as Encoding.Default text.
                            while(!psexeServer.HasExited)
                            {
                                IAsyncResult iar = psexeServer.StandardOutput.BaseStream.BeginRead(buf, 0, 16384, null, null);
                                while(!iar.AsyncWaitHandle.WaitOne(1000, false))//not blocking read
                                {
                                    //not recv
                                    if(cancelprocess)
                                        break;
                                }
                                if(cancelprocess)
                                {
                                    psexeServer.StartInfo.RedirectStandardOutput = false;
                                    psexeServer.StandardOutput.Close();
                                    break;
                                }
                                int count = psexeServer.StandardOutput.BaseStream.EndRead(iar);
                                output.Append(Encoding.Default.GetString(buf, 0, count));
                            }
                            // After the process exits, anything still buffered on its output is
                            // collected with ReadToEnd.
                            if(!cancelprocess)
                            {
                                string remainoutput = psexeServer.StandardOutput.ReadToEnd();
                                output.Append(remainoutput);
                            }

                            s = output.ToString();
                            // Empty output or the text "ERROR" leaves res null, so ordinary
                            // serialization is used instead; otherwise the text is converted back
                            // to bytes with Encoding.Default.
                            if(s != "" && s != "ERROR")
                            {
                                bytes = Encoding.Default.GetBytes(s);
                                res = bytes;
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Any failure while starting or talking to the helper is logged, and ordinary
                    // serialization is used.
                    Log.Write(ex.ToString());
                }
            }

            // Fallback for every case where the helper produced no result, followed by the same
            // large-payload logging as the plain overload.
            if(res == null)
                res = SerializeHelper.SerializeBytes(msg);
            if(res.Length > m_DebugLogTcpBufferSize)
                DebugLog.Write(String.Format("Tcp.Send {0} KB to {1} ({2}'{3}')", res.Length / 1024, conn.endpointr, answer ? "answ:" : "", method));
            return res;
        }
        protected object internal_Deserialize(byte[] bytes, COkTcpConnection conn)
        {
            // Logs large receives in whole kilobytes before handing the bytes to SerializeHelper.
            if(bytes.Length > m_DebugLogTcpBufferSize)
                DebugLog.Write(String.Format("Tcp.Recv {0} KB from {1}", bytes.Length / 1024, conn.endpointr));

            return SerializeHelper.DeserializeBytes(bytes);
        }
        #endregion serialization

        #region methods_impl
        /// <summary>   Executes the remote method operation. </summary>
        /// <param name="e">    The execution parameters. </param>
        /// <returns>   The query result. </returns>

        public object ExecRemoteMethod(CRemoteExecParam e)
        {
            // Serializes only when the caller has not supplied bytes. The array [(int)querytype,
            // method, methodparams] matches the layout the receiving thread reads.
            if(e.seriaziled == null)
            {
                object[] methodinfo = new object[] { (int)e.querytype, e.method, e.methodparams };
                e.seriaziled = internal_Serialize(methodinfo, e.conn, e.method, false);
            }

            bool tempincrement = false;
            try
            {
                // An outgoing query may temporarily raise the queue's thread limit under the same
                // limits as oversized answers. This needs a queue and a payload above
                // m_MaxPackSize.
                if(e.tqueue != null)
                {
                    if(e.seriaziled.Length > m_MaxPackSize)
                    {
                        int currentmaxthread = e.tqueue.GetCurrentMaxThreadCount();
                        int basicmaxthread = e.tqueue.GetBasicMaxThreadCount();
                        if(currentmaxthread < 100 && currentmaxthread < basicmaxthread * 10)
                            if(ResourceCounter.CountThreadsActive < 400)
                            {
                                tempincrement = true;
                                e.tqueue.IncrementMaxThreadCount();
                            }
                    }
                }

                return internal_SendQuery(e);
            }
            finally
            {
                // Undone after internal_SendQuery returns or throws, so the limit always goes
                // back.
                if(tempincrement)
                    e.tqueue.DecrementMaxThreadCount();
            }
        }
        /// <summary>
        /// Waits for a response using the connection's default timeout and message type None; with
        /// no queue set, the thread-limit raise is never applied.
        /// </summary>
        public object ExecRemoteMethod(string method, object[] param, COkTcpConnection conn)
        {
            CRemoteExecParam e = new CRemoteExecParam();
            e.querytype = EQueryType.Method;
            e.conn = conn;
            e.method = method;
            e.methodparams = param;
            e.waitresponse = true;
            e.oneway = false;
            e.timeoutwaitresponse = conn.TimeoutWaitResponse;
            object[] methodinfo = new object[] { (int)e.querytype, method, param };
            e.seriaziled = internal_Serialize(methodinfo, conn, method, false);
            e.msgtype = ETcpMsgType.None;

            return internal_SendQuery(e);
        }


        /// <summary>
        /// Same as the default call, except the caller supplies the response timeout.
        /// </summary>
        public object ExecRemoteMethod(string method, object[] param, COkTcpConnection conn, int timeout)
        {
            CRemoteExecParam e = new CRemoteExecParam();
            e.querytype = EQueryType.Method;
            e.conn = conn;
            e.method = method;
            e.methodparams = param;
            e.waitresponse = true;
            e.oneway = false;
            e.timeoutwaitresponse = timeout;
            object[] methodinfo = new object[] { (int)e.querytype, method, param };
            e.seriaziled = internal_Serialize(methodinfo, conn, method, false);
            e.msgtype = ETcpMsgType.None;

            return internal_SendQuery(e);
        }

        /// <summary>
        /// Still sends a Method query, so the peer executes the call and sends an answer whether or
        /// not this side waits for it.
        /// </summary>
        public object ExecRemoteMethod(string method, object[] param, COkTcpConnection conn, bool waitresponse)
        {
            CRemoteExecParam e = new CRemoteExecParam();
            e.querytype = EQueryType.Method;
            e.conn = conn;
            e.method = method;
            e.methodparams = param;
            e.waitresponse = waitresponse;
            e.oneway = false;
            e.timeoutwaitresponse = conn.TimeoutWaitResponse;
            object[] methodinfo = new object[] { (int)e.querytype, method, param };
            e.seriaziled = internal_Serialize(methodinfo, conn, method, false);
            e.msgtype = ETcpMsgType.None;

            return internal_SendQuery(e);
        }

        /// <summary>   Executes the remote method without waiting for a response. </summary>
        /// <param name="method">   The method. </param>
        /// <param name="param">    The parameter. </param>
        /// <param name="conn">     The connexion. </param>
        /// <returns>   The query result. </returns>
        public object ExecRemoteMethod_OneWay(string method, object[] param, COkTcpConnection conn)
        {
            // Sent as MethodOneWay with a zero timeout. The peer runs the method but sends neither
            // a result nor any exception back.
            CRemoteExecParam e = new CRemoteExecParam();
            e.querytype = EQueryType.MethodOneWay;
            e.conn = conn;
            e.method = method;
            e.methodparams = param;
            e.waitresponse = false;
            e.oneway = true;
            e.timeoutwaitresponse = 0;
            object[] methodinfo = new object[] { (int)e.querytype, method, param };
            e.seriaziled = internal_Serialize(methodinfo, conn, method, false);
            e.msgtype = ETcpMsgType.None;

            return internal_SendQuery(e);
        }

        /// <summary>
        /// The property wrappers map true to Get and false to Set through ExecRemoteProperty.
        /// </summary>
        public object ExecRemotePropertyGet(string propname, COkTcpConnection conn)
        {
            return ExecRemoteProperty(propname, true, null, conn);
        }

        public object ExecRemotePropertyGet(string propname, COkTcpConnection conn, int timeout)
        {
            return ExecRemoteProperty(propname, true, null, conn, timeout);
        }

        public object ExecRemotePropertySet(string propname, object val, COkTcpConnection conn)
        {
            return ExecRemoteProperty(propname, false, val, conn);
        }

        public object ExecRemotePropertySet(string propname, object val, COkTcpConnection conn, int timeout)
        {
            return ExecRemoteProperty(propname, false, val, conn, timeout);
        }

        /// <summary>
        /// Both Get and Set send a one-element parameter array holding val, null for Get; the
        /// receiver's Set uses that element. methodparams itself stays null, and the timeout comes
        /// from the connection.
        /// </summary>
        private object ExecRemoteProperty(string propname, bool getset, object val, COkTcpConnection conn)
        {
            CRemoteExecParam e = new CRemoteExecParam();
            e.querytype = getset ? EQueryType.Get : EQueryType.Set;
            e.conn = conn;
            e.method = propname;
            e.methodparams = null;
            e.waitresponse = true;
            e.oneway = false;
            e.timeoutwaitresponse = conn.TimeoutWaitResponse;
            object[] methodinfo = new object[] { (int)e.querytype, propname, new object[] { val } };
            e.seriaziled = internal_Serialize(methodinfo, conn, propname, false);
            e.msgtype = ETcpMsgType.None;

            return internal_SendQuery(e);
        }
        #endregion methods_impl
    }
}

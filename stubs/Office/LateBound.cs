// Part of the Word/Excel stand-in: under Mono an object handed back through COM reaches the caller as
// the stand-in's own object, which lacks the caller's interop interface types. This proxy takes any
// of them and passes each call on by member name, as a call through IDispatch would.
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Office
{
    sealed class LateBound : RealProxy, IRemotingTypeInfo
    {
        readonly object m_target;

        LateBound(object target) : base(typeof(MarshalByRefObject)) { m_target = target; }

        public static object For(object target) { return new LateBound(target).GetTransparentProxy(); }

        public string TypeName { get { return m_target.GetType().FullName; } set { } }

        public bool CanCastTo(Type fromType, object o) { return true; }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == Type.Missing)
                    args[i] = null; // an omitted optional argument
            }
            try
            {
                MethodInfo method = m_target.GetType().GetMethod(call.MethodName, BindingFlags.Public | BindingFlags.Instance);
                object result = method.Invoke(m_target, args);
                Type expected = ((MethodInfo)call.MethodBase).ReturnType;
                if (result != null && expected.IsEnum)
                    result = Enum.ToObject(expected, result);
                else if (result != null && expected.IsInterface && !expected.IsInstanceOfType(result))
                    result = For(result);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }
    }
}

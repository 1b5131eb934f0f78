using System.Threading;
using Lanvaria.Common.Utils;

namespace Lanvaria.Common.ResourceManagement
{
	/// <summary>
	/// A job for ThreadPool: one of three invoker kinds, its parameters and the thread priority.
	/// The last non-null invoker assigned decides InvokerType.
	/// </summary>
	public class ThreadStartInfo
	{
		public enum EInvokerType
		{
			None = 0,
			ThreadStart = 1,
			CommonHandler = 2,
			Delegate = 3
		}

		private EInvokerType m_InvokerType;
		private ThreadStart m_Invoker;
		private CommonHandler m_InvokerAlternative;
		private System.Delegate m_InvokerDelegate;

		public string Name = "";
		public string ModuleLogPoint = "";
		public ThreadPriority Priority = ThreadPriority.Normal;
		public object[] InvokerParam;

		public EInvokerType InvokerType
		{
			get { return m_InvokerType; }
		}

		public ThreadStart Invoker
		{
			get { return m_Invoker; }
			set { m_Invoker = value; SetType(value != null, EInvokerType.ThreadStart); }
		}

		public CommonHandler InvokerAlternative
		{
			get { return m_InvokerAlternative; }
			set { m_InvokerAlternative = value; SetType(value != null, EInvokerType.CommonHandler); }
		}

		public System.Delegate InvokerDelegate
		{
			get { return m_InvokerDelegate; }
			set { m_InvokerDelegate = value; SetType(value != null, EInvokerType.Delegate); }
		}

		private void SetType(bool set, EInvokerType type)
		{
			if (set)
				m_InvokerType = type;
			else if (m_InvokerType == type)
				m_InvokerType = EInvokerType.None;
		}
	}
}

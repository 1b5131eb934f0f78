/*
 * Wraps a CRuleRecord and exposes its caption, start and finish times and address type as plain
 * properties, writing every change straight into the wrapped record. Length is derived from the
 * two times, and Type maps the address enum to integer codes 0 to 4 and back.
 */
using System;
using System.Windows.Forms;
using lanvaria.Objects;


namespace galriTra.Admin.Numbers.Sub.Controls
{
	public class CRuleObject
	{
		private CRuleRecord rr;

		public string Name	
		{
			get{return rr.Caption;}
		}

		public int Length
		{
			// With StartTime 100 and FinishTime 160 this gives 60; setting Length to 30 keeps
			// StartTime at 100 and moves FinishTime to 130.
			get{return rr.FinishTime-rr.StartTime;}
			set{rr.FinishTime=rr.StartTime+value;}
		}
        public int StartTime
        {
            get { return rr.StartTime; }
            set { rr.StartTime = value; }
        }
        public int StopTime
        {
            get { return rr.FinishTime; }
            set { rr.FinishTime = value; }
        }

		public int Type
		{
			get
			{
				switch(rr.AddrType)
				{
					case EInnerPhAddress.Undefined:
						return 0;
					case EInnerPhAddress.Employee:
						return 1;
					case EInnerPhAddress.RemoteUser:
						return 2;
					case EInnerPhAddress.GroupEmployee:
						return 3;
					case EInnerPhAddress.GroupReRes:
						return 4;
					// Any enum value not listed reads as 0, the same code as Undefined.
					default:
						return 0;
				}
			}
			set
			{
				// A value outside 0 to 4 matches no case and leaves AddrType as it was.
				switch(value)
				{
					case 0:
						rr.AddrType=EInnerPhAddress.Undefined;
						break;
					case 1:
						rr.AddrType=EInnerPhAddress.Employee;
						break;
					case 2:
						rr.AddrType=EInnerPhAddress.RemoteUser;
						break;
					case 3:
						rr.AddrType=EInnerPhAddress.GroupEmployee;
						break;
					case 4:
						rr.AddrType=EInnerPhAddress.GroupReRes;
						break;
				}
			}
		}

		public CRuleObject(CRuleRecord ruleRecord)
		{
			rr=ruleRecord;
		}

		public CRuleRecord RuleRecord
		{
			get{return rr;}
		}
	}
}

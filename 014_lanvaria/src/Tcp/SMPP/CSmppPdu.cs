/*
 * Builds one SMPP protocol data unit from a 16-byte header, an ordered list of standard parameters
 * and a list of TLVs, and serialises them together in GetPDUBytes. StartTimer_WaitResponse
 * registers ResponseTimeout with the global timer. When that timer fires, the PDU reports itself
 * to its session as expired, but only if its state is still Requested. State changes are made
 * under a lock on the instance, so the timer thread and other callers cannot interleave them.
 */
using System;
using System.Collections;
using System.Text;
using lanvaria.Tcp ;
using lanvaria.Common ;
using lanvaria.Objects ;

namespace lanvaria.Tcp.SMPP
{
	public class CSmppPdu
	{
		public EPduType msgid = EPduType.generic_nack ;
		public ArrayList standardparams = new ArrayList();
		public ArrayList tlvs = new ArrayList();
		public EFailure	status = EFailure.ESME_ROK;
		public uint		seqno 	 = 0 ;
		
		public CSmppSession	session = null;
		private ESmppPduState			m_State=ESmppPduState.NotSentYet ;
		public ESmppPduState State{ get { return m_State; }}

		public uint senttick=0;

		public CSmppPdu(EPduType type){ 
			msgid=type; 
		}

		
		public byte[] GetPDUBytes()
		{
			// The header is four 4-byte fields: length, command id, status and sequence number.
			// For example, one parameter of size 10 and no TLVs gives a total length of 26.
			uint iLengthWithPdu = 16;
			int i;
			for(i=0;i<standardparams.Count;i++)
			{
				CSmppParam param = standardparams[i] as CSmppParam;
				// Any entry that is null or not a CSmppParam is rejected here, before the buffer
				// is allocated, so the writing loop below can cast without checking.
				if(param==null)
					throw new NullReferenceException("SMPP parameter cannot be null");

				iLengthWithPdu += (uint)param.GetSize();
			}
			
			for(i=0;i<tlvs.Count;i++)
			{
				CSmppTlv tlv = tlvs[i] as CSmppTlv;
				if(tlv==null)
					throw new NullReferenceException("SMPP tlv cannot be null");

				iLengthWithPdu += (uint)tlv.GetSize();
			}
			
			byte[] res;
			res = new byte[iLengthWithPdu];

			Array.Copy(BitConverter.GetBytes(iLengthWithPdu), 0, res, 0, 4);
			Array.Copy(BitConverter.GetBytes((uint)this.msgid), 0, res, 4, 4);
			Array.Copy(BitConverter.GetBytes((uint)status) , 0, res, 8, 4);
			Array.Copy(BitConverter.GetBytes((uint)seqno), 0, res, 12, 4);
			
			int offset = 16;
			for(i=0;i<this.standardparams.Count;i++)
			{
				CSmppParam param = standardparams[i] as CSmppParam;
				// ToBytes returns the number of bytes it wrote, which moves the offset to the next
				// slot; in the example above, the parameter fills offsets 16 to 25.
				offset += param.ToBytes(res,offset);
			}

			for(i=0;i<tlvs.Count;i++)
			{
				CSmppTlv tlv = tlvs[i] as CSmppTlv;
				offset += tlv.ToBytes(res,offset);
			}

			return res;
		}

		public void StartTimer_WaitResponse(int interval)
		{
			lanvaria.Objects.MethodInvokerSimple del = new lanvaria.Objects.MethodInvokerSimple(ResponseTimeout);
			lanvaria.Service.GlobalTimer.StartTimer(this, interval, del);
		}

		private void ResponseTimeout()
		{
			// Only a PDU still in Requested becomes Expired. In any other state the timer does
			// nothing, so the session is not told of an expiry for a PDU that has moved on.
			if(!SetStateIf(ESmppPduState.Requested, ESmppPduState.Expired))
				return;
			
			session.PduExpired(this);
		}


		private void SetState(ESmppPduState newstate)
		{
			lock(this)
			{
				m_State = newstate;
			}
		}

		/// <summary>
		/// Compare-and-set under the lock, so the check and the write happen as one step.
		/// </summary>
		private bool SetStateIf(ESmppPduState state, ESmppPduState newstate)
		{
			lock(this)
			{
				if(m_State != state)
					return false;
				
				m_State = newstate;
				return true;
			}
		}
	}
}

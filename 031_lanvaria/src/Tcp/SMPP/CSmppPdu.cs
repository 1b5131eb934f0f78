/*
 * Builds an SMPP message: a 16-byte header of total length, command id, status and sequence
 * number, then the standard parameters, then the TLVs. GetPDUBytes sums all sizes first, then
 * allocates once and writes in that order. StartTimer_WaitResponse registers ResponseTimeout with
 * GlobalTimer; on expiry the state moves from Requested to Expired under a lock, and only then is
 * the session told.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Collections;

using lanvaria.Service;
using lanvaria.Objects;

namespace lanvaria.Tcp.SMPP
{
	public class CSmppPdu
	{
		public EPduType msgid = EPduType.generic_nack;
		public EFailure status;
		public uint seqno;

		public ArrayList standardparams = new ArrayList();
		public ArrayList tlvs = new ArrayList();

		public CSmppSession session;

		private ESmppPduState   m_State;
		public ESmppPduState State
		{
			get {return m_State;}
		}

		public uint senttick;

		public CSmppPdu(EPduType type)
		{
			msgid = type;
		}

		public byte[] GetPDUBytes()
		{
			// 16 covers the header; a null or non-CSmppParam entry throws here, before any
			// allocation.
			uint size = 16;
			for (int i = 0; i < standardparams.Count; i++)
			{
				CSmppParam param = standardparams[i] as CSmppParam;
				if (param == null)
					throw new NullReferenceException("SMPP parameter cannot be null");
				size += param.GetSize();
			}
			for (int i = 0; i < tlvs.Count; i++)
			{
				CSmppTlv tlv = tlvs[i] as CSmppTlv;
				if (tlv == null)
					throw new NullReferenceException("SMPP tlv cannot be null");
				size += tlv.GetSize();
			}

			byte[] bytes = new byte[size];

			// Example: one pInt4 parameter gives 20 bytes, and the first four bytes hold 20.
			Array.Copy(BitConverter.GetBytes(size), 0, bytes, 0, 4);
			Array.Copy(BitConverter.GetBytes((uint)msgid), 0, bytes, 4, 4);
			Array.Copy(BitConverter.GetBytes((uint)status), 0, bytes, 8, 4);
			Array.Copy(BitConverter.GetBytes(seqno), 0, bytes, 12, 4);

			int at = 16;
			for (int i = 0; i < standardparams.Count; i++)
			{
				CSmppParam param = standardparams[i] as CSmppParam;
				at += param.ToBytes(bytes, at);
			}
			for (int i = 0; i < tlvs.Count; i++)
			{
				CSmppTlv tlv = tlvs[i] as CSmppTlv;
				at += tlv.ToBytes(bytes, at);
			}

			return bytes;
		}

		public void StartTimer_WaitResponse(int interval)
		{
			MethodInvokerSimple callback = new MethodInvokerSimple(ResponseTimeout);
			GlobalTimer.StartTimer(this, interval, callback);
		}
		private void ResponseTimeout()
		{
			// A PDU not in Requested is left alone; the check and change share one lock, so only
			// one caller can move it to Expired.
			if (!SetStateIf(ESmppPduState.Requested, ESmppPduState.Expired))
			{
				return;
			}

			// session must be set by then, or this throws.
			session.PduExpired(this);
		}

		private void SetState(ESmppPduState newstate)
		{
			lock (this)
			{
				m_State = newstate;
			}
		}
		private bool SetStateIf(ESmppPduState state, ESmppPduState newstate)
		{
			lock (this)
			{
				if (m_State != state)
				{
					return false;
				}

				m_State = newstate;
				return true;
			}
		}
	}
}

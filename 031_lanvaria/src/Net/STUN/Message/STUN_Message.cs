using System;
using System.Net;
using System.Text;

namespace lanvaria.Net.STUN.Message
{
	/// <summary>
	/// A STUN message (RFC 3489): a 20-byte header (type, length of the attributes, 16-byte
	/// transaction id) and the attributes as type-length-value records, all in network byte order.
	/// </summary>
	public class STUN_Message
	{
		private enum AttributeType
		{
			MappedAddress = 0x0001,
			ResponseAddress = 0x0002,
			ChangeRequest = 0x0003,
			SourceAddress = 0x0004,
			ChangedAddress = 0x0005,
			Username = 0x0006,
			Password = 0x0007,
			ErrorCode = 0x0009,
			ReflectedFrom = 0x000B,
		}

		public STUN_Message()
		{
			TransactionID = new byte[16];
			new Random().NextBytes(TransactionID);
		}

		public STUN_MessageType Type = STUN_MessageType.BindingRequest;
		public byte[] TransactionID;
		public IPEndPoint MappedAddress;
		public IPEndPoint ResponseAddress;
		public STUN_t_ChangeRequest ChangeRequest;
		public IPEndPoint SourceAddress;
		public IPEndPoint ChangedAddress;
		public string UserName;
		public string Password;
		public STUN_t_ErrorCode ErrorCode;
		public IPEndPoint ReflectedFrom;

		public byte[] ToByteData()
		{
			byte[] msg = new byte[512];
			int pos = 20;
			if (MappedAddress != null) pos = WriteEndPoint(msg, pos, AttributeType.MappedAddress, MappedAddress);
			if (ResponseAddress != null) pos = WriteEndPoint(msg, pos, AttributeType.ResponseAddress, ResponseAddress);
			if (ChangeRequest != null)
			{
				pos = WriteHeader(msg, pos, AttributeType.ChangeRequest, 4);
				msg[pos + 3] = (byte)((ChangeRequest.ChangeIP ? 4 : 0) | (ChangeRequest.ChangePort ? 2 : 0));
				pos += 4;
			}
			if (SourceAddress != null) pos = WriteEndPoint(msg, pos, AttributeType.SourceAddress, SourceAddress);
			if (ChangedAddress != null) pos = WriteEndPoint(msg, pos, AttributeType.ChangedAddress, ChangedAddress);
			if (UserName != null) pos = WriteText(msg, pos, AttributeType.Username, UserName, 0);
			if (Password != null) pos = WriteText(msg, pos, AttributeType.Password, Password, 0);
			if (ErrorCode != null)
			{
				pos = WriteText(msg, pos, AttributeType.ErrorCode, ErrorCode.ReasonText ?? "", 4);
				int start = pos - Pad4(Encoding.UTF8.GetByteCount(ErrorCode.ReasonText ?? "") + 4);
				msg[start + 2] = (byte)(ErrorCode.Code / 100);
				msg[start + 3] = (byte)(ErrorCode.Code % 100);
			}
			if (ReflectedFrom != null) pos = WriteEndPoint(msg, pos, AttributeType.ReflectedFrom, ReflectedFrom);

			msg[0] = (byte)((int)Type >> 8);
			msg[1] = (byte)((int)Type & 0xFF);
			msg[2] = (byte)((pos - 20) >> 8);
			msg[3] = (byte)((pos - 20) & 0xFF);
			Array.Copy(TransactionID, 0, msg, 4, 16);

			byte[] res = new byte[pos];
			Array.Copy(msg, res, pos);
			return res;
		}

		/// <summary>
		/// Reads a message; unknown attributes are skipped. Throws on a message that is too short
		/// or whose attributes run past its end.
		/// </summary>
		public void Parse(byte[] data)
		{
			if (data == null || data.Length < 20)
				throw new ArgumentException("A STUN message has at least a 20-byte header.");
			Type = (STUN_MessageType)((data[0] << 8) | data[1]);
			int length = (data[2] << 8) | data[3];
			if (20 + length > data.Length)
				throw new ArgumentException("The STUN message is shorter than its header says.");
			TransactionID = new byte[16];
			Array.Copy(data, 4, TransactionID, 0, 16);

			int pos = 20;
			while (pos + 4 <= 20 + length)
			{
				AttributeType type = (AttributeType)((data[pos] << 8) | data[pos + 1]);
				int len = (data[pos + 2] << 8) | data[pos + 3];
				pos += 4;
				if (pos + len > 20 + length)
					throw new ArgumentException("A STUN attribute runs past the message end.");
				switch (type)
				{
					case AttributeType.MappedAddress: MappedAddress = ReadEndPoint(data, pos); break;
					case AttributeType.ResponseAddress: ResponseAddress = ReadEndPoint(data, pos); break;
					case AttributeType.ChangeRequest:
						ChangeRequest = new STUN_t_ChangeRequest((data[pos + 3] & 4) != 0, (data[pos + 3] & 2) != 0);
						break;
					case AttributeType.SourceAddress: SourceAddress = ReadEndPoint(data, pos); break;
					case AttributeType.ChangedAddress: ChangedAddress = ReadEndPoint(data, pos); break;
					case AttributeType.Username: UserName = Encoding.UTF8.GetString(data, pos, len).TrimEnd('\0'); break;
					case AttributeType.Password: Password = Encoding.UTF8.GetString(data, pos, len).TrimEnd('\0'); break;
					case AttributeType.ErrorCode:
						ErrorCode = new STUN_t_ErrorCode((data[pos + 2] & 0x7) * 100 + data[pos + 3], Encoding.UTF8.GetString(data, pos + 4, len - 4).TrimEnd('\0'));
						break;
					case AttributeType.ReflectedFrom: ReflectedFrom = ReadEndPoint(data, pos); break;
				}
				pos += Pad4(len);
			}
		}

		private static int Pad4(int len)
		{
			return (len + 3) / 4 * 4;
		}

		private static int WriteHeader(byte[] msg, int pos, AttributeType type, int len)
		{
			msg[pos] = (byte)((int)type >> 8);
			msg[pos + 1] = (byte)((int)type & 0xFF);
			msg[pos + 2] = (byte)(len >> 8);
			msg[pos + 3] = (byte)(len & 0xFF);
			return pos + 4;
		}

		private static int WriteEndPoint(byte[] msg, int pos, AttributeType type, IPEndPoint ep)
		{
			pos = WriteHeader(msg, pos, type, 8);
			msg[pos] = 0;
			msg[pos + 1] = 1;
			msg[pos + 2] = (byte)(ep.Port >> 8);
			msg[pos + 3] = (byte)(ep.Port & 0xFF);
			Array.Copy(ep.Address.GetAddressBytes(), 0, msg, pos + 4, 4);
			return pos + 8;
		}

		private static int WriteText(byte[] msg, int pos, AttributeType type, string text, int prefix)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			int len = Pad4(bytes.Length + prefix);
			pos = WriteHeader(msg, pos, type, len);
			Array.Copy(bytes, 0, msg, pos + prefix, bytes.Length);
			return pos + len;
		}

		private static IPEndPoint ReadEndPoint(byte[] data, int pos)
		{
			int port = (data[pos + 2] << 8) | data[pos + 3];
			byte[] ip = new byte[4];
			Array.Copy(data, pos + 4, ip, 0, 4);
			return new IPEndPoint(new IPAddress(ip), port);
		}
	}
}

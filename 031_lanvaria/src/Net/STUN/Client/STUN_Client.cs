using System;
using System.Net;
using System.Net.Sockets;
using lanvaria.Net.STUN.Message;

namespace lanvaria.Net.STUN.Client
{
	/// <summary>
	/// Finds the public end point of a UDP socket and the kind of NAT in front of it by asking a
	/// STUN server (the tests of RFC 3489).
	/// </summary>
	public class STUN_Client
	{
		/// <summary>
		/// Runs the tests through socket against the server host:port.
		/// </summary>
		public static STUN_Result Query(string host, int port, Socket socket)
		{
			if (host == null) throw new ArgumentNullException("host");
			if (socket == null) throw new ArgumentNullException("socket");

			IPAddress ip;
			if (!IPAddress.TryParse(host, out ip))
				ip = lanvaria.Objects.Utils.GetHostAddress(Dns.GetHostEntry(host));
			IPEndPoint server = new IPEndPoint(ip, port);

			// Test I: a plain binding request.
			STUN_Message test1 = new STUN_Message();
			STUN_Message resp1 = DoTransaction(test1, socket, server);
			if (resp1 == null || resp1.MappedAddress == null)
				return new STUN_Result(STUN_NetType.UdpBlocked, null);

			// Test II: the answer is asked to come from the other address and port.
			STUN_Message test2 = new STUN_Message();
			test2.ChangeRequest = new STUN_t_ChangeRequest(true, true);

			if (IsLocalEndPoint(socket, resp1.MappedAddress))
			{
				STUN_Message resp2 = DoTransaction(test2, socket, server);
				return new STUN_Result(resp2 != null ? STUN_NetType.OpenInternet : STUN_NetType.SymmetricUdpFirewall, resp1.MappedAddress);
			}

			STUN_Message resp2nat = DoTransaction(test2, socket, server);
			if (resp2nat != null)
				return new STUN_Result(STUN_NetType.FullCone, resp1.MappedAddress);

			// Test I again, at the server's other address.
			IPEndPoint changed = resp1.ChangedAddress;
			if (changed == null)
				return new STUN_Result(STUN_NetType.PortRestrictedCone, resp1.MappedAddress);
			STUN_Message resp12 = DoTransaction(new STUN_Message(), socket, changed);
			if (resp12 == null || resp12.MappedAddress == null)
				return new STUN_Result(STUN_NetType.UdpBlocked, null);
			if (!resp12.MappedAddress.Equals(resp1.MappedAddress))
				return new STUN_Result(STUN_NetType.Symmetric, resp1.MappedAddress);

			// Test III: the answer is asked to come from the other port only.
			STUN_Message test3 = new STUN_Message();
			test3.ChangeRequest = new STUN_t_ChangeRequest(false, true);
			STUN_Message resp3 = DoTransaction(test3, socket, changed);
			return new STUN_Result(resp3 != null ? STUN_NetType.RestrictedCone : STUN_NetType.PortRestrictedCone, resp1.MappedAddress);
		}

		private static bool IsLocalEndPoint(Socket socket, IPEndPoint ep)
		{
			IPEndPoint local = socket.LocalEndPoint as IPEndPoint;
			if (local == null || local.Port != ep.Port)
				return false;
			if (!local.Address.Equals(IPAddress.Any))
				return local.Address.Equals(ep.Address);
			foreach (IPAddress a in Dns.GetHostAddresses(Dns.GetHostName()))
			{
				if (a.Equals(ep.Address))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Sends the request (again after 100, 200, 400... ms, 1.6 s in all) until an answer with
		/// the same transaction id comes; null when none comes.
		/// </summary>
		private static STUN_Message DoTransaction(STUN_Message request, Socket socket, IPEndPoint server)
		{
			byte[] data = request.ToByteData();
			int wait = 100;
			uint start = (uint)Environment.TickCount;
			byte[] buffer = new byte[512];
			while ((uint)Environment.TickCount - start < 1600)
			{
				socket.SendTo(data, server);
				if (socket.Poll(wait * 1000, SelectMode.SelectRead))
				{
					EndPoint from = new IPEndPoint(IPAddress.Any, 0);
					int n;
					try { n = socket.ReceiveFrom(buffer, ref from); }
					catch (SocketException) { continue; }
					STUN_Message resp = new STUN_Message();
					try
					{
						byte[] got = new byte[n];
						Array.Copy(buffer, got, n);
						resp.Parse(got);
					}
					catch (ArgumentException)
					{
						continue;
					}
					if (Convert.ToBase64String(resp.TransactionID) == Convert.ToBase64String(request.TransactionID))
						return resp;
				}
				wait = Math.Min(wait * 2, 800);
			}
			return null;
		}
	}
}

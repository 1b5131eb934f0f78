using System.Net.Sockets;
using System.Text;

namespace lanvaria.Objects.Mail.Pop3
{
	public class Pop3StateObject {
		// Client  socket.
		public Socket workSocket = null;
		// Размер 
		public const int			BufferSize = 4096;
		// Receive buffer.
		public byte[]				buffer = new byte[BufferSize];
		// Received data string.
		public StringBuilder		sb = new StringBuilder();
	}	
}

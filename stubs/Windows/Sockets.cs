// Stand-in for the Windows Runtime, for Linux: Windows.Networking.Sockets over System.Net.Sockets.
// Socket failures come out as IOException whose HResult is 0x8007xxxx with xxxx the socket error
// number (0x8007274D refused, 0x80072745 aborted, 0x800703E3 operation aborted), with two
// foldings: a connection reset, or the peer closing the connection while a read waits, is
// reported as 0x80072745 (connection aborted), and a socket that was already closed as
// 0x80000013 (object closed).
// A datagram sent to 255.255.255.255 from a socket bound on one adapter goes to that adapter's
// own address (so a listener on this machine gets it even where the only network is loopback);
// from a socket bound on no adapter it is a real broadcast.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking.Connectivity;
using Windows.Storage.Streams;

namespace Windows.Networking.Sockets
{
	public enum SocketProtectionLevel
	{
		PlainSocket = 0,
	}

	internal static class SocketErrors
	{
		public const int Closed = unchecked((int)0x80000013);
		public const int ConnectionAborted = unchecked((int)0x80072745);

		public static bool Known(Exception e) => e is SocketException || e is ObjectDisposedException;

		public static Exception Translate(Exception e)
		{
			if (e is SocketException se)
			{
				SocketError code = se.SocketErrorCode == SocketError.ConnectionReset ? SocketError.ConnectionAborted : se.SocketErrorCode;
				return new IOException(se.Message, unchecked((int)0x80070000) | (int)code);
			}
			return new IOException("The object has been closed.", Closed);
		}
	}

	public sealed class StreamSocketControl
	{
		public bool NoDelay { get; set; }
		public uint OutboundBufferSizeInBytes { get; set; }
	}

	public sealed class StreamSocketInformation
	{
		private readonly StreamSocket _owner;

		internal StreamSocketInformation(StreamSocket owner) { _owner = owner; }

		private IPEndPoint Local => (IPEndPoint)_owner.Socket?.LocalEndPoint;
		private IPEndPoint Remote => (IPEndPoint)_owner.Socket?.RemoteEndPoint;

		public HostName LocalAddress => Local == null ? null : new HostName(Plain(Local.Address));
		public string LocalPort => Local?.Port.ToString();
		public HostName RemoteHostName => _owner.RemoteHostName;
		public HostName RemoteAddress => Remote == null ? null : new HostName(Plain(Remote.Address));
		public string RemotePort => Remote?.Port.ToString();
		public string RemoteServiceName => _owner.RemoteServiceName;

		private static string Plain(IPAddress address) =>
			(address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();
	}

	public sealed class StreamSocket : IDisposable
	{
		public StreamSocket()
		{
			Information = new StreamSocketInformation(this);
			InputStream = new SocketStream(this);
			OutputStream = (IOutputStream)InputStream;
		}

		internal Socket Socket { get; private set; }
		internal HostName RemoteHostName { get; private set; }
		internal string RemoteServiceName { get; private set; }
		private bool _disposed;

		public StreamSocketControl Control { get; } = new StreamSocketControl();
		public StreamSocketInformation Information { get; }
		public IInputStream InputStream { get; }
		public IOutputStream OutputStream { get; }

		public IAsyncAction ConnectAsync(HostName remoteHostName, string remoteServiceName) =>
			AsyncInfo.Run(async token =>
			{
				RemoteHostName = remoteHostName;
				RemoteServiceName = remoteServiceName;
				try
				{
					if (_disposed) throw new ObjectDisposedException(nameof(StreamSocket));
					Socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
					Socket.NoDelay = Control.NoDelay;
					if (Control.OutboundBufferSizeInBytes > 0) Socket.SendBufferSize = (int)Control.OutboundBufferSizeInBytes;
					// Only a port number works as the service name: a name such as http makes
					// int.Parse throw FormatException, which passes on untranslated, whereas
					// Windows also resolves service names.
					await Socket.ConnectAsync(remoteHostName.DisplayName, int.Parse(remoteServiceName), token);
				}
				catch (Exception e) when (SocketErrors.Known(e))
				{
					throw SocketErrors.Translate(e);
				}
			});

		/// <summary>
		/// The protection level is ignored, so the connection is always plain TCP, whereas Windows
		/// sets up SSL/TLS for its Ssl levels; PlainSocket is the only level defined here.
		/// </summary>
		public IAsyncAction ConnectAsync(HostName remoteHostName, string remoteServiceName, SocketProtectionLevel protectionLevel) =>
			ConnectAsync(remoteHostName, remoteServiceName);

		public void Dispose()
		{
			_disposed = true;
			Socket?.Dispose();
		}
	}

	// Both directions of a StreamSocket's connection; the socket itself belongs to the StreamSocket.
	internal sealed class SocketStream : IInputStream, IOutputStream
	{
		private readonly StreamSocket _owner;

		public SocketStream(StreamSocket owner) { _owner = owner; }

		private Socket Socket => _owner.Socket ?? throw new ObjectDisposedException(nameof(StreamSocket));

		IAsyncOperation<IBuffer> IInputStream.ReadAsync(IBuffer buffer, uint count, InputStreamOptions options) =>
			AsyncInfo.Run<IBuffer>(async token =>
			{
				ByteBuffer target = (ByteBuffer)buffer;
				int total = 0;
				try
				{
					while (total < count)
					{
						int n = await Socket.ReceiveAsync(target.Bytes.AsMemory(total, (int)count - total), SocketFlags.None, token);
						if (n == 0) throw new IOException("The connection was closed by the remote host.", SocketErrors.ConnectionAborted);
						total += n;
						if (options == InputStreamOptions.Partial) break;
					}
				}
				catch (Exception e) when (SocketErrors.Known(e))
				{
					throw SocketErrors.Translate(e);
				}
				target.Length = (uint)total;
				return target;
			});

		IAsyncOperation<uint> IOutputStream.WriteAsync(IBuffer buffer) =>
			AsyncInfo.Run(async token =>
			{
				try
				{
					ByteBuffer source = (ByteBuffer)buffer;
					int sent = 0;
					while (sent < source.Length)
						sent += await Socket.SendAsync(source.Bytes.AsMemory(sent, (int)source.Length - sent), SocketFlags.None, token);
					return (uint)sent;
				}
				catch (Exception e) when (SocketErrors.Known(e))
				{
					throw SocketErrors.Translate(e);
				}
			});

		// Sent bytes are already with the system.
		IAsyncOperation<bool> IOutputStream.FlushAsync() => AsyncInfo.FromResult(true);

		public void Dispose()
		{
		}
	}

	public sealed class DatagramSocketMessageReceivedEventArgs
	{
		private readonly byte[] _data;

		internal DatagramSocketMessageReceivedEventArgs(byte[] data) { _data = data; }

		// A new reader over the whole datagram each time.
		public DataReader GetDataReader() => new DataReader(_data);
	}

	public sealed class DatagramSocket : IDisposable
	{
		private Socket _socket;
		private IPAddress _boundAddress;

		public event TypedEventHandler<DatagramSocket, DatagramSocketMessageReceivedEventArgs> MessageReceived;

		public IAsyncAction BindServiceNameAsync(string localServiceName) => Bind(IPAddress.Any, localServiceName);

		public IAsyncAction BindServiceNameAsync(string localServiceName, NetworkAdapter adapter) => Bind(adapter.Address, localServiceName);

		private IAsyncAction Bind(IPAddress address, string localServiceName) =>
			AsyncInfo.Run(token => Task.Run(() =>
			{
				try
				{
					_socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
					_socket.EnableBroadcast = true;
					// An empty or non-numeric service name fails here with FormatException,
					// whereas Windows picks a free local port when the name is empty.
					_socket.Bind(new IPEndPoint(address, int.Parse(localServiceName)));
					_boundAddress = address;
				}
				catch (Exception e) when (SocketErrors.Known(e))
				{
					throw SocketErrors.Translate(e);
				}
				_ = ReceiveLoop(_socket);
			}));

		private async Task ReceiveLoop(Socket socket)
		{
			var buffer = new byte[65536];
			EndPoint from = new IPEndPoint(socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
			try
			{
				while (true)
				{
					SocketReceiveFromResult received = await socket.ReceiveFromAsync(buffer, SocketFlags.None, from);
					byte[] data = buffer.AsSpan(0, received.ReceivedBytes).ToArray();
					MessageReceived?.Invoke(this, new DatagramSocketMessageReceivedEventArgs(data));
				}
			}
			catch (Exception e) when (SocketErrors.Known(e))
			{
				// The socket was closed: no more datagrams.
			}
		}

		public IAsyncOperation<IOutputStream> GetOutputStreamAsync(HostName remoteHostName, string remoteServiceName) =>
			AsyncInfo.Run<IOutputStream>(async token =>
			{
				IPAddress address = (await Dns.GetHostAddressesAsync(remoteHostName.DisplayName, token))[0];
				if (address.Equals(IPAddress.Broadcast) && !_boundAddress.Equals(IPAddress.Any))
					address = _boundAddress;
				return new DatagramOutputStream(_socket, new IPEndPoint(address, int.Parse(remoteServiceName)));
			});

		public void Dispose() => _socket?.Dispose();
	}

	// Each write is one datagram to the target.
	internal sealed class DatagramOutputStream : IOutputStream
	{
		private readonly Socket _socket;
		private readonly IPEndPoint _target;

		public DatagramOutputStream(Socket socket, IPEndPoint target)
		{
			_socket = socket;
			_target = target;
		}

		IAsyncOperation<uint> IOutputStream.WriteAsync(IBuffer buffer) =>
			AsyncInfo.Run(async token =>
			{
				try
				{
					ByteBuffer source = (ByteBuffer)buffer;
					return (uint)await _socket.SendToAsync(source.Bytes.AsMemory(0, (int)source.Length), SocketFlags.None, _target, token);
				}
				catch (Exception e) when (SocketErrors.Known(e))
				{
					throw SocketErrors.Translate(e);
				}
			});

		IAsyncOperation<bool> IOutputStream.FlushAsync() => AsyncInfo.FromResult(true);

		// The socket belongs to the DatagramSocket.
		public void Dispose()
		{
		}
	}
}

// Stand-in for SuperWebSocket / SuperSocket.SocketBase (a WebSocket server library that no registry here serves).
// It has only the members that SRWebSocketServer calls, and hands the work on to websocket-sharp
// (WebSocketSharp-netstandard): a WebSocket server on this machine's loopback address, at "/" on the port given.
using System;
using System.Net;
using SuperSocket.SocketBase;
using WebSocketSharp.Server;

namespace SuperSocket.SocketBase
{
	public enum ServerState { NotInitialized, NotStarted, Running }

	public delegate void SessionHandler<TSession>(TSession session);

	public delegate void SessionHandler<TSession, TParam>(TSession session, TParam value);
}

namespace SuperWebSocket
{
	/// <summary>One connection to the server.</summary>
	public class WebSocketSession
	{
		private readonly WebSocketSharp.WebSocket _Socket;

		internal WebSocketSession(WebSocketSharp.WebSocket socket)
		{
			_Socket = socket;
		}

		public void Send(string message)
		{
			if (_Socket.ReadyState != WebSocketSharp.WebSocketState.Open)
			{
				return;
			}
			_Socket.Send(message);
		}

		public void Close()
		{
			_Socket.Close();
		}
	}

	public class WebSocketServer : IDisposable
	{
		private WebSocketSharp.Server.WebSocketServer _Server;

		public ServerState State { get; private set; } = ServerState.NotInitialized;

		public event SessionHandler<WebSocketSession> NewSessionConnected;

		public event SessionHandler<WebSocketSession, string> NewMessageReceived;

		/// <summary>
		/// This setup always returns true and only stores the port. SuperSocket's Setup can return
		/// false.
		/// </summary>
		public bool Setup(int port)
		{
			_Server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Loopback, port);
			_Server.AddWebSocketService("/", () => new Connection(this));
			State = ServerState.NotStarted;
			return true;
		}

		/// <summary>Starts listening; the state stays NotStarted where the port is in use.</summary>
		public bool Start()
		{
			try
			{
				_Server.Start();
				State = _Server.IsListening ? ServerState.Running : ServerState.NotStarted;
			}
			catch (Exception)
			{
				State = ServerState.NotStarted;
			}
			return State == ServerState.Running;
		}

		public void Dispose()
		{
			if (State == ServerState.Running)
			{
				_Server.Stop();
			}
			State = ServerState.NotStarted;
		}

		private class Connection : WebSocketBehavior
		{
			private readonly WebSocketServer _Owner;
			private WebSocketSession _Session;

			public Connection(WebSocketServer owner)
			{
				_Owner = owner;
			}

			protected override void OnOpen()
			{
				_Session = new WebSocketSession(Context.WebSocket);
				_Owner.NewSessionConnected?.Invoke(_Session);
			}

			protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
			{
				_Owner.NewMessageReceived?.Invoke(_Session, e.Data);
			}
		}
	}
}

// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): ChatClient against ChatServer, an in-process chat server shared by every client in the process; callbacks reach a listener in its Service().
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.Chat
{
	/// <summary>
	/// This stub has only five states. The library's ChatState also has steps such as
	/// ConnectedToNameServer, Authenticating and ConnectingToFrontEnd, so code that waits for those
	/// states never sees them here.
	/// </summary>
	public enum ChatState
	{
		Uninitialized,
		ConnectingToNameServer,
		Authenticated,
		ConnectedToFrontEnd,
		Disconnected
	}

	public static class ChatUserStatus
	{
		public const int Offline = 0;
		public const int Invisible = 1;
		public const int Online = 2;
		public const int Away = 3;
		public const int DND = 4;
		public const int LFG = 5;
		public const int Playing = 6;
	}

	public class AuthenticationValues
	{
		public string UserId { get; set; }

		public AuthenticationValues()
		{
		}

		public AuthenticationValues(string userId)
		{
			UserId = userId;
		}
	}

	public interface IChatClientListener
	{
		void DebugReturn(DebugLevel level, string message);
		void OnDisconnected();
		void OnConnected();
		void OnChatStateChange(ChatState state);
		void OnGetMessages(string channelName, string[] senders, object[] messages);
		void OnPrivateMessage(string sender, object message, string channelName);
		void OnSubscribed(string[] channels, bool[] results);
		void OnUnsubscribed(string[] channels);
		void OnStatusUpdate(string user, int status, bool gotMessage, object message);
	}

	public class ChatChannel
	{
		public readonly string Name;
		public readonly List<string> Senders = new List<string>();
		public readonly List<object> Messages = new List<object>();
		public int MessageLimit;

		public ChatChannel(string name)
		{
			Name = name;
		}

		internal void Add(string sender, object message)
		{
			Senders.Add(sender);
			Messages.Add(message);
			if (MessageLimit > 0 && Messages.Count > MessageLimit)
			{
				Senders.RemoveAt(0);
				Messages.RemoveAt(0);
			}
		}
	}

	// Every call may come from any thread (the game publishes from a SupportClass thread); the server's
	// lock guards the server and each client's inbox, and Service calls the listener outside it.
	public class ChatClient
	{
		readonly IChatClientListener listener;
		readonly List<Action> inbox = new List<Action>();
		internal readonly HashSet<string> friends = new HashSet<string>();
		internal readonly HashSet<string> channels = new HashSet<string>();

		public ChatClient(IChatClientListener listener)
		{
			this.listener = listener;
			PublicChannels = new Dictionary<string, ChatChannel>();
		}

		public ChatState State { get; private set; }
		public AuthenticationValues AuthValues { get; set; }
		public string UserId { get { return AuthValues != null ? AuthValues.UserId : null; } }
		public bool CanChat { get { return State == ChatState.ConnectedToFrontEnd; } }
		public Dictionary<string, ChatChannel> PublicChannels { get; private set; }

		internal void Post(Action callback)
		{
			inbox.Add(callback);
		}

		// Connects in the next Service; a missing user id is made up, as the server does.
		public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
		{
			lock (ChatServer.gate)
			{
				if (State != ChatState.Uninitialized && State != ChatState.Disconnected)
				{
					return false;
				}
				AuthValues = authValues ?? new AuthenticationValues();
				if (string.IsNullOrEmpty(AuthValues.UserId))
				{
					AuthValues.UserId = Guid.NewGuid().ToString();
				}
				State = ChatState.ConnectingToNameServer;
				return true;
			}
		}

		/// <summary>
		/// In this stub a pending connect finishes within one Service call, with no network round
		/// trip. The library reaches ConnectedToFrontEnd only after several Service calls and
		/// replies from the server.
		/// </summary>
		public void Service()
		{
			Action[] batch;
			lock (ChatServer.gate)
			{
				if (State == ChatState.ConnectingToNameServer)
				{
					State = ChatState.ConnectedToFrontEnd;
					Post(() =>
					{
						listener.OnChatStateChange(ChatState.Authenticated);
						listener.OnChatStateChange(ChatState.ConnectedToFrontEnd);
						listener.OnConnected();
					});
					ChatServer.Join(this);
				}
				batch = inbox.ToArray();
				inbox.Clear();
			}
			foreach (Action callback in batch)
			{
				callback();
			}
		}

		public void Disconnect()
		{
			lock (ChatServer.gate)
			{
				if (State == ChatState.Uninitialized || State == ChatState.Disconnected)
				{
					return;
				}
				if (CanChat)
				{
					ChatServer.Leave(this);
				}
				State = ChatState.Disconnected;
				PublicChannels.Clear();
				Post(() =>
				{
					listener.OnChatStateChange(ChatState.Disconnected);
					listener.OnDisconnected();
				});
			}
		}

		public bool Subscribe(string[] channels)
		{
			lock (ChatServer.gate)
			{
				if (!CanChat || channels == null || channels.Length == 0)
				{
					return false;
				}
				string[] names = (string[])channels.Clone();
				foreach (string name in names)
				{
					this.channels.Add(name);
					if (!PublicChannels.ContainsKey(name))
					{
						PublicChannels[name] = new ChatChannel(name);
					}
				}
				// In this stub every subscription reports success. The library takes each
				// channel's result from the server's reply.
				bool[] results = Array.ConvertAll(names, n => true);
				Post(() => listener.OnSubscribed(names, results));
				return true;
			}
		}

		public bool Unsubscribe(string[] channels)
		{
			lock (ChatServer.gate)
			{
				if (!CanChat || channels == null || channels.Length == 0)
				{
					return false;
				}
				string[] names = (string[])channels.Clone();
				foreach (string name in names)
				{
					this.channels.Remove(name);
					PublicChannels.Remove(name);
				}
				Post(() => listener.OnUnsubscribed(names));
				return true;
			}
		}

		// Every subscriber gets the message, the sender too.
		public bool PublishMessage(string channelName, object message)
		{
			lock (ChatServer.gate)
			{
				if (!CanChat || string.IsNullOrEmpty(channelName))
				{
					return false;
				}
				if (channels.Contains(channelName))
				{
					foreach (ChatClient c in ChatServer.Subscribers(channelName))
					{
						c.Deliver(channelName, UserId, message);
					}
				}
				return true;
			}
		}

		void Deliver(string channelName, string sender, object message)
		{
			Post(() =>
			{
				ChatChannel channel;
				lock (ChatServer.gate)
				{
					if (PublicChannels.TryGetValue(channelName, out channel))
					{
						channel.Add(sender, message);
					}
				}
				listener.OnGetMessages(channelName, new string[] { sender }, new object[] { message });
			});
		}

		// Only a connected target gets it.
		public bool SendPrivateMessage(string target, object message)
		{
			lock (ChatServer.gate)
			{
				if (!CanChat || string.IsNullOrEmpty(target))
				{
					return false;
				}
				ChatClient to = ChatServer.Find(target);
				if (to != null)
				{
					string sender = UserId;
					to.Post(() => to.listener.OnPrivateMessage(sender, message, sender + ":" + target));
				}
				return true;
			}
		}

		public bool AddFriends(string[] friends)
		{
			lock (ChatServer.gate)
			{
				if (!CanChat || friends == null)
				{
					return false;
				}
				foreach (string friend in friends)
				{
					if (this.friends.Add(friend))
					{
						ChatServer.TellStatus(this, friend);
					}
				}
				return true;
			}
		}

		public bool RemoveFriends(string[] friends)
		{
			lock (ChatServer.gate)
			{
				if (!CanChat || friends == null)
				{
					return false;
				}
				this.friends.ExceptWith(friends);
				return true;
			}
		}

		public bool SetOnlineStatus(int status)
		{
			return SetStatus(status, null, true);
		}

		public bool SetOnlineStatus(int status, object message)
		{
			return SetStatus(status, message, false);
		}

		bool SetStatus(int status, object message, bool skipMessage)
		{
			lock (ChatServer.gate)
			{
				if (!CanChat)
				{
					return false;
				}
				ChatServer.SetStatus(UserId, status, message, skipMessage);
				return true;
			}
		}

		internal void StatusUpdate(string user, int status, bool gotMessage, object message)
		{
			Post(() => listener.OnStatusUpdate(user, status, gotMessage, message));
		}
	}

	// The chat server: connected users by id, their statuses, and who is subscribed where. Callers hold gate.
	static class ChatServer
	{
		internal static readonly object gate = new object();
		static readonly Dictionary<string, ChatClient> users = new Dictionary<string, ChatClient>();
		static readonly Dictionary<string, int> statuses = new Dictionary<string, int>();
		static readonly Dictionary<string, object> statusMessages = new Dictionary<string, object>();

		// A user who connects is Online to those who have them as a friend.
		internal static void Join(ChatClient client)
		{
			users[client.UserId] = client;
			statusMessages.Remove(client.UserId);
			SetStatus(client.UserId, ChatUserStatus.Online, null, true);
		}

		internal static void Leave(ChatClient client)
		{
			ChatClient held;
			if (users.TryGetValue(client.UserId, out held) && held == client)
			{
				users.Remove(client.UserId);
				SetStatus(client.UserId, ChatUserStatus.Offline, null, true);
				statuses.Remove(client.UserId);
				statusMessages.Remove(client.UserId);
			}
			client.channels.Clear();
			client.friends.Clear();
		}

		internal static ChatClient Find(string userId)
		{
			ChatClient c;
			return users.TryGetValue(userId, out c) ? c : null;
		}

		internal static List<ChatClient> Subscribers(string channelName)
		{
			List<ChatClient> list = new List<ChatClient>();
			foreach (ChatClient c in users.Values)
			{
				if (c.channels.Contains(channelName))
				{
					list.Add(c);
				}
			}
			return list;
		}

		// Invisible shows as Offline.
		internal static void SetStatus(string user, int status, object message, bool skipMessage)
		{
			statuses[user] = status;
			if (!skipMessage)
			{
				statusMessages[user] = message;
			}
			int shown = status == ChatUserStatus.Invisible ? ChatUserStatus.Offline : status;
			foreach (ChatClient c in users.Values)
			{
				if (c.friends.Contains(user))
				{
					c.StatusUpdate(user, shown, !skipMessage, skipMessage ? null : message);
				}
			}
		}

		// A friend added while online (and visible) is told at once; an offline friend sends nothing.
		internal static void TellStatus(ChatClient to, string user)
		{
			int status;
			if (users.ContainsKey(user) && statuses.TryGetValue(user, out status) && status != ChatUserStatus.Invisible)
			{
				object message;
				bool gotMessage = statusMessages.TryGetValue(user, out message);
				to.StatusUpdate(user, status, gotMessage, message);
			}
		}
	}
}

// Stand-in for PUN classic's RoomInfo, Room, RoomOptions and TypedLobby: rooms held by the in-process PhotonCloud (or the offline room).
using System.Collections.Generic;
using ExitGames.Client.Photon;

/// <summary>
/// Rooms, lobbies and room options as the in-process cloud holds them; LobbyType here has only
/// Default and SqlLobby, without PUN classic's AsyncRandomLobby.
/// </summary>
public enum LobbyType : byte
{
	Default = 0,
	SqlLobby = 2
}

public class TypedLobby
{
	public static readonly TypedLobby Default = new TypedLobby();
	public string Name;
	public LobbyType Type;

	public TypedLobby()
	{
		Name = string.Empty;
	}

	public TypedLobby(string name, LobbyType type)
	{
		Name = name;
		Type = type;
	}

	internal string Key { get { return string.IsNullOrEmpty(Name) ? string.Empty : Name + "/" + Type; } }
}

public class RoomOptions
{
	public byte MaxPlayers;
	public bool IsOpen = true;
	public bool IsVisible = true;
	public Hashtable CustomRoomProperties;
	public string[] CustomRoomPropertiesForLobby;
	public bool PublishUserId;
}

// As the lobby lists a room: its state and only the custom properties listed in the lobby.
public class RoomInfo
{
	protected readonly string nameField;
	protected bool openField = true;
	protected bool visibleField = true;
	protected byte maxPlayersField;
	protected Hashtable customPropertiesField = new Hashtable();
	internal int playerCount;

	internal RoomInfo(string roomName)
	{
		nameField = roomName;
	}

	public string Name { get { return nameField; } }
	public string name { get { return nameField; } }
	public bool IsOpen { get { return openField; } }
	public bool IsVisible { get { return visibleField; } }
	public byte MaxPlayers { get { return maxPlayersField; } }
	public int PlayerCount { get { return playerCount; } }
	public Hashtable CustomProperties { get { return customPropertiesField; } }
	public bool removedFromList { get; internal set; }

	internal void CopyListed(Room r)
	{
		openField = r.IsOpen;
		visibleField = r.IsVisible;
		maxPlayersField = r.MaxPlayers;
		playerCount = r.PlayerCount;
		customPropertiesField = new Hashtable();
		foreach (string key in r.listed)
		{
			if (r.CustomProperties.ContainsKey(key))
			{
				customPropertiesField[key] = r.CustomProperties[key];
			}
		}
	}
}

// The room as the cloud holds it; the client in it reads and changes this same object.
public class Room : RoomInfo
{
	internal readonly string lobbyKey;
	internal readonly string[] listed;
	internal readonly List<string> expectedUsers = new List<string>();
	internal int others;

	public string[] ExpectedUsers { get { return expectedUsers.ToArray(); } }

	internal Room(string roomName, RoomOptions options, string lobbyKey) : base(roomName)
	{
		options = options ?? new RoomOptions();
		this.lobbyKey = lobbyKey;
		openField = options.IsOpen;
		visibleField = options.IsVisible;
		maxPlayersField = options.MaxPlayers;
		listed = options.CustomRoomPropertiesForLobby ?? new string[0];
		if (options.CustomRoomProperties != null)
		{
			SetCustomProperties(options.CustomRoomProperties);
		}
	}

	public new bool IsOpen
	{
		get { return openField; }
		set
		{
			openField = value;
			PhotonCloud.Changed();
		}
	}

	public new bool IsVisible
	{
		get { return visibleField; }
		set
		{
			visibleField = value;
			PhotonCloud.Changed();
		}
	}

	// A null value removes the property, as on Photon's servers.
	public bool SetCustomProperties(Hashtable propertiesToSet)
	{
		if (propertiesToSet == null)
		{
			return false;
		}
		foreach (KeyValuePair<object, object> kv in propertiesToSet)
		{
			if (kv.Value == null)
			{
				customPropertiesField.Remove(kv.Key);
			}
			else
			{
				customPropertiesField[kv.Key] = kv.Value;
			}
		}
		PhotonCloud.Changed();
		return true;
	}
}

// Stand-in for PUN classic's PhotonNetwork and PhotonPlayer: offline mode as PUN's (a local room, callbacks at once), online against the in-process PhotonCloud.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;

public enum ClientState
{
	PeerCreated,
	ConnectingToMasterserver,
	ConnectedToMaster,
	JoinedLobby,
	Joining,
	Joined,
	Leaving,
	Disconnected
}

public enum MatchmakingMode : byte
{
	FillRoom = 0,
	SerialMatching = 1,
	RandomMatching = 2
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

public class PhotonPlayer
{
	// Every player made, by id: the local one, and the others that own views in a room.
	static readonly Dictionary<int, PhotonPlayer> players = new Dictionary<int, PhotonPlayer>();

	internal readonly int ID;

	internal PhotonPlayer(int id)
	{
		ID = id;
		NickName = string.Empty;
		players[id] = this;
	}

	internal static PhotonPlayer Find(int id)
	{
		PhotonPlayer player;
		return players.TryGetValue(id, out player) ? player : null;
	}

	public string NickName { get; set; }
	public string name { get { return NickName; } set { NickName = value; } }
	public string UserId { get; internal set; }
}

public class FriendInfo
{
	public string UserId { get; internal set; }
	public bool IsOnline { get; internal set; }
	public string Room { get; internal set; }
	public bool IsInRoom { get { return IsOnline && !string.IsNullOrEmpty(Room); } }
}

public static class PhotonNetwork
{
	public static bool autoJoinLobby = true;
	public static bool automaticallySyncScene;
	/// <summary>
	/// Both rates are plain fields in this stub, so setting them changes nothing; in PUN, setting
	/// sendRate also changes how often the client sends.
	/// </summary>
	public static int sendRate = 20;
	public static int sendRateOnSerialize = 10;
	public static AuthenticationValues AuthValues;

	static readonly PhotonPlayer localPlayer = new PhotonPlayer(1);
	static readonly Dictionary<string, RoomInfo> roomList = new Dictionary<string, RoomInfo>();
	static readonly List<GameObject> instantiated = new List<GameObject>();
	static ClientState state = ClientState.PeerCreated;
	static bool offline;
	static Room currentRoom;
	static TypedLobby currentLobby = TypedLobby.Default;

	public static List<FriendInfo> Friends { get; private set; }
	public static PhotonPlayer player { get { return localPlayer; } }
	public static string playerName { get { return localPlayer.NickName; } set { localPlayer.NickName = value; } }
	public static Room room { get { return currentRoom; } }
	public static ClientState connectionStateDetailed { get { return offline ? (currentRoom != null ? ClientState.Joined : ClientState.ConnectedToMaster) : state; } }
	internal static bool connected { get { return offline || (state != ClientState.PeerCreated && state != ClientState.Disconnected); } }
	public static bool connectedAndReady { get { ClientState s = connectionStateDetailed; return s == ClientState.ConnectedToMaster || s == ClientState.JoinedLobby || s == ClientState.Joined; } }
	public static bool insideLobby { get { return connectionStateDetailed == ClientState.JoinedLobby; } }
	public static bool inRoom { get { return connectionStateDetailed == ClientState.Joined; } }
	// The one client is master of every room it is in.
	public static bool isMasterClient { get { return offline || currentRoom != null; } }
	public static PhotonPlayer masterClient { get { return isMasterClient ? localPlayer : null; } }
	public static PhotonPlayer[] playerList { get { return currentRoom != null ? new PhotonPlayer[] { localPlayer } : new PhotonPlayer[0]; } }
	public static int countOfPlayers { get { return offline || !connected ? 0 : PhotonCloud.CountOfPlayers(); } }
	/// <summary>
	/// Online, PUN gives the server's synchronized time, but this stub gives local real time since
	/// start-up, which no other client shares; offline both give Time.time.
	/// </summary>
	public static double time { get { return offline ? Time.time : Time.realtimeSinceStartup; } }

	// A new run of the game starts disconnected, as a new process does; a cloud room it was in loses it.
	static PhotonNetwork()
	{
		Engine.Resetting += () =>
		{
			if (currentRoom != null && !offline)
			{
				PhotonCloud.RemovePlayer(currentRoom);
			}
			PhotonCloud.DropAnswers();
			currentRoom = null;
			instantiated.Clear();
			roomList.Clear();
			offline = false;
			state = ClientState.PeerCreated;
		};
	}

	public static bool offlineMode
	{
		get { return offline; }
		set
		{
			if (value == offline)
			{
				return;
			}
			if (value && connected)
			{
				Debug.LogError("Can't start OFFLINE mode while connected!");
				return;
			}
			offline = value;
			DropOfflineRoom();
			if (value)
			{
				Engine.Broadcast("OnConnectedToMaster");
			}
		}
	}

	/// <summary>
	/// gameVersion is ignored in this stub and no settings are read; PUN uses the version to keep
	/// clients of different versions apart, while here the connection always goes to the in-process
	/// PhotonCloud.
	/// </summary>
	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (connected && !offline)
		{
			Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected. State: " + state);
			return false;
		}
		if (offline)
		{
			offline = false;
			DropOfflineRoom();
			Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
		}
		localPlayer.UserId = AuthValues != null && !string.IsNullOrEmpty(AuthValues.UserId) ? AuthValues.UserId : Guid.NewGuid().ToString();
		state = ClientState.ConnectingToMasterserver;
		PhotonCloud.Post(() =>
		{
			if (state == ClientState.ConnectingToMasterserver)
			{
				ReachMaster();
			}
		});
		return true;
	}

	// As PUN's: with autoJoinLobby the client goes on into the lobby and OnConnectedToMaster is not sent.
	static void ReachMaster()
	{
		state = ClientState.ConnectedToMaster;
		if (autoJoinLobby)
		{
			EnterLobby(currentLobby);
		}
		else
		{
			Engine.Broadcast("OnConnectedToMaster");
		}
	}

	static void EnterLobby(TypedLobby lobby)
	{
		currentLobby = lobby;
		state = ClientState.JoinedLobby;
		Engine.Broadcast("OnJoinedLobby");
		UpdateRoomList();
	}

	// Listed rooms are updated in place; a room that is no longer listed is marked removedFromList.
	internal static void UpdateRoomList()
	{
		if (!insideLobby)
		{
			return;
		}
		List<Room> listed = PhotonCloud.Listed(currentLobby);
		foreach (RoomInfo info in new List<RoomInfo>(roomList.Values))
		{
			if (!listed.Exists(r => r.Name == info.Name))
			{
				info.removedFromList = true;
				roomList.Remove(info.Name);
			}
		}
		foreach (Room r in listed)
		{
			RoomInfo info;
			if (!roomList.TryGetValue(r.Name, out info))
			{
				roomList[r.Name] = info = new RoomInfo(r.Name);
			}
			info.CopyListed(r);
		}
		Engine.Broadcast("OnReceivedRoomListUpdate");
	}

	public static RoomInfo[] GetRoomList()
	{
		return new List<RoomInfo>(roomList.Values).ToArray();
	}

	public static void Disconnect()
	{
		if (offline)
		{
			offline = false;
			DropOfflineRoom();
			Engine.Broadcast("OnDisconnectedFromPhoton");
			return;
		}
		if (!connected)
		{
			return;
		}
		bool wasInRoom = currentRoom != null;
		ClearRoom();
		state = ClientState.Disconnected;
		PhotonCloud.Post(() =>
		{
			if (wasInRoom)
			{
				Engine.Broadcast("OnLeftRoom");
			}
			Engine.Broadcast("OnDisconnectedFromPhoton");
		});
	}

	public static bool JoinLobby(TypedLobby typedLobby = null)
	{
		if (offline || (state != ClientState.ConnectedToMaster && state != ClientState.JoinedLobby))
		{
			Debug.LogError("JoinLobby() failed. Client is not on the master server. State: " + connectionStateDetailed);
			return false;
		}
		TypedLobby lobby = typedLobby ?? TypedLobby.Default;
		PhotonCloud.Post(() =>
		{
			if (state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby)
			{
				EnterLobby(lobby);
			}
		});
		return true;
	}

	static bool OnMaster(string operation)
	{
		if (offline ? currentRoom == null : (state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby))
		{
			return true;
		}
		Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster. State: " + connectionStateDetailed);
		return false;
	}

	// Offline, PUN enters a local room at once; online the cloud answers in the next frame.
	static void EnterOffline(Room r, bool created)
	{
		r.playerCount = 1;
		currentRoom = r;
		if (created)
		{
			Engine.Broadcast("OnCreatedRoom");
		}
		Engine.Broadcast("OnJoinedRoom");
	}

	delegate Room Attempt(out object[] codeAndMsg);

	static object[] Error(short code, string message)
	{
		return new object[] { code, message };
	}

	static void Ask(string failure, bool created, string[] expectedUsers, Attempt attempt)
	{
		ClientState back = state;
		state = ClientState.Joining;
		PhotonCloud.Post(() =>
		{
			if (state != ClientState.Joining)
			{
				return;
			}
			object[] codeAndMsg;
			Room r = attempt(out codeAndMsg);
			if (codeAndMsg != null)
			{
				state = back;
				Engine.Broadcast(failure, (object)codeAndMsg);
				return;
			}
			PhotonCloud.AddPlayer(r, localPlayer.UserId, expectedUsers);
			currentRoom = r;
			state = ClientState.Joined;
			if (created)
			{
				Engine.Broadcast("OnCreatedRoom");
			}
			Engine.Broadcast("OnJoinedRoom");
		});
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
	{
		if (!OnMaster("CreateRoom"))
		{
			return false;
		}
		if (offline)
		{
			EnterOffline(new Room(roomName, roomOptions, null), true);
			return true;
		}
		TypedLobby lobby = typedLobby ?? currentLobby;
		Ask("OnPhotonCreateRoomFailed", true, expectedUsers, (out object[] codeAndMsg) =>
		{
			Room r = PhotonCloud.Create(roomName, roomOptions, lobby);
			codeAndMsg = r == null ? Error(32766, "A game with the specified id already exist.") : null;
			return r;
		});
		return true;
	}

	public static bool JoinRoom(string roomName, string[] expectedUsers = null)
	{
		if (!OnMaster("JoinRoom"))
		{
			return false;
		}
		if (string.IsNullOrEmpty(roomName))
		{
			Debug.LogError("JoinRoom failed. A roomname is required.");
			return false;
		}
		if (offline)
		{
			EnterOffline(new Room(roomName, null, null), false);
			return true;
		}
		Ask("OnPhotonJoinRoomFailed", false, expectedUsers, (out object[] codeAndMsg) =>
		{
			Room r = PhotonCloud.Find(roomName);
			codeAndMsg = r == null ? Error(32758, "Game does not exist") : !r.IsOpen ? Error(32764, "Game closed") : !PhotonCloud.CanJoin(r, localPlayer.UserId, expectedUsers) ? Error(32765, "Game full") : null;
			return r;
		});
		return true;
	}

	// The SQL filter only applies to SQL lobbies, which the game does not use.
	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
	{
		if (!OnMaster("JoinRandomRoom"))
		{
			return false;
		}
		if (offline)
		{
			EnterOffline(new Room("offline room", null, null), false);
			return true;
		}
		TypedLobby lobby = typedLobby ?? currentLobby;
		Ask("OnPhotonRandomJoinFailed", false, expectedUsers, (out object[] codeAndMsg) =>
		{
			Room r = PhotonCloud.Match(expectedCustomRoomProperties, expectedMaxPlayers, matchingType, lobby, localPlayer.UserId, expectedUsers);
			codeAndMsg = r == null ? Error(32760, "No match found") : null;
			return r;
		});
		return true;
	}

	// Online, leaving cleans up what this client instantiated and goes back to the master server (and
	// the lobby, with autoJoinLobby); offline, PUN only drops the local room.
	public static bool LeaveRoom()
	{
		if (offline)
		{
			DropOfflineRoom();
			Engine.Broadcast("OnLeftRoom");
			return true;
		}
		if (state != ClientState.Joined)
		{
			Debug.LogWarning("PhotonNetwork.LeaveRoom() called while not in a room. State: " + state);
			return false;
		}
		state = ClientState.Leaving;
		PhotonCloud.Post(() =>
		{
			if (state != ClientState.Leaving)
			{
				return;
			}
			ClearRoom();
			state = ClientState.ConnectedToMaster;
			Engine.Broadcast("OnLeftRoom");
			PhotonCloud.Post(() =>
			{
				if (state == ClientState.ConnectedToMaster)
				{
					ReachMaster();
				}
			});
		});
		return true;
	}

	// Offline, what was instantiated stays in the scene.
	static void DropOfflineRoom()
	{
		currentRoom = null;
		instantiated.Clear();
	}

	static void ClearRoom()
	{
		if (currentRoom != null)
		{
			PhotonCloud.RemovePlayer(currentRoom);
			currentRoom = null;
		}
		foreach (GameObject go in instantiated.ToArray())
		{
			if (go != null)
			{
				Destroy(go);
			}
		}
		instantiated.Clear();
	}

	// Nobody else is on this cloud, so every friend is offline (the local user is found as itself).
	public static bool FindFriends(string[] friendsToFind)
	{
		if (offline || (state != ClientState.ConnectedToMaster && state != ClientState.JoinedLobby))
		{
			Debug.LogError("FindFriends failed. Client is not on the master server. State: " + connectionStateDetailed);
			return false;
		}
		PhotonCloud.Post(() =>
		{
			Friends = new List<FriendInfo>();
			foreach (string id in friendsToFind)
			{
				Friends.Add(new FriendInfo { UserId = id, IsOnline = connected && id == localPlayer.UserId });
			}
			Engine.Broadcast("OnUpdatedFriendList");
		});
		return true;
	}

	/// <summary>
	/// This stub only loads the scene; PUN also pauses the incoming message queue and, with
	/// automaticallySyncScene on the master client, stores the level in the room for other clients
	/// to load.
	/// </summary>
	public static void LoadLevel(string levelName)
	{
		SceneManager.LoadScene(levelName);
	}

	/// <summary>
	/// group is ignored in this stub, while PUN sends the instantiation in that interest group.
	/// </summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data = null)
	{
		if (!inRoom)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. State: " + connectionStateDetailed);
			return null;
		}
		return Spawn(prefabName, position, rotation, localPlayer.ID, data);
	}

	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
	{
		if (!inRoom || !isMasterClient)
		{
			Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client should be the master client in a room.");
			return null;
		}
		return Spawn(prefabName, position, rotation, 0, data);
	}

	// The prefab's views carry the new ids and owner while it is cloned, so the clone's Awake sees them.
	static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int ownerId, object[] data)
	{
		GameObject prefab = Resources.Load<GameObject>(prefabName);
		if (prefab == null)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
			return null;
		}
		PhotonView[] views = prefab.GetComponentsInChildren<PhotonView>(true);
		GameObject go;
		try
		{
			foreach (PhotonView v in views)
			{
				v.viewIdField = PhotonView.NewId(ownerId);
				v.ownerId = ownerId;
				v.instantiationData = data;
			}
			go = UnityEngine.Object.Instantiate(prefab, position, rotation);
		}
		finally
		{
			foreach (PhotonView v in views)
			{
				v.viewIdField = 0;
				v.ownerId = 0;
				v.instantiationData = null;
			}
		}
		foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true))
		{
			v.Register();
		}
		instantiated.RemoveAll(g => g == null);
		instantiated.Add(go);
		return go;
	}

	public static void Destroy(GameObject targetGo)
	{
		if (targetGo == null)
		{
			return;
		}
		foreach (PhotonView v in targetGo.GetComponentsInChildren<PhotonView>(true))
		{
			v.Unregister();
		}
		instantiated.Remove(targetGo);
		UnityEngine.Object.Destroy(targetGo);
	}

	/// <summary>
	/// Empty in this stub, since nothing is queued for a network; PUN sends its queued commands at
	/// once.
	/// </summary>
	public static void SendOutgoingCommands()
	{
	}

	/// <summary>
	/// Empty in this stub; PUN asks the server for a fresh timestamp to correct its synchronized
	/// time.
	/// </summary>
	public static void FetchServerTimestamp()
	{
	}
}

// Stand-in for the Photon cloud, in process: it serves the one local client (rooms, lobbies, matchmaking) and answers a frame later, on Engine.FrameStart.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonCloud
{
	static readonly List<Action> queue = new List<Action>();
	static readonly List<Room> rooms = new List<Room>();
	static readonly System.Random dice = new System.Random(1);
	static int serial;
	static bool listPending;

	static PhotonCloud()
	{
		Engine.FrameStart += Pump;
	}

	internal static void Post(Action answer)
	{
		queue.Add(answer);
	}

	// Answers still on their way to a client that is gone.
	internal static void DropAnswers()
	{
		queue.Clear();
		listPending = false;
	}

	static void Pump()
	{
		if (queue.Count == 0)
		{
			return;
		}
		Action[] batch = queue.ToArray();
		queue.Clear();
		foreach (Action answer in batch)
		{
			answer();
		}
	}

	// A room that other clients hold: listed in its lobby and joinable; its players exist only as a count.
	public static Room AddRoom(string roomName, RoomOptions options, int players, TypedLobby lobby = null)
	{
		Room r = Create(roomName, options, lobby ?? TypedLobby.Default);
		if (r != null)
		{
			r.others = players;
			r.playerCount = players;
			Changed();
		}
		return r;
	}

	public static void RemoveRoom(Room room)
	{
		rooms.Remove(room);
		Changed();
	}

	internal static Room Create(string roomName, RoomOptions options, TypedLobby lobby)
	{
		roomName = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
		if (Find(roomName) != null)
		{
			return null;
		}
		Room r = new Room(roomName, options, lobby.Key);
		rooms.Add(r);
		return r;
	}

	internal static Room Find(string roomName)
	{
		return rooms.Find(r => r.Name == roomName);
	}

	// Seats left for a user, counting the seats kept for expected users, and whether the user (with the
	// users it brings) fits.
	internal static bool CanJoin(Room r, string userId, string[] expectedUsers)
	{
		if (!r.IsOpen)
		{
			return false;
		}
		if (r.MaxPlayers == 0)
		{
			return true;
		}
		int needed = 1;
		if (expectedUsers != null)
		{
			foreach (string u in expectedUsers)
			{
				if (u != userId && !r.expectedUsers.Contains(u))
				{
					needed++;
				}
			}
		}
		int reserved = r.expectedUsers.Count - (r.expectedUsers.Contains(userId) ? 1 : 0);
		return r.MaxPlayers - r.PlayerCount - reserved >= needed;
	}

	internal static Room Match(Hashtable expected, byte maxPlayers, MatchmakingMode mode, TypedLobby lobby, string userId, string[] expectedUsers)
	{
		List<Room> found = rooms.FindAll(r => r.lobbyKey == lobby.Key && r.IsVisible && CanJoin(r, userId, expectedUsers) && (maxPlayers == 0 || r.MaxPlayers == maxPlayers) && HasProperties(r, expected));
		if (found.Count == 0)
		{
			return null;
		}
		switch (mode)
		{
			case MatchmakingMode.SerialMatching: return found[serial++ % found.Count];
			case MatchmakingMode.RandomMatching: return found[dice.Next(found.Count)];
			default: return found[0];
		}
	}

	// Matchmaking sees only the custom properties listed in the lobby, as Photon's does.
	static bool HasProperties(Room r, Hashtable expected)
	{
		if (expected != null)
		{
			foreach (KeyValuePair<object, object> kv in expected)
			{
				if (Array.IndexOf(r.listed, kv.Key as string) < 0 || !Equals(r.CustomProperties[kv.Key], kv.Value))
				{
					return false;
				}
			}
		}
		return true;
	}

	internal static void AddPlayer(Room r, string userId, string[] expectedUsers)
	{
		r.expectedUsers.Remove(userId);
		if (expectedUsers != null)
		{
			foreach (string u in expectedUsers)
			{
				if (u != userId && !r.expectedUsers.Contains(u))
				{
					r.expectedUsers.Add(u);
				}
			}
		}
		r.playerCount = r.others + 1;
		Changed();
	}

	// An empty room closes.
	internal static void RemovePlayer(Room r)
	{
		r.playerCount = r.others;
		if (r.playerCount == 0)
		{
			rooms.Remove(r);
		}
		Changed();
	}

	// The lobby lists visible rooms that can still be joined.
	internal static List<Room> Listed(TypedLobby lobby)
	{
		return rooms.FindAll(r => r.lobbyKey == lobby.Key && r.IsVisible && r.IsOpen && r.PlayerCount > 0 && (r.MaxPlayers == 0 || r.PlayerCount < r.MaxPlayers));
	}

	internal static int CountOfPlayers()
	{
		int n = 1;
		foreach (Room r in rooms)
		{
			n += r.others;
		}
		return n;
	}

	// Any change to the rooms reaches a client in the lobby as one list update in the next frame.
	internal static void Changed()
	{
		if (!listPending && PhotonNetwork.insideLobby)
		{
			listPending = true;
			Post(() =>
			{
				listPending = false;
				PhotonNetwork.UpdateRoomList();
			});
		}
	}
}

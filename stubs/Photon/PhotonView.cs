// Stand-in for PUN classic's PhotonView, RPC targets, [PunRPC], PhotonMessageInfo, PhotonStream and the Photon.MonoBehaviour/PunBehaviour bases: RPCs for this client run at once.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum PhotonTargets
{
	All,
	Others,
	MasterClient,
	AllBuffered
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public struct PhotonMessageInfo
{
	public readonly PhotonPlayer sender;
	public readonly PhotonView photonView;
	public readonly double timestamp;

	public PhotonMessageInfo(PhotonPlayer player, double time, PhotonView view)
	{
		sender = player;
		timestamp = time;
		photonView = view;
	}
}

// Nothing is serialized to other clients (there are none), so nothing calls OnPhotonSerializeView.
public class PhotonStream
{
	readonly List<object> data = new List<object>();
	int next;

	public PhotonStream(bool write)
	{
		isWriting = write;
	}

	public bool isWriting { get; private set; }

	public void SendNext(object obj)
	{
		data.Add(obj);
	}

	public object ReceiveNext()
	{
		return next < data.Count ? data[next++] : null;
	}
}

public class PhotonView : Photon.MonoBehaviour
{
	static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
	static readonly Dictionary<int, int> lastSubId = new Dictionary<int, int>();
	static readonly Dictionary<string, MethodInfo[]> rpcMethods = new Dictionary<string, MethodInfo[]>();

	internal int viewIdField;
	internal int ownerId;
	public object[] instantiationData;

	public int viewID
	{
		get { return viewIdField; }
		set
		{
			Unregister();
			viewIdField = value;
			Register();
		}
	}

	public PhotonPlayer owner { get { return ownerId != 0 ? PhotonPlayer.Find(ownerId) : null; } }

	public bool isMine { get { return ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient); } }

	public static PhotonView Find(int viewID)
	{
		PhotonView v;
		if (views.TryGetValue(viewID, out v) && v == null)
		{
			views.Remove(viewID);
			v = null;
		}
		return v;
	}

	// A scene view gets its id on load, as the editor gives one to every view placed in a scene.
	void Awake()
	{
		if (viewIdField == 0)
		{
			viewIdField = NewId(0);
		}
		Register();
	}

	void OnDestroy()
	{
		Unregister();
	}

	internal void Register()
	{
		if (viewIdField != 0)
		{
			views[viewIdField] = this;
		}
	}

	internal void Unregister()
	{
		PhotonView v;
		if (viewIdField != 0 && views.TryGetValue(viewIdField, out v) && ReferenceEquals(v, this))
		{
			views.Remove(viewIdField);
		}
	}

	internal static int NewId(int ownerId)
	{
		int last;
		lastSubId.TryGetValue(ownerId, out last);
		for (int i = 1; i < 1000; i++)
		{
			int sub = (last + i) % 1000;
			if (sub != 0 && Find(ownerId * 1000 + sub) == null)
			{
				lastSubId[ownerId] = sub;
				return ownerId * 1000 + sub;
			}
		}
		throw new InvalidOperationException("No free view id for owner " + ownerId);
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		// AllBuffered runs here just like All, but PUN also buffers the call on the server so
		// players who join later receive it.
		if (CanSend(methodName) && target != PhotonTargets.Others && (target != PhotonTargets.MasterClient || PhotonNetwork.isMasterClient))
		{
			ExecuteRpc(methodName, parameters);
		}
	}

	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
	{
		if (CanSend(methodName) && targetPlayer != null && targetPlayer == PhotonNetwork.player)
		{
			ExecuteRpc(methodName, parameters);
		}
	}

	static bool CanSend(string methodName)
	{
		if (!PhotonNetwork.connected)
		{
			Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode! (RPC " + methodName + ")");
			return false;
		}
		return true;
	}

	void ExecuteRpc(string methodName, object[] args)
	{
		if (this == null)
		{
			return;
		}
		args = args ?? new object[0];
		bool found = false;
		foreach (UnityEngine.MonoBehaviour mb in GetComponents<UnityEngine.MonoBehaviour>())
		{
			MethodInfo m = FindRpc(mb.GetType(), methodName, args);
			if (m == null)
			{
				continue;
			}
			found = true;
			object[] call = args;
			if (m.GetParameters().Length > args.Length)
			{
				call = new object[args.Length + 1];
				args.CopyTo(call, 0);
				call[args.Length] = new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, this);
			}
			try
			{
				m.Invoke(mb, call);
			}
			catch (TargetInvocationException e)
			{
				Engine.ReportException(e.InnerException);
			}
		}
		if (!found)
		{
			Debug.LogError("PhotonView with ID " + viewIdField + " has no method \"" + methodName + "\" marked with the [PunRPC] attribute that takes " + args.Length + " matching argument(s).");
		}
	}

	static MethodInfo FindRpc(Type type, string name, object[] args)
	{
		string key = type.FullName + ":" + name;
		MethodInfo[] candidates;
		if (!rpcMethods.TryGetValue(key, out candidates))
		{
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && Attribute.IsDefined(m, typeof(PunRPC), true))
					{
						list.Add(m);
					}
				}
			}
			candidates = list.ToArray();
			rpcMethods[key] = candidates;
		}
		foreach (MethodInfo m in candidates)
		{
			ParameterInfo[] ps = m.GetParameters();
			int n = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo) ? ps.Length - 1 : ps.Length;
			bool match = n == args.Length;
			for (int i = 0; match && i < n; i++)
			{
				Type p = ps[i].ParameterType;
				match = args[i] == null ? !p.IsValueType : p.IsInstanceOfType(args[i]);
			}
			if (match)
			{
				return m;
			}
		}
		return null;
	}
}

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		[NonSerialized] PhotonView pvCache;

		public PhotonView photonView
		{
			get
			{
				if (pvCache == null)
				{
					pvCache = GetComponent<PhotonView>();
				}
				return pvCache;
			}
		}
	}

	// PUN's callbacks, sent to every script through Engine.Broadcast.
	public class PunBehaviour : MonoBehaviour
	{
		public virtual void OnConnectedToMaster() { }
		public virtual void OnJoinedLobby() { }
		public virtual void OnReceivedRoomListUpdate() { }
		public virtual void OnCreatedRoom() { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnLeftRoom() { }
		public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
		public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
		public virtual void OnDisconnectedFromPhoton() { }
		public virtual void OnUpdatedFriendList() { }
	}
}

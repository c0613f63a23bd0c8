// Stand-in for ExitGames.Client.Photon: Hashtable (null for a missing key), DebugLevel and SupportClass's background calls on a real thread.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get
			{
				object value;
				return TryGetValue(key, out value) ? value : null;
			}
			set { base[key] = value; }
		}
	}

	public enum DebugLevel : byte
	{
		OFF = 0,
		ERROR = 1,
		WARNING = 2,
		INFO = 3,
		ALL = 5
	}

	public class SupportClass
	{
		// Each call holds its id with its own token, so a stopped call never runs under a reused id.
		static readonly Dictionary<byte, object> running = new Dictionary<byte, object>();

		// A fresh run (Engine.Reset) stops the calls the old run left going.
		static SupportClass()
		{
			Engine.Resetting += () => { lock (running) { running.Clear(); } };
		}

		// Calls myThread every interval on a background thread until it returns false or is stopped.
		public static byte StartBackgroundCalls(Func<bool> myThread, int millisecondsInterval = 100, string taskName = "")
		{
			object token = new object();
			byte id = 1;
			lock (running)
			{
				while (running.ContainsKey(id))
				{
					id++;
				}
				running[id] = token;
			}
			Thread thread = new Thread(() =>
			{
				try
				{
					while (Holds(id, token) && myThread())
					{
						Thread.Sleep(millisecondsInterval);
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				lock (running)
				{
					if (Holds(id, token))
					{
						running.Remove(id);
					}
				}
			});
			thread.IsBackground = true;
			thread.Name = taskName;
			thread.Start();
			return id;
		}

		static bool Holds(byte id, object token)
		{
			lock (running)
			{
				object held;
				return running.TryGetValue(id, out held) && held == token;
			}
		}

		public static bool StopBackgroundCalls(byte id)
		{
			lock (running)
			{
				return running.Remove(id);
			}
		}
	}
}

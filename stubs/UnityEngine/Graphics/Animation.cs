// Stand-in for UnityEngine.Animator, AnimatorStateInfo, Animation, AnimationCurve and Keyframe: parameters, states and curves as state (curves evaluate for real), nothing moves.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		readonly string state;

		public AnimatorStateInfo(string state) { this.state = state ?? ""; }

		public bool IsName(string name) { return name == state || name.EndsWith("." + state); }
	}

	public class Animator : Behaviour
	{
		public float speed = 1f;

		// Parameters and state belong to this instance; a clone made by Instantiate starts afresh, as Unity's does.
		class Data
		{
			public Animator owner;
			public string state = "";
			public readonly Dictionary<string, object> values = new Dictionary<string, object>();
		}

		Data data;

		Data Own { get { if (data == null || data.owner != this) data = new Data { owner = this }; return data; } }

		T Get<T>(string name, T fallback) { object v; return Own.values.TryGetValue(name, out v) && v is T ? (T)v : fallback; }

		public void SetTrigger(string name) { Own.values[name] = true; }
		public void SetBool(string name, bool value) { Own.values[name] = value; }
		public bool GetBool(string name) { return Get(name, false); }
		public void SetInteger(string name, int value) { Own.values[name] = value; }

		public void Play(string stateName) { Own.state = stateName; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(Own.state); }
	}

	public class Animation : Behaviour
	{
		public string playing = "";

		public bool Play() { playing = "default"; return true; }
		public bool Play(string animation) { playing = animation; return true; }
	}

	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;

		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		// Linear between keys (sorted by time), held flat before the first and after the last.
		public float Evaluate(float time)
		{
			if (keys.Length == 0)
			{
				return 0f;
			}
			if (time <= keys[0].time)
			{
				return keys[0].value;
			}
			for (int i = 1; i < keys.Length; i++)
			{
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					return b.time > a.time ? Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time)) : b.value;
				}
			}
			return keys[keys.Length - 1].value;
		}
	}
}

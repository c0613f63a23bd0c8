// Stand-in for UnityEngine.Events: UnityEvent keeps its listeners and Invoke calls them; a clone's listeners target the clone's objects.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		[Serializable]
		class Listener
		{
			public Object target;
			public Delegate call;
		}

		List<Listener> listeners = new List<Listener>();

		static Delegate Resolve(Listener l)
		{
			if (ReferenceEquals(l.target, null) || ReferenceEquals(l.target, l.call.Target))
			{
				return l.call;
			}
			// Binds the method again to the stored target when that differs from the delegate's
			// own; Unity does not copy AddListener listeners to clones at all.
			return Delegate.CreateDelegate(l.call.GetType(), l.target, l.call.Method);
		}

		protected void Add(Delegate call)
		{
			listeners.Add(new Listener { target = call.Target as Object, call = call });
		}

		protected void Remove(Delegate call)
		{
			listeners.RemoveAll(l => Resolve(l) == call);
		}

		protected Delegate[] Calls()
		{
			return listeners.ConvertAll(Resolve).ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }

		public void Invoke()
		{
			foreach (UnityAction call in Calls())
			{
				call();
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in Calls())
			{
				call(arg0);
			}
		}
	}
}

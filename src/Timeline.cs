using UnityEngine;
using System.Collections.Generic;

/// <-- Use Timeline class to synchronize transforms between local and remote.
/// Timeline class is tareted to provide time-accurate synchronisation and network delay compencation.
public class Timeline<T>
{
	/// <summary>
	/// Pairs a sample value with the absolute network time it belongs to.
	/// </summary>
	private struct TimelineEntry<U>
	{
		public double t; //!< time coordinate
		public U v;      //!< value
	}

	/// <summary>
	/// Entries stay sorted by ascending absolute time, and Set inserts to keep that order. Get and
	/// ClearFutures rely on it.
	/// </summary>
	private List<TimelineEntry<T>> timeline; //!< Timeline ordered array
	/// <summary>
	/// The network clock wraps at this many seconds, which is 2^32-1 milliseconds.
	/// </summary>
	private const double maxTime = 4294967.295; //!< in seconds (overflow)
	/// <summary>
	/// A gap wider than half the wrap period is read as the clock having wrapped, not as a real
	/// gap.
	/// </summary>
	private const double maxTimeDiff = maxTime / 2.0; //!< in seconds
	private const int maxTimelineSize = 50; //!< the max number of timeline entries.
	/// <summary>
	/// When the list reaches 50 entries, the oldest 40 are removed, leaving the newest 10.
	/// </summary>
	private const int cullingTimelineSize = 40; //!< culling size (not clearing 100%) for efficiency  

	//================================
	// Timeline constructor.
	//   creates underlying dynamic array.
	public Timeline () {
		timeline = new List<TimelineEntry<T>>();
	}

	// Checks if timeline is empty
	//   return: true if no values set.
	public bool IsEmpty() {
		return timeline.Count == 0 ? true : false;
	}			


	// Get value of timeline at some time.
	// Picks closest value,  interpolates in between samples.
	//   t: requested time
	//   return: requested value
	//
	public T Get(double t) {
		// With no samples, callers get default(T). With one sample, they get it for any t.
		if (timeline.Count == 0) {
			return default(T);
		}
		if (timeline.Count == 1) {
			return timeline[0].v;
		}

		// get values at dynamic timeline arround requested time
		for (int i = timeline.Count-1; i > 0; i-- ) {

			double t0, t1;

			t0 = RelativeTime(timeline[i-1].t);
			t1 = RelativeTime(timeline[i].t);

			// found match between two samples
			if ( t0 < t && t1 > t ) {
				return Interp( timeline[i-1].v, timeline[i].v, (t-t0)/(t1-t0));
			} else if (t0 == t) {
				return timeline[i-1].v;
			} else if (t1 == t) {
				return timeline[i].v;
			}
		}

		// Otherwise requested time is beyond the timeline. Predict at timeline boundaries.
		if (t > RelativeTime(timeline[timeline.Count-1].t))
			return Extrap(timeline[timeline.Count-2], timeline[timeline.Count-1], t);

		// A t before the first sample is predicted backwards along the first two samples.
		return Extrap(timeline[0], timeline[1], t);
	}
		
	// returns value in the middle between v0 and v1
	private T Interp(T v0, T v1, double t) {
		if (typeof(T) == typeof(Vector3)) {
			return (T)(object)Vector3.Lerp((Vector3)(object)v0, (Vector3)(object)v1, (float)t);
		}
		else if (typeof(T) == typeof(Quaternion)) {
			return (T)(object)Quaternion.Slerp ((Quaternion)(object)v0, (Quaternion)(object)v1, (float)t);
		}

		Debug.LogError("Interpolation not implemented for type " + typeof(T).ToString());

		return default(T);
	}

	// returns value predicted beyond e0 and e1
	private T Extrap(TimelineEntry<T> e0, TimelineEntry<T> e1, double t) {

		if (typeof(T) == typeof(Vector3)) {
			// This is linear prediction. Example: e0 at -0.2s with value 0 and e1 at -0.1s with
			// value 1 give factor 2 at t=0, so the result is 2.
			return (T)(object)((Vector3)(object)e0.v + (float)((t-RelativeTime(e0.t))/(RelativeTime(e1.t)-RelativeTime(e0.t)))*((Vector3)(object)e1.v-(Vector3)(object)e0.v));
		} else if (typeof(T) == typeof(Quaternion)) {
			// Rotations are not predicted. The newest known rotation is held.
			return e1.v; // doesn't really matter.
		}

		Debug.LogError("Extrapolation not implemented for type " + typeof(T).ToString());

		return default(T);
	}
	
	// Set value of timeline. Creates new node on timeline if needed.
	//   t: absolute time of the value
	//   v: value to set
	public void Set(double t, T v) {

		TimelineEntry<T> E;
		// Callers pass time relative to now. It is stored as wrapped absolute time.
		E.t = AbsoluteTime(t);
		E.v = v;

		// If it's first time value
		if (timeline.Count == 0) {
			timeline.Add(E);
			Cull();
			return;
		}
			
		// Add value to timeline
		for (int i = timeline.Count-1; i > 0; i--) {

			// SET:     exact match with existing timeline time
			if (EqualsTime(E.t, timeline[i].t)) {
				timeline[i] = E;
				Cull();
				return;
			}
			// SET:     exact match with the timeline
			if (EqualsTime(E.t, timeline[i-1].t)) {
				timeline[i-1] = E;
				Cull();
				return;
			}				
			// INSERT:  between two nodes in timeline
			if (E.t < timeline[i].t && E.t > timeline[i-1].t) {
				timeline.Insert(i, E);
				Cull();
				return;
			}
		}

		// Insert / Add to the end
		if (E.t < timeline[0].t) // before timelinebeginning
			timeline.Insert(0, E);
		else if (E.t > timeline[timeline.Count-1].t) // after end of timeline
			timeline.Add(E);
		else // same time as the sole entry
			timeline[0] = E;

		Cull();
	}

	// cull old values
	private void Cull() {
		// Culling happens after every change, so the list never grows past 50.
		if (timeline.Count >= maxTimelineSize) {
			timeline.RemoveRange(0, cullingTimelineSize);
		}
	}

	// Locking time important for applying movement continuously
	// Locking time forces to ignore any network spikes in time.
	public void LockTime() {
		isTimeLocked = true;
		lockedTime = PhotonNetwork.time;
	}

	public void UnlockTime() {
		isTimeLocked = false;
	}

	// returns relative to current time value
	// handles time overflow/underflow
	public double RelativeTime(double t) {

		double refTime = isTimeLocked ? lockedTime : PhotonNetwork.time;

		// take overflow into account
		if (Mathf.Abs((float)(t - refTime)) > maxTimeDiff) {
			if (t > refTime)
				t -= maxTime;
			else
				refTime -= maxTime;
		}

		return t-refTime;
	}

	// tests if time values are equal
	public bool EqualsTime(double t0, double t1) {
		if ( (t0-t1 < eps) && (t0-t1 > -eps) )
			return true;
		return false;
	}

	// Converts relative time to absolute time and adjusts by overflow if needed
	public double AbsoluteTime(double t) {
		// Times past the wrap point are folded back to match the network clock.
		double time = (isTimeLocked ? lockedTime : PhotonNetwork.time) + t;
		if (time < maxTime) {
			return time;
		} else {
			return time - maxTime;
		}
	}

	const double eps = 0.05;
		
	private double lockedTime;
	private bool isTimeLocked = false;

	//================================
	// Clear timeline
	public void Clear() {
		timeline.Clear();
	}

	public void Draw(LineRenderer lr) {
	}
		
	// DEBUG; print latest values on timeline.
	public void PrintLast(int num) {

		if (num > timeline.Count)
			num = timeline.Count;

		Debug.Log("///// Last " + num + " known values for timeline:");
		
		for (int i = timeline.Count-num; i < timeline.Count; i ++) {
			Debug.Log("\t(" + RelativeTime(timeline[i].t) + ", " + timeline[i].v + ")");
		}
				  
		Debug.Log("\\\\\\\\\\" );
	}

	/// <summary>
	/// Removes entries later than the reference time. Because the list is sorted, the scan from the
	/// end stops at the first entry that is not in the future.
	/// </summary>
	public void ClearFutures() {

		double refTime = isTimeLocked ? lockedTime : PhotonNetwork.time;

		for (int i = timeline.Count-1; i >= 0; i-- ) {

			if (timeline[i].t > refTime)
				timeline.RemoveAt(i);
			else
				return;
		}
	}
}

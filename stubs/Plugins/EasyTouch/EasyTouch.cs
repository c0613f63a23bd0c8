// Stand-in for EasyTouch: its touch events, raised by the host through the Raise* methods.
using UnityEngine;

public class Gesture
{
	public int fingerIndex;
	public Vector2 position;

	public Gesture(int fingerIndex, Vector2 position)
	{
		this.fingerIndex = fingerIndex;
		this.position = position;
	}

	public Vector2 NormalizedPosition()
	{
		return new Vector2(position.x / Screen.width, position.y / Screen.height);
	}
}

public static class EasyTouch
{
	public delegate void TouchHandler(Gesture gesture);

	public static event TouchHandler On_TouchStart;
	public static event TouchHandler On_Swipe;
	public static event TouchHandler On_TouchUp;
	public static event TouchHandler On_SwipeEnd;

	public static void RaiseTouchStart(Gesture gesture)
	{
		if (On_TouchStart != null)
		{
			On_TouchStart(gesture);
		}
	}

	public static void RaiseSwipe(Gesture gesture)
	{
		if (On_Swipe != null)
		{
			On_Swipe(gesture);
		}
	}

	public static void RaiseTouchUp(Gesture gesture)
	{
		if (On_TouchUp != null)
		{
			On_TouchUp(gesture);
		}
	}

	public static void RaiseSwipeEnd(Gesture gesture)
	{
		if (On_SwipeEnd != null)
		{
			On_SwipeEnd(gesture);
		}
	}
}

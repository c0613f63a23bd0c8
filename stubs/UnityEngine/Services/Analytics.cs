// Stand-in for UnityEngine.Analytics: an event is printed.
namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static void CustomEvent(string customEventName)
		{
			Debug.Log("Analytics event: " + customEventName);
		}
	}
}

// Stand-in for device-only engine services: SpatialTracking, ARKit's camera manager and the JNI bridge (no device, no JNI effect).
using System;

namespace UnityEngine.SpatialTracking
{
	/// <summary>
	/// This body is empty, so it never moves its transform, while the real TrackedPoseDriver
	/// updates its transform from a tracked device's pose.
	/// </summary>
	public class TrackedPoseDriver : MonoBehaviour
	{
	}
}

namespace UnityEngine.XR.iOS
{
	public class UnityARCameraManager : MonoBehaviour
	{
		private static UnityARCameraManager instance;
		private Camera trackedCamera;

		public static UnityARCameraManager Instance()
		{
			if (instance == null)
			{
				instance = FindObjectOfType<UnityARCameraManager>();
			}
			if (instance == null)
			{
				instance = new GameObject("UnityARCameraManager").AddComponent<UnityARCameraManager>();
			}
			return instance;
		}

		public void SetCamera(Camera newCamera)
		{
			trackedCamera = newCamera;
		}
	}
}

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : System.IDisposable
	{
		protected readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public void Call(string methodName, params object[] args)
		{
			Debug.Log("JNI (no effect): " + className + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")");
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Call(methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			Call(methodName, args);
			return default(T);
		}

		public T GetStatic<T>(string fieldName)
		{
			return default(T);
		}

		/// <summary>Frees the Java reference; there is none here.</summary>
		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}

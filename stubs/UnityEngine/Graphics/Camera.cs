// Stand-in for UnityEngine.Camera: keeps its settings, projects points and screen rays with true perspective/orthographic formulas, draws nothing.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

		// The enabled cameras of active objects, in the order they came on, as Unity keeps them.
		static readonly System.Collections.Generic.List<Camera> cameras = new System.Collections.Generic.List<Camera>();

		void OnEnable() { Physics.Track(cameras, this, true); }
		void OnDisable() { Physics.Track(cameras, this, false); }

		public static Camera main
		{
			get
			{
				foreach (Camera c in cameras)
				{
					if (c.CompareTag("MainCamera"))
					{
						return c;
					}
				}
				return null;
			}
		}

		float pixelWidth { get { return rect.width * Screen.width; } }
		float pixelHeight { get { return rect.height * Screen.height; } }
		float aspect { get { return pixelWidth / pixelHeight; } }

		// Half the view's height at distance 1 (perspective) or in world units (orthographic).
		float HalfHeight { get { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float s = orthographic ? HalfHeight : HalfHeight * p.z;
			return new Vector3(0.5f + 0.5f * p.x / (s * aspect), 0.5f + 0.5f * p.y / s, p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(rect.x * Screen.width + v.x * pixelWidth, rect.y * Screen.height + v.y * pixelHeight, v.z);
		}

		// The camera-space point under a screen pixel at depth z along the view axis.
		Vector3 ScreenToCamera(Vector3 position, float z)
		{
			float nx = 2f * (position.x - rect.x * Screen.width) / pixelWidth - 1f;
			float ny = 2f * (position.y - rect.y * Screen.height) / pixelHeight - 1f;
			float s = orthographic ? HalfHeight : HalfHeight * z;
			return new Vector3(nx * s * aspect, ny * s, z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return transform.position + transform.rotation * ScreenToCamera(position, position.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = transform.position + transform.rotation * ScreenToCamera(position, nearClipPlane);
			return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
		}

		// Rendering draws nothing; the camera's scripts still get OnPostRender as after a real render.
		public void Render()
		{
			gameObject.SendMessage("OnPostRender", null, SendMessageOptions.DontRequireReceiver);
		}
	}
}

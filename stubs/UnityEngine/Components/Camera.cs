// Stand-in for the Unity engine: Camera (a plain perspective projection) and Light. Nothing is drawn.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;

		/// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
		public static Camera main
		{
			get
			{
				Camera[] cameras = FindObjectsOfType<Camera>();
				foreach (Camera c in cameras)
					if (c.enabled && c.CompareTag("MainCamera"))
						return c;
				foreach (Camera c in cameras)
					if (c.enabled)
						return c;
				return null;
			}
		}

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public Matrix4x4 projectionMatrix
		{
			get
			{
				float f = 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f), n = nearClipPlane, r = farClipPlane;
				Matrix4x4 m = Matrix4x4.zero;
				m[0] = f / aspect;
				m[5] = f;
				m[10] = -(r + n) / (r - n);
				m[11] = -1f;
				m[14] = -2f * r * n / (r - n);
				return m;
			}
		}

		/// <summary>x and y run 0..1 across the view, z is the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float t = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			return new Vector3(0.5f + p.x / (p.z * t * aspect) / 2f, 0.5f + p.y / (p.z * t) / 2f, p.z);
		}
	}

	public enum LightType
	{
		Spot,
		Directional,
		Point,
		Area
	}

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
	}
}

// Stand-in for the Unity engine: RectTransform, Canvas and RectOffset (UI layout state, nothing is drawn).
namespace UnityEngine
{
	/// <summary>
	/// Size and anchored position follow Unity's rules: size = sizeDelta + parent size * (anchorMax - anchorMin),
	/// and anchoredPosition is the pivot's offset from the anchor point in the parent's rect. The rect of a root
	/// Canvas is the screen.
	/// </summary>
	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		Vector2 size = new Vector2(100f, 100f);

		bool IsRootCanvas
		{
			get { return GetComponent<Canvas>() != null && (parent == null || parent.GetComponentInParent<Canvas>() == null); }
		}

		public Vector2 sizeDelta
		{
			get { return IsRootCanvas ? new Vector2(Screen.width, Screen.height) : size; }
			set { size = value; }
		}

		Rect ParentRect
		{
			get
			{
				RectTransform p = parent as RectTransform;
				return p != null && !IsRootCanvas ? p.rect : new Rect(0f, 0f, 0f, 0f);
			}
		}

		public Rect rect
		{
			get
			{
				Rect pr = ParentRect;
				Vector2 s = sizeDelta;
				s.x += pr.width * (anchorMax.x - anchorMin.x);
				s.y += pr.height * (anchorMax.y - anchorMin.y);
				return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
			}
		}

		Vector2 AnchorPoint
		{
			get
			{
				Rect pr = ParentRect;
				return new Vector2(pr.x + pr.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x),
					pr.y + pr.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
			}
		}

		public Vector2 anchoredPosition
		{
			get
			{
				Vector2 a = AnchorPoint;
				return new Vector2(localPosition.x - a.x, localPosition.y - a.y);
			}
			set
			{
				Vector2 a = AnchorPoint;
				localPosition = new Vector3(a.x + value.x, a.y + value.y, localPosition.z);
			}
		}
	}

	public class Canvas : Behaviour
	{
	}

	[System.Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;
	}
}

// Stand-in for the Unity engine: Matrix4x4, sixteen floats, column-major (index = row + column * 4).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Matrix4x4
	{
		float[] values;

		public static Matrix4x4 zero { get { return new Matrix4x4 { values = new float[16] }; } }

		public float this[int index]
		{
			get { return values == null ? 0f : values[index]; }
			set
			{
				if (values == null)
					values = new float[16];
				values[index] = value;
			}
		}
	}
}

// Stand-in for the Unity engine: materials, meshes and renderers. State only; nothing is drawn.
using System;

namespace UnityEngine
{
	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		internal Renderer instanceOf;

		public Material() { }

		/// <summary>A copy of source's name, colour and texture (also what Instantiate(material) gives).</summary>
		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			mainTexture = source.mainTexture;
		}

		protected internal override Object CloneObject()
		{
			return new Material(this);
		}
	}

	/// <summary>Blendshapes are known by name: the host fills blendShapeNames as the model holds them.</summary>
	public class Mesh : Object
	{
		public string[] blendShapeNames = new string[0];

		public int blendShapeCount { get { return blendShapeNames.Length; } }

		public int GetBlendShapeIndex(string blendShapeName) { return Array.IndexOf(blendShapeNames, blendShapeName); }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		Material[] mats = new Material[0];

		public Material sharedMaterial
		{
			get { return mats.Length > 0 ? mats[0] : null; }
			set
			{
				if (mats.Length == 0)
					mats = new Material[1];
				mats[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])mats.Clone(); }
			set { mats = (Material[])value.Clone(); }
		}

		/// <summary>Like Unity: the first access makes this renderer its own copy of the shared material.</summary>
		public Material material
		{
			get
			{
				Material m = sharedMaterial;
				if (m != null && m.instanceOf != this)
				{
					m = new Material(m) { name = m.name + " (Instance)", instanceOf = this };
					mats[0] = m;
				}
				return m;
			}
			set { sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		float[] weights = new float[0];

		public float GetBlendShapeWeight(int index) { return index >= 0 && index < weights.Length ? weights[index] : 0f; }

		public void SetBlendShapeWeight(int index, float value)
		{
			if (index >= weights.Length)
				Array.Resize(ref weights, index + 1);
			weights[index] = value;
		}
	}
}

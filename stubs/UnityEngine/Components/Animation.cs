// Stand-in for the Unity engine: Animator (states by name, time running with the game) and ParticleSystem.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>The controller's states: any name may be played; its length in seconds is in lengths (default 1).</summary>
	public class RuntimeAnimatorController : Object
	{
		public string defaultState = "Default";
		public Dictionary<string, float> lengths = new Dictionary<string, float>();
	}

	public struct AnimatorStateInfo
	{
		internal string name;

		public float normalizedTime { get; internal set; }
		public int shortNameHash { get { return Animator.StringToHash(name); } }

		public bool IsName(string name) { return name == this.name; }
	}

	/// <summary>Layer 0 only. normalizedTime grows by deltaTime * speed / length each frame while enabled.</summary>
	public class Animator : Behaviour
	{
		static readonly Dictionary<int, string> names = new Dictionary<int, string>();

		public RuntimeAnimatorController runtimeAnimatorController;
		public bool applyRootMotion;
		public float speed = 1f;
		string state;
		float time;

		public static int StringToHash(string name)
		{
			if (name == null)
				return 0;
			int hash = 0;
			foreach (char c in name)
				hash = hash * 31 + c;
			names[hash] = name;
			return hash;
		}

		string State { get { return state ?? (runtimeAnimatorController != null ? runtimeAnimatorController.defaultState : "Default"); } }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { name = State, normalizedTime = time };
		}

		public void Play(string stateName) { Play(stateName, 0, 0f); }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			state = stateName;
			time = normalizedTime;
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			string name;
			Play(names.TryGetValue(stateNameHash, out name) ? name : State, layer, normalizedTime);
		}

		/// <summary>Back to the default state at time 0.</summary>
		public void Rebind()
		{
			state = null;
			time = 0f;
		}

		void Update()
		{
			float length;
			if (runtimeAnimatorController == null || !runtimeAnimatorController.lengths.TryGetValue(State, out length))
				length = 1f;
			time += Time.deltaTime * speed / length;
		}
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }

		public void Play(bool withChildren = true)
		{
			foreach (ParticleSystem p in Systems(withChildren))
			{
				p.isPlaying = true;
				p.isPaused = false;
			}
		}

		public void Pause(bool withChildren = true)
		{
			foreach (ParticleSystem p in Systems(withChildren))
			{
				p.isPaused = p.isPlaying;
				p.isPlaying = false;
			}
		}

		/// <summary>Removes the particles alive; whether it plays is unchanged.</summary>
		public void Clear(bool withChildren = true)
		{
		}

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}
	}
}

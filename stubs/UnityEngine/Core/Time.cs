// Stand-in for the Unity engine: Time, game time advanced by the frame loop (StandIn.Engine).
using StandIn;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return Engine.time; } }
		public static float deltaTime { get { return Engine.FrameTime; } }
	}
}

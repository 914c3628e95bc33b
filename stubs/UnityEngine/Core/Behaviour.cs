// Stand-in for the Unity engine: Behaviour, a component that can be enabled and disabled.
using StandIn;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue == value)
					return;
				enabledValue = value;
				Engine.Sync(this);
			}
		}
	}
}

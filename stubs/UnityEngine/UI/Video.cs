// Stand-in for the Unity engine: UnityEngine.Video. The player keeps its state; no video is decoded.
namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		public bool isPrepared { get; private set; }
		public bool isPlaying { get; private set; }

		public void Prepare() { isPrepared = true; }

		public void Play()
		{
			isPrepared = true;
			isPlaying = true;
		}

		public void Pause() { isPlaying = false; }
	}
}

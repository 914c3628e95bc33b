using UnityEngine;

/// <summary>
/// Marks an object that stays hidden while the ghost is visible. GhostManager hides it and shows
/// it again, so its AnimPlayer plays on enable once the ghost is gone.
/// </summary>
public class HideWhenGhost : MonoBehaviour
{
}

using UnityEngine;

[ExecuteInEditMode]
public class LookAtTarget : MonoBehaviour {

    [SerializeField]
    private Transform target;
    // Null until the first turn, so a target at the origin is faced too.
    private Vector3? lastTargetPosition;

	void Update () {
        // Turns only when the target has moved, so a still target needs no LookAt call.
        if (target != null && target.gameObject.activeInHierarchy && target.position != lastTargetPosition) {
            transform.LookAt(target);
            lastTargetPosition = target.position;
        }
    }
}

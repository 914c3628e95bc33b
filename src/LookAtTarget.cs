using UnityEngine;

[ExecuteInEditMode]
public class LookAtTarget : MonoBehaviour {

    [SerializeField]
    private Transform target;
    private Vector3 lastTargetPosition = Vector3.zero;

	void Update () {
        // Turns only when the target has moved, so a still target needs no LookAt call.
        if (target != null && target.gameObject.activeInHierarchy && target.position != lastTargetPosition) {
            transform.LookAt(target);
            lastTargetPosition = target.position;
        }
    }
}

using UnityEngine;

public class TouchRotate : MonoBehaviour
{
    [SerializeField]
    GameObject toTouch;
    [SerializeField]
    float moveSpeed = 15f;

    void Awake()
    {
        // Scales the speed by screen density, so the same finger travel turns the model equally on
        // any screen. For example, 15 / 300 dpi gives 0.05 degrees per pixel. An unknown density
        // (0) counts as Android's baseline, 160 dpi.
        moveSpeed = moveSpeed / (Screen.dpi > 0 ? Screen.dpi : 160f);
    }
    void Update()
    {
        processDrag();
    }

    void processDrag()
    {
        // Only single-finger drags rotate, and only while toTouch is the selected UI object.
        if (Input.touchCount == 1 &&
                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == toTouch)
        {

            Touch tap = Input.GetTouch(0);

            if (tap.phase == TouchPhase.Moved)
            {
                
                Vector3 vec = transform.localEulerAngles;
                vec.y -= tap.deltaPosition.x * moveSpeed;

                transform.localRotation = Quaternion.Euler(vec);
            }
        }
    }

}

/*
 * Copies the world position and rotation of go1 while it is active, otherwise those of go2; when
 * neither is active the object stays where it was. Scale is copied from the followed object's
 * local scale, or set to one when followScale is off. It also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FollowActiveGO : MonoBehaviour
{
    [SerializeField] GameObject go1;
    [SerializeField] GameObject go2;

	[SerializeField] private bool followScale = true;

    void Update()
    {
        if(go1 != null && go2 != null)
        {
            if(go1.activeInHierarchy)
            {
                transform.position = go1.transform.position;
				transform.rotation = go1.transform.rotation;
				if(followScale)
					transform.localScale = go1.transform.localScale;
				else
					transform.localScale = Vector3.one;
            }
            else if(go2.activeInHierarchy)
            {
                transform.position = go2.transform.position;
				transform.rotation = go2.transform.rotation;
				if(followScale)
					transform.localScale = go2.transform.localScale;
				else
					transform.localScale = Vector3.one;
            }
        }
    }
}

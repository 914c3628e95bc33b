/*
 * Applies blendshape weights set in the inspector to a skinned mesh while enabled, and clears them
 * when disabled; it also runs in edit mode.
 */
using UnityEngine;
using System;

[Serializable]
public class BlendshapeValue
{
    [HideInInspector] public string name;
    [Range(-1.0f, 100.0f)] public float value;
}

[ExecuteInEditMode]
public class DriveBlendshapes : MonoBehaviour
{
    [SerializeField] SkinnedMeshRenderer bodySMR;
    [SerializeField] BlendshapeValue[] blendshapes;

    void OnEnable()
    {
		if(bodySMR != null && blendshapes != null && blendshapes.Length > 0)
		{
			// Indexes blendshapes with the mesh's blendshape index, so the array needs one entry
			// per blendshape. A value above 0 becomes the weight, -1 forces 0, and 0 leaves the
			// current weight untouched.
			for(int i = 0; i < bodySMR.sharedMesh.blendShapeCount; i++)
			{
				if(blendshapes[i].value > 0)
				{
					bodySMR.SetBlendShapeWeight(i, blendshapes[i].value);
				}
				else if(blendshapes[i].value == -1)
				{
					bodySMR.SetBlendShapeWeight(i, 0);
				}
			}	
		}
    }

    void OnDisable()
    {
        if (bodySMR != null && blendshapes != null && blendshapes.Length > 0)
        {
            for (int i = 0; i < bodySMR.sharedMesh.blendShapeCount; i++)
            {
                // Every nonzero entry, -1 included, has its weight reset to 0.
                if(blendshapes[i].value != 0)
                    bodySMR.SetBlendShapeWeight(i, 0);
            }
        }
    }
}

/*
 * Sets this object's local X rotation from blendshape weights on a skinned body mesh, both in play
 * mode and in edit mode. Blendshape names are looked up once into a cached index array. That cache
 * is rebuilt when it is missing, when the number of names changes, or when reset is ticked. Each
 * frame, every blendshape whose amplified weight changed turns the object between
 * closedMouthRotation and its own open angle. Nothing happens while the angle and name arrays
 * differ in length.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TeethManager : MonoBehaviour
{
    [SerializeField]
    private SkinnedMeshRenderer body;
    [SerializeField]
    private float closedMouthRotation;
    [SerializeField]
    private float[] openMouthRotation;
    [SerializeField]
    private string[] openMouthBlendshapes;
    private float[] lastBlendshapesValues;
    private int[] blendshapesIndices;
    [SerializeField]
    private bool reset;
    [SerializeField]
    private float amplificationFactor = 1f;

    private void Update()
    {
        if (openMouthRotation.Length == openMouthBlendshapes.Length)
        {
            if (lastBlendshapesValues == null || lastBlendshapesValues.Length != openMouthBlendshapes.Length || blendshapesIndices == null || reset)
            {
                // The last values start at 0, so any nonzero weight counts as a change on the
                // first frame after a rebuild.
                lastBlendshapesValues = new float[openMouthBlendshapes.Length];
                for (int i = 0; i < lastBlendshapesValues.Length; i++)
                    lastBlendshapesValues[i] = 0f;

                blendshapesIndices = new int[openMouthBlendshapes.Length];
                for (int i = 0; i < lastBlendshapesValues.Length; i++)
                    blendshapesIndices[i] = body.sharedMesh.GetBlendShapeIndex(openMouthBlendshapes[i]);

                if (reset)
                    reset = false;
            }

            for (int i = 0; i < openMouthBlendshapes.Length; i++)
            {
                float newValue = amplificationFactor * body.GetBlendShapeWeight(blendshapesIndices[i]);
                if (newValue != lastBlendshapesValues[i])
                {
                    // Weights use a 0–100 scale. A weight of 50 with factor 1 gives percent 0.5,
                    // which puts the angle halfway. Mathf.Lerp clamps, so amplified weights above
                    // 100 stop at the open angle.
                    float percent = newValue / 100.0f;                    

                    float newRotation = Mathf.Lerp(closedMouthRotation, openMouthRotation[i], percent);

                    // When several blendshapes change in the same frame, each one writes the angle
                    // in turn, so the highest changed index wins. Y and Z are kept as they are.
                    transform.localEulerAngles = new Vector3(newRotation, transform.localEulerAngles.y, transform.localEulerAngles.z);

                    lastBlendshapesValues[i] = newValue;
                }
            }
        }
    }
}

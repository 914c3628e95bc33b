/*
 * Keeps a static list of every instance that has awoken and swaps each one's MeshRenderer shared
 * material between its visible and invisible materials through HideInvisibles and ShowInvisibles.
 */
using System.Collections.Generic;

using UnityEngine;

public class InvisbleOnRecord : MonoBehaviour
{
    static List<InvisbleOnRecord> invisibleObjects;

    public Material visibleMaterial;
    public Material invisibleMaterial;

    void Awake()
    {
        if (invisibleObjects == null)
        {
            invisibleObjects = new List<InvisbleOnRecord>();
        }

        // Contains keeps a component from being added twice; entries are never removed, so
        // destroyed ones stay and are skipped by the null tests below.
        if (!invisibleObjects.Contains(this))
        {
            invisibleObjects.Add(this);
        }

        GetComponent<MeshRenderer>().sharedMaterial = visibleMaterial;
    }

    public static void HideInvisibles()
    {
        if (invisibleObjects != null)
        {
            foreach (InvisbleOnRecord invis in invisibleObjects)
            {
                if (invis != null)
                {
                    invis.GetComponent<MeshRenderer>().sharedMaterial = invis.invisibleMaterial;
                }
            }
        }
    }

    public static void ShowInvisibles()
    {
        if (invisibleObjects != null)
        {
            foreach (InvisbleOnRecord invis in invisibleObjects)
            {
                if (invis != null)
                {
                    invis.GetComponent<MeshRenderer>().sharedMaterial = invis.visibleMaterial;
                }
            }
        }
    }
}

/*
 * On Start, moves every direct child of this object under the markerless driver of the scene's
 * Tracking component. Each child keeps its local scale, position and rotation. On destruction,
 * those moved children are destroyed as well. The children are first copied into an array because
 * reparenting changes childCount and the child indices while the loop is running.
 */
using UnityEngine;
using Kudan.AR;
using UnityEngine.UI;

public class ToAddToDriver : MonoBehaviour
{
    Tracking tracking;
    void OnEnable()
    {
        // Looked up in OnEnable, which runs before Start, so the reference is ready when Start
        // reparents the children.
        tracking = FindObjectOfType<Tracking>();
    }

    GameObject[] children;

    void Start()
    {

        int nbChilrden = transform.childCount;
        children = new GameObject[nbChilrden];
        for (int i = 0; i < nbChilrden; i++)
        {
            GameObject child = transform.GetChild(i).gameObject;
            children[i] = child;
        }

        for (int i = 0; i < nbChilrden; i++)
        {
            GameObject child = children[i];
            Vector3 scale = child.transform.localScale;
            Vector3 position = child.transform.localPosition;
            Quaternion rotation = child.transform.localRotation;
            // SetParent keeps the world transform by default, so the saved local values are
            // written back afterwards.
            child.transform.SetParent(tracking.markerlessDriver.transform);
            child.transform.localScale = scale;
            child.transform.localPosition = position;
            child.transform.localRotation = rotation;
            
        }
        


    }

    void OnDestroy()
    {
        // Destroyed before Start, the children are still under this object and go with it.
        if (children == null)
            return;
        for (int i = 0; i < children.Length; i++)
            DestroyImmediate(children[i]);
    }




}

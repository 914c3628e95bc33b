/*
 * While enabled, turns off the scene's directional light, and turns it back on when disabled.
 * FindObjectsOfType only returns active objects, and when several directional lights exist only
 * the last one found is switched.
 */
using UnityEngine;

public class DisableDirectionnal : MonoBehaviour
{
    GameObject dirLight;
    void OnEnable()
    {
        Light[] lights = FindObjectsOfType<Light>();
        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i].type == LightType.Directional)
            {
                dirLight = lights[i].gameObject;
            }
        }
        if (dirLight != null)
        {
            dirLight.SetActive(false);
        }
    }

    void OnDisable()
    {
        if (dirLight != null)
        {
            dirLight.SetActive(true);
        }
    }
}

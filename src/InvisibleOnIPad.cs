/*
 * Destroys its GameObject on Awake when the device model string contains "iPad", compared
 * case-sensitively.
 */
using UnityEngine;

public class InvisibleOnIPad : MonoBehaviour
{
    void Awake()
    {
        if (SystemInfo.deviceModel.Contains("iPad"))
        {
            Destroy(gameObject);
        }
    }
}

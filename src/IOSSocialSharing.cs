/*
 * Holds a loading prefab reference assigned in the Inspector.
 */
using System.Timers;

using UnityEngine;

public class IOSSocialSharing : MonoBehaviour
{
    [SerializeField]
    private GameObject loadingPrefab;
}

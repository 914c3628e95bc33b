/*
 * On the first Update of any instance, fills the static prefabs dictionary keyed by prefab name,
 * in the editor too because of ExecuteInEditMode; the static isInit flag keeps other instances
 * from refilling it.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class PrefabsManager : MonoBehaviour
{
    #region Unity Inspector
    [SerializeField]
    private GameObject[] _prefabs;
    #endregion

    public static Dictionary<string, GameObject> prefabs = null;

    public static bool isInit = false;

    private void Init()
    {
        prefabs = new Dictionary<string, GameObject>();
        for(var i = 0; i < _prefabs.Length; i++)
        {
            // Add throws if two prefabs share a name, leaving the dictionary part-filled while
            // isInit is already true.
            prefabs.Add(_prefabs[i].name, _prefabs[i]);
        }
    }

    void Update()
    {
        if(!isInit)
        {
            isInit = true;
            Init();
        }
    }
}

/*
 * Serializable entry describing one model; ModelsManager overwrites its hidden name with the
 * prefab's name.
 */
using UnityEngine;

[System.Serializable]
public class Model {
	[HideInInspector]
    public string name;
    public GameObject prefab;
    public Sprite icon;
    public Color color;
    public bool isNew;
    [HideInInspector]
    public bool isTrophy;
    [HideInInspector]
    public bool unlocked = true;
}

/*
 * Holds a serialized model list; its Start and Update do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewModelsManager : MonoBehaviour
{
    public List<Model> serializedModels;

    void Start()
    {
    }

    void Update()
    {
    }
}

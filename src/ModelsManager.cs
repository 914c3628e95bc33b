/*
 * In play mode Start fills the static models lookup from serializedModels, keyed by prefab name,
 * and then sets init; Update, which also runs in the editor, keeps each name matching its prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ModelsManager : MonoBehaviour {

    public static Dictionary<string, Model> models = null;

    public List<Model> serializedModels;

    public static bool init = false;

    [SerializeField]
    private bool enableAssetBundles = true;

    void Start()
    {
		if (Application.isPlaying) {
			models = new Dictionary<string, Model> ();
			foreach (Model model in serializedModels) {
				model.name = model.prefab.name;
				// Two models sharing a prefab name make Add throw.
				models.Add (model.name, model);
			}
			init = true;
		}
    }

    void Update()
    {
        foreach(Model model in serializedModels)
        {
            if (model.prefab != null && model.name != model.prefab.name)
            {
                model.name = model.prefab.name;
            }
        }
    }
}

/*
 * In edit mode, ticking go in the Inspector instantiates every model prefab listed by the
 * ModelsManager on the same object and names each copy after its prefab. Each AvatarManagement in
 * a copy loses any CustomColors child and gets a new object from colorsManagerPrefab, and the two
 * components are linked to each other. The copies stay in the open scene.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class AddColorsManager : MonoBehaviour {

	[SerializeField]
	GameObject colorsManagerPrefab;

	[SerializeField]
	bool go;

	void Update(){
		if (go) {
			// Cleared before the work so that one tick runs GO once. ExecuteInEditMode makes
			// Update run in the editor.
			go = false;
			GO ();
		}
	}

	void GO(){
		foreach (var model in GetComponent<ModelsManager>().serializedModels) {
			GameObject newModel =Instantiate<GameObject>(model.prefab);
			newModel.name = model.prefab.name;
			AvatarManagement[] avatarManagements = newModel.GetComponentsInChildren<AvatarManagement>();

			foreach (var avatarManagement in avatarManagements) {

				if (avatarManagement.GetComponentInChildren<CustomColors>()) {
					// DestroyImmediate is used because the deferred Destroy cannot be used while
					// the editor is not playing.
					DestroyImmediate (avatarManagement.GetComponentInChildren<CustomColors> ().gameObject);
				}

				GameObject colorsManager = Instantiate<GameObject> (colorsManagerPrefab);
				colorsManager.name = "ColorsManager";
				colorsManager.transform.SetParent (avatarManagement.transform);
				colorsManager.transform.localScale = Vector3.one;
				avatarManagement.customColors = colorsManager.GetComponent<CustomColors>();
				colorsManager.GetComponent<CustomColors> ().avatarManagement = avatarManagement;
			}
			
		}
	}
	

}

/*
 * Replaces a placeholder object with an instance of the "AvatarPrefab" prefab, keeping its name,
 * parent, local transform, ghost flag and animator settings. In play mode the swap happens in
 * Awake; in the editor Awake clears isInit and Update then swaps non-ghost placeholders.
 * LoadAvatar copies animator controllers from "Male" and "Female" children, clones any child the
 * prefab lacks through AddChildrenIfNeeded and GetChildren, and finally destroys the placeholder
 * itself.
 */
using System.Collections.Generic;
using UnityEngine;
using AzureDatabase;

[ExecuteInEditMode]
public class LoadAvatarOnAwake : MonoBehaviour
{
    public bool isGhost;
    [SerializeField]
    private bool isInit = true;

    private void Awake()
    {
		if(Application.isPlaying)
			LoadAvatar ();
		else
			isInit = false;
    }

	private void Update(){
		if (!isInit) {
			// Ghost placeholders stay in place while editing; isInit is set before the swap so it
			// runs only once.
			if (Application.isPlaying || !isGhost) {
				isInit = true;
				LoadAvatar ();
			}
		}
	}

	void LoadAvatar(){
		GameObject prefab = PrefabsManager.prefabs ["AvatarPrefab"];
		GameObject go = Instantiate (prefab) as GameObject;
		go.name = gameObject.name;
		
		// Keeping game object transform
		go.transform.SetParent(transform.parent);
		go.transform.localPosition = transform.localPosition;
		go.transform.localRotation = transform.localRotation;
		go.transform.localScale = transform.localScale;

		if (isGhost) {
			go.GetComponent<AvatarManagement> ().ghost = true;
		}
		
		// Keeping animators if possible
		for (int i = 0; i < transform.childCount; i++) {
			// Children are matched by exact name; a child with any other name gives no animator
			// controller here.
			if (transform.GetChild (i).gameObject.name == "Male") {
				go.GetComponent<AvatarManagement> ().maleParent.GetComponent<Animator> ().runtimeAnimatorController = transform.GetChild (i).GetComponent<Animator> ().runtimeAnimatorController;
			} else if (transform.GetChild (i).gameObject.name == "Female") {
				go.GetComponent<AvatarManagement> ().femaleParent.GetComponent<Animator> ().runtimeAnimatorController = transform.GetChild (i).GetComponent<Animator> ().runtimeAnimatorController;
			}
		}

		// Add new children
		AddChildrenIfNeeded(this.gameObject, go);

		// Keeping animator
		Animator parent = GetComponent<Animator>();
		if (parent != null) {
			go.AddComponent<Animator> ();
			go.GetComponent<Animator> ().runtimeAnimatorController = parent.runtimeAnimatorController;
			go.GetComponent<Animator> ().applyRootMotion = parent.applyRootMotion;
		}

		// DestroyImmediate also works outside play mode, where Destroy is not allowed; once the
		// placeholder is gone its Update stops.
		DestroyImmediate(gameObject);
	}

	void AddChildrenIfNeeded(GameObject refParent, GameObject newParent){
		// When counts differ, children are paired by name: reference children A, B, C against new
		// children A, B clones C under the new parent and recurses into the A and B pairs.
		if(refParent.transform.childCount != newParent.transform.childCount){
			Dictionary<string, GameObject> refChildren = GetChildren (refParent);
			Dictionary<string, GameObject> newChildren = GetChildren (newParent);
			foreach(KeyValuePair<string, GameObject> child in refChildren){
				if(!newChildren.ContainsKey(child.Key)){
					GameObject go = Instantiate(child.Value);
					go.transform.SetParent(newParent.transform);
					go.transform.localPosition = child.Value.transform.localPosition;
					go.transform.localRotation = child.Value.transform.localRotation;
					go.transform.localScale = child.Value.transform.localScale;
				}else{
					AddChildrenIfNeeded (child.Value, newChildren[child.Key]);
				}
			}
		}else{
			// Equal counts pair children by index without comparing names.
			for (int i = 0; i < refParent.transform.childCount; i++) {
					AddChildrenIfNeeded (refParent.transform.GetChild (i).gameObject, newParent.transform.GetChild (i).gameObject);
			}
		}
	}

	Dictionary<string, GameObject> GetChildren(GameObject parent){
		Dictionary<string, GameObject> children = new Dictionary<string, GameObject>();
		for (int i = 0; i < parent.transform.childCount; i++) {
			// The renaming changes the scene objects' own names, not only the dictionary keys.
			if(!children.ContainsKey(parent.transform.GetChild(i).gameObject.name))
				children.Add(parent.transform.GetChild(i).gameObject.name, parent.transform.GetChild(i).gameObject);
			else{
				// A duplicate name gets 'b' added to the child's own name until it is unique, so
				// three "Hand" children become "Hand", "Handb" and "Handbb".
				while(children.ContainsKey(parent.transform.GetChild(i).gameObject.name))
					parent.transform.GetChild(i).gameObject.name+='b';
				children.Add(parent.transform.GetChild(i).gameObject.name, parent.transform.GetChild(i).gameObject);
			}
		}

		return children;
	}
}

/*
 * Waits until ModelsManager reports its models ready, then registers each child Trophy. Each model
 * is marked locked and as a trophy. The trophy then runs its Init and its saved-unlock check, and
 * the model is named after its prefab. The model is added under that name to ModelsManager.models,
 * and the trophy to trophyForModel. ShowPopup spawns the popup prefab with text and an optional
 * button.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class TrophiesManager : MonoBehaviour
{
	public static TrophiesManager instance;
	public static Dictionary<string, Trophy> trophyForModel;
	[SerializeField]
	private GameObject popupPrefab;

	void Start ()
	{
		StartCoroutine (Init ());
	}

	IEnumerator Init ()
	{
		instance = this;
		while(!ModelsManager.init){
			yield return new WaitForEndOfFrame ();
		}
		trophyForModel = new Dictionary<string, Trophy> ();
		for (int i = 0; i < transform.childCount; i++) {
			Trophy trophy = transform.GetChild (i).GetComponent<Trophy> ();
			// The model is locked before CheckLock, so only a saved unlock flag can unlock it
			// here.
			trophy.model.unlocked = false;
			trophy.model.isTrophy = true;
			trophy.Init ();
			trophy.CheckLock ();
            trophy.model.name = trophy.model.prefab.name;
			ModelsManager.models.Add (trophy.model.name, trophy.model);
			// Dictionary.Add throws on a name that is already present, so every trophy's prefab
			// name must be unique and must not match a model already in ModelsManager.
			trophyForModel.Add (trophy.model.name, trophy);

        }
    }

	public static void ShowPopup (string content)
	{
		ShowPopup (content, null, null);
	}

	public static void ShowPopup (string content, string buttonText, UnityEngine.Events.UnityAction buttonAction)
	{
		var poupGO = Instantiate<GameObject>(instance.popupPrefab);
		var popup = poupGO.GetComponent<Popup>();
		popup.SetText(content, buttonText, buttonAction);
	}
}

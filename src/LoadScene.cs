/*
 * Optionally spawns a loading prefab and starts the AnimPlayer found in its children, then begins
 * loading the scene named sceneName asynchronously.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour {

    [SerializeField]
    private string sceneName;

    [SerializeField]
    private GameObject loadingPrefab;

    public void Load()
    {
        if(loadingPrefab!=null)
        {
            GameObject loadingPS = Instantiate(loadingPrefab);
            loadingPS.GetComponentInChildren<AnimPlayer>().PlayAnim();
        }

		SceneManager.LoadSceneAsync(sceneName);
    }

}

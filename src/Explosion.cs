/*
 * Spawns the explosion prefab as a child of this object on a repeating timer: first after 7
 * seconds, then every 8.292 seconds.
 */
using UnityEngine;

public class Explosion : MonoBehaviour {
  [SerializeField] private GameObject explosionPrefab;
  private System.DateTime startDate;
  private bool firstTime = true;
  // Use this for initialization
  void Start() {
    startDate = System.DateTime.Now;
  }

  // Update is called once per frame
  void Update() {
    // The timer reads system clock time, so Time.timeScale does not slow or pause it.
    if ((firstTime && (System.DateTime.Now - startDate).TotalSeconds >= 7.0) ||
      !firstTime && (System.DateTime.Now - startDate).TotalSeconds >= 8.292) {
      GameObject explosion = Instantiate(explosionPrefab);
      explosion.transform.SetParent(transform);
      explosion.transform.localPosition = Vector3.zero;
      explosion.transform.localScale = Vector3.one;
      // Restarting from the current time lets frame lateness add up over repeats.
      startDate = System.DateTime.Now;
      firstTime = false;
    }
  }
}

/*
 * Steps a click tutorial through stepGOs. Each NextStep call, while the Click tutorial is not
 * done, plays the current step's Leave animation and the camera's particles, advances, and plays
 * the next step's Come animation. The last step is shown for 3.5 seconds. Then Click is marked
 * done, and the Record tutorial is shown if it is not done. NextStep needs Start to have set the
 * static instance.
 */
using UnityEngine;
using System.Collections;

public class TutoClick : MonoBehaviour {

    private static TutoClick instance;
    [SerializeField]
    GameObject[] stepGOs;
    private int currentStep = 0;
    Camera kudanCamera;

    public static void NextStep()
    {
        instance.NextStepOfTuto();
    }
	// Use this for initialization
	void Start () {
        instance = this;
        kudanCamera = FindObjectOfType<Kudan.AR.KudanTracker>().GetComponent<Camera>();
    }

    public void NextStepOfTuto()
    {
        
        // With 3 steps, the first call moves from 0 to 1. The second moves from 1 to 2 and runs
        // End, because 2 is the last step. Later calls do nothing, since 2 is not below 2.
        if (currentStep < stepGOs.Length - 1 && !TutoState.IsDone("Click"))
        {
            stepGOs[currentStep].GetComponent<AnimPlayer>().PlayAnim("Leave");
            kudanCamera.GetComponentInChildren<ParticleSystem>().Play();
            
            currentStep++;
            if (currentStep < stepGOs.Length - 1)
            {

                stepGOs[currentStep].GetComponent<AnimPlayer>().PlayAnim("Come");
            }
            else
            {

                StartCoroutine(End());
            }
        }
    }


    IEnumerator End()
    {
        stepGOs[currentStep].GetComponent<AnimPlayer>().PlayAnim("Come");
        yield return new WaitForSeconds(3.5f);
        stepGOs[currentStep].GetComponent<AnimPlayer>().PlayAnim("Leave");
        TutoState.SetAsDone("Click");
        if (!TutoState.IsDone("Record"))
        {
            TutoState.Show("Record");
        }
    }

}

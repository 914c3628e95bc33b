/*
 * Greets the logged-in user in this Text by the first space-separated word of Temp.me.firstname.
 */
using UnityEngine;
using UnityEngine.UI;

public class WelcomeMessage : MonoBehaviour {

	// Use this for initialization
	void Start () {
        string[] firstnames = Temp.me.firstname.Split(' ');

        GetComponent<Text>().text = "Hey " + firstnames[0] + " !";
    }
	
	
}

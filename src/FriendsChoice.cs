/*
 * Declares an empty component that adds no data or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendsChoice : MonoBehaviour {
}

/*
 * Fills the random-character prompt once in Start with the cost read from
 * GameControllerSingletone.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyRandomCharacterDialog : MonoBehaviour {

	public Text questionText;
	// Use this for initialization
	void Start () {
		questionText.text = "Do you whant to get a random character for " + GameControllerSingletone.RandomCharacterCost +" coins?";
	}
}

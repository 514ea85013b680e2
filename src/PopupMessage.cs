using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds only an icon reference for the popup; it has no behaviour of its own.
/// </summary>
public class PopupMessage : MonoBehaviour {

	public Image splashIcon;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}

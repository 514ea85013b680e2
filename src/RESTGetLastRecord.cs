using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

[RequireComponent(typeof(RESTRequestController))]
public class RESTGetLastRecord : MonoBehaviour {

	RESTRequestController rc;

	void Awake()
	{
		rc = GetComponent<RESTRequestController>();
	}

	// Use this for initialization
	void Start () {
		// Sent from Start, after Awake has cached the controller.
		rc.callRESTFunction("getLastRecord");
	}
	
	// Update is called once per frame
	void Update () {
		// Copies the controller's result every frame, so the text shows empty until the request
		// succeeds and keeps the last good value after a failure.
		GetComponent<Text>().text = rc.lastRequestResult;
	}
}

/*
 * Sends GET requests to restServerURL plus a function name and keeps the last successful response
 * text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class RESTRequestController : MonoBehaviour {

	public string restServerURL = "http://records.example/";
	public string lastRequestResult = string.Empty;
	
	IEnumerator callFunction(string val)
	{
		UnityWebRequest www = UnityWebRequest.Get(restServerURL + val);
		yield return www.SendWebRequest();

		// On failure the error is logged and the previous result is kept.
		if(www.isNetworkError || www.isHttpError)
			Debug.Log(www.error);
		else
		{
			// Empty until the first request succeeds.
			lastRequestResult = www.downloadHandler.text;
			byte[] results = www.downloadHandler.data;
		}
	}

	public void callRESTFunction(string val)
	{
		StartCoroutine( callFunction(val) );
	}

	// Use this for initialization
	void Start () 
	{
	}
}

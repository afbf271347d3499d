/*
 * Takes a screenshot at Start and on each button press, named from local date and time fields
 * without zero padding, so a month of 3 is written as "3".
 */
using System;
using UnityEngine;


public class ScreenShotScene : MonoBehaviour {

	void Start()
	{
		OnPushButton();
	}

	void Update()
	{
	
	}

	public void OnPushButton()
	{
		string filename = "scr_"+DateTime.Now.Year+"_"+DateTime.Now.Month+"_"+DateTime.Now.Day+"_"+DateTime.Now.Hour+"_"+DateTime.Now.Minute+"_"+DateTime.Now.Second+".png";
		ScreenCapture.CaptureScreenshot(filename);
		Debug.Log("Done. " + filename);
	}
}

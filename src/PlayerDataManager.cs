using UnityEngine;

/// <summary>
/// Adds nothing beyond the singleton base; Start and Update are empty.
/// </summary>
public class PlayerDataManager : SingletonMonoBehaviour<PlayerDataManager> {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}

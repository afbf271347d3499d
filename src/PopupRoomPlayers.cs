/*
 * Player list popup. In Start, after the base setup, it instantiates one row per entry of
 * InGameObjectManager.GetPlayerList under a content parent. Each row receives that player's user
 * data and network ID.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupRoomPlayers : Popup
{
	//------ public メンバ変数宣言ここまで ---
	[SerializeField]
	private GameObject _roomPlayerNodePrefab = null;

	[SerializeField]
	private Transform _contentParent = null;
	//------ private, protected メンバ変数宣言ここまで ---

	//------ public メンバ関数宣言ここまで ---


	//------ public メンバ関数宣言ここまで ---

	private void CreateNode()
	{
		if (_contentParent && _roomPlayerNodePrefab)
		{
			GameObject newNode = null;
			PopupNode_RoomPlayers script = null;

			List<Player> playersList = InGameObjectManager.GetPlayerList();
			// A null list, or a missing prefab or parent, leaves the list empty without raising an
			// error.
			if(playersList == null)
			{
				return;
			}

			for (int i = 0; i < playersList.Count; i++)
			{
				newNode = Instantiate(_roomPlayerNodePrefab) as GameObject;
				Common.SetParent2D(newNode.transform,_contentParent,false);
				script = newNode.GetComponent<PopupNode_RoomPlayers>();
				if (script)
				{
					script.SetData(playersList[i].GetUserData(),playersList[i].GetPhotonPlayerID());
				}
			}
		}
	}

	protected override void Start()
	{
		base.Start();
		CreateNode();
	}
}

/*
 * Queues short messages and shows them one at a time in a banner. AddNotification appends to the
 * queue, and Update moves from Idle to Show once the queue has entries. It shows the head of the
 * queue, then moves to the next message after one second, or closes the banner after four seconds
 * if nothing else is queued.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// 上部表示メッセージ管理(右から左に流れるアレ)
public class IngameNotification : SingletonMonoBehaviour<IngameNotification> {
	public enum eState
	{
		Idle,
		Show,
	}
	
	List<string> _listNotificationStr = new List<string>();
	[SerializeField]
	Animation	_animation;
	[SerializeField]
	Text _showText;
	[SerializeField]
	RectTransform	_textBase;

	StateMachine<eState>	_state = new StateMachine<eState>();

	// メッセージを追加する
	public static void AddNotification(string notification){
		if(SingletonMonoBehaviour<IngameNotification>.Instance == null){
			return;
		}
		if( SingletonMonoBehaviour<IngameNotification>.Instance._listNotificationStr == null){
			return;
		}
		SingletonMonoBehaviour<IngameNotification>.Instance._listNotificationStr.Add(notification);
	}
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		switch(_state.CurrentState){
			case eState.Idle:	UpdateIdle();break;
			case eState.Show:	UpdateShow();break;
		}
	}
	void UpdateIdle(){
		if(_listNotificationStr==null){
			return;
		}
		if(_listNotificationStr.Count>0){
			_state.ChangeState(eState.Show);
		}
	}
	void UpdateShow(){
		if(_listNotificationStr==null){
			return;
		}
		switch(_state.CurrentStep){
			case 0:
				// 表示テキスト変更
				if(_showText){
					_showText.text = _listNotificationStr[0];
					
					// リセット
					_showText.gameObject.SetActive(false);
					_showText.gameObject.SetActive(true);
					
					// 先頭は削除
					_listNotificationStr.RemoveAt(0);
				}
				
				// ベースの大きさを計算しなおす
				if(_textBase){
					// The banner is resized to the text's preferred size plus 32 units of width
					// and 16 of height, so it fits each message.
					_textBase.sizeDelta = new Vector2(_showText.preferredWidth+32,_showText.preferredHeight+16);
				}
				
				// アニメ開始
				if(_animation){
					_animation.Play("NotificationOpen");
				}
				
				_state.NextStep();
				break;
			case 1:
				_state.UpdateStepTimer();
				
				// While more messages are waiting, each one stays up only about one second before
				// step 0 shows the next.
				if(_listNotificationStr.Count>0){
					// 1秒で次のメッセージ
					if(_state.StepTimer>1){
						_state.ChangeStep(0);
					}
				}else{
					// アニメ終了
					if(_state.StepTimer>4){
						_animation.Play("NotificationClose");
						_state.ChangeState(eState.Idle);
					}
				}
				break;
		}
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// BANをするためのマスターモード
/// </summary>
public class MasterModeBan : SingletonMonoBehaviour<MasterModeBan>
{
    [SerializeField] private InputField _inputTargetID;					// BAN対象のユーザーID
    [SerializeField] private InputField _inputTargetTime;				// BAN解除の時間

    private void OnEnable()
    {
        // Runs on each open, so the release-time field starts at the current local time in the
        // format below.
        if(_inputTargetTime)
        {
            _inputTargetTime.text = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }

    // Use this for initialization
    void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	/// <summary>
	/// 送信ボタンのクリックイベント
	/// </summary>
	public void OnPushSend()
	{
        // Both fields are sent exactly as typed; the time text is not parsed or checked here.
        NetworkManager.Instance.SendExecBan(_inputTargetID.text, _inputTargetTime.text);
	}

	/// <summary>
	/// 閉じるボタンのクリックイベント
	/// </summary>
	public void OnPushClose()
	{
        MasterModeBan.SetActiveGameObject(false);
    }
}

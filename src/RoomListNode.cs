/*
 * One row of the room list. SetUp fills the labels and stores the join name, password and rate
 * limit, and pressing the row passes those stored values to RoomScene.JoinRoomRequest.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomListNode : MonoBehaviour
{
    [SerializeField]
    private Text _textRoomName = null;
    [SerializeField]
    private Text _textRoomMember = null;
    [SerializeField]
    private Text _textRate = null;
    [SerializeField]
    private Text _textPass = null;
    [SerializeField]
    private GameObject _lockImage = null;
    [SerializeField]
    private GameObject _unlockImage = null;

    private string _roomJoinString = string.Empty;
    private string _roomJoinPassString = string.Empty;
    private int _roomRate = -1;

    public void SetLockImage(bool isLock)
    {
        // Needs both images; if either is missing, neither is changed.
        if (_lockImage == null) return;
        if (_unlockImage == null) return;

        if (isLock)
        {
            _lockImage.SetActive(true);
            _unlockImage.SetActive(false);
        }
        else
        {
            _lockImage.SetActive(false);
            _unlockImage.SetActive(true);
        }
    }

    public void SetUp(string joinStr, string showName, int memberNum, int memberNumMax, string pass, int rate)
    {
        if (_textRoomName == null) return;
        if (_textRoomMember == null) return;

        _roomJoinString = joinStr;
        _roomJoinPassString = pass;
        _roomRate = rate;

        _textRoomName.text = showName;

        if (_textPass)
        {
            _textPass.text = "pass : " + _roomJoinPassString;
        }

        // Any non-empty password shows the lock icon.
        if (_roomJoinPassString != string.Empty)
        {
            SetLockImage(true);
        }
        else
        {
            SetLockImage(false);
        }

        if (_textRate)
        {
            // A rate of zero or less means no limit and clears the label; otherwise the label
            // shows the limit, for example 1800.
            if (_roomRate <= 0)
            {
                _textRate.text = string.Empty;
            }
            else
            {
                _textRate.text            = "レート制限:" + _roomRate + " 以下";
            }
        }



        // Shown as current over maximum, for example 3/8.
        _textRoomMember.text = memberNum.ToString() + "/" + memberNumMax.ToString();
    }

    void Start()
    {

    }

    void Update()
    {

    }

    public void OnPushNode()
    {
        RoomScene.JoinRoomRequest(_roomJoinString, _roomJoinPassString, _roomRate);
    }
}

using UnityEngine;
using UnityEngine.UI;

public class PlayerUI : MonoBehaviour
{
	[SerializeField]
	private Text	_playerName;		//	名前.
	[SerializeField]
	private Text	_playerLoginID;	//	ログインID.
	[SerializeField]
	private Text	_playerRate;		//	レート.
	[SerializeField]
	private Image	_gaugeImage;		//	HP.
	private TextGradation[]	_gradations = null;

	// Use this for initialization
	void Start ()
	{
		//text gradation cache
		_gradations = gameObject.GetComponentsInChildren<TextGradation> ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	/**
	 * @brief       HPのゲージの色を設定.
	 * @param[IN]   color : Color設定.
	 */
    public void SetHPGaugeColor(Color color)
    {
        if (_gaugeImage)
        {
            _gaugeImage.color = color;
        }
    }

	/**
	 * @brief       プレイヤー名を設定.
	 * @param[IN]   playerName : プレイヤー名.
	 */
	public void SetPlayerName(string playerName)
	{
		if (_playerName)
		{
			_playerName.text = playerName;
		}
	}

	/**
	 * @brief       プレイヤーのログインIDを設定.
	 * @param[IN]   loginID : ログインID.
	 */
	public void SetPlayerLoginID(string loginID)
	{
		if (_playerLoginID)
		{
			// The "@" prefix is added here, so callers pass the bare login ID.
			_playerLoginID.text = "@" + loginID;
		}
	}

	/**
	 * @brief       プレイヤーのレートを設定.
	 * @param[IN]   rate : レート.
	 */
	public void SetPlayerRate(short rate)
	{
		if (_playerRate)
		{
			_playerRate.text = "RATE " + rate.ToString();
		}

		// The cache is filled in Start, so a rate set before Start leaves the gradations
		// unchanged.
		if (_gradations != null)
		{
			foreach (TextGradation gradation in _gradations)
			{
				if (gradation == null)
				{
					continue;
				}

				// Every TextGradation under this object gets the same gradation type, chosen from
				// the rate.
				gradation.SetColor(RankBadge.GetGradationTypeFromRate(rate));
			}
		}
	}
}

/*
 * Shows a Gauge value as a radial Image fill each frame, then refreshes its text through the base.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 円のゲージ
/// </summary>
public class CircleGauge : Gauge
{
	[SerializeField] private	Image		_gaugeImage;

	private float					_circleStartSize;

	protected override void Start()
	{
		base.Start();

		if(_gaugeImage == null)
		{
			_gaugeImage = GetComponent<Image>();
		}

		if(_gaugeImage)
		{
			// The editor fill is full scale: param 5 of max 10 with a start fill of 0.8 gives 0.4.
			_circleStartSize = _gaugeImage.fillAmount;
		}
	}

	protected override void Update()
	{
		if(_gaugeImage && _maxParam != 0f)
		{
			// ゲージを反映する割合を算出
			var current = (_param / _maxParam) * _circleStartSize;
			if (_gaugeImage.fillAmount != current)
			{
				_gaugeImage.fillAmount = current;
			}
		}

		UpdateText();
	}
}

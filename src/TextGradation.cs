/*
 * Colours a text's gradient and outline by gradation type; RoomScene picks the type from the
 * player's rate. Each case sets both gradient ends, and sets the outline colour only when an
 * outline is assigned.
 */
using UnityEngine;
using UnityEngine.UI;


public class TextGradation : MonoBehaviour {
	public enum eGradationType
	{
		White = 0,
		Blue,
		Red,
		Copper,
		Silver,
		Gold,
		Parple,
	MAX,
	};

	[SerializeField] private GradationController _gradation = null;
	[SerializeField] private Outline _outLine = null;

	private eGradationType ttt;

	void Update()
	{
	}

	// 指定タイプの色にかえる
	// Setupされている必要があるため、Setup前に設定しても意味がない
	public void SetColor(eGradationType type) 
	{
		if(_gradation == null){ return ; }

		switch(type)
		{
		case eGradationType.White: 
		// MAX and any other unlisted value fall to the white colours.
		default:
				_gradation.colorTop = Color.white;
				_gradation.colorBottom = Color.white;
				if(_outLine) { _outLine.effectColor = new Color(0.125f, 0.125f, 0.125f); }
				break;

		case eGradationType.Blue: 
				_gradation.colorTop = Color.white;
				_gradation.colorBottom = new Color(0, 0.75f, 1);
				if(_outLine) { _outLine.effectColor = new Color(0f, 0f, 0.5f); }
				break;

		case eGradationType.Red: 
				_gradation.colorTop = Color.white;
				_gradation.colorBottom = new Color(1, 0, 0);
				if(_outLine) { _outLine.effectColor = new Color(0.5f, 0, 0); }
				break;

		case eGradationType.Copper : 
				_gradation.colorTop = new Color(1f, 0.6f, 0);	
				_gradation.colorBottom = new Color(0.5625f, 0.1875f, 0);
				if(_outLine) { _outLine.effectColor = new Color(0.1875f, 0.0625f, 0); }
				break;

		case eGradationType.Silver : 
				_gradation.colorTop = new Color(1f, 1f, 1f);	
				_gradation.colorBottom = new Color(0.375f, 0.5f, 0.5f);	
				if(_outLine) { _outLine.effectColor = new Color(0.2f, 0.3f, 0.3f); }
				break;

		case eGradationType.Gold : 
				_gradation.colorTop = new Color(1f, 1f, 0);	
				_gradation.colorBottom = new Color(1f, 0.75f, 0);	
				if(_outLine) { _outLine.effectColor = new Color(0.5f, 0.25f, 0); }
				break;

		case eGradationType.Parple : 
				_gradation.colorTop = new Color(1f, 0, 1f);	
				_gradation.colorBottom = new Color(0.375f, 0, 1f);	
				if(_outLine) { _outLine.effectColor = new Color(0f, 0f, 0.5f); }
				break;
		};
	}
}

/*
 * Base for popup node icons: it holds parent and current popups and a state machine, and Update
 * takes no action in Main. Subclasses override Start and OnClickNodeIcon.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupNode_BaseIcon : PopupNode
{
	public enum eState {
		Main = 0,
	}

	protected Popup _parentPopup;
	protected Popup _currentPopup;
	protected StateMachine< eState >	_state = new StateMachine<eState>();

	protected virtual void Start()
	{
	}
	
	void Update()
	{
		switch( _state.CurrentState )
		{
			case eState.Main:
				break;
		}
	}

	public virtual void OnClickNodeIcon()
	{
	}
}

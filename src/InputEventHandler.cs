/*
 * UI event trigger that forwards pointer down, drag and up to one assignable delegate each, after
 * the base EventTrigger handling.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/**
 * @brief		画面ボタンタッチ入力コントロールクラス.
 */
public class InputEventHandler : EventTrigger
{
	/// <summary>
	/// Each field holds the callback that was last assigned, and a null field is skipped.
	/// MainGameInput assigns these fields in its Start.
	/// </summary>
	public delegate void InputEvent( PointerEventData eventData );	//	デリゲート.
	public InputEvent	_onPointerDown;	//	押した時.
	public InputEvent	_onPointerDrag;	//	押しながらドラッグしてる時.
	public InputEvent	_onPointerUp;	//	離された時.

	public override void OnPointerDown ( PointerEventData eventData )
	{
		base.OnPointerDown(eventData);
		
		if( _onPointerDown != null )
		{
			_onPointerDown( eventData );
		}
	}

	public override void OnDrag ( PointerEventData eventData )
	{
		base.OnDrag(eventData);

		if( _onPointerDrag != null )
		{
			_onPointerDrag( eventData );
		}
	}

	public override void OnPointerUp ( PointerEventData eventData )
	{
		base.OnPointerUp(eventData);

		if( _onPointerUp != null )
		{
			_onPointerUp( eventData );
		}
	}
}

/*
 * Tracks a current enum state and calls the init, update and exit callbacks registered for it,
 * indexed by the state's integer value. ChangeState runs the old state's exit, resets the state
 * and step timers, then runs the new state's init. UpdateCurrentState does not advance time: the
 * owner must call UpdateStateTimer and UpdateStepTimer itself each frame. Steps are a numbered
 * sub-phase inside a state, with their own timer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// ステートマシン
/// </summary>
public class StateMachine<EnumT> where EnumT : IConvertible
{
	/// <summary>
	/// ステートごとに呼ばれる関数を登録するクラス
	/// </summary>
	public class BaseStateFunction
	{
		/// <summary>
		/// Any callback may be null, and null ones are skipped.
		/// </summary>
		public StateFunction StateInit = null;
		public StateFunction StateUpdate = null;
		public StateFunction StateExit = null;
	
		public BaseStateFunction(StateFunction init, StateFunction update, StateFunction exit)
		{		
			this.StateInit = init;
			this.StateUpdate = update;
			this.StateExit = exit;
		}
	}
	public delegate void StateFunction();
	
	//--------------------------------------
	/// <summary>
	/// ステート
	/// </summary>
	EnumT _currentState = default(EnumT);
	public EnumT CurrentState { get { return _currentState; } }
	
	/// <summary>
	/// ステートの経過時間
	/// </summary>
	float _stateTimer = 0f;
	public float StateTimer { get { return _stateTimer; } }
	
	/// <summary>
	/// ステート用の連番ステップ
	/// </summary>
	int _currentStep = 0;
	public int CurrentStep { get { return _currentStep; } }
	
	/// <summary>
	/// 連番ステップ用のカウンタ
	/// </summary>
	float _stepTimer = 0f;
	public float StepTimer { get { return _stepTimer; } }

	/// <summary>
	/// ステートに対する関数ポインタ
	/// </summary>
	List<BaseStateFunction> _listStateFunction = new List<BaseStateFunction>();
	
	/// <summary>
	/// ステートの現在の関数
	/// </summary>
	BaseStateFunction _currentStateFunction = null;
	
	//--------------------------------------
	
	/// <summary>
	/// ステートに対する関数登録
	/// </summary>
	public void RegistStateFunc(EnumT state, BaseStateFunction func)
	{
		if (_listStateFunction == null)
		{
			return;
		}
		
		// The enum is converted to its integer value to use as the list index.
		int n = state.ToInt32(null);
		if (_listStateFunction.Count <= n)
		{
			// Pads the list with nulls up to the index. Example: with Count 2 and n 4, num is 3,
			// which adds indices 2, 3 and 4.
			int num = (n-_listStateFunction.Count)+1;
			
			for (int i=0; i<num; ++i) {
				_listStateFunction.Add(null);
			}
		}
		
		// Registering the same state again replaces the earlier entry. A state that is already
		// active keeps its old functions until ChangeState runs again.
		_listStateFunction[n] = func;
	}
	
	/// <summary>
	/// ステートに対する関数削除
	/// </summary>
	public void RemoveStateFunc()
	{
		// 現状の動作を停止する
		if (_currentStateFunction != null &&
		    _currentStateFunction.StateExit != null)
		{
			// Exit runs before the list is cleared, but CurrentState keeps its value.
			_currentStateFunction.StateExit();
		}
		_currentStateFunction = null;

		_listStateFunction.Clear();
	}
	
	/// <summary>
	/// ステート変更
	/// </summary>
	public void ChangeState(EnumT state)
	{
		// 状態変更前に現状のステートを終了させる
		if (_currentStateFunction != null &&
		    _currentStateFunction.StateExit != null)
		{
			// The old state's exit runs before any field changes, so it still sees the old state
			// and timers. Changing to the same state runs exit and init again.
			_currentStateFunction.StateExit();
		}
		_currentStateFunction = null;

		_currentState = state;
		
		_stateTimer = 0f;
	    
		_currentStep = 0;
		_stepTimer = 0f;
	    
		int n = state.ToInt32(null);
	    // An unregistered or negative state leaves no functions, so init and update are skipped
	    // while CurrentState still changes.
	    if (_listStateFunction != null && n >= 0 && _listStateFunction.Count > n &&
		    _listStateFunction[n] != null)
		{
			_currentStateFunction = _listStateFunction[n];
		}
		
		//　状態変更直後のコール
		if (_currentStateFunction != null &&
		    _currentStateFunction.StateInit != null)
		{
			// Init runs after the timers and step are reset, so it sees zeros.
			_currentStateFunction.StateInit();
		}		
	}
	
	/// <summary>
	/// 現在のステートの更新
	/// </summary>
	public void UpdateCurrentState()
	{
		// ステートごとの更新
		if (_currentStateFunction != null &&
		    _currentStateFunction.StateUpdate != null)
		{
			// Runs only the update callback. Timers are advanced separately.
			_currentStateFunction.StateUpdate();
		}
	}
	
	/// <summary>
	/// ステップ変更
	/// </summary>
	public void ChangeStep(int step)
	{
		// Only the step and its timer reset; StateTimer keeps running.
		_currentStep = step;
		_stepTimer = 0f;
	}
	
	/// <summary>
	/// ステップを次に送る
	/// </summary>
	public void NextStep()
	{
		_currentStep++;
		_stepTimer = 0f;		
	}
	
	/// <summary>
	/// ステートの経過時間を加算する
	/// </summary>
	public void UpdateStateTimer(float time = -1f)
	{
		// -1 means "use Time.deltaTime", so a literal -1 can never be added.
		if (time == -1f)
		{
			time = Time.deltaTime;
		}
		
		_stateTimer += time;
	}
	
	/// <summary>
	/// ステップ内の経過時間を加算する
	/// </summary>
	public void UpdateStepTimer(float time = -1f)
	{
		if (time == -1f)
		{
			time = Time.deltaTime;
		}
		
		_stepTimer += time;
	}
}

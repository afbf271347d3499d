/*
 * Debug overlay with panels for log text, per-frame text, debug buttons and per-object info. Each
 * panel is toggled by its own button, and a hide button closes them all. Update computes the frame
 * rate and keeps the overlay's canvas as the last sibling so it draws over the other UI in its
 * parent. DebugObjectInfoParam carries one labelled value and its rich-text colour for the object
 * info display.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class DebugObjectInfoParam
{
	public string _paramName;
	public string _param;
	public string _color;

	/// <summary>
	/// The colour defaults to white and is used as a rich-text colour value.
	/// </summary>
	public DebugObjectInfoParam( string paramName, string param, string color="white" )
	{
		this._paramName = paramName;
		this._param = param;
		this._color = color;
	}
}

public class DebugConsole : SingletonMonoBehaviour<DebugConsole> {
 
    [SerializeField]
    private RectTransform _canvas;
	
	[SerializeField]
	private GameObject _debugTextParent;
	
	[SerializeField]
	private Transform _debugTextContentParent;
    
    [SerializeField]
    private GameObject _debugOneTimeTextParent;
    [SerializeField]
    private Text _debugOneTimeText;

    [SerializeField]
    private Transform _debugObjectInfoParent;

    [SerializeField]
    private GameObject _debugButtonParent;
    [SerializeField]
    private Transform _debugButtonContentParent;

    [SerializeField]
    private GameObject _debugTextPrefab;

    [SerializeField]
    private GameObject _debugButtonPrefab;

    [SerializeField]
    private GameObject _debugObjectInfoPrefab;

    private bool _showOneTimeText = false;
    private bool _showObjectInfo = false;

    private List<DebugObjectInfo> _listDebugObjectInfo= new List<DebugObjectInfo>();

    public static void AddObjectInfo( GameObject target, DebugObjectInfoParam[] param )
    {
    }

    public static void AddDebugButton( UnityAction method, string name )
    {
    }

    public static void Log( string log )
    {
    }


    public static void LogOneTime( string log )
    {
    }

    protected override void Awake()
    {
        // The base singleton setup runs first, and then the GameObject is destroyed, which also
        // removes this component.
        base.Awake();

		Destroy( base.gameObject );
    }

    void Update()
    {

        if ( Time.deltaTime != 0.0f )
        {
            // An instantaneous rate from the last frame only: a delta of 0.02 s gives 50. The zero
            // check avoids dividing by zero when time is paused.
            float fps = 1.0f / Time.deltaTime;
            LogOneTime( "FPS " + fps );
        }

        if ( _canvas )
            _canvas.transform.SetAsLastSibling();
    }
    void LateUpdate()
    {
        _showOneTimeText = true;
        _showObjectInfo = true;
    }

    // 各種ログボタン
    public void OnPushLogButton()
    {
        // Each panel button flips its own panel's active state, independently of the others.
        if ( this._debugTextParent )
        {
            this._debugTextParent.SetActive( !this._debugTextParent.activeSelf );
        }
    }
    public void OnPushOneTimeLogButton()
    {
        if ( this._debugOneTimeTextParent )
        {
            this._debugOneTimeTextParent.SetActive( !this._debugOneTimeTextParent.activeSelf );
        }
    }
    public void OnPushDebugButtonButton()
    {
        if ( this._debugButtonParent )
        {
            this._debugButtonParent.SetActive( !this._debugButtonParent.activeSelf );
        }
    }

    // プレイヤーパラメータ表示
    public void OnPushDebugObjectInfoButton()
    {
        if ( this._debugObjectInfoParent )
        {
            this._debugObjectInfoParent.gameObject.SetActive( !this._debugObjectInfoParent.gameObject.activeSelf );
        }
    }

    public void OnPushHideButton()
    {
        // Hides every panel whatever its current state, skipping any missing references.
        if ( this._debugTextParent )
        {
            this._debugTextParent.SetActive( false );
        }
        if ( this._debugOneTimeTextParent )
        {
            this._debugOneTimeTextParent.SetActive( false );
        }
        if ( this._debugButtonParent )
        {
            this._debugButtonParent.SetActive( false );
        }
        if ( this._debugObjectInfoParent )
        {
            this._debugObjectInfoParent.gameObject.SetActive( false );
        }
    }

    public delegate void DebugMethod();
}

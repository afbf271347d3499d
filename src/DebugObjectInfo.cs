/*
 * Shows labelled values next to a world object. AddText creates or updates one rich-text line per
 * parameter name. Update keeps the panel at the target's screen position using the main camera.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/**
 * @brief オブジェクトの情報を表示するようのクラス
 */

public class DebugObjectInfo : MonoBehaviour {

    [SerializeField]
    private GameObject _textPrefab;

    public GameObject _target = null;

    private List<Text> _listText = new List<Text>();

    public void AddText( GameObject target, string paramName, string param, string color )
    {
        if ( this._textPrefab == null )
            return;

        // The last caller's target wins, so all lines follow one object.
        this._target = target;

        Text t = null;
        // An existing line is found by the "paramName : " text right after the colour tag, so a
        // repeated name replaces its value instead of adding a line.
        foreach ( Text text in this._listText )
        {
            if ( text == null )
                continue;

            if ( text.text.Contains( ">" + paramName + " : " ) )
            {
                t = text;
                break;
            }
        }

        if ( t == null )
        {
            GameObject obj = GameObject.Instantiate( this._textPrefab, this.transform );
			obj.SetActive( true );
            t = obj.GetComponent<Text>();
            if ( t ) {
                this._listText.Add( t );
            }
        }

        if ( t ) {
            t.text = "<color=" + color +">"+ paramName + " : " + param + "</color>";
        }
    }

    // Update is called once per frame
    void Update () {

        Vector3 vec = Vector3.zero;

        var rect = this.GetComponent<RectTransform>();
        if ( rect == null )
            return;
        
        if ( this._target == null )
            return;

        // Converts the target's world position to screen pixels with Camera.main on every frame.
        rect.position = RectTransformUtility.WorldToScreenPoint( Camera.main, this._target.transform.position + vec );
    }
}

/*
 * Hooks the sibling InputField's per-character validation to reject surrogate code units, so
 * characters outside the Basic Multilingual Plane, such as many emoji, cannot be typed.
 */
using UnityEngine;
using UnityEngine.UI;

// 特定文字列禁止用
public class ValidateInputText : MonoBehaviour
{

    InputField input;

    void Start()
    {
        input = GetComponent<InputField>();
        input.onValidateInput += ValidateInput;
    }

    public char ValidateInput( string text, int charIndex, char addedChar )
    {
        // サロゲートペアによるUnicodeであると判定した場合、受けいれない
        if ( char.IsSurrogate( addedChar ) )
        {
            // Returning '\0' makes InputField drop the character.
            addedChar = '\0';
        }
        return addedChar;   // 入力時の文字を受けいれる場合は、addedCharをそのまま返す
    }
}

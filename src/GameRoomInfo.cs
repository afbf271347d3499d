/*
 * Packs a room's name, password and maximum rate into one text of "key:value" lines joined by
 * CRLF, and reads such text back into this object's fields. The static Parse builds the text and
 * the instance Parse reads it, so both must use the same prefixes and separator.
 */
using UnityEngine;

public class GameRoomInfo {
    public string Name = string.Empty;
    public string Password = string.Empty;
    public int MaxRate = -1;

    /// <summary>
    /// Constructor
    /// </summary>
    public GameRoomInfo() {
    }

    /// <summary>
    /// ルーム情報初期化
    /// </summary>
    /// <param name="roomName"></param>
    public void Parse(string roomName) {
        // Each line is checked against the three prefixes in turn, and the text after the prefix
        // becomes the value. Lines with no known prefix are skipped. Keys that never appear keep
        // their earlier values, which are empty strings and -1 on a new instance. A null roomName
        // throws here.
        string[] sep = { "\r\n" };
        string[] list = roomName.Split(sep, System.StringSplitOptions.None);
        foreach (string str in list) {
            if (str != null) {
                string templateText = "roomname:";
                if (str.StartsWith(templateText, System.StringComparison.Ordinal)) {
                    Name = str.Substring(str.IndexOf(templateText) + templateText.Length);
                } else {
                    templateText = "password:";
                    if (str.StartsWith(templateText, System.StringComparison.Ordinal)) {
                        Password = str.Substring(str.IndexOf(templateText) + templateText.Length);
                    } else {
                        templateText = "maxrate:";
                        if (str.StartsWith(templateText, System.StringComparison.Ordinal)) {
                            // If the text after "maxrate:" is not an int, TryParse writes 0 into
                            // MaxRate rather than keeping the old value.
                            int.TryParse(str.Substring(str.IndexOf(templateText) + templateText.Length), out MaxRate);
                        } else {

                        }
                    }
                }
            }
        }
    }

    public static string Parse(
        string roomName,
        string passWord,
        int maxRate
    ) {
        string fText = string.Empty;        //フォーマット済みのテキスト

        // Example: ("A", "", 1500) gives "roomname:A\r\npassword:\r\nmaxrate:1500", which the
        // instance Parse reads back as Name "A", an empty Password and MaxRate 1500.
        fText = "roomname:" + roomName + "\r\n";
        fText += "password:" + passWord + "\r\n";
        fText += "maxrate:" + maxRate.ToString();

        return fText;
    }
}

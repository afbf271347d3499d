/*
 * Encodes and decodes the line-based text format used for chat messages. The static Parse builds
 * one string of "key:value" lines joined by CRLF from a sender's profile and message. The instance
 * Parse reads such a string back into the public fields, which the chat UI then reads. Fields are
 * only overwritten for keys that are present, so a reused instance keeps earlier values for any
 * key a message lacks.
 */
using System;

public class ChatMessageParser
{
	public string Name = string.Empty;
	public string LoginID = string.Empty;
	public string ChatStr = string.Empty;
	public uint PlayerPoint = 0;
	public uint LosePoint = 0;
	public short PhotonPlayerID = 0;
	public short CharaType = 0;
	public short Rate = 0;
	public int IsGM = 0;
	
	public bool IsGameMaster()
	{
		// Only the value 1 counts as game master; every other number does not.
		return IsGM == 1;
	}
	public string GetGMString()
	{
		if ( IsGameMaster() )
		{
			return "★GM";
		}
		return string.Empty;
	}

	public void Parse( string str )
	{
		string[] lineStr = { "\r\n" };
		// Each line is one field, so any CRLF inside a value would split it into a separate line
		// and be misread.
		string[] line = str.Split( lineStr, StringSplitOptions.None );	// 改行区切り

		foreach ( var ss in line )
		{
			if ( ss == null )
				continue;

			// Prefixes are matched with ordinal comparison, and a line with no known prefix is
			// ignored.
			string parseStr = "n:";
			if ( ss.StartsWith( parseStr, StringComparison.Ordinal ) )
			{
				this.Name = ss.Substring( parseStr.Length );
			}
			else {
				parseStr = "l:";
				if ( ss.StartsWith( parseStr, StringComparison.Ordinal ) )
				{
					this.LoginID = ss.Substring( parseStr.Length );
				}
				else {
					parseStr = "s:";
					if ( ss.StartsWith( parseStr, StringComparison.Ordinal ) )
					{
						this.ChatStr = ss.Substring( parseStr.Length );
					}
					else {
						parseStr = "w:";
						if ( ss.StartsWith( parseStr, StringComparison.Ordinal ) )
						{
							// On a parse failure TryParse stores 0, so a malformed number clears
							// the previous value instead of keeping it.
							uint.TryParse( ss.Substring( parseStr.Length ), out this.PlayerPoint );
						}
						else {
							parseStr = "m:";
							if ( ss.StartsWith( parseStr, StringComparison.Ordinal ) )
							{
								uint.TryParse( ss.Substring( parseStr.Length ), out this.LosePoint );
							}
							else {
								parseStr = "p:";
								if ( ss.StartsWith( parseStr, StringComparison.Ordinal ) )
								{
									short.TryParse( ss.Substring( parseStr.Length ), out this.PhotonPlayerID );
								}
								else {
									parseStr = "c:";
									if ( ss.StartsWith( parseStr, StringComparison.Ordinal ) )
									{
										short.TryParse( ss.Substring( parseStr.Length ), out this.CharaType );
									}
									else {
										parseStr = "r:";
										if ( ss.StartsWith( parseStr, StringComparison.Ordinal ) )
										{
											short.TryParse( ss.Substring( parseStr.Length ), out this.Rate );
										}
										else
										{
											parseStr = "g:";
											if ( ss.StartsWith( parseStr, StringComparison.Ordinal ) )
											{
												int.TryParse( ss.Substring( parseStr.Length ), out this.IsGM );
											}
											else {
												// 非サポート
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

	}

	static public string Parse(
		string name,
		string loginID,
		string chatStr,
		uint playerPoint,
		uint losePoint,
		short photonPlayerID,
		short charaType,
		short rate,
		int isGM
		)
	{
		// Line breaks are removed so the message stays on its own "s:" line, and then it is cut to
		// 30 UTF-16 characters.
		chatStr = chatStr.Replace( "\r", string.Empty );
		chatStr = chatStr.Replace( "\n", string.Empty );
		if ( chatStr.Length > 30 )
		{
			chatStr = chatStr.Substring( 0, 30 );
		}
		// Key order does not matter to the reader, which matches each line by its prefix.
		string str = "n:" + name + "\r\n" +
					"l:" + loginID + "\r\n" +
					"s:" + chatStr + "\r\n" +
					"w:" + playerPoint + "\r\n" +
					"m:" + losePoint + "\r\n" +
					"p:" + photonPlayerID + "\r\n" +
					"c:" + charaType + "\r\n" +
					"r:" + rate + "\r\n" +
					"g:" + isGM;
		return str;
	}

}

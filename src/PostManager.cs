/*
 * Builds share text and opens a share chooser through SWorker.SocialWorker.CreateChooser. Start
 * writes the card texture once as a PNG to persistent storage. The login share sends that image
 * with a fixed message and the app URL. The game-result share puts channel, room, rank and kill
 * count before the same message and uses an image path from the caller.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// 共有投稿管理クラス
/// </summary>
public class PostManager : SingletonMonoBehaviour<PostManager>
{
	//カードレイヤー
	[SerializeField]
	Texture2D _cardTextures		= null;

	//画像パス
	private string _shareImagePath	= null;

	private static string t_tag =
	"いつでも遊べる、いつまでも遊べる。\n"
	+ "かわいいノラネコ戦車達が繰り広げるオンラインシューティング！\n"
	+ " #ノラネコ戦車オンライン プレイ中！\n"
	+ "皆も一緒ににゃんにゃんしよ♪\n\n"
	+ "DL＆起動はこちらから↓\n";

	/// <summary>
	/// PostLoginShare relies on Start having set _shareImagePath first.
	/// </summary>
	void Start()
	{
		//保存場所
		_shareImagePath = Application.persistentDataPath + "/temp_share.png";

		//ない場合は作る
		if (!File.Exists(_shareImagePath)){
			//プレイヤー画像
			byte[] bytes = _cardTextures.EncodeToPNG ();
			// Written only when the file is missing, so an image already on disk is reused as is.
			File.WriteAllBytes (_shareImagePath, bytes);
		}
	}
	

	/// <summary>
	/// ログイン時共有
	/// </summary>
	public void PostLoginShare()
	{
		//ダウンロードURL
		var url = NetworkManager.GetAppURL();

		//チューザー立ち上げ
		SWorker.SocialWorker.CreateChooser( t_tag + url , _shareImagePath, null );
	}

	/// <summary>
	/// ゲーム結果ポスト.
	/// </summary>
	/// <param name="rank">Rank.</param>
	/// <param name="killCount">Kill count.</param>
	public void PostGameShare( int rank ,int killCount ,string imagePath )
	{
		//情報詰合せ
		string tag = string.Empty;
		tag += "チャンネル "
			+ RoomScene.GetCurrentChannel()
			+ "\nルーム名"
			+ RoomScene.GetRoomNameRemoveHash( RoomScene.GetCurrentRoomName() )
			+ "\n\n";

		//倒した数があれば順位を付ける
		if ( killCount > 0) 
		{
			// Rank appears only when killCount is above zero: rank 2 with 3 kills reads "2位
			// 3KILL…", while 0 kills reads just "0KILL…".
			tag += rank + "位 ";
		}

		//kill数
		tag = tag 
			+ killCount 
			+ "KILLでゲームオーバー。\n";
		
		//ダウンロードURL
		var url = NetworkManager.GetAppURL();
		
		//チューザー立ち上げ
		SWorker.SocialWorker.CreateChooser( tag + t_tag + url , imagePath , null);
	}
}

/*
 * Builds the kill ranking text each frame. The players are copied into a 16-slot buffer and sorted
 * by kill count, highest first, with equal kills sharing a rank. The top five and a YOU line are
 * written to the text, and the local player's rank is kept in a static field for other code.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class IngameRanking : MonoBehaviour {
	[SerializeField]
	Text	_text;	// 表示用
	StringBuilder	_strBuilder = new StringBuilder(1024);
	Player[] _arrPlayer = new Player[16];
	static int t_currentMyRank = 0;

	public static int GetCurrentMyRank(){return t_currentMyRank;}
	// Use this for initialization
	void Start () {
		t_currentMyRank = 0;
	}
	
	// Update is called once per frame
	void Update () {
		UpdateRanking();
	}
	void UpdateRanking(){
		// 有効な対象物チェック
		if(_text==null){
			return;
		}
		// 有効な対象物チェック
		if(_strBuilder == null){
			return;
		}
		if(_arrPlayer==null){
			return;
		}
		
		// ストリングバッファをクリア
		_strBuilder.Length = 0;
		
		// プレイヤー取得
		System.Collections.Generic.List<Player> arrPlayer = InGameObjectManager.GetPlayerList();
		Player myPlayer = InGameObjectManager.GetMyPlayer();
		if(arrPlayer==null){
			return;
		}
		// プレイヤー作業用リストに登録
		for(int i=0;i<_arrPlayer.Length;i++){
			_arrPlayer[i] = null;
		}
		for(int i=0;i<arrPlayer.Count;i++){
			// Players fill the slots from 0 and the sort only swaps non-null entries, so nulls
			// stay at the tail and the previous slot is never null in the rank loop.
			_arrPlayer[i] = arrPlayer[i];
		}
		
		// バブルでソート
		Player tmp = null;
        for(int i = 0; i<_arrPlayer.Length; ++i) {
            for(int j= i+1; j<_arrPlayer.Length; ++j) {
				if(_arrPlayer[i]==null){
					continue;
				}
				if(_arrPlayer[j]==null){
					continue;
				}
                if(_arrPlayer[j].GetKillCount() > _arrPlayer[i].GetKillCount()){
					tmp = _arrPlayer[j];
					_arrPlayer[j] = _arrPlayer[i];
					_arrPlayer[i] = tmp;
                }
            }
        }
		// 出力用(キル数が等しければ同じ順位)
		int currentRank = 1;
		for(int i=0;i<_arrPlayer.Length;i++){
			if(_arrPlayer[i]==null){
				continue;
			}
			// The rank goes up by one for each new kill count, so kills of 10, 10 and 7 give ranks
			// 1, 1 and 2.
			if(i>=1 && (_arrPlayer[i-1].GetKillCount() != _arrPlayer[i].GetKillCount())){
				currentRank++;
			}
			if(i<5){// 表示は五人まで
				_strBuilder.Append("#");
				// A line looks like "#1    12KILL name": the rank is padded on the right to 3
				// characters and the kills on the left to 4.
				_strBuilder.Append(currentRank.ToString().PadRight(3,' '));
				_strBuilder.Append(_arrPlayer[i].GetKillCount().ToString().PadLeft(4,' '));
				_strBuilder.Append("KILL ");
				_strBuilder.Append(_arrPlayer[i].GetPlayerNameAndLoginID());
				_strBuilder.Append("\n");
			}
			// 自分は？
			if(myPlayer == _arrPlayer[i]){
				// If the local player is not in the list, the rank keeps its previous value, which
				// is 0 after Start.
				t_currentMyRank = currentRank;
			}
		}
		// 個人情報
		Player player = InGameObjectManager.GetMyPlayer();
		if(player){
			_strBuilder.Append("YOU ");
			_strBuilder.Append(player.GetKillCount().ToString().PadLeft(4,' '));
			_strBuilder.Append("KILL ");
			_strBuilder.Append(player.GetPlayerNameAndLoginID());
		}
		
		// 設定
		_text.text = _strBuilder.ToString();
	}
	
	
}

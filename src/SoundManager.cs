/*
 * Plays background music and sound effects from clip arrays indexed by enum value, through static
 * wrappers that do nothing when no instance exists. Awake builds a fixed pool of effect sources
 * plus one music source. ExecPlaySE hands out pool slots in ring order. Update clears the
 * one-per-frame flags and counts down timed loops. Crossfades run as a coroutine that shares the
 * target, volume and busy fields with ExecPlayBGMCrossFade, so a target change during a fade is
 * picked up when the fade ends.
 */
using UnityEngine;
using System.Collections;

public class SoundManager : SingletonMonoBehaviour<SoundManager>
{
	public enum BGM_Type{
		Lobby			= 0,
		InGame,
		InGameSafety,
		
		Max
	};

	public enum SE_Type{
		PopOpen			= 0,
		PopClose,
		Select,
		
		NekoShot,
		NekoJump,
		
		Login,
		
		JumpNya,
		DeadFuga,
		DeadBomb,

		Move,
		MoveTurbo,
		
		Damage,

		ItemGet,
		MineTrigger,
		LaserShot,
		RocketShot,
		
		MineSet,
		
		RecieveChat,

		ButtonNG,	

		BoxHit,
		BoxBreak,

		ShotBreak,
		
		Max
	};
	
	/// <summary>
	/// Each enum value is used as the array index. A value beyond the array length, or a null
	/// entry, is skipped silently.
	/// </summary>
	[SerializeField] AudioClip[] m_AudioClipBGM;
	[SerializeField] AudioClip[] m_AudioClipSE;
	
	/// <summary>
	/// Read only in Awake to size the pool, so changing it later has no effect.
	/// </summary>
	[SerializeField] int m_MaxPlaySe = 16;
	
	AudioSource m_cAudioSourceBGM;
	AudioSource[] m_cAudioSources;
	
	float[] m_f32PlayTime;
	/// <summary>
	/// Next pool slot to use; it wraps to 0 after the last source.
	/// </summary>
	int m_s32SePlayCount;	// 何個目の発音か
	
	/// <summary>
	/// Set when an effect plays and cleared at the start of each Update, so the same effect plays
	/// at most once per frame.
	/// </summary>
	bool[] m_bPlayFlag = new bool[(int)SE_Type.Max];		// フレーム単位での抑制

	/// <summary>
	/// Music volume is m_fadeBGMVolume × m_currentBGMVolume × m_bgmMasterVolume. Setting the master
	/// volume does not change a track that is already playing until the volume is next applied.
	/// </summary>
	float m_currentBGMVolume = 1f;	// BGM再生時指定の再生音量
	float m_fadeBGMVolume = 1f;		// BGMクロスフェード中音量
	float m_bgmMasterVolume = 1f;
	float m_seMasterVolume = 1f;

	BGM_Type m_fadeBGMTarget;		// フェード中のBGM対象
	/// <summary>
	/// While true, ExecPlayBGMCrossFade only records the new target and does not start a second
	/// coroutine.
	/// </summary>
	bool m_isBusyCrossFade = false;		// フェード中か

	public static void SetBGMMasterVolume(float volume)
	{
		if(Instance == null){
			return;
		}
		
		Instance.m_bgmMasterVolume = volume;
	}

	public static void SetSEMasterVolume(float volume)
	{
		if(Instance == null){
			return;
		}
		
		Instance.m_seMasterVolume = volume;
	}

	/// <summary>
	/// Returns the pool slot that was used, which can be passed to ExecStopSe, or -1 if nothing
	/// played.
	/// </summary>
	public static int PlaySE(SE_Type seType, float volume = 1.0f, float f32Time = 0.0f, float f32Delay = 0.0f)
	{
		if(Instance == null){
			return -1;
		}

		return Instance.ExecPlaySE(seType, volume, f32Time, f32Delay);
	}

	public static void PlayBGM(BGM_Type bgmType, float volume = 1f, float delay = 0f, bool forcePlay = false, bool loop = true)
	{
		if(Instance == null){
			return;
		}

		Instance.ExecPlayBGM(bgmType, volume, delay, forcePlay, loop);
	}
	
	/// <summary>
	/// BGM クロスフェード再生
	/// </summary>
	/// <param name="bgmType">種類</param>
	/// <param name="fadeTime">フェードにかかる時間</param>
	/// <param name="isLoop">ループ再生するか</param>
	/// <param name="volume">再生音量</param>
	public static void PlayBGMCrossFade(BGM_Type bgmType, float fadeTime = 1f, bool isLoop = true, float volume = 1f)
	{
		if(Instance == null){
			return;
		}
		
		Instance.ExecPlayBGMCrossFade(bgmType, fadeTime, isLoop, volume);
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		m_f32PlayTime = new float[m_MaxPlaySe];

		GameObject cObj = null;
		m_cAudioSources = new AudioSource[m_MaxPlaySe];	//  最大必要数分
		for(int i = 0; i < m_MaxPlaySe; ++i){
			cObj = new GameObject("AudioSource"+i);
			cObj.transform.parent = transform;
			
			m_cAudioSources[i] = cObj.AddComponent<AudioSource>();
			// A spatialBlend of 0 makes the source fully 2D in Unity.
			m_cAudioSources[i].spatialBlend = 0;		//  3D設定
		}
		
		cObj = new GameObject("AudioSourceBGM");
		cObj.transform.parent = transform;
		m_cAudioSourceBGM = cObj.AddComponent<AudioSource>();
		m_cAudioSourceBGM.spatialBlend = 0;
		m_cAudioSourceBGM.loop = true;
	}
	
	public void SetBGMVolume(float vol)
	{
		if(m_cAudioSourceBGM == null){
			return;
		}
		
		m_cAudioSourceBGM.volume = vol;
	}
	
	/// <summary>
	/// 指定のBGMを再生
	/// </summary>
	/// <param name="eID">BGMの識別値</param>
	/// <param name="volume">再生時のボリューム グローバル音量で調整可能。</param>
	/// <param name="delay">For DSP scheduling </param>
	/// <param name="forcePlay">現在のBGMに上書きして再生するか</param>
	public void ExecPlayBGM(BGM_Type eID, float volume = 1f, float delay = 0, bool forcePlay = false, bool loop = true)
	{
		if(m_AudioClipBGM == null){
			return;
		}
		// Example: with three music clips, InGameSafety (2) passes and Max (3) is rejected.
		if(eID < 0 || eID >= (BGM_Type)m_AudioClipBGM.Length){
			return;
		}
		if(m_AudioClipBGM[(int)eID] == null){
			return;
		}
		// A save with music turned off blocks playback. Having no save data allows it.
		if(SaveDataManager.GetCurrentSaveData() != null && !SaveDataManager.GetCurrentSaveData().isPlayBGM){
			return;
		}

		// Asking for the clip already playing does nothing unless forcePlay is set, so repeated
		// calls don't restart the track.
		if(!forcePlay && m_cAudioSourceBGM.clip == m_AudioClipBGM[(int)eID] && m_cAudioSourceBGM.isPlaying){
			return;
		}

		// The requested volume is kept so a later crossfade scales from it.
		m_currentBGMVolume = volume;	// 再生ボリュームをセット
		float calcVolume = m_currentBGMVolume * m_bgmMasterVolume;	// マスターボリュームを加算

		this.SetBGMVolume(calcVolume);
		m_cAudioSourceBGM.clip = m_AudioClipBGM[(int)eID];

		// 再生
		if (delay == 0.0f) {
			m_cAudioSourceBGM.Play ();
		} else {
			m_cAudioSourceBGM.PlayDelayed (delay);
		}

		m_cAudioSourceBGM.loop = loop;
		// Recording the clip as the fade target lets a later crossfade and its restart check
		// compare against it.
		m_fadeBGMTarget = eID;
	}

	/// <summary>
	/// BGM クロスフェード再生
	/// </summary>
	/// <param name="eID">種類</param>
	/// <param name="fadeTime">フェードにかかる時間</param>
	/// <param name="isLoop">ループ再生するか</param>
	/// <param name="volume">再生音量</param>
	public void ExecPlayBGMCrossFade(BGM_Type eID, float fadeTime, bool isLoop, float volume)
	{
		if(m_AudioClipBGM == null){
			return;
		}
		if(eID < 0 || eID >= (BGM_Type)m_AudioClipBGM.Length){
			return;
		}
		if(m_AudioClipBGM[(int)eID] == null){
			return;
		}
		if(SaveDataManager.GetCurrentSaveData() != null && !SaveDataManager.GetCurrentSaveData().isPlayBGM){
			return;
		}
		m_currentBGMVolume = volume;	// 再生ボリュームをセット
		// The target is updated even during a fade, so a running CrossfadeBGM switches to it or
		// restarts afterwards.
		m_fadeBGMTarget = eID;

		// フェード中なら通常再生しない
		if(!m_isBusyCrossFade){
			Instance.StartCoroutine( Instance.CrossfadeBGM(fadeTime, isLoop) );
		}
	}
	
	public void ExecStopBGM()
	{
		if(m_AudioClipBGM == null){
			return;
		}
		m_cAudioSourceBGM.Stop();
	}

	/// <summary>
	/// 座標有りSE再生
	/// </summary>
	/// <returns>The ex exec play S.</returns>
	/// <param name="eID">Eid.</param>
	/// <param name="cPos">C position.</param>
	/// <param name="volume">Volume.</param>
	/// <param name="f32Time">F32 time.</param>
	/// <param name="f32Delay">F32 delay.</param>
	public int ExecPlaySE(SE_Type eID, Vector3 cPos, float volume, float f32Time = 0.0f, float f32Delay = 0.0f)
	{
		int ret = -1;

		if(eID < 0 || eID >= (SE_Type)m_AudioClipSE.Length){
			return ret;
		}

		if(m_AudioClipSE[(int)eID] == null){
			return ret;
		}

		// A second request for the same effect in one frame returns -1.
		if(m_bPlayFlag[(int)eID]){
			return ret;
		}
		
		if(SaveDataManager.GetCurrentSaveData() != null && !SaveDataManager.GetCurrentSaveData().isPlaySE)
		{
			return ret;
		}
		
		// Zero or negative volume returns -1 without using a pool slot.
		if(volume <= 0f){
			return ret;
		}
		
		// Slots are reused in ring order. With 16 sources, the 17th call takes slot 0 again and
		// cuts off whatever was playing there.
		ret = m_s32SePlayCount;

		m_cAudioSources[m_s32SePlayCount].clip = m_AudioClipSE[(int)eID];
		m_cAudioSources[m_s32SePlayCount].transform.position = cPos;

		float calcVol = volume * m_seMasterVolume;
		m_cAudioSources[m_s32SePlayCount].volume = calcVol;
		
		if (f32Delay == 0.0f)
		{
			m_cAudioSources[m_s32SePlayCount].Play();
		}
		else
		{
			m_cAudioSources[m_s32SePlayCount].PlayDelayed(f32Delay);
		}
		
		m_f32PlayTime[m_s32SePlayCount] = f32Time;
		
		// A nonzero time makes the clip loop until Update counts the time down and stops it. For
		// example, 2 loops for about two seconds.
		if(m_f32PlayTime[m_s32SePlayCount] != 0){
			m_cAudioSources[m_s32SePlayCount].loop = true;
		}else{
			m_cAudioSources[m_s32SePlayCount].loop = false;
		}

		m_s32SePlayCount++;

		if(m_s32SePlayCount >= m_cAudioSources.Length){
			m_s32SePlayCount = 0;
		}

		m_bPlayFlag[(int)eID] = true;

		return ret;
	}

	/// <summary>
	/// 引数簡略版
	/// </summary>
	/// <returns>The ex exec play S.</returns>
	/// <param name="eID">Eid.</param>
	/// <param name="volume">Volume.</param>
	/// <param name="f32Time">F32 time.</param>
	/// <param name="f32Delay">F32 delay.</param>
	public int ExecPlaySE(SE_Type eID, float volume = 1f, float f32Time = 0f, float f32Delay = 0f)
	{
		// ゼロベクトルで発音処理
		return (this.ExecPlaySE(eID, Vector3.zero, volume, f32Time, f32Delay));
	}

	/// <summary>
	/// SE 再生停止
	/// </summary>
	/// <returns>The ex exec stop S.</returns>
	/// <param name="s32SourceID">S32 source I.</param>
	public void ExecStopSe(int s32SourceID)
	{
		if(s32SourceID >= m_cAudioSources.Length ||
		   s32SourceID < 0)
		{
			return;
		}
		
		m_cAudioSources[s32SourceID].Stop();
		// Zeroing the timer stops Update from counting this slot down again.
		m_f32PlayTime[s32SourceID] = 0;
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		for (int i = 0; i < (int)SE_Type.Max; ++i) {
			m_bPlayFlag[i] = false;
		}
		// Only slots with a nonzero timer are counted down. A slot is stopped once its timer drops
		// below zero.
		for(int i = 0; i < m_MaxPlaySe; ++i){
			// 時間指定のあるサウンドが鳴っていたら
			if (m_f32PlayTime[i] != 0) {
				//  経過時間を算出
				m_f32PlayTime[i] -= Time.deltaTime;
	
				//  経過時間が過ぎていたら停止する
				if (m_f32PlayTime[i] < 0) {
					this.ExecStopSe (i);
				}
			}
		}
	}

	/// <summary>
	/// Fades the music out, swaps to m_fadeBGMTarget, then fades back in, with m_isBusyCrossFade
	/// set for the whole run.
	/// </summary>
	IEnumerator CrossfadeBGM(float fadetime, bool loop)
	{
		if(m_AudioClipBGM == null){
			yield break;
		}
		if(m_fadeBGMTarget < 0 || m_fadeBGMTarget >= (BGM_Type)m_AudioClipBGM.Length){
			yield break;
		}
		if(m_AudioClipBGM[(int)m_fadeBGMTarget] == null){
			yield break;
		}
		// A fade time of 0 would divide by zero, so it exits without changing the clip.
		if (fadetime == 0) {
			yield break;
		}

		m_isBusyCrossFade = true;
		Debug.Log("BGM Fade Out.");

		// フェード
		while (m_fadeBGMVolume > 0) {
			// The fade changes by 1/fadetime per second. For example, fadetime 2 takes about two
			// seconds each way. The fade value may pass below 0, so the applied volume is clamped.
			m_fadeBGMVolume -= 1 / fadetime * Time.deltaTime;		// フェード

			float setVol = m_fadeBGMVolume * m_currentBGMVolume * m_bgmMasterVolume;

			if (setVol < 0f) {
				setVol = 0f;
			}

			SetBGMVolume (setVol);
			yield return null;
		}

		// 楽曲変更
		m_cAudioSourceBGM.clip = m_AudioClipBGM [(int)m_fadeBGMTarget];
		// The target is read here, after the fade-out, so a change made while fading out is picked
		// up.
		m_cAudioSourceBGM.Play ();
		m_cAudioSourceBGM.loop = loop;

		Debug.Log ("BGM Fade In.");

		// フェードイン
		while (m_fadeBGMVolume < 1) {

			m_fadeBGMVolume += 1 / fadetime * Time.deltaTime;		// フェード

			float setVol = m_fadeBGMVolume * m_currentBGMVolume * m_bgmMasterVolume;

			// The applied volume is capped at 1, even if the requested volume times the master
			// volume is higher.
			if (setVol > 1f) {
				setVol = 1f;
			}

			SetBGMVolume (setVol);
			yield return null;
		}

		m_isBusyCrossFade = false;
		Debug.Log("BGM Fade complete.");

		// フェード中に対象BGM変更時再設定
		if (m_cAudioSourceBGM.clip != m_AudioClipBGM [(int)m_fadeBGMTarget]) {
			this.ExecPlayBGMCrossFade (m_fadeBGMTarget, fadetime, loop, m_currentBGMVolume);
			Debug.Log("BGM Fade Restart.");
		}
	}
}

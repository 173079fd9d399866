/*
 * Wraps the Fabric EventManager so that game code plays, stops, pauses and resumes sound events by
 * name. Init runs a coroutine that finds or instantiates the persistent "Audio" object. It then
 * loads a fixed list of audio group prefabs into FabricManager, once per run. Static fields record
 * the current background and ambient event names, so asking for the same event again does not
 * restart it, and SaveCurrentBG/SaveCurrentAMB store a name for a later restore. The music and SFX
 * switches persist in PlayerPrefs and also read as off while KPlatform reports other audio
 * playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ValnoVia.Core;
using Fabric;

public class SoundHelper : MonoBehaviour {
	public const	bool	LogAudioEvents = true;
	public const	string	CoroutineTag = "Battle";
	private const	string	MUSIC = "music";
	private const	string	SFX = "sfx";
	static GameObject	audioGo = null;
	static bool			inited = false;
	
	static bool			lastBG_loop = false;
	static string		bgEventName = null;
	static bool			bgLoopSaved = false;
	static string		bgEventNameSaved = null;
	static string		ambEventName = null;
	static string		ambEventNameSaved = null;
	public static string	defaultBG = null;
	
	static GameObject AudioPrefab	= null;

	public static void Init(MonoBehaviour obj) {
		obj.StartCoroutine(InitAudioEngine());
	}

	static IEnumerator  InitAudioEngine() {
		audioGo = GameObject.Find("Audio");
		// Finding an existing object only waits one frame; execution then continues, skips
		// instantiation and logs that the object already exists.
		if (audioGo != null)
			yield return 0;
		
		if (AudioPrefab == null) {
			AudioPrefab = Resources.Load("Prefabs/Audio/Audio", typeof(GameObject)) as GameObject;
		}
		
		if (audioGo == null && AudioPrefab != null) {
			audioGo = Instantiate(AudioPrefab) as GameObject;
			if (audioGo != null) {
				DontDestroyOnLoad(audioGo);
			}
		} else {
			Debug.Log("audio game object already exist!");
		}
		yield return 0;
		
		// The static inited flag keeps the group list from being loaded again if Init runs more
		// than once.
		if (audioGo != null && !inited) {
			inited = true;
			
			LoadAudioGroup("AMB", "Arena");
			LoadAudioGroup("AMB", "Home");
			LoadAudioGroup("AMB", "Quest");
			LoadAudioGroup("MUS", "FTE");
			LoadAudioGroup("MUS", "Common_Often");
			LoadAudioGroup("MUS", "Common_Rare");
			LoadAudioGroup("MUS", "Home_Dwarf");
			LoadAudioGroup("MUS", "Quest_Forest");
			LoadAudioGroup("MUS", "Quest_Pass");
			LoadAudioGroup("MUS", "Quest_Bridge");
			LoadAudioGroup("MUS", "Quest_Riverside");
			LoadAudioGroup("MUS", "Quest_Valley");
			LoadAudioGroup("MUS", "Quest_Town");
			LoadAudioGroup("MUS", "Quest_Woods");
			LoadAudioGroup("SFX", "FTE");
			LoadAudioGroup("SFX", "Battle");
			LoadAudioGroup("SFX", "Piece");
			LoadAudioGroup("SFX", "Common");
			LoadAudioGroup("SFX", "Quest");
			LoadAudioGroup("SFX", "Summon");
			LoadAudioGroup("UI", "Common");
			LoadAudioGroup("UI", "Inventory");
			LoadAudioGroup("UI", "Shop");
			LoadAudioGroup("UI", "Piece");
		}
	}
    private static void LoadAudioGroup(string groupCategory, string groupName)
	{
		// For example, ("SFX", "Battle") looks for an object "SFX_Battle", loads
		// "Prefabs/Audio/SFX_Battle" if none exists, and registers it under "Audio_SFX".
		string groupObjName = groupCategory + "_" + groupName;
		string prefabName = "Prefabs/Audio/" + groupObjName;

		GameObject groupObj = GameObject.Find(groupObjName);
		if (groupObj == null) {
			GameObject prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
			if (prefab != null) {
				groupObj = Instantiate(prefab) as GameObject;
				if (groupObj != null) {
					DontDestroyOnLoad(groupObj);
				}
				else {
					Debug.LogError("Could not instantiate " + groupObjName);
					Resources.UnloadAsset(prefab);
				}
			}
			else {
				Debug.LogError("Could not load prefab " + prefabName);
			}
		}
		if (groupObj != null) {
			string categoryName = "Audio_" + groupCategory;
			FabricManager.Instance.LoadAsset(groupObj, categoryName);
		}
	}
	public static string BGEventName { get { return bgEventName; } set { bgEventName = value; } }

	/// <summary>
	/// Does nothing while SFX is off or when name is null or empty.
	/// </summary>
	public static void PlaySFX(string name, int priority = 1){
		if (!isSFXOn) {
			return;
		}
		if (name != null && name.Length > 0) {
			FabricPlaySound(name);
		}
	}

	public static void StopSFX(string name){
		FabricStopSound(name);
	}

	/// <summary>
	/// Returns false without changing state while music is off. Asking for the event that is
	/// already current posts nothing and returns false, but still updates the loop flag.
	/// </summary>
	public static bool PlayBG(string name, bool loop = true, int priority = 1){
		bool ret = false;
		if (!isMusicOn) {
			return ret;
		}
		if (bgEventName == null) {
			ret = FabricPlaySound(name);
		} else if (bgEventName != name) {
			FabricStopSound(bgEventName);
			ret = FabricPlaySound(name);
		}
		bgEventName = name;
		lastBG_loop = loop;
		return ret;
	}
	
	/// <summary>
	/// Restarts the current background event only if it was started as looping.
	/// </summary>
	public static void PlayLastBG(){
		if (lastBG_loop && !string.IsNullOrEmpty(bgEventName) && isMusicOn) {
			FabricStopSound(bgEventName);
			FabricPlaySound(bgEventName);
		}
	}

    public static void SaveCurrentBG()
    {
        bgLoopSaved = lastBG_loop;
        bgEventNameSaved = bgEventName;
    }

    public static void PlaySavedBG()
    {
        if (!string.IsNullOrEmpty(bgEventNameSaved))
        {
            PlayBG(bgEventNameSaved, bgLoopSaved);
        }
    }

    public static void PlaySavedBG(float delay)
    {
        FC.Coroutines.Run(DelayPlaySavedBGCoroutine(delay), CoroutineTag);
    }
    
    /// <summary>
    /// The saved name is checked before the delay but read again after it, so a save made during
    /// the wait is what plays.
    /// </summary>
    public static IEnumerator DelayPlaySavedBGCoroutine(float delay)
    {
        if (!string.IsNullOrEmpty(bgEventNameSaved))
        {
            yield return new WaitForSeconds(delay);
            PlayBG(bgEventNameSaved, bgLoopSaved);
        }
    }

	public static void PlayDefaultBG(){
		if (!isMusicOn) {
			return;
		}
		if (!string.IsNullOrEmpty(defaultBG)) {
			PlayBG(SoundHelper.defaultBG);
		}
	}

    public static void StopBG()
	{
		if (string.IsNullOrEmpty(bgEventName))
		{
			return;
		}
		FabricStopSound(bgEventName);
		// Leaves the name empty rather than null, so the next PlayBG takes the stop-then-play
		// branch.
		bgEventName = String.Empty;
	}
	
	public static void PauseBG(bool force = false){
		if (!isMusicOn) {
			return;
		}
		FabricPauseSound(bgEventName);
	}
	public static void ContineBG(){
		if (!isMusicOn) {
			return;
		}
		FabricResumeSound(bgEventName);
	}

	// amb
	public static bool PlayAMB(string name){
		bool ret = false;
		if (!isSFXOn) {
			return ret;
		}
		if (ambEventName == null) {
			ret = FabricPlaySound(name);
		} else if (ambEventName != name) {
			FabricStopSound(ambEventName);
			ret = FabricPlaySound(name);
		}
		ambEventName = name;
		return ret;
	}
	
	public static void StopAMB()
	{
		if (string.IsNullOrEmpty(ambEventName))
		{
			return;
		}
		FabricStopSound(ambEventName);
		ambEventName = String.Empty;
	}
	
	public static void SaveCurrentAMB()
	{
		ambEventNameSaved = ambEventName;
	}
	
	public static void PlaySavedAMB()
	{
		if (!string.IsNullOrEmpty(ambEventNameSaved))
		{
			PlayAMB(ambEventNameSaved);
		}
	}
	
	/// <summary>
	/// Searches for "Audio" on every call. Unmuting also activates each group object, including
	/// inactive ones, before clearing Mute.
	/// </summary>
	public static void Mute(bool bMute)
	{
		GameObject audioGo = GameObject.Find("Audio");
		if (audioGo != null)
		{
			GroupComponent[] groups = audioGo.GetComponentsInChildren<GroupComponent>(true);
			foreach (GroupComponent group in groups)
			{
				if (!bMute)
				{
					group.gameObject.SetActive(true);
				}
				group.Mute = bMute;
			}
		}
	}


    /// <summary>
    /// The setting defaults to on when the key is absent. The setter stores it and at once starts
    /// or stops the current background event.
    /// </summary>
    public static bool isMusicOn {
    	get {
			return PlayerPrefs.GetInt(MUSIC, 1) == 1 && !KPlatform.OtherAudioIsPlaying();
		} set {
			PlayerPrefs.SetInt(MUSIC, value ? 1 : 0);
			if (!string.IsNullOrEmpty(bgEventName)) {
				if (value) {
					FabricPlaySound(bgEventName);
				} else {
					FabricStopSound(bgEventName);
				}
			}
		}
    }
    /// <summary>
    /// Also gates ambient playback. The setter starts or stops the current ambient event, not
    /// one-shot effects.
    /// </summary>
    public static bool isSFXOn {
    	get {
			return PlayerPrefs.GetInt(SFX, 1) == 1 && !KPlatform.OtherAudioIsPlaying();
		} set {
			PlayerPrefs.SetInt(SFX, value ? 1 : 0);
			if (!string.IsNullOrEmpty(ambEventName)) {
				if (value) {
					FabricPlaySound(ambEventName);
				} else {
					FabricStopSound(ambEventName);
				}
			}
		}
    }

	/// <summary>
	/// Posts nothing and returns false when no EventManager instance exists or name is null;
	/// otherwise returns PostEvent's result. The stop, pause and resume helpers below follow the
	/// same pattern.
	/// </summary>
	private static bool FabricPlaySound(string name)
	{
		bool ret = false;
		if (EventManager.Instance != null && name != null) {
			ret = EventManager.Instance.PostEvent(name, EventAction.PlaySound);
			LogAudio("Play Sound: " + name);
		}
		return ret;
	}
	
	private static bool FabricStopSound(string name)
	{
		bool ret = false;
		if (EventManager.Instance != null && name != null) {
			ret = EventManager.Instance.PostEvent(name, EventAction.StopSound);
			LogAudio("Stop Sound: " + name);
		}
		return ret;
	}
	
	private static bool FabricPauseSound(string name)
	{
		bool ret = false;
		if (EventManager.Instance != null && name != null) {
			ret = EventManager.Instance.PostEvent(name, EventAction.PauseSound);
			LogAudio("Pause Sound: " + name);
		}
		return ret;
	}
	
	private static bool FabricResumeSound(string name)
	{
		bool ret = false;
		if (EventManager.Instance != null && name != null) {
			ret = EventManager.Instance.PostEvent(name, EventAction.ResumeSound);
			LogAudio("Resume Sound: " + name);
		}
		return ret;
	}

	private static void LogAudio(string msg){
		// Prefixes each message with the audio DSP clock to five decimals so that event order can
		// be compared.
		Debug.Log(string.Format("{0:F5}: {1}", AudioSettings.dspTime, msg));
	}
}

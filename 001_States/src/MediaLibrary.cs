/*
 * Scene singleton that loads audio clips and effect prefabs from Resources and plays sound effects
 * and music. Each sound effect gets a temporary GameObject with an AudioSource, created and
 * destroyed by a coroutine, and a list of clips in play throttles quick repeats of the same clip.
 * Music lives in a single GameObject held in a field and replaced on each change, normally with a
 * quarter-second iTween fade out of the old track and fade in of the new one. Place and battle
 * enums map to fixed music resource names. Volumes come from SaveManager's shared save, which the
 * volume setters also update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MediaLibrary : MonoBehaviour 
{
	/// <summary>
	/// Resource names under Audio/ used by the Play...Sound shortcuts; the inspector can override
	/// them, and the roll success, roll fail and save throw defaults reuse the spend-gold name.
	/// </summary>
	[SerializeField]
	string _tapSound = "button-press";
	[SerializeField]
	string _characterHitSound = "character-hit";
	[SerializeField]
	string _characterAttackSound = "character-attack";
	[SerializeField]
	string _levelUpSound = "level-up";
	[SerializeField]
	string _chickenSound = "effect-chicken";
	[SerializeField]
	string _useItemSound = "effect-powerup";
    [SerializeField]
    string _gainGoldSound = "gain-gold";
    [SerializeField]
    string _spendGoldSound = "spend-gold";
	[SerializeField]
	string _rollSuccessSound = "spend-gold";
	[SerializeField]
	string _rollFailSound = "spend-gold";
	[SerializeField]
	string _saveThrowSound = "spend-gold";
	[SerializeField]
	string _coverSound = "protection";
	
    public GameObject panelAlert;
    public GameObject panelAlertGetMoreGold;
    public GameObject panelAlertWithItem;
	public GameObject panelQuestion;
  	public GameObject panelChatBalloon;
	public GameObject panelChatBalloonOption;
	public GameObject sceneGoodie;
    public GameObject sceneGoodieShine;
	
	public GameObject questUpdateAlert;
  
	static MediaLibrary instance;
    /// <summary>
    /// Current music object; null until PlayMusic first finds a clip, and replaced by each later
    /// successful call.
    /// </summary>
    GameObject music;
	public static MediaLibrary Instance
	{
		get
		{
			return instance;
		}
	}
	
	/// <summary>
	/// AudioSource of the current music through the GameObject.audio shortcut, or null when there
	/// is no music object.
	/// </summary>
	public AudioSource CurrentMusic
	{
		get
		{
			return music != null ? music.audio : null;
		}
	}
	
	void Awake( )
	{
		instance = this;
	}
    
    /// <summary>
    /// One entry per sound effect started by PlayAudio, added when it starts and removed when its
    /// coroutine ends; CanPlaySound scans it.
    /// </summary>
    List<SfxData> _clipsInPlay = new List<SfxData>();
    
    /// <summary>
    /// Records which clip started when; StartTime is Time.time at construction, so it follows
    /// scaled game time.
    /// </summary>
    private class SfxData
    {
        public SfxData(AudioClip clip)
        {
            this.Id = clip.name + clip.GetHashCode().ToString();
            this.Clip = clip;
            this.StartTime = Time.time;
        }

        public string Id { get; private set; }
        public AudioClip Clip { get; private set; }
        public float StartTime { get; private set; }
    }
    
    /// <summary>
    /// Blocks the same AudioClip if it started within the window: 0.1 s in battle, half the clip
    /// length otherwise. For example, a 2 s clip started at time 10 cannot start again before 11.
    /// </summary>
    bool CanPlaySound(AudioClip clip)
    {
        var delaySeconds = (MasterManager.Instance.IsInBattleMode) 
                               ? 0.1f 
                               : clip.length * 0.5f;
        
        foreach (var sfx in _clipsInPlay)
        {
            if(sfx.Clip == clip && Time.time - sfx.StartTime < delaySeconds)
                return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// Loads Audio/&lt;name&gt; from Resources; a missing asset gives null rather than an
    /// exception, so callers must check the result.
    /// </summary>
    AudioClip GetAudio( string name )
    {
		try
		{
			var data = Resources.Load("Audio/"+name, typeof(AudioClip)) as AudioClip;

			return data;
		}
		catch(System.Exception e)
		{
			Debug.LogError(e.ToString());
		}

		return null;
    }
    
    /// <summary>
    /// Applies at once to the current music and persists the value; SetSoundVolume only persists,
    /// so it reaches the next effect started, which reads the saved volume.
    /// </summary>
    public void SetMusicVolume(float value)
    {
        if(music)
            music.audio.volume = value;
        
        SaveManager.Instance.SharedSave.MusicVolume = value;
    }
    
    public void SetSoundVolume(float value)
    {
        SaveManager.Instance.SharedSave.SoundVolume = value;
    }
    
    /// <summary>
    /// The public wrappers differ only in delay, pitch, looping, duration and the overlap check;
    /// each starts its own coroutine and returns at once.
    /// </summary>
    public void PlayAudioOnLoop(string name)
    {
        StartCoroutine(PlayAudio(name, 0, 1.0f, true));
    }
    
    public void PlayAudioPitch(string name, float pitch)
    {
        StartCoroutine(PlayAudio(name, 0, pitch, false));
    }
    
    public void PlayAudio(string name, float duration = 0f)
    {
        StartCoroutine(PlayAudio(name, 0, 1.0f, false, duration));
    }
    
    /// <summary>
    /// Skips the throttle but still records the clip, so it can block later throttled plays of the
    /// same clip.
    /// </summary>
    public void PlayAudioIgnoreOverlapCheck(string name, float duration = 0f)
    {
        StartCoroutine(PlayAudio(true, name, 0, 1.0f, false, new ActionWrapper(), duration));
    }
    
    public void PlayAudioWithDelay(string name, float delay)
    {
        StartCoroutine(PlayAudio(name, delay, 1.0f, false));
    }
    
    /// <summary>
    /// Returns a holder whose action stops the sound and restores the music volume. With no delay,
    /// the coroutine reaches its first yield inside StartCoroutine, so action is already set on
    /// return. If the clip was missing or throttled, action stays a no-op.
    /// </summary>
    public ActionWrapper PlayAudioUntilStopped(string name, bool fadeMusic)
    {
        var act = new ActionWrapper();
        StartCoroutine(PlayAudio(false, name, 0, 1.0f, true, act, duration: -1, fadeMusic: fadeMusic));
        return act;
    }

	/// <summary>
	/// Mutable holder through which a running coroutine hands its stop delegate back to the caller.
	/// </summary>
	public class ActionWrapper
    {
        public System.Action action;
    }
    
    /// <summary>
    /// Overload for callers that never stop the sound; the wrapper it passes is discarded.
    /// </summary>
    IEnumerator PlayAudio(string name, float delay, float pitch, bool loop, float duration = 0f)
    {
       yield return StartCoroutine(PlayAudio(false, name, delay, pitch, loop, new ActionWrapper(), duration));
    }
    
    /// <summary>
    /// Checks the name and clip, waits the delay and applies the throttle. It then plays on a new
    /// GameObject until duration real seconds pass or the source stops, and finally stops the
    /// source, restores the music volume and cleans up.
    /// </summary>
    IEnumerator PlayAudio(bool ignoreOverlap, string name, float delay, float pitch, bool loop, ActionWrapper stop, float duration = 0f, bool fadeMusic = false)
    {
        // Starts as a no-op, so a stop request before playback, or after an early exit, does
        // nothing.
        stop.action = () => {};
        
        if(name.Length == 0)
            yield break;
        
        var audioClip = GetAudio(name);

        // make sure clip exists
        if(audioClip == null)
        {
            Debug.LogError("There is no audio called "+name);
            yield break;
        }
        
        // WaitForSeconds uses scaled time, unlike the real-time wait used for duration; the
        // throttle below is checked after the delay, at the moment of playing.
        if(delay > 0)
            yield return new WaitForSeconds(delay);

        if(!ignoreOverlap && !CanPlaySound(audioClip))
        {
            Debug.LogError("Clip "+name+" is already playing!");
            yield break;
        }
        
        var go = new GameObject(audioClip.name);
        var clip = new SfxData(audioClip);
        
        _clipsInPlay.Add(clip);
        
        var audioSource = go.AddComponent<AudioSource>();
        
        audioSource.clip        = audioClip;
        audioSource.volume      = SaveManager.Instance.SharedSave.SoundVolume;
        // A duration longer than the clip forces looping; for example, 3 s on a 1 s clip repeats
        // it until the wait ends.
        audioSource.loop        = loop || duration > audioClip.length;
        audioSource.pitch       = pitch;
        
        audioSource.Play();
        
        // Stays 1 when there is no music; with music it records the volume before any fade, which
        // the stop action restores when fadeMusic is set.
        var origVolume = 1f;

        if (music != null)
        {
            origVolume = music.audio.volume;
            
            if (fadeMusic)
            {
                // fade the music volume to 30% while playing the sfx
                music.audio.volume *= .3f;
            }
        }
        
        // stop condition
        stop.action = () => 
        {
            if(audioSource != null) 
            {
                audioSource.Stop();
            }
            if(fadeMusic && music != null)
            {
                music.audio.volume = origVolume;
            }
        };
        
        // A positive duration stops the sound after that many unscaled seconds; zero or -1 waits
        // until the source stops by itself or through stop.action.
        if(duration > 0)
        {
            yield return StartCoroutine(JalririaExtensions.WaitForRealSeconds(duration));
        }
        else
        {
            while(audioSource.isPlaying)
                yield return null;
        }
        
        // Also called on every normal finish, so a faded music track gets its volume back.
        stop.action();
        
        // remove from active clips
        _clipsInPlay.Remove(clip);
        clip = null;
        
        // Destroying the object removes its AudioSource with it.
        Destroy(go);
    }
    
    public void PlayMusicFromPlace(bool force = false)
    {
        var placeMusic = GameManager.Instance.placeGO.placeMusic;
        
        PlayPlaceMusic(placeMusic, force);
    }
    
    /// <summary>
    /// A current track whose name starts with music-battle is kept unless forceStart is set, so
    /// place changes during a battle do not replace the battle music.
    /// </summary>
    public void PlayPlaceMusic(PlaceMusic placeMusic, bool forceStart = false)
    {
        if(!forceStart && music != null && music.audio.clip.name.StartsWith("music-battle"))
            return;
		
		switch(placeMusic)
		{
			case PlaceMusic.Forest:	
                PlayMusic("music-forest1");
				break;
			case PlaceMusic.Plains:	
                PlayMusic("music-plains1");
				break;
			case PlaceMusic.Village:
                PlayMusic("music-village1");
				break;
			case PlaceMusic.Dungeon:
                PlayMusic("music-dungeon1");
				break;			
			case PlaceMusic.Gloomy:
                PlayMusic("music-gloomy");
                break;
			case PlaceMusic.BigTown:
                PlayMusic("music-bigtown");
                break;
			case PlaceMusic.Desert:
                PlayMusic("music-desert");
                break;
            case PlaceMusic.Tavern:
                PlayMusic("music-tavern");
                break;
			case PlaceMusic.Credits:
                PlayMusic("", false);
				break;
		}
    }
    
    private void PlayMusicWithIntro(string name, string introName)
    {
        StartCoroutine(PlayMusicWithIntroCoroutine(name, introName));
    }
    
    /// <summary>
    /// Plays the intro once without crossfade and waits its length in real time. It switches to the
    /// looping main track only if the intro is still the current music, so a track started
    /// meanwhile is not overridden.
    /// </summary>
    IEnumerator PlayMusicWithIntroCoroutine(string name, string introName)
    {
        PlayMusic(introName, false);
        
        var aud = GetAudio(introName);
        
        if(aud == null)
            yield break;
        
        yield return StartCoroutine(JalririaExtensions.WaitForRealSeconds(aud.length));
        
        if(music != null && music.audio.clip.name != introName)
            yield break;
        
        PlayMusic(name, true, false);
    }
    
    public void PlayBattleMusic(BattleMusic music)
    {
		switch(music)
		{
			case BattleMusic.Boss:	
                PlayMusicWithIntro("music-battle-boss", "music-battle-boss-intro");
				break;
			case BattleMusic.Easy:	
                PlayMusic("music-battle-easy");
				break;
			case BattleMusic.Hard:
                PlayMusic("music-battle-hard");
			break;			
		}
    }
    
    public void PlayMenuMusic( )
    {
        PlayMusic("main-theme", true);
    }
    
    public void PlayMusic( string name )
    {
        PlayMusic(name, true);
    }
    

    
    /// <summary>
    /// Returns early when the same clip name is already current, so repeat calls do not restart the
    /// music. With crossFade, the old object fades to 0 and is destroyed after 0.25 s, while the
    /// new one starts at volume 0 and StartMusic fades it up after 0.25 s. Without crossFade, the
    /// old object is destroyed at once and the new one plays at the saved volume.
    /// </summary>
    public void PlayMusic( string name, bool loop, bool crossFade = true )
    {
        if(music != null && music.audio.clip.name == name)
            return;
        
        // fade out the previous
        if(music)
        {
			if(crossFade) {
            	iTween.AudioTo(music, iTween.Hash("volume", 0, "time", .25f));
            	Destroy(music, .25f);
			}
			else
			{
				Destroy(music);
			}
        }

        var clip = GetAudio(name);
        
        if(clip != null)
        {
            var fxName = clip.name;
            var defaultVolume = SaveManager.Instance.SharedSave.MusicVolume;
            var go = new GameObject(fxName);
            var audioSource = go.AddComponent<AudioSource>();
            audioSource.clip = clip;
            audioSource.loop = loop;
            audioSource.playOnAwake = false;
            music = go;
            audioSource.volume = crossFade ? 0f : defaultVolume;

			// Invoke by method name delays the start to the moment the old track's fade ends.
			if(crossFade)
	            Invoke("StartMusic", 0.25f);
			else
				audioSource.Play();
        }
        else
        {
            Debug.LogError("Music "+ name + " not found!");
        }
    }
    
    /// <summary>
    /// Acts on whatever music holds when the Invoke fires.
    /// </summary>
    void StartMusic()
    {
        music.audio.Play();
        
        // fade the new clip
        iTween.AudioTo(music, iTween.Hash("volume", SaveManager.Instance.SharedSave.MusicVolume, "time", .25f));
    }
    
    /// <summary>
    /// An empty name returns null without logging; otherwise loads Effects/&lt;name&gt;, logging
    /// when it is missing and still returning null.
    /// </summary>
    public GameObject GetEffectByName(string name)
    {
        if(name == string.Empty)
            return null;
        
        var effect = Resources.Load("Effects/"+name, typeof(GameObject)) as GameObject;

        if(effect == null)
            Debug.LogError("Could not find Effect called "+name);

        return effect;
    }

	/// <summary>
	/// Roll, save, gold, item and tap sounds skip the throttle so rapid repeats all play; the hit,
	/// attack, level-up, chicken and cover sounds below go through it.
	/// </summary>
	public void PlaySaveThrowSound()
	{
		PlayAudioIgnoreOverlapCheck(_saveThrowSound);
	}

	public void PlayRollFailSound()
	{
		PlayAudioIgnoreOverlapCheck(_rollFailSound);
	}

	public void PlayRollSuccessSound()
	{
		PlayAudioIgnoreOverlapCheck(_rollSuccessSound);
	}

    public void PlaySpendGoldSound()
    {
        PlayAudioIgnoreOverlapCheck(_spendGoldSound);
    }

	public void PlayGainGoldSound()
	{
		PlayAudioIgnoreOverlapCheck(_gainGoldSound);
	}

    public void PlayUseItemSound()
    {
        PlayAudioIgnoreOverlapCheck(_useItemSound);
    }

    public void PlayTapSound()
    {
        PlayAudioIgnoreOverlapCheck(_tapSound);
    }

    public void PlayCharacterHitSound()
    {
        PlayAudio(_characterHitSound);
    }

    public void PlayCharacterAttackSound()
    {
        PlayAudio(_characterAttackSound);
    }

    public void PlayLevelUpSound()
    {
        PlayAudio(_levelUpSound);
    }

    public void PlayChickenSound()
    {
        PlayAudio(_chickenSound);
    }
    
    public void PlayCoverSound()
    {
		PlayAudio(_coverSound);
    }
}

/*
 * Switches the narrator portrait between moods on the NGUI sprite of the same object. Still moods
 * set a single sprite name built from _spritePrefix, while Talking gives UISpriteAnimation a name
 * prefix so it cycles frames. ShowMood holds a mood for MoodDuration seconds and then returns to
 * Normal. When no Awake has run yet, the static Instance finds the component in the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DungeonMasterAnimationController : MonoBehaviour
{

    // Singleton stuff
    private static DungeonMasterAnimationController _instance;

    /// <summary>
    /// Maps lower-cased enum names to values, so StringToMood ignores case; an unknown name throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<string, DmMood> _moods;

    [SerializeField]
    private string _spritePrefix = "tabletop_dm_";

    [SerializeField]
    private float _moodDuration = 0.5f;
    public float MoodDuration
    {
        get
        {
            return _moodDuration;
        }
        set
        {
            _moodDuration = value;
        }
    }

    UISpriteAnimation _animation;
    UISprite _sprite;
    /// <summary>
    /// Normal is set first so MakePixelPerfect sizes the widget to the Normal sprite.
    /// </summary>
    public void PixelPerfectDM()
    {
        ChangeMoodToDefault();
        _sprite.MakePixelPerfect();
    }
    public enum DmMood
    {
        Normal,
        Talking,
        Surprised,
        Angry,
        ClosedEyes,
        Puzzled
    }

    public static DungeonMasterAnimationController Instance
    {
        get
        {
            // Before any Awake has set _instance, the first object found in the scene is
            // initialised and becomes the instance.
            if (!_instance) 
            {
                DungeonMasterAnimationController found = FindObjectOfType<DungeonMasterAnimationController>();
                found.Init(found);
            }
            return _instance;
        }
    }

    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this);
            return;
        }
        Init(this);
    }

    private void Init(DungeonMasterAnimationController instance)
    {
        _instance = instance;
        _animation = _instance.GetComponent<UISpriteAnimation>();
        _sprite = _instance.GetComponent<UISprite>();
        InitMoodDictionary();
    }

    private void InitMoodDictionary()
    {
        string[] moodOptions = Enum.GetNames(typeof (DmMood));
        DmMood[] moodValues = (DmMood[]) Enum.GetValues(typeof (DmMood));

        _moods = new Dictionary<string, DmMood>();
        for (int i = 0; i < moodOptions.Length; i++)
        {
            _moods.Add(moodOptions[i].ToLower(), moodValues[i]);
        }
    }

    public DmMood StringToMood(string mood)
    {
        return _moods[mood.ToLower()];
    }

    private string GetSpriteName(string mood, bool animated)
    {
        // With the default prefix, "talking" animated gives "tabletop_dm_talking_" and "angry"
        // still gives "tabletop_dm_angry".
        return string.Format("{0}{1}{2}", _spritePrefix, mood, animated ? "_" : string.Empty);
        
    }

    /// <summary>
    /// As a coroutine it only runs through StartCoroutine, and it ends on Normal even if another
    /// mood was set in the meantime.
    /// </summary>
    public IEnumerator ShowMood(DmMood mood)
    {
        ChangeMood(mood);
        yield return new WaitForSeconds(_moodDuration);
        ChangeMood(DmMood.Normal);
    }

    public void ChangeMood(DmMood mood)
    {
        // The animation is stopped first so running frames don't replace a still sprite set below;
        // only Talking turns it back on.
        _animation.enabled = false;
        string moodString = mood.ToString().ToLower();
        switch (mood)
        {
            case DmMood.Normal:
                // Normal shows frame "00" of the talking frames, e.g. tabletop_dm_talking_00.
                _sprite.spriteName = GetSpriteName("talking", true) + "00";
                break;
            case DmMood.Talking:
                _animation.namePrefix = GetSpriteName(moodString, true);
                _animation.enabled = true;
                break;
            case DmMood.Surprised:
            case DmMood.Angry:
            case DmMood.ClosedEyes:
            case DmMood.Puzzled:
                _sprite.spriteName = GetSpriteName(moodString, false);
                break;
            default:
                _sprite.spriteName = GetSpriteName(moodString, false);
                Debug.LogError("No handler for mood '" + moodString + "', using default mood");
                break;
        }

    }

    public void ChangeMoodToDefault()
    {
        ChangeMood(DmMood.Normal);
    }

    public void ChangeMoodToTalking()
    {
        ChangeMood(DmMood.Talking);
    }
}

/*
 * Plays the rest scene: the sky and stars fade in, the moon sprite cycles, and a coroutine heals
 * the party in timed steps before closing. At an inn the party gets up to 10 fixed heals. Camping
 * gives up to 7 follow-up heals after a party dice roll whose success count sets the heal size,
 * and zero successes leads to a random encounter. Close fades out, saves characters and leaves the
 * screen after a short delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RestScreen : MonoBehaviour {
    
    private float specialBonus = 0;
	public UISprite background;
	public UISprite stars1;
	public UISprite stars2;
	public UISprite moon;
	public Color skyStart;
	public Color skyEnd;
	
	/// <summary>
	/// While false, Escape does nothing; the setter also toggles the chair colliders to match.
	/// </summary>
	private bool canClose = false;
	
	private float moonSpriteTimer;
	private float moonDirection;
	
	private MediaLibrary.ActionWrapper stopMusic = null;
	
	public UISprite restIndicatorAnimation;
	public UILabel restIndicatorLabel;
	
	private int rollSuccesses;

	void OnEnable () {
		CanClose = false;
        if (GameManager.Instance.placeGO.elements.haveInn)
        {
            //set Sprite accordingly
			rollSuccesses = 5;
			restIndicatorAnimation.spriteName = "rest_bed01";
			restIndicatorAnimation.MakePixelPerfect();
            restIndicatorAnimation.GetComponent<UISpriteAnimation>().namePrefix = "rest_bed";
			restIndicatorLabel.text = Language.Get("Rest_Inn");
        }
        else
        {
			restIndicatorAnimation.spriteName = "rest_tent01";
			restIndicatorAnimation.MakePixelPerfect();
            restIndicatorAnimation.GetComponent<UISpriteAnimation>().namePrefix = "rest_tent";
            restIndicatorLabel.text = Language.Get("Rest_Camping");
        }
        background.GetComponent<TweenColor>().from = skyStart;
		background.GetComponent<TweenColor>().to = skyEnd;
		
		// Starts fully transparent; TweenSky raises alpha to 1 over one second.
		background.color = new Color(skyStart.r, skyStart.g, skyStart.b, 0);

		iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", 1.0f, "easetype", iTween.EaseType.linear, "onupdate", "TweenSky"));
		// Ping-pong looping cross-fades the two star layers for as long as the screen is open.
		iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", 1.0f, "easetype", iTween.EaseType.linear, "looptype", iTween.LoopType.pingPong, "onupdate" , "TweenStars"));
		
		moonSpriteTimer = 1.0f;
		moonDirection = 1.0f;
		moon.spriteName = "rest_moon-1";
		moon.GetComponent<AnimateTransform>().Play();
		
		StartCoroutine(StartRest());
		
	}

	void OnDisable () {
	    // Stops the looping rest music started in StartRest, if it is still playing.
	    if (stopMusic != null && stopMusic.action != null) {
	        stopMusic.action();
	        stopMusic = null;
	    }
		CanClose = true;
		moon.GetComponent<AnimateTransform>().Stop();
		background.GetComponent<TweenColor>().enabled = false;
		background.GetComponent<TweenColor>().ResetToBeginning();
	}
	
	void Update() {
		// The timer climbs until it passes 4.75, then falls back to 1 and climbs again, so the
		// floored value cycles 1 to 4. The last character of the sprite name is swapped for that
		// digit, e.g. "rest_moon-1" becomes "rest_moon-3" at 3.2.
		moonSpriteTimer += Time.deltaTime * moonDirection;
		if(moonSpriteTimer > 4.75f) {
			moonDirection = -1.0f;
		} else if(moonSpriteTimer < 1.0f) {
			moonSpriteTimer = 1.0f;
			moonDirection = 1.0f;
		}
		moon.spriteName = moon.spriteName.Remove(moon.spriteName.Length - 1, 1) + Mathf.FloorToInt(moonSpriteTimer).ToString();
	}

    private void OnKey(KeyCode keycode) {
		switch(keycode) {
			case KeyCode.Escape:
				if(CanClose)
					Close();
			break;
		}
	}
	public bool CanClose { 
		get { 
			return canClose;
		} 
		set { 
			canClose = value;
			GameManager.Instance.SetChairColliders(canClose);
		}
	}

	private void TweenMusic(float value)
	{
		MediaLibrary.Instance.SetMusicVolume(value);
	}
	
	private void TweenSky(float value) {
		background.color = new Color(background.color.r, background.color.g, background.color.b, value);
		moon.alpha = value;
	}
	
	private void TweenSpriteAnim(float value) {
		// Same trailing-digit swap as Update, driven by a tweened value.
		moon.spriteName = moon.spriteName.Remove(moon.spriteName.Length - 1, 1) + Mathf.FloorToInt(value).ToString();
	}
	
	private void TweenStars(float value) {
		stars1.alpha = value;
		stars2.alpha = 1.0f - value;
	}

	public void Close() {
		// Stopping coroutines ends any ongoing heal loop; the sky fade takes 0.5 seconds, and
		// CloseScreen runs 0.65 seconds later, after the fade has finished.
		StopAllCoroutines();
		background.GetComponent<TweenColor>().enabled = false;
		iTween.ValueTo(gameObject, iTween.Hash("from", 0.8f, "to", 0.0f, "time", 0.5f, "easetype", iTween.EaseType.linear, "onupdate", "TweenSky"));
		ChatManager.Instance.RandomChat(ChatCategory.TooRested, 0.5f);

        SaveManager.Instance.SaveCharacters();

		Invoke("CloseScreen", 0.65f);
	}
	
	void CloseScreen() {
		ScreenHelper.Instance.Trigger(PanelStates.Back);
		gameObject.SetActive(false);
	}

	public void SetSuccess(int count)
	{
	    // Callback from the dice screen that reports how many rolls succeeded.
	    rollSuccesses = count;
	}

	private IEnumerator StartRest()
	{
	    GameManager.Instance.IncreaseCampaignDuration(1);
	    
		background.GetComponent<TweenColor>().enabled = true;
		int restCount = 10;
	    stopMusic = MediaLibrary.Instance.PlayAudioUntilStopped("rest-loop", true);

		if(!GameManager.Instance.placeGO.elements.haveInn)
        {
			restCount = 7;
			yield return new WaitForSeconds(1.0f);
		    // -1 marks no result yet, until SetSuccess reports the dice outcome.
		    rollSuccesses = -1;
			RollPartyDicesScreen rollScreen = ScreenHelper.Instance.GetScreen<RollPartyDicesScreen>("Panel-RollPartyDices");
			rollScreen.SetNumber(SetSuccess, AttributeRollType.Senses);
			int[] rollBonuses = GameManager.Instance.GetBonusToRestRoll();
			yield return StartCoroutine(rollScreen.RollPartyDices(rollBonuses, 0.4f, rest: true));
			// Camping gives three guaranteed heals after the roll, before the encounter check;
			// with 0 successes each one heals by 0.
			for(int i=0; i<3; i++) {
				yield return StartCoroutine(Rest());
			}

			if (rollSuccesses == 0) {
			    var options = new Popup.AlertOptions();
			    var popup = PopupAlert.Show(options.Title(Language.Get("Rest_RandomEncounter_Title", "Interface")).Message(Language.Get("Rest_RandomEncounter", "Interface")));
                yield return StartCoroutine(popup.Result.Wait);
				MasterManager.Instance.IsAvailable = false;
				BattleManager.Instance.StartRandomEncounter(fadeDelay:0.25f);
				Close();
				yield break;
			}
		}
		

        // Each step heals only while a living character lacks HP or MP; once all are full, the
        // loop ends early.
        for (int i = 0; i < restCount; i++)
        {
		    bool heal = false;
            foreach (PlayerCharacter p in GameManager.Instance.allPlayers)
            {
                if (p.isDead == false)
                {
			        if(p.hp < p.maxHP || p.mp < p.maxMP)
			        {
                        heal = true;
			        }
                }
            }

            if (heal)
            {
                yield return StartCoroutine(Rest());
            }
            else
            {
                break;
            }
        }
		
		yield return new WaitForSeconds(1.0f);
		
		Close();
		
	}
	
	private IEnumerator Rest() {
		yield return new WaitForSeconds(0.5f);
		bool isInn = GameManager.Instance.placeGO.elements.haveInn;
        foreach (PlayerCharacter p in GameManager.Instance.allPlayers)
		{
			// Inn rests pass a fixed 0.1; camping passes 5 per success, e.g. 3 successes gives 15.
			if(isInn)
				p.Rest(0.1f);
			else 
				p.Rest(5*rollSuccesses);
		}
	}
}

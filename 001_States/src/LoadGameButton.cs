/*
 * Fills one save-slot row of a load-game menu. An empty slot (no save, or a save with no Place)
 * shows the new-game sprite and localized empty text. A filled slot shows the place name, the
 * campaign length in days, a last-played marker and one head icon per table character. Both
 * buttons call back by method name on callbackTarget, passing the slot index.
 */
using UnityEngine;

public class LoadGameButton : MonoBehaviour {
	[SerializeField]
	private KyySimpleButton _loadButton;
	
	[SerializeField]
	private KyySimpleButton _deleteButton;
	
	[SerializeField]
	private UILabel _placeLabel;
	
	[SerializeField]
	private UILabel _daysLabel;

    [SerializeField]
    private GameObject _lastPlayedSprite;

	[SerializeField]
	private HeadIcon _characterHeadIcon;

	[SerializeField]
	private string	    _loadButtonSprite = "gameselectbutton";
	[SerializeField]
	private string	    _newGameButtonSprite = "newgamebutton";

    /// <summary>
    /// Reflects the sprite size set by the last Setup, since the sprite is made pixel-perfect
    /// there.
    /// </summary>
    public float ButtonHeight
    {
        get
        {
            return _loadButton.ButtonSprite.height;
        }
    }
	
	public void Setup(SaveData.Campaign save, int slotIndex, System.Action<int> loadSaveCallback, System.Action<int> deleteSaveCallback, MonoBehaviour callbackTarget)
	{
		bool isNew = save == null || save.Place == null;
		
		string placeKey = isNew ? "LoadGame_Empty" : save.Place;
		string languageSection = isNew ? "Interface" : "Places";
		
		_placeLabel.text = Language.Get(placeKey, languageSection);
		_loadButton.ButtonSprite.spriteName = isNew ? _newGameButtonSprite : _loadButtonSprite;
        // The two sprites may differ in size, so the sprite and its collider are resized after
        // each swap.
        _loadButton.ButtonSprite.MakePixelPerfect();
		_loadButton.ButtonSprite.ResizeCollider();
		// Only the callback's method name is used, so callbackTarget must have a method with that
		// name taking the slot index.
		_loadButton.SetClickDelegate(loadSaveCallback.Method.Name, callbackTarget, new object[] { slotIndex });
		_daysLabel.gameObject.SetActive(!isNew);
		_deleteButton.gameObject.SetActive(!isNew);
        _lastPlayedSprite.SetActive(!isNew);
		_characterHeadIcon.gameObject.SetActive(!isNew);
				
		if (!isNew)
		{
			_daysLabel.text = string.Format("{0} {1}", save.CampaingDuration.ToString(), Language.Get("CampaignComplete_Days"));
			_deleteButton.SetClickDelegate(deleteSaveCallback.Method.Name, callbackTarget, new object[] { slotIndex });

            // Overrides the blanket activation above, showing the marker only for the shared
            // save's last-played slot.
            _lastPlayedSprite.SetActive(slotIndex == SaveManager.Instance.SharedSave.LastPlayedSaveGameIndex);

			if (save.TableCharacters.Count == 0)
			{
				_characterHeadIcon.gameObject.SetActive(false);
				
				_characterHeadIcon.gameObject.SetActive(false);
			}
			else
			{
				// The first character reuses the template icon, and each further character gets a
				// clone under the same parent.
				for (int i = 0; i < save.TableCharacters.Count; i++)
				{
					bool isAdditionalCharacter = i > 0;
					
					GameObject go = isAdditionalCharacter ? Instantiate(_characterHeadIcon.gameObject) as GameObject : _characterHeadIcon.gameObject;
					
					HeadIcon icon = isAdditionalCharacter ? go.GetComponent<HeadIcon>() : _characterHeadIcon;
					
					if (isAdditionalCharacter)
					{
						go.transform.parent = _characterHeadIcon.transform.parent;
						// Changing the parent keeps world scale, so local scale is reset to match
						// the template.
						go.transform.localScale = Vector3.one;
					}

					// Each icon is shifted 20 units left per index, e.g. the third character (i =
					// 2) sits 40 units left of the template.
					go.transform.localPosition = _characterHeadIcon.transform.localPosition - (i * (Vector3.right * 20));
					icon.Setup(save.TableCharacters[i]);
				}
			}
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

// Extra content: quests and places that join the campaign once unlocked. Content shipped with the
// game is unlocked; otherwise it unlocks with its magazine article (unlockArticle).
public class DLC : MonoBehaviour
{
	public List<Quest> quests = new List<Quest>();
	public List<Place> places = new List<Place>();
	public bool includedInGame = true;
	public string unlockArticle;

	public bool Unlocked
	{
		get
		{
			if (includedInGame)
				return true;
			return !string.IsNullOrEmpty(unlockArticle) && SaveManager.Instance.SharedSave.MagazineContentUnlocked.Contains(unlockArticle);
		}
	}
}

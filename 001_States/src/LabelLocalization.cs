using UnityEngine;

// Puts the translation of its key on the UILabel of its object, and again whenever the language changes.
public class LabelLocalization : MonoBehaviour, OnLanguageChange
{
	public string key;
	public string sheet = Language.DefaultSheet;

	void OnEnable()
	{
		OnLanguageChange();
	}

	public void OnLanguageChange()
	{
		var label = GetComponent<UILabel>();
		if (label != null && !string.IsNullOrEmpty(key))
			label.text = Language.Get(key, sheet);
	}
}

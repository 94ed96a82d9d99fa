using UnityEngine;

// One row of a ListBox: icon, texts and background of an entry, and the button that picks it.
public class ListBoxButton : MonoBehaviour
{
	public UISprite icon;
	public UISpriteAnimation iconAnim;
	public JalririaSimpleButton button;
	public UILabel label;
	public UILabel progressLabel;
	public UISprite bg;

	// Rows are told apart by their place in the list.
	void Start()
	{
		name = "ListBoxButton" + (transform.GetSiblingIndex() + 1);
	}
}

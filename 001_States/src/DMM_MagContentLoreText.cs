using UnityEngine;

// A chapter of a text article in the magazine.
public class DMM_MagContentLoreText : MonoBehaviour
{
	public UILabel textLabel;

	private string text;

	public void SetText(string text)
	{
		this.text = text;
		Update();
	}

	public void Update()
	{
		if (text != null && textLabel.text != text)
			textLabel.text = text;
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Fills the bubble's label with a random chat line of the set category, and falls back to a random
/// entry of _tempStrings when the chat manager returns an empty string.
/// </summary>
public class SpeechBubble_CustomAnimationEffect : MonoBehaviour, ICustomAnimationEffect {

	[SerializeField]
	private UILabel _label;
	[SerializeField]
	private ChatCategory _category = ChatCategory.Critical;
	[SerializeField]
	private List<string> _tempStrings = new List<string>();

	IEnumerator ICustomAnimationEffect.DoCustomStuff(Character target, Effect effect) {
		_label.text = ChatManager.Instance.GetRandomChatString(_category);
		if (_label.text == string.Empty) {
			_label.text = _tempStrings.GetRandomItem();
		}
		yield break;
	}
}

/*
 * Adds one icon per terrain effect to a row and keeps one shared description box that lists the
 * names and descriptions of all added effects together. Tapping any icon toggles the box, and
 * tapping the box closes it. SetIconCollidersActive remembers its choice, so icons added later
 * start with the same collider state. ClearAndHide destroys the icons, forgets the effects and
 * hides the whole HUD; AddEffect or ShowDescription switches it on again.
 */
using System.Collections.Generic;
using UnityEngine;

// The battle HUD's row of terrain effect icons; tapping an icon opens a box naming and
// describing the battle's terrain effects, tapping the box closes it.
public class TerrainEffectHud : MonoBehaviour
{
	public GameObject iconPrefab;
	public Transform iconParent;
	public float iconSpacing = 30f;
	public GameObject descriptionContainer;
	public UILabel nameLabel;
	public UILabel descriptionLabel;

	private List<TerrainEffect> _effects = new List<TerrainEffect>();
	private List<GameObject> _icons = new List<GameObject>();
	private bool _iconCollidersActive = true;

	public bool isDescriptionOpen
	{
		// With no container assigned, the box counts as closed, and CloseDescription does nothing.
		get { return descriptionContainer != null && descriptionContainer.activeSelf; }
	}

	void Awake()
	{
		if (descriptionContainer != null)
		{
			// The box itself is the click target, so a tap anywhere on it closes it; it also
			// starts hidden.
			UIEventListener.Get(descriptionContainer).onClick = X => CloseDescription();
			descriptionContainer.SetActive(false);
		}
	}

	public void AddEffect(TerrainEffect effect)
	{
		if (effect == null)
		{
			return;
		}
		gameObject.SetActive(true);
		_effects.Add(effect);
		GameObject icon = (GameObject)Instantiate(iconPrefab);
		icon.name = effect.name;
		icon.transform.parent = iconParent != null ? iconParent : transform;
		icon.transform.localScale = Vector3.one;
		// Icons are placed by the order they were added: with a spacing of 30, an icon added after
		// two others sits at x = 60.
		icon.transform.localPosition = new Vector3(_icons.Count * iconSpacing, 0f);
		icon.SetActive(true);
		UISprite sprite = icon.GetComponent<UISprite>();
		if (sprite != null && !string.IsNullOrEmpty(effect.icon))
		{
			sprite.spriteName = effect.icon;
		}
		UIEventListener.Get(icon).onClick = X => ToggleDescriptionContainer();
		// A new icon takes the last value given to SetIconCollidersActive (true until it is first
		// called), so icons added while taps are off stay untappable.
		SetColliderActive(icon, _iconCollidersActive);
		_icons.Add(icon);
	}

	public void SetIconCollidersActive(bool active)
	{
		_iconCollidersActive = active;
		_icons.ForEach(X => SetColliderActive(X, active));
	}

	/// <summary>
	/// Unlike CloseDescription, this does not check the labels or the container for null.
	/// </summary>
	public void ShowDescription(string effectName, string effectDescription)
	{
		gameObject.SetActive(true);
		nameLabel.text = effectName;
		descriptionLabel.text = effectDescription;
		descriptionContainer.SetActive(true);
	}

	public void ToggleDescriptionContainer()
	{
		// With no effects there is nothing to list, so the call only makes sure the box is closed.
		if (isDescriptionOpen || _effects.Count == 0)
		{
			CloseDescription();
			return;
		}
		List<string> names = _effects.ConvertAll(X => X.EffectName);
		List<string> texts = _effects.ConvertAll(X => X.EffectDescription);
		// For two effects A and B, the title reads "A, B" and the text is A's description, a line
		// break, then B's.
		ShowDescription(string.Join(", ", names.ToArray()), string.Join("\n", texts.ToArray()));
	}

	public void ClearAndHide()
	{
		_icons.ForEach(X => Destroy(X));
		_icons.Clear();
		_effects.Clear();
		CloseDescription();
		gameObject.SetActive(false);
	}

	private void CloseDescription()
	{
		if (descriptionContainer != null)
		{
			descriptionContainer.SetActive(false);
		}
	}

	private static void SetColliderActive(GameObject icon, bool active)
	{
		Collider c = icon.GetComponent<Collider>();
		if (c != null)
		{
			c.enabled = active;
		}
	}
}

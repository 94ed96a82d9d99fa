using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Container for the credit roll to allow panning the list of credits.
/// </summary>
public class CreditRollContainer : MonoBehaviour {

	[SerializeField]
	private UILabel _titleLabelPrefab;

	[SerializeField]
	private UILabel _nameLabelPrefab;

	[SerializeField]
	private UISprite _separatorSpritePrefab;

	private List<GameObject> _stuff = new List<GameObject>();

	private Vector3 _startLocalPos = Vector3.zero;

	private float _yPos = 0.0f;

	private void Awake() {
		_titleLabelPrefab.gameObject.SetActive(false);
		_nameLabelPrefab.gameObject.SetActive(false);
		_separatorSpritePrefab.gameObject.SetActive(false);
		_startLocalPos = transform.localPosition;
	}

	/// <summary>
	/// Clears everything out and resets local position.
	/// </summary>
	public void Clear() {
		transform.localPosition = _startLocalPos;

		// Destroy all children that we've creatd.
		_stuff.ForEach(X => Destroy(X));
		_stuff.Clear();
		_yPos = 0.0f;
	}

	/// <summary>
	/// Adds the stuff.
	/// </summary>
	public void AddStuff(EndingScreen.CreditRollData rollData) {
		// Add the title.
		UILabel label = InstantiateWidget(_titleLabelPrefab, _yPos);
		label.text = rollData.Title;

		// Add names under title, if there are any.
		if (rollData.Names.Count > 0) {
			_yPos += label.height;
			
			UISprite sprite = InstantiateWidget(_separatorSpritePrefab, _yPos);
			_yPos += sprite.height;

			foreach (string name in rollData.Names) {
				label = InstantiateWidget(_nameLabelPrefab, _yPos);
				label.text = name;
				_yPos += label.height;
			}
		}

		// Add some padding.
		_yPos += 32.0f;
	}

	public void AddThanksForPlayingLabel() {
		// Add the title.
		_yPos += 250.0f;
		UILabel label = InstantiateWidget(_titleLabelPrefab, _yPos);
		label.text = Language.Get("Credits_Thanks");
		_yPos += label.height;
	}

	/// <summary>
	/// IEnumerator to roll the credits on a scroll.
	/// </summary>
	public IEnumerator RollCredits(float time) {
		if (_stuff.Count == 0) {
			yield break;
		}

		UIWidget widget = transform.GetChild(transform.childCount - 1).GetComponent<UIWidget>();

		// Tween it down.
		Vector3 targetPos = new Vector3(0.0f, -widget.transform.localPosition.y - widget.height);
		iTween.MoveTo(gameObject, iTween.Hash("position", targetPos, "islocal", true, "time", time, "easetype", iTween.EaseType.linear));
		while (gameObject.transform.localPosition != targetPos) {
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Instantiates the widget.
	/// </summary>
	private T InstantiateWidget<T>(T prefab, float y) where T : UIWidget {
		GameObject go = Instantiate(prefab.gameObject) as GameObject;
		go.transform.parent = transform;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = new Vector3(0.0f, -y);
		go.SetActive(true);
		_stuff.Add(go);
		return go.GetComponent<T>();
	}

}

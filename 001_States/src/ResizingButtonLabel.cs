/*
 * Keeps a button sized to its label. The label grows freely with its text, and once it measures
 * wider than _maxWidth it is fixed at that width and wraps onto more lines. Every frame the parent
 * widget's bottom and left anchors are pinned to the label and its collider is resized, so the
 * button follows the label. SetAnchors is an editor context-menu action that sets the pivots and
 * anchors.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof (UILabel))]
public class ResizingButtonLabel : MonoBehaviour {
    UIWidget _buttonParent;
    UILabel _label;
    [SerializeField]
    int _maxWidth = 140;
    string _text = string.Empty;

    [ContextMenu("Set Anchors and Stuff")]
    void SetAnchors() {
        UIWidget widget = transform.parent.GetComponent<UIWidget>();
        _label = GetComponent<UILabel>();
        widget.pivot = UIWidget.Pivot.TopRight;
        _label.pivot = UIWidget.Pivot.TopRight;
        _label.transform.localPosition = new Vector3(-8f, -6f);
        _label.overflowMethod = UILabel.Overflow.ResizeFreely;
        _label.alignment = NGUIText.Alignment.Center;

        widget.topAnchor.target = widget.transform.parent;
        // Top and right follow the widget's parent, while bottom and left wrap the label with 6
        // and 8 units of padding.
        widget.topAnchor.Set(0f, 12f);
        widget.rightAnchor.target = widget.transform.parent;
        widget.rightAnchor.Set(1f, -8f);
        widget.bottomAnchor.target = _label.transform;
        widget.bottomAnchor.Set(0f, -6f);
        widget.leftAnchor.target = _label.transform;
        widget.leftAnchor.Set(0f, -8f);
    }

    void Awake() {
        _label = GetComponent<UILabel>();
        _buttonParent = transform.parent.GetComponent<UIWidget>();
        CheckLabelWidth();
    }

    void ChangedLanguage() {
        // Rechecks only after Awake has cached the label.
        if (_label != null) {
            CheckLabelWidth();
        }
    }

    void OnEnable() {
        CheckLabelWidth();
    }

    void Update() {
        UpdateParentButtonAnchors();
    }

    void CheckLabelWidth() {
        StartCoroutine(UpdateLabelWidth());
    }

    IEnumerator UpdateLabelWidth() {
        _text = _label.text;
        _label.overflowMethod = UILabel.Overflow.ResizeFreely;
        _label.ResetAndUpdateAnchors();
        // Measured at end of frame, after layout with the new text. E.g. a 200 wide label with the
        // default 140 becomes 140 wide and taller.
        yield return new WaitForEndOfFrame();

        if (_label.width > _maxWidth) {
            _label.overflowMethod = UILabel.Overflow.ResizeHeight;
            _label.width = _maxWidth;
            _label.ResetAndUpdateAnchors();
        }
    }

    void UpdateParentButtonAnchors() {
        _buttonParent.bottomAnchor.target = _label.transform;
        _buttonParent.bottomAnchor.Set(0f, -6f);
        _buttonParent.leftAnchor.target = _label.transform;
        _buttonParent.leftAnchor.Set(0f, -8f);

        _buttonParent.UpdateAnchors();
        _buttonParent.ResizeCollider();
    }
}

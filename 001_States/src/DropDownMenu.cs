/*
 * Builds and maintains an NGUI drop-down list. Create makes a GameObject with a UIPanel and a
 * full-screen blocker widget. Populate spawns one button per helper, stacked from _globalPos in
 * steps of _buttonOffset. UpdateList then reuses, trims or adds buttons to match a new list.
 * Clicks on the blocker, outside any button, run the callback. Populate must run before UpdateList
 * or any click handling, because it registers OnClick and records the delegate name and target
 * that later buttons reuse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DropDownMenu : MonoBehaviour
{
    private Action _callback;

    private List<PlayerDropDownHelper> _currentHelpers = new List<PlayerDropDownHelper>();
    private List<JalririaSimpleButton> _buttons = new List<JalririaSimpleButton>();
    private UIWidget.Pivot _pivot = UIWidget.Pivot.Center;
    private string _buttonDelegate = string.Empty;
    private MonoBehaviour _buttonTarget;

    private GameObject _dropDownButtonPrefab;

    private GameObject _inputBlocker;

    private Vector3 _globalPos;
    private Vector2 _buttonOffset;

    /// <summary>
    /// The blocker gets a 10000x10000 widget with an auto-sized BoxCollider at depth -1, so it sits
    /// under the buttons and catches clicks elsewhere. The callback stays inert until Populate
    /// hooks OnClick to it.
    /// </summary>
    public static DropDownMenu Create(string name, UIWidget.Pivot pivot, GameObject buttonPrefab, Vector3 globalPos, Vector2 buttonOffset, int panelDepth, Action callback)
    {
        GameObject tmpGO = new GameObject(name);
        DropDownMenu handler = tmpGO.AddComponent<DropDownMenu>();
        handler._pivot = pivot;
        handler._dropDownButtonPrefab = buttonPrefab;
        handler._buttonOffset = buttonOffset;
        handler._globalPos = globalPos;

        UIPanel panel = tmpGO.AddComponent<UIPanel>();
        panel.depth = panelDepth;

        handler._inputBlocker = new GameObject("blocker");
        handler._inputBlocker.transform.parent = tmpGO.transform;
        handler._inputBlocker.transform.localPosition = Vector3.zero;

        UIWidget widget = handler._inputBlocker.AddComponent<UIWidget>();
        NGUITools.AddMissingComponent<BoxCollider>(widget.gameObject);
        widget.autoResizeBoxCollider = true;
        widget.width = 10000;
        widget.height = 10000;
        widget.depth = -1;
        handler._callback = callback;

        return handler;
    }

    public void Clear()
    {
        foreach(JalririaSimpleButton button in _buttons)
        {
            Destroy(button.gameObject);
        }

        _buttons.Clear();
    }

    public void Populate(List<PlayerDropDownHelper> helpers, string del, MonoBehaviour sender)
    {
        _buttons = new List<JalririaSimpleButton>();

        _currentHelpers = helpers;
        _buttonDelegate = del;
        _buttonTarget = sender;

        // Destroying the old listener drops every handler on it. The -= then += below leaves
        // OnClick registered exactly once on the fresh listener.
        UIEventListener listener = _inputBlocker.GetComponent<UIEventListener>();

        if(listener != null)
        {
            DestroyImmediate(listener);
        }

        for(int i = 0; i < helpers.Count; i++)
        {
            AddNewButton(i, _currentHelpers[i], _buttonDelegate, _buttonTarget);
        }

        UIEventListener.Get(_inputBlocker).onClick -= OnClick;
        UIEventListener.Get(_inputBlocker).onClick += OnClick;
    }

    private GameObject AddNewButton(int i, PlayerDropDownHelper helper, string del, MonoBehaviour sender)
    {
        GameObject newButtonObj = NGUITools.AddChild(this.gameObject, _dropDownButtonPrefab);
        JalririaSimpleButton simpleBtn = newButtonObj.GetComponent<JalririaSimpleButton>();
        NewPlayerDropdownButton dropDownBtn = newButtonObj.GetComponent<NewPlayerDropdownButton>();

        // A prefab without JalririaSimpleButton is still created and returned, but it is not
        // tracked, positioned or bound. When it is present, NewPlayerDropdownButton is assumed to
        // be on the same object.
        if(simpleBtn != null)
        {
            _buttons.Add(simpleBtn);

            newButtonObj.transform.position = _globalPos;
            // Buttons start one step away from the anchor. With offset (0,-40), i=0 lands 40 below
            // _globalPos and i=2 lands 120 below. Depth i+1 keeps every button above the blocker
            // at -1.
            newButtonObj.transform.localPosition += (Vector3)(_buttonOffset * (i + 1));
            NGUITools.AdjustDepth(newButtonObj, i + 1);

            dropDownBtn.UpdateButton(_pivot, helper);
            simpleBtn.SetClickDelegate(del, sender, new object[] { helper.text });
        }

        return newButtonObj;
    }

    private void UpdateButton(int i, PlayerDropDownHelper helper, string del, MonoBehaviour sender)
    {
        JalririaSimpleButton simpleBtn = _buttons[i];
        simpleBtn.SetClickDelegate(del, sender, new object[] { helper.text });

        NewPlayerDropdownButton dropDownBtn = simpleBtn.GetComponent<NewPlayerDropdownButton>();
        dropDownBtn.UpdateButton(_pivot, helper);
    }

    public void UpdateList(List<PlayerDropDownHelper> newHelpers, Vector3 globalPos)
    {
        if(!NeedsUpdate(newHelpers))
        {
            return;
        }

        _currentHelpers = newHelpers;

        for(int i = 0; i < _buttons.Count && i < _currentHelpers.Count; i++)
        {
            UpdateButton(i, _currentHelpers[i], _buttonDelegate, _buttonTarget);
        }

        // childCount includes the blocker, hence the +1. Example: with 6 children and 3 helpers,
        // the last two children are removed. Unparenting first makes childCount drop right away,
        // since Destroy only takes effect at the end of the frame.
        while(transform.childCount > _currentHelpers.Count + 1)
        {
            Transform childTrans = transform.GetChild(transform.childCount - 1);
            childTrans.transform.parent = null;
            _buttons.Remove(childTrans.GetComponent<JalririaSimpleButton>());
            Destroy(childTrans.gameObject);
        }

        // childCount-1 is the current number of buttons, so new ones start at that index. Example:
        // with 3 children and 4 helpers, buttons 2 and 3 are added.
        for(int i = transform.childCount - 1; i < _currentHelpers.Count; i++)
        {
            AddNewButton(i, _currentHelpers[i], _buttonDelegate, _buttonTarget);
        }
    }

    /// <summary>
    /// Returns true when the counts differ or when any new helper has no ContentEquals match in the
    /// current list. The same contents in a different order return false.
    /// </summary>
    private bool NeedsUpdate(List<PlayerDropDownHelper> newHelpers)
    {
        if(newHelpers.Count != _currentHelpers.Count)
        {
            return true;
        }

        foreach(PlayerDropDownHelper helper in newHelpers)
        {
            if(_currentHelpers.Find(X => X.ContentEquals(helper)) == null)
            {
                return true;
            }
        }

        return false;
    }

    public void OnClick(GameObject obj)
    {
        if(obj == _inputBlocker)
        {
            _callback();
            // The tap sound plays only for blocker clicks, after the callback has run.
            MediaLibrary.Instance.PlayTapSound();
        }
    }

}

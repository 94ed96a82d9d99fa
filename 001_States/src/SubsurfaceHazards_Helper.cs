/*
 * Holds the table and chair transforms that the sinking effect moves, and records each one's
 * starting local position on Awake.
 */
using UnityEngine;
using System;

[Serializable]
public class SubsurfaceHazards_HelperData {

    public Transform Transform;
    public Vector3 StartPosition = Vector3.zero;

    /// <summary>
    /// Both properties read Transform directly, so Transform must be assigned in the inspector.
    /// </summary>
    public Vector3 LocalPosition { get { return Transform.localPosition; } }
    public GameObject GameObject { get { return Transform.gameObject; } }
}

public class SubsurfaceHazards_Helper : MonoBehaviour {

    public SubsurfaceHazards_HelperData TableHelper;
    public SubsurfaceHazards_HelperData[] ChairHelpers;

    private void Awake() {
        TableHelper.StartPosition = TableHelper.LocalPosition;
        foreach (var data in ChairHelpers) {
            data.StartPosition = data.LocalPosition;
        }
    }
}

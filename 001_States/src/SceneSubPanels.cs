/*
 * Holds assignable references to the main, chair and master panels.
 */
using UnityEngine;

public class SceneSubPanels : MonoBehaviour {
    public UIPanel mainPanel;
    public UIPanel chairPanel;
    public UIPanel masterPanel;
}

/*
 * Only logs a debug message each time it is enabled or disabled.
 */
using UnityEngine;

public class QuestDoneScreen : MonoBehaviour
{
    void OnEnable()
    {
        Debug.Log("Enabled");
    }

    void OnDisable()
    {
        Debug.Log("Disabled");
    }
}

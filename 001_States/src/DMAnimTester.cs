/*
 * A debug helper that steps the dungeon master through every mood, one every three seconds,
 * forever.
 */
using System;
using System.Collections;
using UnityEngine;

public class DMAnimTester : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(Test());
    }

    IEnumerator Test()
    {
        int i = 0;
        int max = Enum.GetValues(typeof(DungeonMasterAnimationController.DmMood)).Length;
        while (true)
        {
            yield return new WaitForSeconds(3);
            var mood = (DungeonMasterAnimationController.DmMood)i;
            Debug.Log("Playing animation: " + mood);
            DungeonMasterAnimationController.Instance.ChangeMood(mood);

            // Wraps the index, which assumes mood values run from 0 upward: with 5 moods, 4
            // becomes 5 and wraps to 0.
            i = (int)Mathf.Repeat(++i, max);
        }
    }

}

/*
 * Advances the current secret encounter according to its quest state each time the panel is
 * enabled. An ongoing encounter moves past at most one finished sub-encounter per call and is
 * marked Completed once its index passes the last one. Each other handled state switches to the
 * background panel and then lets the encounter update itself; Delivered first runs its completion
 * step. Disabling the panel resets the dungeon master's mood.
 */
using System;
using UnityEngine;

public class SecretEncounterScreen : MonoBehaviour
{
    ChatBalloon chatBalloon = null;

	void OnEnable ()
	{
		UpdateState();
	}

	public void UpdateState()
	{
		SecretEncounter secretEncounter = GameManager.Instance.currentSecretEncounter;
		if (secretEncounter.questState == SecretEncounterState.OnGoing)
		{


			// While sub-encounters remain, the background panel is not triggered.
			if (secretEncounter.subIndex < secretEncounter.subEncounters.Count)
			{
				if (secretEncounter.subEncounters[secretEncounter.subIndex].encounterState == SubEncounterState.Done)
				{
					secretEncounter.subIndex++;
					secretEncounter.UpdateQuestState();

				}
				else
				{
					secretEncounter.UpdateQuestState();
				}
			}
			else
			{
				ScreenHelper.Instance.Trigger(PanelStates.Background);
				secretEncounter.questState = SecretEncounterState.Completed;
				secretEncounter.UpdateQuestState();
			}
			return;
		}
		
		if (secretEncounter.questState == SecretEncounterState.Started)
		{
			ScreenHelper.Instance.Trigger(PanelStates.Background);
			secretEncounter.UpdateQuestState();
			return;
		}
		
		if (secretEncounter.questState == SecretEncounterState.Delivered)
		{
			ScreenHelper.Instance.Trigger(PanelStates.Background);
			
			secretEncounter.QuestCompleteAndDelivered();
			secretEncounter.UpdateQuestState();
			return;
		} 
		if(secretEncounter.questState == SecretEncounterState.Completed)
		{
			ScreenHelper.Instance.Trigger(PanelStates.Background);
			secretEncounter.UpdateQuestState();
			return;
		}
		
		if (secretEncounter.questState == SecretEncounterState.questHelpPartyAnimation)
		{
			ScreenHelper.Instance.Trigger(PanelStates.Background);
			secretEncounter.UpdateQuestState();
		}
	}

	void OnDisable()
	{
		DungeonMasterAnimationController.Instance.ChangeMoodToDefault();

	    if( chatBalloon != null ) {
	        chatBalloon.Destroy();
	        chatBalloon = null;
	    }
    }
}

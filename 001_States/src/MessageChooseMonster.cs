/*
 * Carries a monster index and sends itself to "chooseMonster" listeners as soon as it is
 * constructed.
 */
using UnityEngine;

public class MessageChooseMonster : Message
{
    public int index;

	public MessageChooseMonster(int index)
    {
        this.index = index;
		SendMessage("chooseMonster");
	}
}

/*
 * Carries a player index and sends itself to "choosePlayer" listeners as soon as it is
 * constructed.
 */
using UnityEngine;

public class MessageChoosePlayer : Message
{
    public int index;

    public MessageChoosePlayer(int index)
    {
        this.index = index;
        SendMessage("choosePlayer");
    }
}

/*
 * Base for messages that route themselves through Messenger when SendMessage is called.
 */
using UnityEngine;

public class Message
{

	public string listenerType;
	public string functionName;

	public Message ()
    {

	}

	public void SendMessage(string type)
    {
		listenerType = type;
		functionName = "_";
		// Drops the first seven characters of the type name, so MessageChooseMonster invokes a
		// method named "_ChooseMonster" on each listener.
		functionName += this.GetType ().ToString().Substring(7);
		Messenger.Send (this);
	}
}

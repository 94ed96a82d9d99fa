/*
 * Carries an id and sends itself to "test" listeners as soon as it is constructed.
 */
using UnityEngine;

public class MessageTest : Message {

	public int id;

	public MessageTest(int id)
    {
        this.id = id;

        SendMessage("test");
	}
}

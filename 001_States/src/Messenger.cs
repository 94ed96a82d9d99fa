/*
 * Static registry mapping a listener-type string to the GameObjects that listen for it; Send
 * invokes the message's functionName on each registered object through Unity's SendMessage,
 * passing the message itself as the argument.
 */
using UnityEngine;
using System.Collections;

public class Messenger
{

    // map of listeners
    private static Hashtable listeners = new Hashtable();

    public static void Listen(string listenerType, GameObject go)
    {
        if (listeners[listenerType] == null)
        {
            listeners[listenerType] = new ArrayList();
        }

        // Add the item only if it doesn't already exist in the list.
        var list = (ArrayList)listeners[listenerType];
        if (!list.Contains(go))
            list.Add(go);
    }
	
	public static void Listen(string listenerType, Component component)
    {
		Listen(listenerType, component.gameObject);
	}

    public static void StopListen(string listenerType, GameObject go)
    {
        var list = (ArrayList)listeners[listenerType];
        if (list != null)
            list.Remove(go);
    }

    public static void Send(Message msg)
    {
        if (listeners[msg.listenerType] != null)
        {
            foreach (GameObject go in (ArrayList)listeners[msg.listenerType])
            {
                // Destroyed objects test false and are skipped, but they stay listed until
                // StopListen removes them; DontRequireReceiver lets objects without the method be
                // passed over with no error.
                if (go) go.SendMessage(msg.functionName, msg, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

}

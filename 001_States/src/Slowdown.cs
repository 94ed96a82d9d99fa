using UnityEngine;
using System.Threading;

//Used for testing device long frame times.
public class Slowdown : MonoBehaviour {
    public int milliseconds = 0;

    void Update() {
        Thread.Sleep(milliseconds);
    }
}

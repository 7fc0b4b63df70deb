// Stand-in of the Loom plug-in: actions queued from any thread run on the player's main thread.
using System;
using UnityEngine;

public class Loom : MonoBehaviour
{
    public static void QueueOnMainThread(Action action)
    {
        Player.Post(action);
    }
}

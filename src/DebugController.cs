/*
 * Forwards messages to Unity's Debug.Log only while a GameState instance exists and debugging is
 * enabled.
 */
using UnityEngine;


public class DebugController {



    public static void Log(string log)
    {
        if (GameState.Instance && GameState.IsDebuggingEnabled)
            Debug.Log(log);
    }

    public static void Log(string log, Object context)
    {
        if (GameState.Instance && GameState.IsDebuggingEnabled)
            Debug.Log(log, context);
    }

}

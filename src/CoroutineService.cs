/*
 * Lets static code run Unity coroutines and wait on dialogs and game events. CoroutineService
 * starts routines on a hidden MonoBehaviour that is made on first use and kept across scene loads.
 * CoroutineHelper's routines show a dialog or wait for a named event, and WaitForGameEvent
 * registers its listener with the EventManager when it is constructed and drops it on the first
 * event.
 */
using System;
using System.Collections;
using GameCore;
using UnityEngine;

/// <summary>
/// Runs coroutines of static code on a persistent runner object.
/// </summary>
public static class CoroutineService
{
    private class Runner : MonoBehaviour
    {
    }

    private static Runner runner;

    public static void Start(IEnumerator routine)
    {
        // Unity's bool test is also false for a destroyed runner, so a new runner object is made
        // in that case too.
        if (!runner)
        {
            GameObject go = new GameObject("CoroutineService");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }
        runner.StartCoroutine(routine);
    }
}

public class CoroutineHelper
{
    public static IEnumerator Task_Dialog(DialogStyle style, string message, Action<string> onResult = null)
    {
        string answer = null;
        Single<UIHandler>.Instance.ShowDialog(style, string.Empty, message, delegate(string _answer)
        {
            answer = _answer;
        }, true, string.Empty);
        // Checks once a frame, and only the dialog callback sets answer.
        while (answer == null)
        {
            yield return null;
        }
        if (onResult != null)
        {
            onResult(answer);
        }
    }

    public static IEnumerator Task_LocalizeDialog(DialogStyle style, string key, Action<string> onResult = null)
    {
        return Task_Dialog(style, Localization.Get(key), onResult);
    }

    public static IEnumerator WaitEvent(string eventName, Action<JsonData> onEvent = null)
    {
        WaitForGameEvent<object> wait = new WaitForGameEvent<object>(eventName);
        yield return wait;
        if (onEvent != null)
        {
            // The event argument is passed on only if it is JsonData, and any other argument gives
            // null.
            onEvent(wait.arg as JsonData);
        }
    }
}

/// <summary>
/// Yields until the named game event is sent; its argument is kept in arg.
/// </summary>
public class WaitForGameEvent<T> : CustomYieldInstruction
{
    public T arg;

    private string eventName;
    private bool received;

    public WaitForGameEvent(string eventName)
    {
        this.eventName = eventName;
        // Listening starts at construction, so an event sent before the object is made is missed.
        Single<EventManager>.Instance.AddListener(eventName, OnEvent);
    }

    private void OnEvent(object obj)
    {
        // The method group builds an equal delegate, so this removes the one added in the
        // constructor, and the wait answers one event only.
        Single<EventManager>.Instance.RemoveListener(eventName, OnEvent);
        arg = (T)obj;
        received = true;
    }

    public override bool keepWaiting
    {
        get { return !received; }
    }
}

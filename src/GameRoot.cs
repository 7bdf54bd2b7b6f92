/*
 * Starts the game from the scene's first object: SDK hooks, static data and services come up in a
 * fixed order, and pause and quit are passed on to SDKManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The start: the first object of the scene.
/// </summary>
public class GameRoot : MonoBehaviour
{
    private List<Service> services = new List<Service>();

    private void Start()
    {
        // Keeps this object across scene loads.
        DontDestroyOnLoad(gameObject);
        SDKManager.OnWillInitGame();
        StaticDatar.Load();
        // Each service type needs a parameterless constructor, and all services launch before any
        // is told that the static data is loaded.
        foreach (Type type in SDKManager.NeedService())
        {
            services.Add((Service)Activator.CreateInstance(type));
        }
        foreach (Service service in services)
        {
            service.OnLaunch();
        }
        foreach (Service service in services)
        {
            service.OnStaticDataLoaded();
        }
        SDKManager.OnGameLogicAwake();
        SDKManager.OnGameRoot();
    }

    private void OnApplicationPause(bool paused)
    {
        // Only a resume is passed on, and a pause does nothing.
        if (!paused)
        {
            SDKManager.OnApplicationResume();
        }
    }

    private void OnApplicationQuit()
    {
        SDKManager.OnWillCloseGame();
    }
}

// The loader creates the mod that this attribute names.
[assembly: MelonLoader.MelonInfo(typeof(LaundryApp.Core), "LaundryApp", "1.0.0")]

namespace LaundryApp;

using MelonLoader;
using UnityEngine;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI.Phone;
using System.Collections;
using Il2CppScheduleOne.UI;

/// <summary>
/// Loader entry point. It keeps at most one LaundryApp for each Main scene load and tears it down
/// when the Menu scene loads.
/// </summary>
public class Core : MelonMod
{
    /// <summary>
    /// Set once in OnInitializeMelon. The rest of the mod reaches the logger through it.
    /// </summary>
    public static Core Instance { get; private set; }

    /// <summary>
    /// Set when Main loads and cleared when Menu loads. Loading Main twice with no Menu in between
    /// does not start a second wait or build a second app.
    /// </summary>
    private bool _initialized = false;
    private LaundryApp _laundryApp;
    private object _initializeRoutine;

    public override void OnInitializeMelon()
    {
        Instance = this;
        Settings.Initialize();
        LoggerInstance.Msg("Core: loaded");
    }

    public override void OnSceneWasLoaded(int buildIndex, string sceneName)
    {
        if (sceneName == "Menu")
        {
            _initialized = false;
            // A Main load whose phone UI never appeared leaves its wait running; a later Main
            // starts its own.
            if (_initializeRoutine != null) MelonCoroutines.Stop(_initializeRoutine);
            _laundryApp?.Cleanup();
            _laundryApp = null;
            return;
        }
        if (sceneName == "Main" && !_initialized)
        {
            _initialized = true;
            // The handle is kept so a later Menu load can stop a wait that is still polling.
            _initializeRoutine = MelonCoroutines.Start(InitializeLaundryApp());
        }
    }

    private IEnumerator InitializeLaundryApp()
    {
        var attempts = 0;
        // Polls every 0.1 s until both phone singletons exist. There is no timeout, so it waits as
        // long as the scene stays loaded.
        while (!PlayerSingleton<HomeScreen>.InstanceExists || !PlayerSingleton<AppsCanvas>.InstanceExists)
        {
            // Logs on attempts 1, 51, 101 and so on, which is about every five seconds. For
            // example, attempt 51 prints elapsed=5s.
            if (++attempts % 50 == 1)
            {
                LoggerInstance.Msg($"Core: waiting for phone UI, elapsed={attempts * 0.1f:F0}s");
            }
            yield return new WaitForSeconds(0.1f);
        }

        try
        {
            LoggerInstance.Msg("Core: phone UI ready, creating app");
            var laundryApp = new LaundryApp();
            laundryApp.Initialize();
            // Assigned only when the constructor and Initialize did not throw. A failed app is
            // never updated or cleaned up.
            _laundryApp = laundryApp;
            LoggerInstance.Msg("Core: initialized successfully");
        }
        catch (System.Exception e)
        {
            LoggerInstance.Error($"Core: failed to initialize, error={e.Message}");
            LoggerInstance.Error($"Core: stack trace={e.StackTrace}");
        }
    }

    public override void OnUpdate()
    {
        // Stays null until the wait finishes, so per-frame updates start only once the phone UI
        // exists.
        _laundryApp?.Update();
    }
}

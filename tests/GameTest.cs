using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.UI.Phone;
using MelonLoader;
using UnityEngine.UI;
using Xunit;

// The game, the loader and the mod are one set of statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LaundryApp.Tests;

/// <summary>
/// Loads the mod once through the loader stand-in, as the game's loader does; each test plays on a new scene Main,
/// as the player, and leaves through scene Menu with the preferences as the mod created them.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected const string Form = "LaundryApp/OperationsForm/";
    protected const string Rows = "LaundryApp/BusinessListScroll/Viewport/Content/";
    protected static readonly string LoadLog;
    protected static readonly Dictionary<string, object> LoadedPreferences;
    private static readonly MelonPreferences_Category s_preferences;
    protected readonly StringWriter Log = new();

    static GameTest()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var log = new StringWriter();
        Console.SetOut(log);
        MelonLoaderHost.LoadMod(Path.Combine(AppContext.BaseDirectory, "LaundryApp.dll"));
        LoadLog = log.ToString();
        s_preferences = MelonPreferences.GetCategory("LaundryApp");
        LoadedPreferences = s_preferences.Entries.ToDictionary(entry => entry.Identifier, entry => entry.BoxedValue);
    }

    protected GameTest()
    {
        Console.SetOut(Log);
        Game.LoadScene("Main");
        Frames(1);
    }

    public void Dispose()
    {
        Game.LoadScene("Menu");
        foreach (var (name, value) in LoadedPreferences) Set(name, value);
    }

    protected static MoneyManager Money => NetworkSingleton<MoneyManager>.Instance;
    protected static Phone Phone => PlayerSingleton<Phone>.Instance;
    protected static bool IsAppOpen => Game.Find("LaundryApp") != null;
    protected static InputField Amount => Game.Find(Form + "AmountInput").GetComponent<InputField>();
    protected static Dropdown Dropdown => Game.Find(Form + "BusinessDropdown").GetComponent<Dropdown>();
    protected static Image StartButton => Game.Find(Form + "StartButton").GetComponent<Image>();

    protected static void Frames(int count)
    {
        for (var i = 0; i < count; i++) MelonLoaderHost.Frame(0.1f);
    }

    protected static void Set(string preference, object value) => s_preferences.GetEntry(preference).BoxedValue = value;

    protected static void Tap(string path) => Game.Find(path).GetComponent<Button>().onClick.Invoke();

    protected static string TextAt(string path) => Game.Find(path)?.GetComponent<Text>().text;

    protected static void OpenApp()
    {
        Phone.SetIsOpen(true);
        Tap("LaundryAppIcon");
        Frames(1);
    }

    protected static void Launder(string amount)
    {
        Amount.text = amount;
        Tap(Form + "StartButton");
    }
}

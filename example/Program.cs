// The host: starts the game stand-in, loads the mod as the loader does, loads scene Main, then carries out one player
// command a line from standard input (see the README) until the input ends. Each command is followed by one frame.
using System;
using System.Globalization;
using System.IO;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.UI.Phone;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;

// The mod is loaded before any scene, so it is already in place when LoadScene raises the
// scene-loaded event for Main.
MelonLoaderHost.LoadMod(Path.Combine(AppContext.BaseDirectory, "LaundryApp.dll"));
Game.LoadScene("Main");
// One 0.1-second frame lets the mod act on the new scene before the first command is read.
MelonLoaderHost.Frame(0.1f);

for (string line; (line = Console.ReadLine()) != null;)
{
    // Splits into at most three parts: the command, one argument, and the rest kept whole with its
    // spaces. So "own 5000 Corner Laundromat" gives capacity 5000 and the name "Corner
    // Laundromat".
    var words = line.Trim().Split(' ', 3);
    var rest = words.Length > 2 ? words[2] : "";
    var frames = 1;
    try
    {
        switch (words[0])
        {
            // Here and under default, continue goes straight to the next input line, so a blank or
            // unknown command runs no frame.
            case "":
                continue;
            case "cash":
                // A missing or malformed number throws; the catch below reports it and the frame
                // still runs.
                NetworkSingleton<MoneyManager>.Instance.cashBalance = Number(words[1]);
                break;
            case "bank":
                NetworkSingleton<MoneyManager>.Instance.onlineBalance = Number(words[1]);
                break;
            case "own":
                Game.Own(Number(words[1]), rest);
                break;
            case "phone":
                var phone = PlayerSingleton<Phone>.Instance;
                phone.SetIsOpen(!phone.IsOpen);
                break;
            case "tap":
                Find<Button>(words[1])?.onClick.Invoke();
                break;
            case "type":
                var field = Find<InputField>(words[1]);
                if (field != null) field.text = rest;
                break;
            case "pick":
                var dropdown = Find<Dropdown>(words[1]);
                // The option index comes from the rest of the line, so "pick path 2" selects the
                // third option.
                if (dropdown != null) dropdown.value = (int)Number(rest);
                break;
            case "home":
                Game.ClickHomeButton();
                break;
            case "esc":
                GameInput.PressEscape();
                break;
            case "wait":
                // Seconds become 0.1-second frames: "wait 1.5" gives 15 frames, and "wait 0" or a
                // negative value gives none.
                frames = (int)MathF.Round(Number(words[1]) * 10);
                break;
            case "minutes":
                Game.PassMinutes((int)Number(words[1]));
                break;
            case "sleep":
                // One frame asleep, so the mod can see the sleep in progress.
                Game.StartSleep();
                MelonLoaderHost.Frame(0.1f);
                Game.WakeUp();
                break;
            case "set":
                // The entry receives the raw text of the rest of the line; no conversion is done
                // here.
                MelonPreferences.GetCategory("LaundryApp").GetEntry(words[1]).BoxedValue = rest;
                break;
            case "scene":
                Game.LoadScene(words[1]);
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine($"unknown command: {words[0]}");
                continue;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine($"cannot do \"{line}\": {e.Message}");
    }
    // Reached after a command that succeeded or failed alike.
    for (var i = 0; i < frames; i++) MelonLoaderHost.Frame(0.1f);
}

// Invariant culture makes "1.5" parse the same under any system locale.
static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

static T Find<T>(string path) where T : Component
{
    var found = Game.Find(path)?.GetComponent<T>();
    // Reports a missing or inactive object, or one without a T, and returns null so the callers
    // above skip the action.
    if (found == null) Console.WriteLine($"no {typeof(T).Name} at {path}");
    return found;
}

static void Show()
{
    var app = Phone.ActiveApp;
    // With an app open, its parent's children are scanned and only the app itself is printed; with
    // none open, every home-screen icon is printed.
    var root = app != null ? app.transform.parent : PlayerSingleton<HomeScreen>.Instance.appIconContainer;
    for (var i = 0; i < root.childCount; i++)
    {
        var child = root.GetChild(i);
        if (app == null || child.gameObject == app) ShowTree(child, child.gameObject.name);
    }
    var money = NetworkSingleton<MoneyManager>.Instance;
    var time = NetworkSingleton<TimeManager>.Instance.CurrentTime;
    // CurrentTime is HHMM, so 1405 prints as 14:05.
    Console.WriteLine($"cash {MoneyManager.FormatAmount(money.cashBalance)}, bank {MoneyManager.FormatAmount(money.onlineBalance)}, time {time / 100}:{time % 100:00}");
}

// Prints each active object by path, with what it shows: a field's text, a dropdown's choice or a text.
static void ShowTree(Transform node, string path)
{
    // An inactive object hides its whole subtree, children included.
    if (!node.gameObject.activeSelf) return;
    var dropdown = node.GetComponent<Dropdown>();
    // An input field's text wins, then a dropdown's selected option, then plain text. A dropdown
    // with no options falls through to a Text on the same object.
    var shown = node.GetComponent<InputField>()?.text
        ?? (dropdown != null && dropdown.options.Count > 0 ? dropdown.options[dropdown.value].text : null)
        ?? node.GetComponent<Text>()?.text;
    Console.WriteLine(shown == null ? path : $"{path}: {shown}");
    for (var i = 0; i < node.childCount; i++)
    {
        ShowTree(node.GetChild(i), path + "/" + node.GetChild(i).gameObject.name);
    }
}

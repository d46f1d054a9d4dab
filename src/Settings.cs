/*
 * Registers a MelonPreferences category with seven boolean entries that control the app's display,
 * auto-laundering and logging. Every property stays null until Initialize runs, so Initialize has
 * to come before any read. Core calls it from OnInitializeMelon.
 */
namespace LaundryApp;

using MelonLoader;

public static class Settings
{
    /// <summary>
    /// Holds the handle from CreateCategory. All entries below belong to this category.
    /// </summary>
    private static MelonPreferences_Category s_category;

    public static MelonPreferences_Entry<bool> ShowProgressCircle { get; private set; }
    public static MelonPreferences_Entry<bool> ProgressCircleColorLerp { get; private set; }
    public static MelonPreferences_Entry<bool> ShowPauseIcon { get; private set; }
    public static MelonPreferences_Entry<bool> AutoCapAmount { get; private set; }
    public static MelonPreferences_Entry<bool> ShowBalanceSummary { get; private set; }
    public static MelonPreferences_Entry<bool> AutoLaunderMorning { get; private set; }
    public static MelonPreferences_Entry<bool> DebugLogging { get; private set; }

    /// <summary>
    /// Each entry takes an identifier, a default, a display name and a description. Auto-launder
    /// and debug logging are off by default, and the display options are mostly on.
    /// </summary>
    public static void Initialize()
    {
        s_category = MelonPreferences.CreateCategory("LaundryApp", "Laundry App Settings");

        ShowProgressCircle = s_category.CreateEntry("ShowProgressCircle", true,
            "Show Progress Circle",
            description: "Show a progress circle per business.");
        ProgressCircleColorLerp = s_category.CreateEntry("ProgressCircleColorLerp", true,
            "Progress Circle Colored",
            description: "Color circles red-to-green by completion.");
        ShowPauseIcon = s_category.CreateEntry("ShowPauseIcon", true,
            "Show Pause Icon",
            description: "Show a pause icon when laundering is paused at 4 AM.");
        AutoCapAmount = s_category.CreateEntry("AutoCapAmount", false,
            "Auto-Cap Amount",
            description: "Pre-fill the max launderable amount.");
        ShowBalanceSummary = s_category.CreateEntry("ShowBalanceSummary", true,
            "Show Balance Summary",
            description: "Show bank balance and expected balance after ops.");
        // OnMinutePass reads this entry, and so do the sleep-start handler and the poll. When it
        // is off, neither trigger launders anything.
        AutoLaunderMorning = s_category.CreateEntry("AutoLaunderMorning", false,
            "Auto-Launder",
            description: "Launder max cash into businesses every 5 min.");
        DebugLogging = s_category.CreateEntry("DebugLogging", false,
            "Debug Logging",
            description: "Log extra info for troubleshooting.");
    }
}

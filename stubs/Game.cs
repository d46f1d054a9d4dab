// Stand-in for the game's own types (Il2CppScheduleOne.*): singletons, phone, money, businesses and their laundering
// operations, clock, sleep, save loading, variables, notifications, HUD and exit input, as far as the mod calls them;
// and Game, which plays the game's part for the host: scenes, the clock, sleep and what the player does. Not the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Property;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.Variables;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Il2CppScheduleOne.DevUtilities
{
    // Each singleton registers itself when its component is added; once its object is destroyed it no longer exists.
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T s_instance;
        public static T Instance => s_instance != null ? s_instance : null;
        public static bool InstanceExists => s_instance != null;
        protected internal override void Awake() => s_instance = (T)this;
    }

    public class NetworkSingleton<T> : Il2CppFishNet.Object.NetworkBehaviour where T : NetworkSingleton<T>
    {
        private static T s_instance;
        public static T Instance => s_instance != null ? s_instance : null;
        public static bool InstanceExists => s_instance != null;
        protected internal override void Awake() => s_instance = (T)this;
    }

    public class PlayerSingleton<T> : MonoBehaviour where T : PlayerSingleton<T>
    {
        private static T s_instance;
        public static T Instance => s_instance != null ? s_instance : null;
        public static bool InstanceExists => s_instance != null;
        protected internal override void Awake() => s_instance = (T)this;
    }
}

namespace Il2CppScheduleOne.UI.Phone
{
    public class Phone : PlayerSingleton<Phone>
    {
        /// <summary>The app that holds the phone's screen, if any.</summary>
        public static GameObject ActiveApp { get; set; }

        public Il2CppSystem.Action closeApps;

        public bool IsOpen { get; private set; }
        public bool IsHorizontal { get; private set; }
        public float LookOffsetMultiplier { get; private set; }

        /// <summary>The player takes the phone out or puts it away; putting it away raises closeApps.</summary>
        public void SetIsOpen(bool open)
        {
            IsOpen = open;
            if (!open) closeApps?.Invoke();
        }

        public void SetIsHorizontal(bool horizontal) => IsHorizontal = horizontal;

        public void SetLookOffsetMultiplier(float multiplier) => LookOffsetMultiplier = multiplier;
    }

    public class HomeScreen : PlayerSingleton<HomeScreen>
    {
        public RectTransform appIconContainer;
        public GameObject appIconPrefab;

        public bool IsOpen { get; private set; } = true;

        public void SetIsOpen(bool open) => IsOpen = open;
    }

    public class AppsCanvas : PlayerSingleton<AppsCanvas>
    {
        public Canvas canvas;

        public bool IsOpen { get; private set; }

        public void SetIsOpen(bool open) => IsOpen = open;
    }
}

namespace Il2CppScheduleOne.UI
{
    public class HUD : Singleton<HUD>
    {
        public OnlineBalanceDisplay OnlineBalanceDisplay;
    }

    public class OnlineBalanceDisplay : MonoBehaviour
    {
        public float Balance { get; private set; }

        public void SetBalance(float balance) => Balance = balance;
    }

    public class GameplayMenu : Singleton<GameplayMenu>
    {
        public Camera OverlayCamera;
    }

    public class NotificationsManager : Singleton<NotificationsManager>
    {
        public void SendNotification(string title, string subtitle, Sprite icon, float duration = 5f, bool playSound = true) =>
            Console.WriteLine($"[Notification] {title}: {subtitle}");
    }
}

namespace Il2CppScheduleOne.Money
{
    public class MoneyManager : NetworkSingleton<MoneyManager>
    {
        public float cashBalance;
        public readonly Il2CppSystem.Collections.Generic.List<Transaction> ledger = new();
        public Sprite LaunderingNotificationIcon;
        public bool HasChanged;

        public float onlineBalance { get; set; }

        public static string FormatAmount(float amount) => "$" + amount.ToString("N0", CultureInfo.InvariantCulture);

        public void ChangeCashBalance(float change, bool visualizeChange = true, bool playCashSound = false) => cashBalance += change;

        public float sync___get_value_onlineBalance() => onlineBalance;

        public void sync___set_value_onlineBalance(float value, bool asServer) => onlineBalance = value;
    }

    public class Transaction
    {
        public readonly string transaction_Name;
        public readonly float total_Amount;

        public Transaction(string transactionName, float unitAmount, float quantity, string transactionNote) =>
            (transaction_Name, total_Amount) = (transactionName, unitAmount * quantity);
    }
}

namespace Il2CppScheduleOne.Property
{
    public class Business : MonoBehaviour
    {
        public static readonly Il2CppSystem.Collections.Generic.List<Business> OwnedBusinesses = new();
        public static Action<LaunderingOperation> onOperationFinished;

        public readonly Il2CppSystem.Collections.Generic.List<LaunderingOperation> LaunderingOperations = new();
        public string PropertyName;
        public float LaunderCapacity;
        public bool HasChanged;

        /// <summary>The amount in the running operations.</summary>
        public float currentLaunderTotal => LaunderingOperations.Sum(op => op.amount);

        /// <summary>What can still be laundered: capacity less the running operations.</summary>
        public float appliedLaunderLimit => LaunderCapacity - currentLaunderTotal;

        public void StartLaunderingOperation(float amount, int minutesSinceStarted = 0)
        {
            LaunderingOperations.Add(new LaunderingOperation(this, amount, minutesSinceStarted));
            HasChanged = true;
        }

        // Not inlined, so that a Harmony patch on it takes effect. Unpatched it only removes the operation.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CompleteOperation(LaunderingOperation op)
        {
            LaunderingOperations.Remove(op);
            HasChanged = true;
        }
    }

    public class LaunderingOperation
    {
        public readonly Business business;
        public readonly float amount;
        public readonly int completionTime_Minutes = 1440;
        public int minutesSinceStarted;

        public LaunderingOperation(Business business, float amount, int minutesSinceStarted) =>
            (this.business, this.amount, this.minutesSinceStarted) = (business, amount, minutesSinceStarted);
    }
}

namespace Il2CppScheduleOne.GameTime
{
    public class TimeManager : NetworkSingleton<TimeManager>
    {
        public Il2CppSystem.Action onMinutePass;

        /// <summary>The time of day as HHMM: 700 is 7:00.</summary>
        public int CurrentTime { get; internal set; } = 700;
    }

    public class SleepController : NetworkSingleton<SleepController>
    {
        public Il2CppSystem.Action OnSleepStart;

        public bool IsSleepInProgress { get; internal set; }
    }
}

namespace Il2CppScheduleOne.Persistence
{
    public class LoadManager : Singleton<LoadManager>
    {
        public bool IsGameLoaded { get; set; }
    }
}

namespace Il2CppScheduleOne.Variables
{
    public class VariableDatabase : NetworkSingleton<VariableDatabase>
    {
        private readonly Dictionary<string, string> _values = new();

        /// <summary>Values are held as text and converted on reading; an unset variable reads as the type's default.</summary>
        public T GetValue<T>(string variableName) => _values.TryGetValue(variableName, out var text)
            ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.CurrentCulture)
            : default;

        public void SetVariableValue(string variableName, string value, bool network = true) => _values[variableName] = value;
    }
}

namespace Il2CppScheduleOne
{
    public class ExitAction
    {
        public bool Used { get; set; }
    }

    public class GameInput : MonoBehaviour
    {
        private static readonly List<(int Priority, ExitDelegate Listener)> s_exitListeners = new();

        /// <summary>Il2Cpp's delegate type for exit listeners: converts from System.Action.</summary>
        public sealed class ExitDelegate
        {
            private readonly Action<ExitAction> _action;

            private ExitDelegate(Action<ExitAction> action) => _action = action;

            public static implicit operator ExitDelegate(Action<ExitAction> action) => new(action);

            public void Invoke(ExitAction exit) => _action(exit);
        }

        public static void RegisterExitListener(ExitDelegate listener, int priority = 0) => s_exitListeners.Add((priority, listener));

        public static void DeregisterExitListener(ExitDelegate listener) => s_exitListeners.RemoveAll(entry => entry.Listener == listener);

        /// <summary>The player presses Escape: listeners hear it from the highest priority down, sharing one ExitAction.</summary>
        public static void PressEscape()
        {
            var exit = new ExitAction();
            foreach (var entry in s_exitListeners.OrderByDescending(entry => entry.Priority).ToArray())
            {
                entry.Listener.Invoke(exit);
            }
        }

        internal static void ClearExitListeners() => s_exitListeners.Clear();
    }

    /// <summary>
    /// The game's part for the host: loading scenes, owning businesses, the clock and sleep, and the player's clicks.
    /// </summary>
    public static class Game
    {
        private static readonly List<GameObject> s_scene = new();
        private static readonly Rect s_homeButtonRect = new(500, 20, 80, 80);

        /// <summary>Leaves the current scene, destroying what it built, then builds Main (Menu has nothing the mod uses).</summary>
        public static void LoadScene(string sceneName)
        {
            s_scene.ForEach(Object.Destroy);
            s_scene.Clear();
            Business.OwnedBusinesses.Clear();
            Phone.ActiveApp = null;
            GameInput.ClearExitListeners();
            if (sceneName == "Main") BuildMain();
            SceneManager.RaiseSceneLoaded(sceneName == "Main" ? 1 : 0, sceneName);
        }

        private static void BuildMain()
        {
            var managers = Root("Managers");
            managers.AddComponent<MoneyManager>();
            managers.AddComponent<TimeManager>();
            managers.AddComponent<SleepController>();
            managers.AddComponent<LoadManager>().IsGameLoaded = true;
            managers.AddComponent<VariableDatabase>();
            managers.AddComponent<NotificationsManager>();
            managers.AddComponent<HUD>().OnlineBalanceDisplay = managers.AddComponent<OnlineBalanceDisplay>();
            managers.AddComponent<GameplayMenu>().OverlayCamera = managers.AddComponent<Camera>();
            managers.AddComponent<EventSystem>();

            var phone = Root("Phone");
            phone.AddComponent<Phone>();
            var homeScreen = Child(phone, "HomeScreen").AddComponent<HomeScreen>();
            homeScreen.appIconContainer = Child(homeScreen.gameObject, "AppIcons").AddComponent<RectTransform>();
            homeScreen.appIconPrefab = Root("AppIcon");
            homeScreen.appIconPrefab.AddComponent<RectTransform>();
            homeScreen.appIconPrefab.AddComponent<Button>();
            Child(homeScreen.appIconPrefab, "Label").AddComponent<Text>();
            Child(Child(homeScreen.appIconPrefab, "Mask"), "Image").AddComponent<Image>();
            Child(homeScreen.appIconPrefab, "Notifications").AddComponent<Image>();

            var appsCanvas = Child(phone, "AppsCanvas").AddComponent<AppsCanvas>();
            appsCanvas.canvas = appsCanvas.gameObject.AddComponent<Canvas>();
            var dealerApp = Child(appsCanvas.gameObject, "DealerManagement").AddComponent<RectTransform>();
            dealerApp.anchorMin = new Vector2(0, 0);
            dealerApp.anchorMax = new Vector2(1, 1);
            dealerApp.sizeDelta = new Vector2(-40, -120);
            dealerApp.anchoredPosition = new Vector2(0, -20);

            var homeButton = Child(phone, "Button");
            homeButton.layer = LayerMask.NameToLayer("Overlay");
            homeButton.AddComponent<Collider>().screenRect = s_homeButtonRect;
        }

        /// <summary>The player now owns a business that can launder up to the given capacity.</summary>
        public static Business Own(float capacity, string name)
        {
            var business = Root(name).AddComponent<Business>();
            business.PropertyName = name;
            business.LaunderCapacity = capacity;
            Business.OwnedBusinesses.Add(business);
            return business;
        }

        /// <summary>
        /// Each minute moves the clock and every operation on, completes finished operations through
        /// Business.CompleteOperation, then raises onMinutePass. The clock holds at 4:00 until the player sleeps.
        /// </summary>
        public static void PassMinutes(int minutes)
        {
            var time = NetworkSingleton<TimeManager>.Instance;
            for (var i = 0; i < minutes; i++)
            {
                if (time.CurrentTime == 400 && !NetworkSingleton<SleepController>.Instance.IsSleepInProgress) return;
                var next = time.CurrentTime + 1;
                time.CurrentTime = next % 100 == 60 ? (next + 40) % 2400 : next;
                foreach (var business in Business.OwnedBusinesses.ToArray())
                {
                    foreach (var op in business.LaunderingOperations.ToArray())
                    {
                        if (++op.minutesSinceStarted >= op.completionTime_Minutes) business.CompleteOperation(op);
                    }
                }
                time.onMinutePass?.Invoke();
            }
        }

        /// <summary>The player goes to sleep: OnSleepStart is raised and IsSleepInProgress holds until WakeUp.</summary>
        public static void StartSleep()
        {
            var sleep = NetworkSingleton<SleepController>.Instance;
            sleep.IsSleepInProgress = true;
            sleep.OnSleepStart?.Invoke();
        }

        /// <summary>The night passes minute by minute until 7:00, then the player is awake.</summary>
        public static void WakeUp()
        {
            var sleep = NetworkSingleton<SleepController>.Instance;
            while (sleep.IsSleepInProgress && NetworkSingleton<TimeManager>.Instance.CurrentTime != 700) PassMinutes(1);
            sleep.IsSleepInProgress = false;
        }

        /// <summary>The player clicks the phone's home button: the pointer moves over it and the left button goes down.</summary>
        public static void ClickHomeButton()
        {
            Input.mousePosition = new Vector3(s_homeButtonRect.x + s_homeButtonRect.width / 2, s_homeButtonRect.y + s_homeButtonRect.height / 2, 0);
            Input.PressMouseButton(0);
        }

        /// <summary>The active object at a path under the home screen's icon container, else under the apps canvas.</summary>
        public static GameObject Find(string path)
        {
            var found = PlayerSingleton<HomeScreen>.Instance?.appIconContainer.Find(path)
                ?? PlayerSingleton<AppsCanvas>.Instance?.canvas.transform.Find(path);
            return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
        }

        private static GameObject Root(string name)
        {
            var root = new GameObject(name);
            s_scene.Add(root);
            return root;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}

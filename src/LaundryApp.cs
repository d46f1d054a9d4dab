/*
 * Adds a phone app for laundering cash through the player's owned businesses. The app opens over
 * the phone's home screen. There the player picks a business and an amount, and starting an
 * operation takes the amount from cash. Auto-launder runs on every fifth minute event or at the
 * start of sleep. For each owned business it puts in floor(min(launder limit, cash)). A Harmony
 * prefix takes the place of Business.CompleteOperation and credits the laundered amount to the
 * online balance. Core builds the app, then calls Initialize, then Open and Close as needed.
 * Cleanup removes the same delegate instances that were stored in fields when they were
 * registered.
 */
namespace LaundryApp;

using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using Il2CppScheduleOne.Property;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Variables;
using Button = UnityEngine.UI.Button;
using GameInput = Il2CppScheduleOne.GameInput;
using UnityEngine.EventSystems;
using HarmonyLib;
using UnityEngine.Events;
using Il2CppFishNet.Object;

public partial class LaundryApp
{
    private readonly App.UI _ui;
    /// <summary>
    /// Created in Initialize. It stays null if the UI did not provide its list container or circle
    /// sprite.
    /// </summary>
    private App.BusinessView _businessView;
    private bool _isOpen;
    private bool _wasPhoneOpen;
    private float _lastRefreshTime;
    private Il2CppSystem.Action _onMinutePassCallback;
    private Il2CppSystem.Action _onSleepStartCallback;
    private Il2CppSystem.Action _closeAppsCallback;
    private GameInput.ExitDelegate _exitListener;
    /// <summary>
    /// Counts minute events from 0 to 4. Every fifth event triggers an auto-launder check.
    /// </summary>
    private int _minutePassCount;
    /// <summary>
    /// The sleep state seen on the last poll. It lets PollSleepStart act only when sleep starts or
    /// ends.
    /// </summary>
    private bool _wasSleepInProgress;
    /// <summary>
    /// Limits auto-launder to one run per sleep. The sleep-start event and the poll can both fire
    /// for the same sleep.
    /// </summary>
    private bool _autoLaunderedThisSleep;
    /// <summary>
    /// Starting at -2 lets the first click through the 2-second debounce: at Time.time 0, 0 - (-2)
    /// = 2, which is not under 2.
    /// </summary>
    private float _lastStartOperationTime = -2f;

    /// <summary>
    /// Indexed the same way as the business dropdown options. Each lookup checks the index against
    /// Count.
    /// </summary>
    private readonly List<Business> _ownedBusinesses = new();
    /// <summary>
    /// Loaded once when the app is built. CheckAutoLaunder falls back to the game's laundering icon
    /// when this is null.
    /// </summary>
    private readonly Sprite _autoLaunderIcon = App.BusinessView.LoadEmbeddedSprite(App.Constants.AUTO_ICON_FILENAME);

    public LaundryApp()
    {
        _ui = new App.UI();
    }

    /// <summary>
    /// The UI must be built before the view, because the view needs the UI's list container and
    /// circle sprite. If either is missing, it returns before any handlers are registered.
    /// </summary>
    public void Initialize()
    {
        _ui.Initialize();

        if (_ui.BusinessListContainer == null || _ui.CircleSprite == null)
        {
            Core.Instance.LoggerInstance.Error("UI components are null, aborting init");
            return;
        }

        _businessView = new App.BusinessView(_ui.BusinessListContainer, _ui.CircleSprite, OnBusinessListItemClicked);
        RegisterEventHandlers();

        Core.Instance.LoggerInstance.Msg("initialized");
    }

    private void RegisterEventHandlers()
    {
        App.UI.RegisterIconClickHandler(OnAppIconClicked);

        _ui.OperationsView?.StartOperationButton?.onClick.AddListener((UnityAction)(System.Action)OnStartOperationClicked);
        _ui.OperationsView?.AmountInput?.onValueChanged.AddListener((UnityAction<string>)(System.Action<string>)(_ => ValidateAmountInput()));
        _ui.OperationsView?.BusinessDropdown?.onValueChanged.AddListener((UnityAction<int>)(System.Action<int>)OnBusinessDropdownChanged);
        _ui.OperationsView?.MaxButton?.onClick.AddListener((UnityAction)(System.Action)OnMaxButtonClicked);

        // Both converted delegates are kept so Cleanup removes the same instances; converting
        // again makes a new Il2Cpp delegate that matches nothing.
        _exitListener = (GameInput.ExitDelegate)(System.Action<Il2CppScheduleOne.ExitAction>)OnExitAction;
        GameInput.RegisterExitListener(_exitListener, 1);

        if (PlayerSingleton<Phone>.InstanceExists)
        {
            // Closes this app whenever the phone closes its apps. The delegate is kept so Cleanup
            // can unsubscribe the same instance.
            _closeAppsCallback = (Il2CppSystem.Action)(System.Action)Close;
            PlayerSingleton<Phone>.Instance.closeApps += _closeAppsCallback;
        }
    }

    /// <summary>
    /// Returns the business's applied launder limit, or 0 for an index outside _ownedBusinesses.
    /// </summary>
    private float GetAvailableCapacity(int dropdownIndex)
    {
        if (dropdownIndex < 0 || dropdownIndex >= _ownedBusinesses.Count) return 0f;
        return _ownedBusinesses[dropdownIndex].appliedLaunderLimit;
    }

    /// <summary>
    /// Takes the floor of the smaller of capacity and cash. For example, a limit of 1500 with cash
    /// of 820.75 gives 820. A missing MoneyManager counts as zero cash, so the result is 0.
    /// </summary>
    private int GetMaxLaunderAmount(int dropdownIndex)
    {
        float available = GetAvailableCapacity(dropdownIndex);
        if (available <= 0f) return 0;

        var moneyManager = NetworkSingleton<MoneyManager>.Instance;
        float playerCash = moneyManager?.cashBalance ?? 0f;

        return Mathf.FloorToInt(Mathf.Min(available, playerCash));
    }

    private void OnAppIconClicked()
    {
        if (_isOpen)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    /// <summary>
    /// Fills the amount box only when the maximum reaches MIN_LAUNDER_AMOUNT. Otherwise the current
    /// text stays.
    /// </summary>
    private void OnMaxButtonClicked()
    {
        var view = _ui?.OperationsView;
        if (view?.BusinessDropdown == null || view?.AmountInput == null) return;

        int businessIndex = view.BusinessDropdown.value;
        int maxAmount = GetMaxLaunderAmount(businessIndex);
        if (maxAmount >= App.Constants.MIN_LAUNDER_AMOUNT)
        {
            view.AmountInput.text = maxAmount.ToString();
        }
    }

    private void OnBusinessDropdownChanged(int index)
    {
        UpdateCapacityDisplay(index);
    }

    /// <summary>
    /// Selects the clicked business in the dropdown. Ignores an index that has no matching option.
    /// </summary>
    private void OnBusinessListItemClicked(int index)
    {
        var view = _ui.OperationsView;
        if (view?.BusinessDropdown == null) return;

        bool validIndex = index >= 0 && index < view.BusinessDropdown.options.Count;
        if (validIndex)
        {
            view.BusinessDropdown.value = index;
        }
    }

    /// <summary>
    /// Each subscription is made at most once while its field is set. If a singleton does not exist
    /// yet, a later call can still subscribe.
    /// </summary>
    private void SubscribeToTimeEvents()
    {
        if (_onMinutePassCallback == null && NetworkSingleton<TimeManager>.InstanceExists)
        {
            // Kept in a field, converted, because Cleanup has to remove the same delegate instance
            // it added.
            _onMinutePassCallback = (Il2CppSystem.Action)(System.Action)(() => OnMinutePass());
            NetworkSingleton<TimeManager>.Instance.onMinutePass += _onMinutePassCallback;
            if (Settings.DebugLogging.Value)
            {
                Core.Instance.LoggerInstance.Msg("auto-launder: subscribed to onMinutePass");
            }
        }

        if (_onSleepStartCallback == null && NetworkSingleton<SleepController>.InstanceExists)
        {
            _onSleepStartCallback = (Il2CppSystem.Action)(System.Action)OnSleepStart;
            NetworkSingleton<SleepController>.Instance.OnSleepStart += _onSleepStartCallback;
            if (Settings.DebugLogging.Value)
            {
                Core.Instance.LoggerInstance.Msg("auto-launder: subscribed to OnSleepStart");
            }
        }
    }

    /// <summary>
    /// Reached from both the sleep event and the poll. The flag makes the second caller return, and
    /// only PollSleepStart clears it when sleep ends.
    /// </summary>
    private void OnSleepStart()
    {
        if (!Settings.AutoLaunderMorning.Value) return;
        if (_autoLaunderedThisSleep) return;

        _autoLaunderedThisSleep = true;
        if (Settings.DebugLogging.Value)
        {
            Core.Instance.LoggerInstance.Msg("auto-launder: sleep started trigger, running auto-launder");
        }
        CheckAutoLaunder();
    }

    /// <summary>
    /// Compares IsSleepInProgress with the last poll. A false-to-true change runs OnSleepStart, and
    /// a true-to-false change rearms the once-per-sleep flag.
    /// </summary>
    private void PollSleepStart()
    {
        if (!NetworkSingleton<SleepController>.InstanceExists) return;

        bool sleepInProgress = NetworkSingleton<SleepController>.Instance.IsSleepInProgress;

        if (sleepInProgress && !_wasSleepInProgress)
        {
            if (Settings.DebugLogging.Value)
            {
                Core.Instance.LoggerInstance.Msg("auto-launder: poll detected sleep start (IsSleepInProgress true)");
            }
            OnSleepStart();
        }
        else if (!sleepInProgress && _wasSleepInProgress)
        {
            _autoLaunderedThisSleep = false;
        }

        _wasSleepInProgress = sleepInProgress;
    }

    /// <summary>
    /// The count does not move while the setting is off. With it on, CheckAutoLaunder runs on
    /// events 5, 10, 15 and so on.
    /// </summary>
    private void OnMinutePass()
    {
        if (!Settings.AutoLaunderMorning.Value) return;

        _minutePassCount++;
        if (_minutePassCount >= 5)
        {
            _minutePassCount = 0;
            CheckAutoLaunder();
        }
    }

    /// <summary>
    /// Skips everything until the game is loaded and the network client is ready. The next trigger
    /// tries again.
    /// </summary>
    private void CheckAutoLaunder()
    {
        if (!NetworkSingleton<TimeManager>.InstanceExists) return;
        if (!Singleton<LoadManager>.InstanceExists || !Singleton<LoadManager>.Instance.IsGameLoaded) return;

        try
        {
            int currentTime = NetworkSingleton<TimeManager>.Instance.CurrentTime;

            var moneyManager = NetworkSingleton<MoneyManager>.Instance;
            if (moneyManager == null)
            {
                Core.Instance.LoggerInstance.Error($"auto-launder: MoneyManager is null, time={currentTime}");
                return;
            }
            if (!moneyManager.IsClientInitialized)
            {
                Core.Instance.LoggerInstance.Warning($"auto-launder: FishNet not ready, will retry next tick, time={currentTime}");
                return;
            }

            var ownedBusinesses = Business.OwnedBusinesses;
            if (ownedBusinesses == null || ownedBusinesses.Count == 0)
            {
                if (Settings.DebugLogging.Value)
                {
                    Core.Instance.LoggerInstance.Msg($"auto-launder: no owned businesses, skipping, time={currentTime}");
                }
                return;
            }

            var varDb = NetworkSingleton<VariableDatabase>.Instance;
            var notifIcon = _autoLaunderIcon ?? moneyManager.LaunderingNotificationIcon;

            int operationsCount = 0;
            float totalAmount = 0f;
            var debugParts = Settings.DebugLogging.Value ? new List<string>() : null;

            for (int i = 0; i < ownedBusinesses.Count; i++)
            {
                Business business = ownedBusinesses[i];
                if (business == null) continue;

                float available = business.appliedLaunderLimit;
                // Cash is read again on every pass because earlier passes deducted from it. For
                // example, cash 3000 with two limits of 2000 gives 2000, then 1000.
                float playerCash = moneyManager.cashBalance;
                int amount = Mathf.FloorToInt(Mathf.Min(available, playerCash));

                if (amount < App.Constants.MIN_LAUNDER_AMOUNT)
                {
                    debugParts?.Add($"{business.PropertyName}(avail=${available:F0})");
                    continue;
                }

                // Cash is taken before the operation is added to the business.
                moneyManager.ChangeCashBalance(-amount, true, true);

                var operation = new LaunderingOperation(business, amount, 0);
                // The operation is built and appended directly, and the business is then marked as
                // changed.
                business.LaunderingOperations.Add(operation);
                business.HasChanged = true;

                operationsCount++;
                totalAmount += amount;

                if (varDb != null)
                {
                    // The counter is read as a float and written back as a string, one higher.
                    float currentStarted = varDb.GetValue<float>("LaunderingOperationsStarted");
                    varDb.SetVariableValue("LaunderingOperationsStarted", (currentStarted + 1f).ToString(), true);
                }

                Singleton<NotificationsManager>.Instance.SendNotification(
                    business.PropertyName,
                    "Auto-laundering <color=#16F01C>" + MoneyManager.FormatAmount(amount) + "</color>",
                    notifIcon,
                    5f,
                    true
                );
            }

            if (operationsCount > 0)
            {
                Core.Instance.LoggerInstance.Msg($"auto-launder: started {operationsCount} operations, total=${totalAmount:F0}, time={currentTime}");
            }
            else if (debugParts?.Count > 0)
            {
                Core.Instance.LoggerInstance.Msg($"auto-launder: all skipped, time={currentTime}, cash=${moneyManager.cashBalance:F0} - {string.Join(", ", debugParts)}");
            }
        }
        catch (System.Exception e)
        {
            Core.Instance.LoggerInstance.Error($"auto-launder: error={e.Message}");
        }
    }

    private void UpdateCapacityDisplay(int businessIndex)
    {
        if (businessIndex < 0 || businessIndex >= _ownedBusinesses.Count) return;
        ValidateAmountInput();
    }

    /// <summary>
    /// Shows or hides the balance row and then computes the estimate. The estimate adds up every
    /// pending operation across owned businesses.
    /// </summary>
    private void UpdateBalanceSummary()
    {
        bool hasBusinesses = _ownedBusinesses.Count > 0;
        bool showSummary = hasBusinesses && Settings.ShowBalanceSummary.Value;

        // show/hide the row, shorten the business list accordingly
        if (_ui.BalanceSummaryRow != null)
        {
            _ui.BalanceSummaryRow.SetActive(showSummary);
        }
        if (_ui.BusinessListScrollRect != null)
        {
            // Upper anchor of the list: 0.74 with the summary showing, 0.79 with businesses but no
            // summary, 0.89 with no businesses.
            float listBottom = hasBusinesses
                ? (showSummary ? 0.74f : 0.79f)
                : 0.89f;
            _ui.BusinessListScrollRect.anchorMax = new Vector2(0.92f, listBottom);
        }

        if (!showSummary) return;

        var moneyManager = NetworkSingleton<MoneyManager>.Instance;
        if (moneyManager == null) return;

        float onlineBalance = moneyManager.onlineBalance;

        // bank balance
        if (_ui.BalanceText != null)
        {
            _ui.BalanceText.text = $"<color={App.Constants.COLOR_ONLINE_BALANCE_BLUE}>${onlineBalance:N0}</color>";
        }

        // estimated balance after pending operations complete
        float pendingAmount = 0f;
        // The longest remaining time over all operations, so the label shows when the last one
        // finishes.
        int maxMinutesRemaining = 0;
        var businesses = Business.OwnedBusinesses;
        if (businesses != null)
        {
            for (int i = 0; i < businesses.Count; i++)
            {
                var b = businesses[i];
                if (b == null) continue;
                var ops = b.LaunderingOperations;
                for (int j = 0; j < ops.Count; j++)
                {
                    var op = ops[j];
                    if (op == null) continue;
                    pendingAmount += op.amount;
                    int remaining = op.completionTime_Minutes - op.minutesSinceStarted;
                    if (remaining > maxMinutesRemaining) maxMinutesRemaining = remaining;
                }
            }
        }
        bool hasPending = pendingAmount > 0f;

        if (_ui.ExpectedBalanceText != null)
        {
            if (hasPending)
            {
                // show remaining time on left, pending total + arrow on right
                int hours = maxMinutesRemaining / 60;
                int minutes = maxMinutesRemaining % 60;
                // Shows hours only when at least an hour is left, dropping the minutes. For
                // example, 150 minutes shows "2h" and 45 minutes shows "45m".
                string timeLeft = hours > 0 ? $"{hours}h" : $"{minutes}m";
                float estimated = onlineBalance + pendingAmount;
                _ui.ExpectedBalanceText.text = $"{timeLeft} <color={App.Constants.COLOR_LIGHT_GREEN}>» ${estimated:N0}</color>";
            }
            else
            {
                _ui.ExpectedBalanceText.text = $"<color=#FFFFFF80>${onlineBalance:N0}</color>";
            }
        }
    }

    /// <summary>
    /// Clicks within 2 seconds of the last successful start only set the button text. After that it
    /// checks the selection, the parsed amount and the cap from GetMaxLaunderAmount, then takes
    /// cash and starts the operation.
    /// </summary>
    private void OnStartOperationClicked()
    {
        var view = _ui.OperationsView;

        if (Time.time - _lastStartOperationTime < 2.0f)
        {
            if (view?.StartOperationButtonText != null)
                view.StartOperationButtonText.text = "...";
            return;
        }

        if (view?.BusinessDropdown == null || view?.AmountInput == null)
        {
            Core.Instance.LoggerInstance.Error("OperationsView components are null");
            return;
        }

        int businessIndex = view.BusinessDropdown.value;
        if (businessIndex < 0 || businessIndex >= _ownedBusinesses.Count)
        {
            Core.Instance.LoggerInstance.Warning("invalid business selection");
            return;
        }

        Business business = _ownedBusinesses[businessIndex];

        if (!int.TryParse(view.AmountInput.text, out int amount) || amount < App.Constants.MIN_LAUNDER_AMOUNT)
        {
            Core.Instance.LoggerInstance.Warning("invalid amount");
            return;
        }

        var moneyManager = NetworkSingleton<MoneyManager>.Instance;
        if (moneyManager == null)
        {
            Core.Instance.LoggerInstance.Error("MoneyManager is null");
            return;
        }

        int maxAmount = GetMaxLaunderAmount(businessIndex);
        if (amount > maxAmount)
        {
            Core.Instance.LoggerInstance.Warning($"amount={amount} exceeds max={maxAmount}");
            return;
        }

        try
        {
            if (Settings.DebugLogging.Value)
            {
                Core.Instance.LoggerInstance.Msg($"manual launder: business={business.PropertyName}, amount=${amount}, cash=${moneyManager.cashBalance:F0}");
            }

            moneyManager.ChangeCashBalance(-amount, true, true);
            business.StartLaunderingOperation(amount, 0);

            // Set only after the operation started without throwing, so a failed start does not
            // hold back the next click.
            _lastStartOperationTime = Time.time;

            if (view?.StartOperationButtonText != null)
                view.StartOperationButtonText.text = "...";

            var varDb = NetworkSingleton<VariableDatabase>.Instance;
            if (varDb != null)
            {
                float currentStarted = varDb.GetValue<float>("LaunderingOperationsStarted");
                varDb.SetVariableValue("LaunderingOperationsStarted", (currentStarted + 1f).ToString(), true);
            }

            _businessView.RefreshBusinessList();
        }
        catch (System.Exception e)
        {
            Core.Instance.LoggerInstance.Error($"start operation failed, error={e}");
        }
    }

    /// <summary>
    /// Does nothing if another phone app is active. It takes over as the active app and rebuilds
    /// the business list and dropdown.
    /// </summary>
    public void Open()
    {
        if (_isOpen) return;
        if (Phone.ActiveApp != null) return;

        _isOpen = true;
        _ui.AppContainer.SetActive(true);

        Phone.ActiveApp = _ui.AppContainer;
        PlayerSingleton<HomeScreen>.Instance.SetIsOpen(false);
        PlayerSingleton<AppsCanvas>.Instance.SetIsOpen(true);

        PlayerSingleton<Phone>.Instance.SetIsHorizontal(false);
        PlayerSingleton<Phone>.Instance.SetLookOffsetMultiplier(1f);

        _businessView.InvalidateCache();
        _businessView.RefreshBusinessList();
        PopulateBusinessDropdown();
    }

    /// <summary>
    /// Can be called more than once. It clears Phone.ActiveApp only while that slot still holds
    /// this app's container.
    /// </summary>
    public void Close()
    {
        if (!_isOpen) return;

        _isOpen = false;
        if (_ui.AppContainer != null)
        {
            _ui.AppContainer.SetActive(false);
        }

        if (Phone.ActiveApp == _ui.AppContainer)
        {
            Phone.ActiveApp = null;
        }

        if (PlayerSingleton<HomeScreen>.InstanceExists)
        {
            PlayerSingleton<HomeScreen>.Instance.SetIsOpen(true);
        }

        if (PlayerSingleton<Phone>.InstanceExists)
        {
            PlayerSingleton<Phone>.Instance.SetIsHorizontal(false);
            PlayerSingleton<Phone>.Instance.SetLookOffsetMultiplier(1f);
        }
    }

    /// <summary>
    /// Closes first so the phone state is restored. It nulls the time callbacks so
    /// SubscribeToTimeEvents can subscribe again after a new Initialize.
    /// </summary>
    public void Cleanup()
    {
        Close();

        _ui.OperationsView?.StartOperationButton?.onClick.RemoveAllListeners();
        _ui.OperationsView?.AmountInput?.onValueChanged.RemoveAllListeners();
        _ui.OperationsView?.AmountInput?.onEndEdit.RemoveAllListeners();

        _ui.OperationsView?.BusinessDropdown?.onValueChanged.RemoveAllListeners();
        _ui.OperationsView?.MaxButton?.onClick.RemoveAllListeners();

        // remove closeApps subscription to prevent stale reference after cleanup
        if (PlayerSingleton<Phone>.InstanceExists)
        {
            PlayerSingleton<Phone>.Instance.closeApps -= _closeAppsCallback;
        }
        GameInput.DeregisterExitListener(_exitListener);

        if (_onMinutePassCallback != null && NetworkSingleton<TimeManager>.InstanceExists)
        {
            NetworkSingleton<TimeManager>.Instance.onMinutePass -= _onMinutePassCallback;
            if (Settings.DebugLogging.Value)
            {
                Core.Instance.LoggerInstance.Msg("auto-launder: unsubscribed from onMinutePass");
            }
        }
        if (_onSleepStartCallback != null && NetworkSingleton<SleepController>.InstanceExists)
        {
            NetworkSingleton<SleepController>.Instance.OnSleepStart -= _onSleepStartCallback;
            if (Settings.DebugLogging.Value)
            {
                Core.Instance.LoggerInstance.Msg("auto-launder: unsubscribed from OnSleepStart");
            }
        }

        _onMinutePassCallback = null;
        _onSleepStartCallback = null;
        _ownedBusinesses.Clear();
    }

    /// <summary>
    /// Handles the exit input only while both this app and the phone are open. Marking the action
    /// used keeps other listeners from acting on it too.
    /// </summary>
    private void OnExitAction(Il2CppScheduleOne.ExitAction exit)
    {
        if (exit == null || exit.Used || !_isOpen) return;

        bool isPhoneOpen = PlayerSingleton<Phone>.InstanceExists
            && PlayerSingleton<Phone>.Instance.IsOpen;

        if (!isPhoneOpen) return;

        exit.Used = true;
        Close();
    }

    /// <summary>
    /// Casts a ray up to 2 units from the overlay camera through the mouse position, against the
    /// Overlay layer only. Returns true when the hit object is named "Button".
    /// </summary>
    private static bool IsHoveringHomeButton()
    {
        if (Physics.Raycast(
                Singleton<GameplayMenu>.Instance.OverlayCamera.ScreenPointToRay(Input.mousePosition),
                out var hit, 2f, 1 << LayerMask.NameToLayer("Overlay")))
        {
            if (hit.collider.gameObject.name == "Button")
            {
                return true;
            }
        }
        return false;
    }
}

/// <summary>
/// Returning false from the prefix stops the original CompleteOperation. Only the server credits
/// the ledger and online balance and bumps the completed counter. Every instance sends the
/// notification, removes the operation and raises onOperationFinished. Each part has its own try,
/// so a failure in one does not skip the rest.
/// </summary>
[HarmonyPatch(typeof(Business), nameof(Business.CompleteOperation))]
public static class CompleteOperationPatch
{
    [HarmonyPrefix]
    public static bool Prefix(Business __instance, LaunderingOperation op)
    {
        var moneyManager = NetworkSingleton<MoneyManager>.Instance;

        if (Il2CppFishNet.InstanceFinder.IsServer)
        {
            try
            {
                var transaction = new Transaction(
                    "Money laundering (" + __instance.PropertyName + ")",
                    op.amount,
                    1f,
                    string.Empty
                );
                moneyManager.ledger.Add(transaction);
                // The new balance is the synced online balance plus the transaction total.
                float newBalance = moneyManager.sync___get_value_onlineBalance() + transaction.total_Amount;
                moneyManager.sync___set_value_onlineBalance(newBalance, true);

                if (Singleton<HUD>.InstanceExists)
                {
                    Singleton<HUD>.Instance.OnlineBalanceDisplay.SetBalance(newBalance);
                }
                moneyManager.HasChanged = true;
            }
            catch (System.Exception e)
            {
                Core.Instance.LoggerInstance.Error($"CompleteOperationPatch: balance apply failed, error={e.Message}");
            }

            try
            {
                var varDb = NetworkSingleton<VariableDatabase>.Instance;
                float currentCompleted = varDb.GetValue<float>("LaunderingOperationsCompleted");
                varDb.SetVariableValue("LaunderingOperationsCompleted", (currentCompleted + 1f).ToString(), true);
            }
            catch (System.Exception e)
            {
                Core.Instance.LoggerInstance.Error($"CompleteOperationPatch: counter update failed, error={e.Message}");
            }
        }

        try
        {
            Singleton<NotificationsManager>.Instance.SendNotification(
                __instance.PropertyName,
                "<color=#16F01C>" + MoneyManager.FormatAmount(op.amount) + "</color> Laundered",
                moneyManager.LaunderingNotificationIcon,
                5f,
                true
            );
        }
        catch (System.Exception e)
        {
            Core.Instance.LoggerInstance.Error($"CompleteOperationPatch: notification failed, error={e.Message}");
        }

        __instance.LaunderingOperations.Remove(op);
        __instance.HasChanged = true;
        Business.onOperationFinished?.Invoke(op);
        return false;
    }
}

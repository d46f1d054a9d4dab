namespace LaundryApp;

using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Il2CppScheduleOne.Property;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI.Phone;

public partial class LaundryApp
{
    /// <summary>
    /// Core calls this every frame once the app is built.
    /// </summary>
    public void Update()
    {
        // Both calls are cheap when there is nothing to do: the subscriptions happen once, and the
        // poll acts only when sleep starts or ends.
        SubscribeToTimeEvents();
        PollSleepStart();

        // Putting the phone away closes the app, so it is not left open behind the home screen.
        bool isPhoneOpen = PlayerSingleton<Phone>.InstanceExists && PlayerSingleton<Phone>.Instance.IsOpen;
        if (_wasPhoneOpen && !isPhoneOpen)
        {
            Close();
        }
        _wasPhoneOpen = isPhoneOpen;

        if (!_isOpen) return;

        _businessView.UpdatePauseIconPulse();
        _businessView.UpdateAutoIconRotation();

        if (Input.GetMouseButtonDown(0) && IsHoveringHomeButton())
        {
            Close();
            return;
        }

        // Operations, cash and owned businesses change without any event the app hears, so the
        // list, the summary and the form are brought up to date every REFRESH_INTERVAL seconds.
        if (Time.time - _lastRefreshTime < App.Constants.REFRESH_INTERVAL) return;
        _lastRefreshTime = Time.time;

        _businessView.RefreshBusinessList();
        UpdateBalanceSummary();

        // Compared without null entries, the way PopulateBusinessDropdown fills _ownedBusinesses.
        var owned = Business.OwnedBusinesses?.Where(b => b != null) ?? Enumerable.Empty<Business>();
        if (!_ownedBusinesses.SequenceEqual(owned))
        {
            PopulateBusinessDropdown();
        }
        ValidateAmountInput();
    }

    private void PopulateBusinessDropdown()
    {
        var dropdown = _ui.OperationsView?.BusinessDropdown;
        if (dropdown == null) return;

        _ownedBusinesses.Clear();
        var owned = Business.OwnedBusinesses;
        for (int i = 0; owned != null && i < owned.Count; i++)
        {
            if (owned[i] != null) _ownedBusinesses.Add(owned[i]);
        }

        // ClearOptions selects the first entry, so the previous choice is put back while it still
        // exists; setting value raises onValueChanged when it moves.
        int selected = dropdown.value;
        dropdown.ClearOptions();
        foreach (var business in _ownedBusinesses)
        {
            dropdown.options.Add(new Dropdown.OptionData(business.PropertyName));
        }
        dropdown.RefreshShownValue();
        dropdown.value = System.Math.Min(selected, _ownedBusinesses.Count - 1);

        UpdateCapacityDisplay(dropdown.value);
        if (Settings.AutoCapAmount.Value)
        {
            OnMaxButtonClicked();
        }
    }

    private void ValidateAmountInput()
    {
        var view = _ui.OperationsView;
        if (view?.StartOperationButton == null || view.AmountInput == null || view.BusinessDropdown == null) return;

        // The same bounds that OnStartOperationClicked checks; the colour only tells the player,
        // the click still goes through to those checks.
        int maxAmount = GetMaxLaunderAmount(view.BusinessDropdown.value);
        bool valid = int.TryParse(view.AmountInput.text, out int amount)
            && amount >= App.Constants.MIN_LAUNDER_AMOUNT
            && amount <= maxAmount;
        var image = view.StartOperationButton.GetComponent<Image>();
        if (image != null)
        {
            image.color = valid ? App.Constants.BUTTON_BACKGROUND_COLOR : App.Constants.BUTTON_DISABLED_COLOR;
        }

        // OnStartOperationClicked shows "..." for its 2-second cooldown; the label returns after it.
        if (view.StartOperationButtonText != null && Time.time - _lastStartOperationTime >= 2.0f)
        {
            view.StartOperationButtonText.text = "Start";
        }
    }
}

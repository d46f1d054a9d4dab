/*
 * Plays each feature of the app end to end through the GameTest helpers and checks what the player
 * would see. Game.Own adds an owned business with a capacity and a name. StartLaunderingOperation
 * takes an amount and the minutes already passed out of a 1440-minute day. PassMinutes moves the
 * clock, and Frames runs update frames. OpenApp, Tap, Launder and Set drive the phone and the
 * preferences, while Log collects notifications and warnings. Checks made after the game changes
 * under an open app first wait two frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.Variables;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LaundryApp.Tests;

/// <summary>One test a job of the mod, each played through the game stand-in.</summary>
public class JobTests : GameTest
{
    /// <summary>
    /// Shortcut to the networked variable store, where the game keeps counters such as operations
    /// started and completed.
    /// </summary>
    private static VariableDatabase Variables => NetworkSingleton<VariableDatabase>.Instance;

    [Fact]
    public void LoaderCreatesCoreWithItsPreferences()
    {
        Assert.Contains("[LaundryApp] Core: loaded", LoadLog);
        // The defaults leave the progress, pause and summary displays on, and amount capping,
        // auto-laundering and debug logging off.
        Assert.Equal(new Dictionary<string, object>
        {
            ["ShowProgressCircle"] = true, ["ProgressCircleColorLerp"] = true, ["ShowPauseIcon"] = true,
            ["AutoCapAmount"] = false, ["ShowBalanceSummary"] = true, ["AutoLaunderMorning"] = false, ["DebugLogging"] = false,
        }, LoadedPreferences);
    }

    [Fact]
    public void MainAddsTheIconAndAHiddenAppWithTheDealerAppsRect()
    {
        Assert.Equal("Laundry", TextAt("LaundryAppIcon/Label"));
        Assert.Null(Game.Find("LaundryAppIcon/Notifications"));
        var canvas = PlayerSingleton<AppsCanvas>.Instance.canvas.transform;
        var app = canvas.Find("LaundryApp").GetComponent<RectTransform>();
        var dealer = canvas.Find("DealerManagement").GetComponent<RectTransform>();
        Assert.False(app.gameObject.activeSelf);
        // The app copies all four layout values of the dealer app's rect, so it sits on exactly
        // the same phone area.
        Assert.Equal((dealer.anchorMin, dealer.anchorMax, dealer.anchoredPosition, dealer.sizeDelta),
            (app.anchorMin, app.anchorMax, app.anchoredPosition, app.sizeDelta));
    }

    [Fact]
    public void IconOpensTheAppAndClosesItAgain()
    {
        OpenApp();
        Assert.True(IsAppOpen);
        Assert.Same(Game.Find("LaundryApp"), Phone.ActiveApp);
        // Tapping the icon again toggles the app shut rather than reopening it.
        Tap("LaundryAppIcon");
        Assert.False(IsAppOpen);
        Assert.Null(Phone.ActiveApp);
    }

    [Fact]
    public void ListShowsEachBusinessAndFollowsTheGameWhileOpen()
    {
        OpenApp();
        Assert.Equal("No businesses available", TextAt(Rows + "NoBusinesses"));
        Game.Own(1000, "Laundromat");
        // Started with 60 of 1440 minutes gone, so 1380 minutes, or 23h, remain.
        Game.Own(2000, "Car Wash").StartLaunderingOperation(500, 60);
        Frames(2);
        Assert.Equal("Laundromat", TextAt(Rows + "Business_0/BusinessInfo/BusinessName"));
        Assert.Equal("No ongoing operations", TextAt(Rows + "Business_0/PlaceholderOperation"));
        // 500 of 2000 is in use, so both the used and the free amounts show in orange.
        Assert.Equal("<color=#FFB85D>$500</color> / $2000 (<color=#FFB85D>$1500</color> left)", TextAt(Rows + "Business_1/BusinessInfo/Capacity"));
        Assert.Equal("$500", TextAt(Rows + "Business_1/Operation_0/AmountText"));
        // Minutes below ten carry a dimmed leading zero, so zero minutes reads as a dim 0 followed
        // by 0m.
        Assert.Equal("23h <color=#FFFFFF50>0</color>0m", TextAt(Rows + "Business_1/Operation_0/TimeText"));
        // The dropdown holds one entry per owned business.
        Assert.Equal(2, Dropdown.options.Count);

        // After 660 more minutes, 720 of 1440 have passed, which gives 12h left and a half-filled
        // circle.
        Game.PassMinutes(660);
        Frames(2);
        Assert.Equal("12h <color=#FFFFFF50>0</color>0m", TextAt(Rows + "Business_1/Operation_0/TimeText"));
        Assert.Equal(0.5f, Game.Find(Rows + "Business_1/Operation_0/ProgressCircle/ForegroundCircle").GetComponent<Image>().fillAmount);

        // Tapping a row's info area picks that business in the launder form.
        Tap(Rows + "Business_1/BusinessInfo");
        Assert.Equal("Car Wash", Dropdown.captionText.text);
    }

    [Fact]
    public void SummaryShowsTheBankAndTheBalanceAfterPendingOperations()
    {
        Money.onlineBalance = 1000;
        var business = Game.Own(2000, "Laundromat");
        OpenApp();
        Assert.Equal("<color=#4CBFFF>$1,000</color>", TextAt("LaundryApp/BalanceSummary/BalanceText"));
        // With nothing pending, the expected balance equals the bank balance and is dimmed.
        Assert.Equal("<color=#FFFFFF80>$1,000</color>", TextAt("LaundryApp/BalanceSummary/ExpectedBalanceText"));
        Money.onlineBalance = 2000;
        business.StartLaunderingOperation(500, 0);
        Frames(2);
        // 2000 plus the pending 500 gives 2,500, labelled with the 24h the operation still needs.
        Assert.Equal("24h <color=#5EFF5E>» $2,500</color>", TextAt("LaundryApp/BalanceSummary/ExpectedBalanceText"));
    }

    [Fact]
    public void StartLaundersTheAmountIntoThePickedBusiness()
    {
        Game.Own(1000, "Laundromat");
        var carWash = Game.Own(2000, "Car Wash");
        Money.cashBalance = 5000;
        OpenApp();
        // Index 1 is the second owned business, the Car Wash.
        Dropdown.value = 1;
        Launder("1500");
        Assert.Equal(3500, Money.cashBalance);
        Assert.Equal(1500, Assert.Single(carWash.LaunderingOperations).amount);
        Assert.Equal(1f, Variables.GetValue<float>("LaunderingOperationsStarted"));
        // Right after a start, the button shows "..." while it waits.
        Assert.Equal("...", TextAt(Form + "StartButton/Text"));
    }

    [Fact]
    public void AutoLaunderFillsEarlierBusinessesFirstEveryFiveMinutes()
    {
        Set("AutoLaunderMorning", true);
        var first = Game.Own(600, "Laundromat");
        var second = Game.Own(800, "Car Wash");
        var third = Game.Own(800, "Taco Shop");
        Money.cashBalance = 1450;
        // Four minutes is not enough for a pass; the fifth minute triggers one.
        Game.PassMinutes(4);
        Assert.Empty(first.LaunderingOperations);
        Game.PassMinutes(1);
        Assert.Equal(600, Assert.Single(first.LaunderingOperations).amount);
        Assert.Equal(800, Assert.Single(second.LaunderingOperations).amount);
        Assert.Empty(third.LaunderingOperations);
        // 1450 fills the 600 first and then the 800, which leaves 50, and the third business gets
        // nothing.
        Assert.Equal(50, Money.cashBalance);
        Assert.Contains("[Notification] Laundromat: Auto-laundering <color=#16F01C>$600</color>", Log.ToString());
    }

    [Fact]
    public void FinishedOperationIsCreditedToTheBank()
    {
        var business = Game.Own(1000, "Car Wash");
        // With 1439 of 1440 minutes gone, a single further minute finishes the operation.
        business.StartLaunderingOperation(750, 1439);
        Money.onlineBalance = 100;
        Game.PassMinutes(1);
        Assert.Empty(business.LaunderingOperations);
        // 100 plus the laundered 750 gives 850, and the HUD shows the same figure.
        Assert.Equal(850, Money.onlineBalance);
        Assert.Equal(850, Singleton<HUD>.Instance.OnlineBalanceDisplay.Balance);
        Assert.Equal("Money laundering (Car Wash)", Money.ledger.Last().transaction_Name);
        Assert.Equal(1f, Variables.GetValue<float>("LaunderingOperationsCompleted"));
        Assert.Contains("[Notification] Car Wash: <color=#16F01C>$750</color> Laundered", Log.ToString());
    }

    [Fact]
    public void MenuClosesTheAppAndTheNextMainBuildsAWorkingOne()
    {
        Set("AutoLaunderMorning", true);
        OpenApp();
        // Loading the menu must close the open app.
        Game.LoadScene("Menu");
        Assert.Null(Phone.ActiveApp);
        Game.LoadScene("Main");
        Game.Own(1000, "Laundromat");
        Money.cashBalance = 500;
        OpenApp();
        Assert.True(IsAppOpen);
        Game.PassMinutes(5);
        // Exactly one auto-launder in the log shows that the app from the first Main load does not
        // launder as well.
        Assert.Single(Regex.Matches(Log.ToString(), "Auto-laundering"));
    }

    [Fact]
    public void PreferencesChangeWhatTheySay()
    {
        Game.Own(2000, "Laundromat").StartLaunderingOperation(500, 720);
        Money.cashBalance = 900;
        Set("AutoCapAmount", true);
        OpenApp();
        // Capping fills the amount with the 900 cash, because the 1500 of free capacity is larger.
        Assert.Equal("900", Amount.text);
        var circle = Rows + "Business_0/Operation_0/ProgressCircle/ForegroundCircle";
        // Halfway through, with colour blending on, the circle is orange.
        Assert.Equal(new Color(1f, 0.6f, 0.2f, 1f), Game.Find(circle).GetComponent<Image>().color);

        Set("ProgressCircleColorLerp", false);
        Frames(2);
        Assert.Equal(Color.white, Game.Find(circle).GetComponent<Image>().color);
        Set("ShowProgressCircle", false);
        Frames(2);
        Assert.Null(Game.Find(circle));
        Set("ShowBalanceSummary", false);
        Frames(2);
        Assert.Null(Game.Find("LaundryApp/BalanceSummary"));

        Set("DebugLogging", true);
        Set("AutoLaunderMorning", true);
        Money.cashBalance = 50;
        Game.PassMinutes(5);
        // With only 50 cash, debug logging reports that the pass skipped every business.
        Assert.Contains("auto-launder: all skipped", Log.ToString());
    }
}

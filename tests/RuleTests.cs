/*
 * Pins down the edge cases and branches behind the jobs in the companion tests, each driven
 * through the same GameTest helpers. It covers the ways the app closes, a null entry in the
 * business list, and the exact wording of the capacity and time text. It also checks the amount
 * limits on starting, the wait after a start, and the conditions that gate auto-laundering.
 * Sleeping is checked to launder once per sleep even though both a sleep event and the regular
 * poll can notice it.
 */
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Property;
using Il2CppScheduleOne.UI.Phone;
using UnityEngine;
using Xunit;

namespace LaundryApp.Tests;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// The reddish tint the start button takes when the entered amount cannot be laundered.
    /// </summary>
    private static readonly Color Disabled = new Color32(255, 103, 93, 255);

    [Theory]
    [InlineData("escape")]
    [InlineData("home button")]
    [InlineData("phone away")]
    public void EscapeTheHomeButtonAndPuttingThePhoneAwayClose(string how)
    {
        OpenApp();
        if (how == "escape") GameInput.PressEscape();
        if (how == "home button") Game.ClickHomeButton();
        if (how == "phone away") Phone.SetIsOpen(false);
        Frames(1);
        Assert.False(IsAppOpen);
    }

    [Fact]
    public void AClickAwayFromTheHomeButtonKeepsItOpenAndItDoesNotOpenOverAnotherApp()
    {
        OpenApp();
        Input.mousePosition = new Vector3(10, 300, 0);
        // A click at this point, away from the home button, must leave the app open.
        Input.PressMouseButton(0);
        Frames(1);
        Assert.True(IsAppOpen);
        Tap("LaundryAppIcon");
        // Once another app counts as active, a tap on the icon must not open this app over it.
        Phone.ActiveApp = Game.Find("LaundryAppIcon");
        Tap("LaundryAppIcon");
        Assert.False(IsAppOpen);
    }

    [Fact]
    public void ANullBusinessGetsNoRowAndTheRowsAfterItKeepTheirOwnBusiness()
    {
        // A null entry comes first, and the following businesses still get rows 0 and 1 with no
        // error row.
        Business.OwnedBusinesses.Add(null);
        Game.Own(1000, "Laundromat").StartLaunderingOperation(200, 0);
        var carWash = Game.Own(2000, "Car Wash");
        OpenApp();
        Assert.Null(Game.Find(Rows + "Error"));
        carWash.StartLaunderingOperation(500, 0);
        Frames(2);
        Assert.Equal("$200", TextAt(Rows + "Business_0/Operation_0/AmountText"));
        Assert.Equal("$500", TextAt(Rows + "Business_1/Operation_0/AmountText"));
        // Row 1 must select the Car Wash, not whatever sits at index 1 of the list that holds the
        // null.
        Tap(Rows + "Business_1/BusinessInfo");
        Assert.Equal("Car Wash", Dropdown.captionText.text);
    }

    [Theory]
    [InlineData(0, "$0 / $1000 (<color=#5EFF5E>$1000</color> left)")]
    [InlineData(300, "<color=#FFB85D>$300</color> / $1000 (<color=#FFB85D>$700</color> left)")]
    [InlineData(1000, "<color=#5EFF5E>$1000</color> / <color=#5EFF5E>$1000</color>")]
    public void CapacityLineForAnIdleAPartlyUsedAndAFullBusiness(float laundering, string expected)
    {
        var business = Game.Own(1000, "Laundromat");
        if (laundering > 0) business.StartLaunderingOperation(laundering, 0);
        OpenApp();
        Assert.Equal(expected, TextAt(Rows + "Business_0/BusinessInfo/Capacity"));
    }

    [Theory]
    [InlineData(135, "<color=#FFFFFF50>0</color>2h 15m")]
    [InlineData(605, "10h <color=#FFFFFF50>0</color>5m")]
    [InlineData(45, "45m")]
    [InlineData(7, "<color=#FFFFFF50>0</color>7m")]
    public void TimeLeftDimsALeadingZeroAndShowsMinutesAloneUnderAnHour(int minutesLeft, string expected)
    {
        Game.Own(1000, "Laundromat").StartLaunderingOperation(500, 1440 - minutesLeft);
        OpenApp();
        Assert.Equal(expected, TextAt(Rows + "Business_0/Operation_0/TimeText"));
    }

    [Theory]
    [InlineData(135, "2h")]
    [InlineData(45, "45m")]
    public void ExpectedBalanceShowsTheLargestUnitOfTheLastOperationsTime(int minutesLeft, string shown)
    {
        Money.onlineBalance = 1000;
        var business = Game.Own(5000, "Laundromat");
        // The first operation has 10 minutes left, and the label follows the second one started.
        business.StartLaunderingOperation(200, 1440 - 10);
        business.StartLaunderingOperation(300, 1440 - minutesLeft);
        OpenApp();
        // 1000 plus the pending 200 and 300 gives 1,500 in both cases.
        Assert.Equal($"{shown} <color=#5EFF5E>» $1,500</color>", TextAt("LaundryApp/BalanceSummary/ExpectedBalanceText"));
    }

    [Theory]
    [InlineData(5000, "1000")]
    [InlineData(99, "")]
    public void MaxFillsTheSmallerOfCapacityAndCashFromOneHundred(float cash, string expected)
    {
        Game.Own(1000, "Laundromat");
        Money.cashBalance = cash;
        OpenApp();
        Tap(Form + "MaxButton");
        Assert.Equal(expected, Amount.text);
    }

    [Theory]
    [InlineData("", "invalid amount")]
    [InlineData("99", "invalid amount")]
    [InlineData("1001", "amount=1001 exceeds max=1000")]
    public void StartRejectsAnEmptyASmallAndATooLargeAmount(string amount, string warning)
    {
        var business = Game.Own(1000, "Laundromat");
        Money.cashBalance = 5000;
        OpenApp();
        Launder(amount);
        Assert.Empty(business.LaunderingOperations);
        Assert.Equal(5000, Money.cashBalance);
        Assert.Contains($"[Warning] {warning}", Log.ToString());
        Assert.Equal(Disabled, StartButton.color);
    }

    [Fact]
    public void StartWaitsTwoSecondsBeforeTheNextLaunderAndThenShowsItsLabelAgain()
    {
        var business = Game.Own(1000, "Laundromat");
        Money.cashBalance = 5000;
        OpenApp();
        Launder("200");
        // Ten frames is not enough, so the second attempt is ignored and the button still reads
        // "...".
        Frames(10);
        Launder("300");
        Assert.Single(business.LaunderingOperations);
        Assert.Equal("...", TextAt(Form + "StartButton/Text"));
        // After 22 frames in total the label is back and the button works again.
        Frames(12);
        Assert.Equal("Start", TextAt(Form + "StartButton/Text"));
        Assert.NotEqual(Disabled, StartButton.color);
        Tap(Form + "StartButton");
        Assert.Equal(2, business.LaunderingOperations.Count);
        Money.cashBalance = 100;
        // With cash down to 100, the button goes back to the disabled tint.
        Frames(12);
        Assert.Equal(Disabled, StartButton.color);
    }

    [Theory]
    [InlineData("preference off")]
    [InlineData("save not loaded")]
    [InlineData("client not initialised")]
    public void AutoLaunderWaitsForThePreferenceTheSaveAndTheClient(string condition)
    {
        // Only the tested condition fails in each case, so each one alone has to block ten minutes
        // of passes.
        Set("AutoLaunderMorning", condition != "preference off");
        Singleton<LoadManager>.Instance.IsGameLoaded = condition != "save not loaded";
        Money.IsClientInitialized = condition != "client not initialised";
        var business = Game.Own(1000, "Laundromat");
        Money.cashBalance = 500;
        Game.PassMinutes(10);
        Assert.Empty(business.LaunderingOperations);
    }

    [Fact]
    public void SleepLaundersOnceEvenWhenTheEventAndThePollBothSeeIt()
    {
        Set("AutoLaunderMorning", true);
        var business = Game.Own(100000, "Laundromat");
        Money.cashBalance = 500;
        Game.StartSleep();
        // Raising cash after the sleep launder must not prompt the poll to launder again.
        Money.cashBalance = 700;
        Frames(1);
        Assert.Equal(500, Assert.Single(business.LaunderingOperations).amount);
        Game.WakeUp();
        Frames(1);
        Money.cashBalance = 300;
        Game.StartSleep();
        // After waking, a new sleep launders all of the 300 again.
        Assert.Equal(0, Money.cashBalance);
    }

    [Fact]
    public void PauseIconShowsOnlyAtFourWhileItsPreferenceIsOn()
    {
        Game.Own(1000, "Laundromat");
        OpenApp();
        var pauseIcon = Rows + "Business_0/BusinessInfo/PauseIcon";
        Assert.Null(Game.Find(pauseIcon));
        // The icon is missing at the start and appears once 1260 minutes have passed.
        Game.PassMinutes(21 * 60);
        Frames(2);
        Assert.NotNull(Game.Find(pauseIcon));
        Set("ShowPauseIcon", false);
        Frames(2);
        Assert.Null(Game.Find(pauseIcon));
    }
}

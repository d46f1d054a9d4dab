/*
 * Builds and maintains a Unity UI list of the player's owned businesses and their laundering
 * operations inside a given container. RefreshBusinessList is the entry point: it shows a message
 * when nothing is owned, rebuilds every row when NeedsFullRebuild reports a changed count, a lost
 * first row or a changed layout setting, and otherwise updates each row in place, rebuilding just
 * the rows whose operation count changed. Each built row is kept as a CachedBusiness with
 * CachedOperation entries holding the created Text, Image and icon objects, so updates need no
 * hierarchy lookups. The pulse and rotation methods read Time.time and Time.deltaTime and only
 * touch active icons. InvalidateCache forces the next refresh to rebuild.
 */
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.Property;
using MelonLoader;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LaundryApp.App;

public class BusinessView
{
    private readonly GameObject _businessListContainer;
    private readonly Sprite _circleSprite;
    private readonly Action<int>? _onBusinessClicked;
    private readonly Sprite? _pauseSprite;
    private readonly Sprite? _autoSprite;

    /// <summary>
    /// One entry per non-null owned business, in list order; an entry's index is its row index and
    /// the index captured by that row's click handler.
    /// </summary>
    private readonly List<CachedBusiness> _cachedBusinesses;
    /// <summary>
    /// Holds the owned list's Count including null entries, the value NeedsFullRebuild compares
    /// against; -1 from InvalidateCache never equals a Count, and 0 from ClearBusinessList forces a
    /// rebuild when any business is owned.
    /// </summary>
    private int _cachedBusinessCount;
    private GameObject? _noBusinessesMessage;
    /// <summary>
    /// Settings as they were at the last full build; rows built under other values would have the
    /// wrong structure, so any difference forces a rebuild.
    /// </summary>
    private bool _lastShowProgressCircle;
    private bool _lastShowPauseIcon;
    private bool _lastShowAutoLaunder;

    public BusinessView(GameObject businessListContainer, Sprite circleSprite,
        Action<int>? onBusinessClicked = null)
    {
        // Both arguments are required and null throws; the click callback is optional, and without
        // it no Button components are added to rows.
        _businessListContainer = businessListContainer ?? throw new ArgumentNullException(nameof(businessListContainer));
        _circleSprite = circleSprite ?? throw new ArgumentNullException(nameof(circleSprite));
        _onBusinessClicked = onBusinessClicked;
        // Sprites are loaded once per view; either may be null if its resource is missing or fails
        // to load, and then that icon is never created for any row.
        _pauseSprite = LoadEmbeddedSprite(Constants.PAUSE_ICON_FILENAME);
        _autoSprite = LoadEmbeddedSprite(Constants.AUTO_ICON_FILENAME);
        _cachedBusinesses = [];
    }

    public bool RefreshBusinessList()
    {
        try
        {
            var ownedBusinesses = Business.OwnedBusinesses;
            if (ownedBusinesses == null || ownedBusinesses.Count == 0)
            {
                // Rows are cleared only if some exist; ClearBusinessList destroys every child of
                // the container.
                if (_cachedBusinesses.Count > 0)
                    ClearBusinessList();
                EnsureNoBusinessesMessage();
                return false;
            }

            // The message and the rows share the container, so the message must go before rows are
            // shown.
            if (_noBusinessesMessage != null)
            {
                UnityEngine.Object.Destroy(_noBusinessesMessage);
                _noBusinessesMessage = null;
            }

            if (NeedsFullRebuild(ownedBusinesses))
            {
                ClearBusinessList();
                RenderBusinessListCached(ownedBusinesses);
                // Applies the new rows' layout now rather than at the next canvas update.
                Canvas.ForceUpdateCanvases();
            }
            else
            {
                UpdateOrRebuildBusinesses(ownedBusinesses);
            }

            // True means rows are shown; false means nothing is owned or an exception was caught.
            return true;
        }
        catch (Exception ex)
        {
            // DisplayError clears the cache and sets the stored count to 0, so the next refresh
            // with owned businesses rebuilds fully and its ClearBusinessList also removes the
            // error text.
            DisplayError(ex.Message);
            Core.Instance.LoggerInstance.Error("BusinessView: error=" + ex.Message);
            return false;
        }
    }

    private bool NeedsFullRebuild(Il2CppSystem.Collections.Generic.List<Business> ownedBusinesses)
    {
        // Compares counts including null entries; for example, a cache built from 3 entries and a
        // live list of 4 forces a rebuild.
        if (ownedBusinesses.Count != _cachedBusinessCount)
            return true;

        // With entries present but no rows cached (for example every entry is null) a rebuild is
        // chosen on each refresh.
        if (_cachedBusinesses.Count == 0)
            return true;

        // Unity's overloaded equality makes a destroyed GameObject compare as null; only the first
        // row is checked for this.
        if (_cachedBusinesses[0].Root == null)
            return true;

        if (Settings.ShowProgressCircle.Value != _lastShowProgressCircle ||
            Settings.ShowPauseIcon.Value != _lastShowPauseIcon ||
            Settings.AutoLaunderMorning.Value != _lastShowAutoLaunder)
            return true;

        return false;
    }

    /// <summary>
    /// Rebuilds only rows whose operation count changed; a rebuilt row can change height, so rows
    /// are restacked and the container height recomputed afterwards.
    /// </summary>
    private void UpdateOrRebuildBusinesses(Il2CppSystem.Collections.Generic.List<Business> ownedBusinesses)
    {
        var needsReposition = false;
        var rowIndex = 0;

        for (var ownedIndex = 0; ownedIndex < ownedBusinesses.Count; ownedIndex++)
        {
            var business = ownedBusinesses[ownedIndex];
            if (business == null) continue;

            // RenderBusinessListCached builds no row for a null business, so rows are counted
            // apart from the owned index; NeedsFullRebuild guarantees equal owned counts first.
            var businessIndex = rowIndex++;
            var cachedBusiness = _cachedBusinesses[businessIndex];

            // Compares the non-null operation count with the count at row build; going from 0 to 1
            // keeps the height, since the placeholder also takes one operation slot, while going
            // from 2 to 3 adds one OPERATION_HEIGHT.
            var currentOperationCount = CountValidOperations(business.LaunderingOperations);
            if (currentOperationCount != cachedBusiness.OperationCount)
            {
                // The new root starts at anchored position zero, overlapping the first row until
                // RepositionBusinesses moves it.
                RebuildSingleBusiness(businessIndex, business);
                needsReposition = true;
                continue;
            }

            UpdateBusinessValues(businessIndex, business);
        }

        if (needsReposition)
            RepositionBusinesses();

        // Runs on every pass, even when no row moved.
        UpdateContentHeight();
    }

    /// <summary>
    /// Rewrites the capacity text, icon visibility and each operation's values on an existing row
    /// without creating objects.
    /// </summary>
    private void UpdateBusinessValues(int index, Business business)
    {
        var cachedBusiness = _cachedBusinesses[index];

        cachedBusiness.CapacityText.text = FormatCapacityString(business);

        // The pause icon shows only while a TimeManager exists, its current time equals exactly
        // 400, the sprite loaded and the setting is on.
        var showPauseIcon = NetworkSingleton<TimeManager>.InstanceExists &&
                            NetworkSingleton<TimeManager>.Instance.CurrentTime == 400 &&
                            _pauseSprite != null && Settings.ShowPauseIcon.Value;

        if (cachedBusiness.PauseIcon != null)
            cachedBusiness.PauseIcon.SetActive(showPauseIcon);

        if (cachedBusiness.AutoIcon != null)
            cachedBusiness.AutoIcon.SetActive(Settings.AutoLaunderMorning.Value);

        var operations = business.LaunderingOperations;
        var cachedIndex = 0;
        // Non-null operations are paired with cached entries by position; the break stops at the
        // cached count so a longer list cannot index past it.
        for (var i = 0; i < operations.Count; i++)
        {
            var operation = operations[i];
            if (operation == null) continue;
            if (cachedIndex >= cachedBusiness.Operations.Count) break;

            UpdateOperationValues(cachedBusiness.Operations[cachedIndex], operation);
            cachedIndex++;
        }
    }

    private static void UpdateOperationValues(CachedOperation cachedOp, LaunderingOperation op)
    {
        // Example: completion 150 and 65 minutes elapsed give 85 remaining, which integer division
        // splits into 1 hour and 25 minutes.
        var remainingMinutes = op.completionTime_Minutes - op.minutesSinceStarted;

        var hours = remainingMinutes / 60;
        var mins = remainingMinutes % 60;

        cachedOp.AmountText.text = $"${op.amount:F0}";
        cachedOp.TimeText.text = FormatTimeString(hours, mins);

        // The circle image exists only if the progress circle setting was on when this row was
        // built.
        if (cachedOp.ForegroundCircleImage != null)
        {
            var progress = GetOperationProgress(op);
            cachedOp.ForegroundCircleImage.fillAmount = progress;
            cachedOp.ForegroundCircleImage.color = GetProgressColor(progress);
        }
    }

    /// <summary>
    /// Destroy is deferred by Unity, so the old root stays in the hierarchy until the end of the
    /// frame while its replacement takes the same list index.
    /// </summary>
    private void RebuildSingleBusiness(int index, Business business)
    {
        var oldCached = _cachedBusinesses[index];
        if (oldCached.Root != null)
            UnityEngine.Object.Destroy(oldCached.Root);

        _cachedBusinesses[index] = BuildSingleBusiness(index, business);
    }

    /// <summary>
    /// Stacks rows top-down by cumulative height: heights 200 and 160 place rows at y 0 and -200,
    /// and a third at -360; a row whose root compares null is skipped and leaves no gap.
    /// </summary>
    private void RepositionBusinesses()
    {
        var offsetY = 0f;
        for (var i = 0; i < _cachedBusinesses.Count; i++)
        {
            var cached = _cachedBusinesses[i];
            if (cached.Root == null) continue;

            var rect = cached.Root.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(0, offsetY);
            offsetY -= cached.Height;
        }
    }

    /// <summary>
    /// The next RefreshBusinessList call then takes the full rebuild path.
    /// </summary>
    public void InvalidateCache()
    {
        _cachedBusinessCount = -1;
    }

    public void UpdatePauseIconPulse()
    {
        // Sine is mapped from -1..1 to 0..1 and used to lerp alpha between PAUSE_PULSE_MIN_ALPHA
        // and 1; a sine of 0 gives the midpoint.
        var alpha = Mathf.Lerp(Constants.PAUSE_PULSE_MIN_ALPHA, 1f, (Mathf.Sin(Time.time * Constants.PAUSE_PULSE_SPEED) + 1) * 0.5f);

        for (var i = 0; i < _cachedBusinesses.Count; i++)
        {
            var cached = _cachedBusinesses[i];
            // Inactive icons are left alone and keep whatever alpha they last had.
            if (cached.PauseIcon is { activeSelf: true } && cached.PauseIconImage != null)
                cached.PauseIconImage.color = new Color(1f, 1f, 1f, alpha);
        }
    }

    public void UpdateAutoIconRotation()
    {
        for (var i = 0; i < _cachedBusinesses.Count; i++)
        {
            var cached = _cachedBusinesses[i];
            // Spins the inner Icon rect clockwise (negative z) by AUTO_ICON_ROTATE_SPEED degrees
            // per second scaled by frame time, so speed does not depend on frame rate; the
            // wrapper's position stays fixed.
            if (cached.AutoIcon is { activeSelf: true } && cached.AutoIconRect != null)
                cached.AutoIconRect.Rotate(0f, 0f, -Constants.AUTO_ICON_ROTATE_SPEED * Time.deltaTime);
        }
    }

    /// <summary>
    /// Destroys every child of the container, including any message or error object, and empties
    /// the cache.
    /// </summary>
    private void ClearBusinessList()
    {
        // Iterates from the last child down to avoid index shifts; Destroy is deferred, so
        // childCount does not change during the loop anyway.
        for (var i = _businessListContainer.transform.childCount - 1; i >= 0; i--)
            UnityEngine.Object.Destroy(_businessListContainer.transform.GetChild(i).gameObject);

        _cachedBusinesses.Clear();
        _cachedBusinessCount = 0;
    }

    /// <summary>
    /// Does nothing if the message already exists, so repeated empty refreshes create a single
    /// message.
    /// </summary>
    private void EnsureNoBusinessesMessage()
    {
        if (_noBusinessesMessage != null)
            return;

        _noBusinessesMessage = new GameObject("NoBusinesses");
        _noBusinessesMessage.transform.SetParent(_businessListContainer.transform, false);

        var rect = _noBusinessesMessage.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(0.5f, 1);
        rect.sizeDelta = new Vector2(0, 50);
        // Anchored to the top edge and placed 60 units below it, 50 units high.
        rect.anchoredPosition = new Vector2(0, -60);

        var text = _noBusinessesMessage.AddComponent<Text>();
        text.text = Constants.NO_BUSINESSES_MESSAGE;
        text.fontSize = Constants.MESSAGE_FONT_SIZE;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = Color.white;
        text.font = Constants.ArialFont;
    }

    private void DisplayError(string errorMessage)
    {
        // The error replaces all rows; the centred red text stays until a later rebuild clears the
        // container.
        ClearBusinessList();

        var errorObj = new GameObject("Error");
        errorObj.transform.SetParent(_businessListContainer.transform, false);

        var rect = errorObj.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 0.5f);
        rect.anchorMax = new Vector2(1, 0.5f);
        rect.sizeDelta = new Vector2(0, 50);
        rect.anchoredPosition = Vector2.zero;

        var text = errorObj.AddComponent<Text>();
        text.text = "Error: " + errorMessage;
        text.fontSize = Constants.MESSAGE_FONT_SIZE;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = Color.red;
        text.font = Constants.ArialFont;
    }

    private void RenderBusinessListCached(Il2CppSystem.Collections.Generic.List<Business> ownedBusinesses)
    {
        // Snapshots are taken before building because BuildSingleBusiness and the operation
        // builders read the same settings, keeping the snapshot equal to what was built.
        _lastShowProgressCircle = Settings.ShowProgressCircle.Value;
        _lastShowPauseIcon = Settings.ShowPauseIcon.Value;
        _lastShowAutoLaunder = Settings.AutoLaunderMorning.Value;

        var offsetY = 0f;

        for (var i = 0; i < ownedBusinesses.Count; i++)
        {
            var business = ownedBusinesses[i];
            if (business == null) continue;

            // Rows are numbered without the null businesses, as the dropdown lists them, so a
            // row's index is also its dropdown index.
            var cached = BuildSingleBusiness(_cachedBusinesses.Count, business);
            _cachedBusinesses.Add(cached);

            var rect = cached.Root.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(0, offsetY);

            offsetY -= cached.Height;
        }

        // Stores the full Count including nulls, matching the comparison in NeedsFullRebuild.
        _cachedBusinessCount = ownedBusinesses.Count;
        UpdateContentHeight();
    }

    /// <summary>
    /// Sets the container height to the sum of row heights and keeps its width, so the container
    /// spans exactly the stacked rows.
    /// </summary>
    private void UpdateContentHeight()
    {
        var totalHeight = 0f;
        for (var i = 0; i < _cachedBusinesses.Count; i++)
            totalHeight += _cachedBusinesses[i].Height;

        var containerRect = _businessListContainer.GetComponent<RectTransform>();
        containerRect.sizeDelta = new Vector2(containerRect.sizeDelta.x, totalHeight);
    }

    /// <summary>
    /// Height accumulates as a 106-unit header, OPERATIONS_TOP_SPACING, one OPERATION_HEIGHT per
    /// operation or for the placeholder, then BUSINESS_SPACING; two operations give 106 +
    /// OPERATIONS_TOP_SPACING + 2 × OPERATION_HEIGHT + BUSINESS_SPACING. The root is left at
    /// default position for the caller to place.
    /// </summary>
    private CachedBusiness BuildSingleBusiness(int index, Business business)
    {
        var businessObj = new GameObject($"Business_{index}");
        businessObj.transform.SetParent(_businessListContainer.transform, false);

        var businessRect = businessObj.AddComponent<RectTransform>();
        businessRect.anchorMin = new Vector2(0, 1);
        businessRect.anchorMax = new Vector2(1, 1);
        businessRect.pivot = new Vector2(0.5f, 1);

        var height = 0f;

        var capacityText = CreateBusinessInfo(index, business, businessObj, ref height);

        GameObject? pauseIcon = null;
        Image? pauseIconImage = null;
        if (_pauseSprite != null)
        {
            // Finds the header by the name CreateBusinessInfo gave it, so both icons sit on the
            // header and renaming it there breaks these lookups.
            pauseIcon = CreatePauseIcon(businessObj.transform.Find("BusinessInfo").gameObject, out pauseIconImage);
            // Sprite and setting are checked here as in UpdateBusinessValues, except the sprite
            // check is the enclosing condition.
            var showPauseIcon = NetworkSingleton<TimeManager>.InstanceExists &&
                                NetworkSingleton<TimeManager>.Instance.CurrentTime == 400;
            pauseIcon.SetActive(showPauseIcon && Settings.ShowPauseIcon.Value);
        }

        GameObject? autoIcon = null;
        if (_autoSprite != null)
        {
            autoIcon = CreateAutoIcon(businessObj.transform.Find("BusinessInfo").gameObject);
            autoIcon.SetActive(Settings.AutoLaunderMorning.Value);
        }

        height += Constants.OPERATIONS_TOP_SPACING;

        var operations = business.LaunderingOperations;
        var operationsList = CreateOperationsListCached(operations, businessObj, ref height);
        height += Constants.BUSINESS_SPACING;

        businessRect.sizeDelta = new Vector2(0, height);

        // AutoIconRect comes from the child named Icon made by CreateAutoIcon; OperationCount uses
        // the same non-null count that UpdateOrRebuildBusinesses compares against.
        return new CachedBusiness
        {
            Root = businessObj,
            CapacityText = capacityText,
            PauseIcon = pauseIcon,
            PauseIconImage = pauseIconImage,
            AutoIcon = autoIcon,
            AutoIconRect = autoIcon?.transform.Find("Icon")?.GetComponent<RectTransform>(),
            Operations = operationsList,
            OperationCount = CountValidOperations(operations),
            Height = height
        };
    }

    private Text CreateBusinessInfo(int index, Business business, GameObject parent, ref float height)
    {
        var infoObj = new GameObject("BusinessInfo");
        infoObj.transform.SetParent(parent.transform, false);

        var rect = infoObj.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(0.5f, 1);
        // The header is a fixed 106 units high, placed at the current accumulated height and added
        // to it at the end.
        rect.sizeDelta = new Vector2(0, 106);
        rect.anchoredPosition = new Vector2(0, -height);

        var bg = infoObj.AddComponent<Image>();
        bg.color = Constants.BUSINESS_BACKGROUND_COLOR;

        if (_onBusinessClicked != null)
        {
            var solidButton = infoObj.AddComponent<Button>();
            solidButton.targetGraphic = bg;
            solidButton.transition = Selectable.Transition.ColorTint;

            var solidColors = solidButton.colors;
            solidColors.normalColor = Color.white;
            // Tint components above 1 lighten the background on hover, press and selection.
            solidColors.highlightedColor = new Color(1.3f, 1.3f, 1.3f, 1f);
            solidColors.pressedColor = new Color(1.3f, 1.3f, 1.3f, 1f);
            solidColors.selectedColor = new Color(1.3f, 1.3f, 1.3f, 1f);
            solidColors.fadeDuration = 0.1f;
            solidButton.colors = solidColors;

            // Indices are fixed at build time and change only on rebuild.
            solidButton.onClick.AddListener((Action)(() =>
            {
                _onBusinessClicked(index);
                // Clearing the selection stops the header from keeping the brightened selected
                // tint after a click.
                EventSystem.current?.SetSelectedGameObject(null);
            }));
        }

        CreateBusinessName(business.PropertyName, infoObj);
        var capacityText = CreateCapacityText(business, infoObj);

        height += 106f;

        return capacityText;
    }

    private static void CreateBusinessName(string propertyName, GameObject parent)
    {
        var nameObj = new GameObject("BusinessName");
        nameObj.transform.SetParent(parent.transform, false);

        var rect = nameObj.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(0.5f, 1);
        rect.sizeDelta = new Vector2(0, Constants.BUSINESS_NAME_HEIGHT);
        rect.anchoredPosition = new Vector2(0, -Constants.BUSINESS_INFO_PADDING);

        var text = nameObj.AddComponent<Text>();
        text.text = propertyName;
        text.fontSize = Constants.BUSINESS_NAME_FONT_SIZE;
        text.fontStyle = FontStyle.Bold;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = Color.white;
        text.font = Constants.ArialFont;
    }

    private static Text CreateCapacityText(Business business, GameObject parent)
    {
        var capacityObj = new GameObject("Capacity");
        capacityObj.transform.SetParent(parent.transform, false);

        var rect = capacityObj.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(0.5f, 1);
        rect.sizeDelta = new Vector2(0, Constants.CAPACITY_HEIGHT);
        // Capacity text sits a fixed 58 units below the header top, under the name.
        rect.anchoredPosition = new Vector2(0, -58);

        var text = capacityObj.AddComponent<Text>();
        text.text = FormatCapacityString(business);
        text.fontSize = Constants.CAPACITY_FONT_SIZE;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = Color.white;
        text.font = Constants.ArialFont;
        text.supportRichText = true;

        return text;
    }

    /// <summary>
    /// Total is current plus remaining limit. With no limit left, both amounts are green. With
    /// current 500 and limit 1500 it builds "$500 / $2000 ($1500 left)" with 500 and 1500 in
    /// orange. With current 0 and limit 2000, only the remaining 2000 is colored green. F0 drops
    /// decimals.
    /// </summary>
    private static string FormatCapacityString(Business business)
    {
        var totalCapacity = business.currentLaunderTotal + business.appliedLaunderLimit;

        if (business.appliedLaunderLimit <= 0)
        {
            var left = $"<color={Constants.COLOR_LIGHT_GREEN}>${business.currentLaunderTotal:F0}</color>";
            var right = $"<color={Constants.COLOR_LIGHT_GREEN}>${totalCapacity:F0}</color>";
            return left + " / " + right;
        }

        if (business.currentLaunderTotal > 0)
        {
            var left = $"<color={Constants.COLOR_LIGHT_ORANGE}>${business.currentLaunderTotal:F0}</color>";
            var middle = $"${totalCapacity:F0}";
            var right = $" (<color={Constants.COLOR_LIGHT_ORANGE}>${business.appliedLaunderLimit:F0}</color> left)";
            return left + " / " + middle + right;
        }
        else
        {
            var left = $"${business.currentLaunderTotal:F0}";
            var middle = $"${totalCapacity:F0}";
            var right = $" (<color={Constants.COLOR_LIGHT_GREEN}>${business.appliedLaunderLimit:F0}</color> left)";
            return left + " / " + middle + right;
        }
    }

    /// <summary>
    /// Values under 10 get a leading 0 inside its own color tag. Examples: 0h 45m gives "45m", 0h
    /// 7m gives the tagged 0 then "7m", and 1h 5m gives tagged zeros before both "1h" and "5m".
    /// </summary>
    private static string FormatTimeString(int hours, int mins)
    {
        if (hours <= 0)
        {
            if (mins >= 10) return $"{mins}m";
            return $"<color=#FFFFFF50>0</color>{mins}m";
        }

        var hoursText = hours < 10 ? $"<color=#FFFFFF50>0</color>{hours}h" : $"{hours}h";
        var minsText = mins < 10 ? $"<color=#FFFFFF50>0</color>{mins}m" : $"{mins}m";
        return hoursText + " " + minsText;
    }

    /// <summary>
    /// Math.Max keeps the divisor at least 1, so a zero or negative completion time cannot divide
    /// by zero; example 65 of 150 minutes gives about 0.43.
    /// </summary>
    private static float GetOperationProgress(LaunderingOperation op)
    {
        var total = Math.Max(1, op.completionTime_Minutes);
        return (float)op.minutesSinceStarted / total;
    }

    private static Color GetProgressColor(float progress)
    {
        // With colour lerp off the circle is plain white at any progress.
        if (!Settings.ProgressCircleColorLerp.Value) return Color.white;

        // Two-segment gradient: progress 0.25 is halfway from start to mid and 0.75 halfway from
        // mid to end; Color.Lerp clamps its factor, so values past 1 give the end color.
        return progress < 0.5f
            ? Color.Lerp(Constants.CIRCLE_PROGRESS_START, Constants.CIRCLE_PROGRESS_MID, progress * 2f)
            : Color.Lerp(Constants.CIRCLE_PROGRESS_MID, Constants.CIRCLE_PROGRESS_END, (progress - 0.5f) * 2f);
    }

    /// <summary>
    /// Rows are built for non-null operations and named by their position in the game list, so
    /// names skip numbers where nulls sit. With none, a placeholder takes one operation slot but is
    /// not returned, so that row has an empty Operations list and a count of 0.
    /// </summary>
    private List<CachedOperation> CreateOperationsListCached(
        Il2CppSystem.Collections.Generic.List<LaunderingOperation> operations,
        GameObject parent, ref float height)
    {
        var result = new List<CachedOperation>();

        for (var i = 0; i < operations.Count; i++)
        {
            var operation = operations[i];
            if (operation == null) continue;

            var cachedOp = CreateOperationEntryCached(operation, i, parent, height);
            result.Add(cachedOp);
            height += Constants.OPERATION_HEIGHT;
        }

        if (result.Count == 0)
        {
            CreatePlaceholderEntry(parent, height);
            height += Constants.OPERATION_HEIGHT;
        }

        return result;
    }

    private static void CreatePlaceholderEntry(GameObject parent, float yOffset)
    {
        var obj = new GameObject("PlaceholderOperation");
        obj.transform.SetParent(parent.transform, false);

        var rect = obj.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(0.5f, 1);
        rect.sizeDelta = new Vector2(0, Constants.OPERATION_HEIGHT);
        rect.anchoredPosition = new Vector2(0, -yOffset);

        var text = obj.AddComponent<Text>();
        text.text = Constants.NO_OPERATIONS_MESSAGE;
        text.fontSize = Constants.OPERATION_FONT_SIZE;
        text.alignment = TextAnchor.MiddleCenter;
        text.color = Constants.PLACEHOLDER_TEXT_COLOR;
        text.font = Constants.ArialFont;
    }

    /// <summary>
    /// Creates an operation entry and returns its cached references for later updates.
    /// </summary>
    private CachedOperation CreateOperationEntryCached(LaunderingOperation op, int index,
        GameObject parent, float yOffset)
    {
        // Same remaining-time split as UpdateOperationValues.
        var remainingMinutes = op.completionTime_Minutes - op.minutesSinceStarted;

        var hours = remainingMinutes / 60;
        var mins = remainingMinutes % 60;

        var opObj = new GameObject($"Operation_{index}");
        opObj.transform.SetParent(parent.transform, false);

        var rect = opObj.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(0.5f, 1);
        rect.sizeDelta = new Vector2(0, Constants.OPERATION_HEIGHT);
        rect.anchoredPosition = new Vector2(0, -yOffset);

        Image? circleImage = null;
        if (Settings.ShowProgressCircle.Value)
            circleImage = CreateProgressCircle(op, opObj);

        // The amount text is pushed right to clear the circle when one is shown.
        var textOffset = Settings.ShowProgressCircle.Value ? 53f : 6f;

        var amountObj = new GameObject("AmountText");
        amountObj.transform.SetParent(opObj.transform, false);

        var amountRect = amountObj.AddComponent<RectTransform>();
        // Amount fills the left half of the row; time fills the right half inset 10 units from the
        // right edge.
        amountRect.anchorMin = Vector2.zero;
        amountRect.anchorMax = new Vector2(0.5f, 1);
        amountRect.offsetMin = new Vector2(textOffset, 0);
        amountRect.offsetMax = Vector2.zero;

        var amountText = amountObj.AddComponent<Text>();
        amountText.text = $"${op.amount:F0}";
        amountText.fontSize = Constants.OPERATION_FONT_SIZE;
        amountText.alignment = TextAnchor.MiddleLeft;
        amountText.color = Color.white;
        amountText.font = Constants.ArialFont;

        var timeObj = new GameObject("TimeText");
        timeObj.transform.SetParent(opObj.transform, false);

        var timeRect = timeObj.AddComponent<RectTransform>();
        timeRect.anchorMin = new Vector2(0.5f, 0);
        timeRect.anchorMax = Vector2.one;
        timeRect.offsetMin = Vector2.zero;
        timeRect.offsetMax = new Vector2(-10, 0);

        var timeText = timeObj.AddComponent<Text>();
        timeText.text = FormatTimeString(hours, mins);
        timeText.fontSize = Constants.OPERATION_FONT_SIZE;
        timeText.alignment = TextAnchor.MiddleRight;
        timeText.color = Color.white;
        timeText.font = Constants.ArialFont;

        return new CachedOperation
        {
            Root = opObj,
            AmountText = amountText,
            TimeText = timeText,
            ForegroundCircleImage = circleImage
        };
    }

    /// <summary>
    /// Builds three stacked layers: outline, track, then the filled foreground; later siblings draw
    /// on top, so creation order keeps the foreground visible.
    /// </summary>
    private Image CreateProgressCircle(LaunderingOperation op, GameObject parent)
    {
        var circleObj = new GameObject("ProgressCircle");
        circleObj.transform.SetParent(parent.transform, false);

        var rect = circleObj.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 0.5f);
        rect.anchorMax = new Vector2(0, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = new Vector2(Constants.CIRCLE_SIZE, Constants.CIRCLE_SIZE);
        rect.anchoredPosition = new Vector2(Constants.CIRCLE_LEFT_OFFSET, 0);

        CreateOutlineCircle(circleObj);
        CreateBackgroundCircle(circleObj);

        return CreateForegroundCircle(op, circleObj);
    }

    private void CreateOutlineCircle(GameObject parent)
    {
        var outlineObj = new GameObject("OutlineCircle");
        outlineObj.transform.SetParent(parent.transform, false);

        var rect = outlineObj.AddComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        // The outline extends 3 units past the circle on every side, in the header's background
        // colour.
        rect.offsetMin = new Vector2(-3, -3);
        rect.offsetMax = new Vector2(3, 3);

        var image = outlineObj.AddComponent<Image>();
        image.sprite = _circleSprite;
        image.color = Constants.BUSINESS_BACKGROUND_COLOR;
    }

    private void CreateBackgroundCircle(GameObject parent)
    {
        var bgObj = new GameObject("BackgroundCircle");
        bgObj.transform.SetParent(parent.transform, false);

        var rect = bgObj.AddComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        var image = bgObj.AddComponent<Image>();
        image.sprite = _circleSprite;
        image.color = Constants.CIRCLE_BACKGROUND_COLOR;
    }

    private Image CreateForegroundCircle(LaunderingOperation op, GameObject parent)
    {
        var fgObj = new GameObject("ForegroundCircle");
        fgObj.transform.SetParent(parent.transform, false);

        var rect = fgObj.AddComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        var image = fgObj.AddComponent<Image>();
        image.sprite = _circleSprite;
        // Radial fill from the top, clockwise, so fillAmount from GetOperationProgress sweeps the
        // elapsed share of the circle.
        image.type = Image.Type.Filled;
        image.fillMethod = Image.FillMethod.Radial360;
        image.fillOrigin = (int)Image.Origin360.Top;
        image.fillClockwise = true;

        var progress = GetOperationProgress(op);
        image.fillAmount = progress;
        image.color = GetProgressColor(progress);

        return image;
    }

    /// <summary>
    /// Placed at the header's top-right corner, inset by PAUSE_ICON_OFFSET.
    /// </summary>
    private GameObject CreatePauseIcon(GameObject parent, out Image iconImage)
    {
        var iconObj = new GameObject("PauseIcon");
        iconObj.transform.SetParent(parent.transform, false);

        var rect = iconObj.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(1, 1);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(1, 1);
        rect.sizeDelta = new Vector2(Constants.PAUSE_ICON_SIZE, Constants.PAUSE_ICON_SIZE);
        rect.anchoredPosition = new Vector2(-Constants.PAUSE_ICON_OFFSET, -Constants.PAUSE_ICON_OFFSET);

        iconImage = iconObj.AddComponent<Image>();
        iconImage.sprite = _pauseSprite;
        iconImage.color = Color.white;
        return iconObj;
    }

    /// <summary>
    /// Placed at the header's top-left; the wrapper holds position while the centred-pivot inner
    /// Icon rotates in place.
    /// </summary>
    private GameObject CreateAutoIcon(GameObject parent)
    {
        var wrapperObj = new GameObject("AutoIcon");
        wrapperObj.transform.SetParent(parent.transform, false);

        var rect = wrapperObj.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(0, 1);
        rect.pivot = new Vector2(0, 1);
        rect.sizeDelta = new Vector2(Constants.AUTO_ICON_SIZE, Constants.AUTO_ICON_SIZE);
        rect.anchoredPosition = new Vector2(Constants.AUTO_ICON_OFFSET, -Constants.AUTO_ICON_OFFSET);

        var iconObj = new GameObject("Icon");
        iconObj.transform.SetParent(wrapperObj.transform, false);

        var iconRect = iconObj.AddComponent<RectTransform>();
        iconRect.anchorMin = Vector2.zero;
        iconRect.anchorMax = Vector2.one;
        iconRect.pivot = new Vector2(0.5f, 0.5f);
        iconRect.offsetMin = Vector2.zero;
        iconRect.offsetMax = Vector2.zero;

        var iconImage = iconObj.AddComponent<Image>();
        iconImage.sprite = _autoSprite;
        iconImage.color = Color.white;
        // Not a raycast target, so clicks on the icon reach the header's Button.
        iconImage.raycastTarget = false;

        return wrapperObj;
    }

    /// <summary>
    /// Counts non-null entries; this count decides whether a row is rebuilt.
    /// </summary>
    private static int CountValidOperations(Il2CppSystem.Collections.Generic.List<LaunderingOperation> operations)
    {
        var count = 0;
        for (var i = 0; i < operations.Count; i++)
            if (operations[i] != null) count++;
        return count;
    }

    /// <summary>
    /// Reads the manifest resource named "LaundryApp.Assets." plus the filename; it logs a warning
    /// and returns null when the resource is missing, and logs an error and returns null on any
    /// exception.
    /// </summary>
    internal static Sprite? LoadEmbeddedSprite(string filename)
    {
        try
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resourceName = "LaundryApp.Assets." + filename;

            using var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                Core.Instance.LoggerInstance.Warning("BusinessView: embedded icon not found, name=" + resourceName);
                return null;
            }

            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);

            // The 2×2 size is a starting size; LoadImage resizes the texture to the decoded image.
            var texture = new Texture2D(2, 2);
            // The IL2CPP API takes an Il2Cpp array, so the managed bytes are wrapped first.
            ImageConversion.LoadImage(texture, new Il2CppStructArray<byte>(bytes));

            // The sprite covers the whole texture with a centred pivot.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f));
        }
        catch (Exception ex)
        {
            Core.Instance.LoggerInstance.Error("BusinessView: error loading icon, file=" + filename + ", error=" + ex.Message);
            return null;
        }
    }
    /// <summary>
    /// Widgets of one operation entry; ForegroundCircleImage is null when the circle setting was
    /// off at build time.
    /// </summary>
    private class CachedOperation
    {
        public GameObject Root;
        public Text AmountText;
        public Text TimeText;
        public Image? ForegroundCircleImage;
    }

    /// <summary>
    /// Widgets and layout data of one business row; icon fields are null when their sprite failed
    /// to load, and Height includes the trailing business spacing.
    /// </summary>
    private class CachedBusiness
    {
        public GameObject Root;
        public Text CapacityText;
        public GameObject? PauseIcon;
        public Image? PauseIconImage;
        public GameObject? AutoIcon;
        public RectTransform? AutoIconRect;
        public List<CachedOperation> Operations;
        public int OperationCount;
        public float Height;
    }
}

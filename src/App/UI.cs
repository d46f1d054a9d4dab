/*
 * Builds the phone app's interface at runtime. Initialize makes a white disc sprite, clones the
 * home screen's icon prefab into a labeled app icon, and then builds a hidden root container on
 * the apps canvas holding a background, header, operations form, balance summary row and
 * vertically scrolling list. The created objects are exposed through get-only properties so other
 * code can fill in text, add rows to BusinessListContainer and show AppContainer.
 * RegisterIconClickHandler is static and separate from Initialize, and it finds the icon by name,
 * so CreateAppIcon must have run first. Missing singletons or assets are checked and end their
 * step early, and LoadEmbeddedSprite returns null so callers can fall back to the prefab sprite or
 * a text title.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Reflection;
using MelonLoader;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.DevUtilities;

namespace LaundryApp.App
{
    public class UI
    {
        // root UI elements
        public GameObject OperationsFormContainer { get; private set; }
        public GameObject AppContainer { get; private set; }

        // container components exposed for resizing and population
        public Text HeaderText { get; private set; }
        public GameObject BusinessListContainer { get; private set; }
        /// <summary>
        /// A white disc on a clear background. Because it is white, an Image using it takes on
        /// whatever color is set in Image.color.
        /// </summary>
        public Sprite CircleSprite { get; private set; }

        // store OperationsView
        public OperationsView OperationsView { get; private set; }

        // balance, expected balance, and summary row
        public Text BalanceText { get; private set; }
        public Text ExpectedBalanceText { get; private set; }
        public GameObject BalanceSummaryRow { get; private set; }

        // fields for rebuild scroll rect
        public RectTransform BusinessListScrollRect { get; private set; }
        /// <summary>
        /// The content inside this scroll view starts at height 0, so the list only scrolls once
        /// its height is set larger than the viewport's.
        /// </summary>
        public ScrollRect BusinessListScroll { get; private set; }

        // initialize all ui components
        public void Initialize()
        {
            CreateCircleSprite();
            CreateAppIcon();
            CreateAppUI();
        }

        // create circle sprite for progress indicators
        private void CreateCircleSprite()
        {
            // The texture is built by hand instead of loaded, so the progress circles need no
            // embedded asset.
            var texture = new Texture2D(Constants.CIRCLE_TEXTURE_SIZE,
                Constants.CIRCLE_TEXTURE_SIZE);
            var pixels = new Color[
                Constants.CIRCLE_TEXTURE_SIZE * Constants.CIRCLE_TEXTURE_SIZE
                ];

            var center = new Vector2(Constants.CIRCLE_TEXTURE_SIZE / 2f,
                Constants.CIRCLE_TEXTURE_SIZE / 2f);
            for (int y = 0; y < Constants.CIRCLE_TEXTURE_SIZE; y++)
            {
                for (int x = 0; x < Constants.CIRCLE_TEXTURE_SIZE; x++)
                {
                    float distance = Vector2.Distance(
                        new Vector2(x, y), center);
                    // Pixels are stored row by row, so (x, y) maps to index y * 64 + x, which is
                    // the layout SetPixels expects. The edge is hard, with no anti-aliasing.
                    pixels[y * Constants.CIRCLE_TEXTURE_SIZE + x] =
                        distance <= Constants.CIRCLE_TEXTURE_RADIUS
                            ? Color.white
                            : Color.clear;
                }
            }

            texture.SetPixels(pixels);
            // SetPixels only changes the CPU-side copy. Apply uploads it to the GPU, and without
            // it the sprite would not show the disc.
            texture.Apply();

            // The pivot is the center, so the circles scale and rotate around their middle.
            CircleSprite = Sprite.Create(
                texture,
                new Rect(0, 0, Constants.CIRCLE_TEXTURE_SIZE,
                    Constants.CIRCLE_TEXTURE_SIZE),
                new Vector2(0.5f, 0.5f)
                );
        }

        // create clickable icon on phone home screen
        private static void CreateAppIcon()
        {
            // The instance is null until the game has created the home screen. In that case no
            // icon exists, and RegisterIconClickHandler will later fail to find it.
            var homeScreen = PlayerSingleton<HomeScreen>.Instance;
            if (homeScreen == null)
            {
                Core.Instance.LoggerInstance.Error("UI: HomeScreen not found");
                return;
            }

            var iconContainer = homeScreen.appIconContainer;
            var iconPrefab = homeScreen.appIconPrefab;

            if (iconContainer == null || iconPrefab == null)
            {
                Core.Instance.LoggerInstance.Error(
                    "UI: icon container or prefab is null");
                return;
            }

            // Cloning the game's own prefab gives the icon the same look and layout as the
            // built-in apps in the home screen grid.
            var iconObj = GameObject.Instantiate(
                iconPrefab, iconContainer.transform
            );
            // Transform.Find with a plain name searches only direct children, so the icon has to
            // stay a direct child of the container for RegisterIconClickHandler to find it.
            iconObj.name = Constants.ICON_OBJECT_NAME;

            // set label text
            var labelTransform = iconObj.transform.Find("Label");
            // Find returns null when the child path does not exist, and the null-conditional then
            // skips GetComponent, so a prefab without a label simply keeps its own text.
            var labelText = labelTransform?.GetComponent<Text>();
            if (labelText != null)
            {
                labelText.text = Constants.APP_NAME;
            }

            // set icon image
            var iconImageTransform = iconObj.transform.Find("Mask/Image");
            var iconImage = iconImageTransform?.GetComponent<Image>();
            if (iconImage != null)
            {
                var customSprite = LoadEmbeddedSprite(
                    Constants.ICON_FILENAME
                );
                // If the embedded icon fails to load, the prefab's sprite is kept and tinted dark
                // gray instead.
                iconImage.sprite = customSprite ?? iconImage.sprite;
                if (customSprite == null)
                {
                    iconImage.color = new Color32(45, 45, 45, 255);
                }
            }

            // hide notifications
            var notificationsTransform = iconObj.transform.Find(
                "Notifications"
            );
            // Deactivates the prefab clone's notification element.
            notificationsTransform?.gameObject.SetActive(false);

            Core.Instance.LoggerInstance.Msg("UI: app icon created");
        }

        // register click handler on the home screen icon
        public static void RegisterIconClickHandler(Action onClickHandler)
        {
            if (onClickHandler == null)
            {
                Core.Instance.LoggerInstance.Error(
                    "UI: icon click handler is null");
                return;
            }

            var homeScreen = PlayerSingleton<HomeScreen>.Instance;
            if (homeScreen == null)
            {
                Core.Instance.LoggerInstance.Error(
                    "UI: HomeScreen instance is null");
                return;
            }

            // Finds the icon by the name CreateAppIcon gave it, so that method must have run on
            // this home screen first.
            var iconTransform = homeScreen.appIconContainer.transform.Find(
                Constants.ICON_OBJECT_NAME);
            if (iconTransform == null)
            {
                Core.Instance.LoggerInstance.Error(
                    "UI: icon transform not found");
                return;
            }

            var button = iconTransform.GetComponent<Button>();
            if (button != null)
            {
                button.onClick.RemoveAllListeners();
                // The explicit cast turns the Action into the UnityAction type that AddListener
                // takes.
                button.onClick.AddListener((UnityAction)onClickHandler);
            }
        }

        // create main app UI
        private void CreateAppUI()
        {
            // Returns without logging. AppContainer and every other UI property then stay null.
            var appsCanvas = PlayerSingleton<AppsCanvas>.Instance;
            if (appsCanvas == null)
            {
                return;
            }

            // create root container
            AppContainer = new GameObject(Constants.CONTAINER_OBJECT_NAME);
            // The false argument keeps local values instead of world ones, so the RectTransform
            // settings that follow are relative to the canvas.
            AppContainer.transform.SetParent(appsCanvas.canvas.transform, false);

            // match DealerManagement RectTransform if present;
            // otherwise use full parent bounds
            var dealerManagement = appsCanvas.canvas.transform.Find(
                Constants.DEALER_APP_NAME);
            if (dealerManagement != null)
            {
                var rt = dealerManagement.GetComponent<RectTransform>();
                // Copying anchors, position, size, pivot, scale and rotation makes the app occupy
                // exactly the same rectangle as that app.
                var appRt = AppContainer.AddComponent<RectTransform>();
                appRt.anchorMin = rt.anchorMin;
                appRt.anchorMax = rt.anchorMax;
                appRt.anchoredPosition = rt.anchoredPosition;
                appRt.sizeDelta = rt.sizeDelta;
                appRt.pivot = rt.pivot;
                appRt.localScale = rt.localScale;
                appRt.localRotation = rt.localRotation;
            }
            else
            {
                // Zero offsets with full anchors stretch the container to cover the whole canvas.
                var rt = AppContainer.AddComponent<RectTransform>();
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
                Core.Instance.LoggerInstance.Warning(
                    "UI: DealerManagement not found, using fallback RectTransform");
            }

            // Sibling order sets UI draw order, with later children drawn on top, so the
            // background is created first to sit behind everything else.
            CreateBackground();
            CreateHeader();
            CreateOperationsFormContainer();
            CreateBalanceSummaryRow();
            CreateBusinessListContainer();

            // The app starts hidden. Other code is responsible for activating AppContainer when
            // the icon is clicked.
            AppContainer.SetActive(false);
            Core.Instance.LoggerInstance.Msg("UI: app UI created");
        }

        // create fullscreen background
        private void CreateBackground()
        {
            var bgObj = new GameObject("Background");
            bgObj.transform.SetParent(AppContainer.transform, false);
            var rt = bgObj.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            bgObj.AddComponent<Image>().color = Constants.BACKGROUND_COLOR;
        }

        // create header text
        private void CreateHeader()
        {
            var headerObj = new GameObject("Header");
            headerObj.transform.SetParent(AppContainer.transform, false);
            var headerRt = headerObj.AddComponent<RectTransform>();
            // Anchors are fractions of the container. The header spans 5% to 95% of the width and
            // 90% to 97% of the height, and zero offsets make it fit those anchors exactly.
            headerRt.anchorMin = new Vector2(0.05f, 0.9f);
            headerRt.anchorMax = new Vector2(0.95f, 0.97f);
            headerRt.offsetMin = Vector2.zero;
            headerRt.offsetMax = Vector2.zero;

            var logo = LoadEmbeddedSprite(Constants.LOGO_FILENAME);
            if (logo != null)
            {
                var img = headerObj.AddComponent<Image>();
                img.sprite = logo;
                img.preserveAspect = true;
                // The logo does not block clicks, so touches pass through it.
                img.raycastTarget = false;
            }
            else
            {
                HeaderText = headerObj.AddComponent<Text>();
                HeaderText.fontSize = Constants.HEADER_FONT_SIZE;
                HeaderText.alignment = TextAnchor.UpperCenter;
                HeaderText.color = Color.white;
                HeaderText.font = Constants.ArialFont;
                HeaderText.fontStyle = FontStyle.Bold;
                HeaderText.text = Constants.APP_TITLE;
            }
        }

        // create operations form container
        private void CreateOperationsFormContainer()
        {
            OperationsFormContainer = new GameObject("OperationsForm");
            OperationsFormContainer.transform.SetParent(
                AppContainer.transform, false);
            var rt = OperationsFormContainer.AddComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.08f, 0.8f);
            rt.anchorMax = new Vector2(0.92f, 0.89f);
            // A negative x in offsetMin moves the left edge 11 units to the left of its 8% anchor.
            rt.offsetMin = new Vector2(-11f, 0);
            rt.offsetMax = Vector2.zero;

            // OperationsView is given the form container only after the container's RectTransform
            // is set up.
            OperationsView = new OperationsView(OperationsFormContainer);
        }

        // create balance summary row
        private void CreateBalanceSummaryRow()
        {
            BalanceSummaryRow = new GameObject("BalanceSummary");
            BalanceSummaryRow.transform.SetParent(AppContainer.transform, false);
            var summaryRt = BalanceSummaryRow.AddComponent<RectTransform>();
            // The summary row takes 75% to 79% of the height, which sits just below the operations
            // form that ends at 80%.
            summaryRt.anchorMin = new Vector2(0.08f, 0.75f);
            summaryRt.anchorMax = new Vector2(0.92f, 0.79f);
            summaryRt.offsetMin = Vector2.zero;
            summaryRt.offsetMax = Vector2.zero;

            // balance
            var balanceObj = new GameObject("BalanceText");
            balanceObj.transform.SetParent(BalanceSummaryRow.transform, false);
            var balanceRt = balanceObj.AddComponent<RectTransform>();
            balanceRt.anchorMin = new Vector2(0.03f, 0f);
            // The balance box spans 3% to 40% of the row, and the expected box below spans 30% to
            // 97%. They overlap between 30% and 40%, so the opposite left and right alignments
            // keep short strings apart.
            balanceRt.anchorMax = new Vector2(0.4f, 1f);
            balanceRt.offsetMin = Vector2.zero;
            balanceRt.offsetMax = Vector2.zero;
            BalanceText = balanceObj.AddComponent<Text>();
            BalanceText.font = Constants.ArialFont;
            BalanceText.fontSize = Constants.SUMMARY_FONT_SIZE;
            BalanceText.alignment = TextAnchor.MiddleLeft;
            BalanceText.color = Color.white;
            // Rich text is enabled so text assigned later can use tags such as color.
            BalanceText.supportRichText = true;
            BalanceText.text = "";

            // expected balance
            var expectedObj = new GameObject("ExpectedBalanceText");
            expectedObj.transform.SetParent(BalanceSummaryRow.transform, false);
            var expectedRt = expectedObj.AddComponent<RectTransform>();
            expectedRt.anchorMin = new Vector2(0.3f, 0f);
            expectedRt.anchorMax = new Vector2(0.97f, 1f);
            expectedRt.offsetMin = Vector2.zero;
            expectedRt.offsetMax = Vector2.zero;
            ExpectedBalanceText = expectedObj.AddComponent<Text>();
            ExpectedBalanceText.font = Constants.ArialFont;
            ExpectedBalanceText.fontSize = Constants.SUMMARY_FONT_SIZE;
            ExpectedBalanceText.alignment = TextAnchor.MiddleRight;
            ExpectedBalanceText.color = Color.white;
            ExpectedBalanceText.supportRichText = true;
            ExpectedBalanceText.text = "";
        }

        // create business list scroll container
        private void CreateBusinessListContainer()
        {
            var scrollObj = new GameObject("BusinessListScroll");
            scrollObj.transform.SetParent(AppContainer.transform, false);
            BusinessListScrollRect = scrollObj.AddComponent<RectTransform>();
            BusinessListScrollRect.anchorMin = new Vector2(0.08f, 0f);
            // The list fills from the bottom of the app up to 74% of its height, just under the
            // summary row.
            BusinessListScrollRect.anchorMax = new Vector2(0.92f, 0.74f);
            BusinessListScrollRect.offsetMin = Vector2.zero;
            BusinessListScrollRect.offsetMax = Vector2.zero;

            // viewport
            var viewportObj = new GameObject("Viewport");
            viewportObj.transform.SetParent(scrollObj.transform, false);
            var viewportRt = viewportObj.AddComponent<RectTransform>();
            viewportRt.anchorMin = Vector2.zero;
            viewportRt.anchorMax = Vector2.one;
            viewportRt.offsetMin = Vector2.zero;
            viewportRt.offsetMax = Vector2.zero;
            // A Mask needs a Graphic to define its clipping area. The white Image gives it one,
            // and showMaskGraphic set to false clips the rows to the viewport without drawing the
            // Image itself.
            viewportObj.AddComponent<Image>().color = Color.white;
            viewportObj.AddComponent<Mask>().showMaskGraphic = false;

            // content
            var contentObj = new GameObject("Content");
            contentObj.transform.SetParent(viewportObj.transform, false);
            var contentRt = contentObj.AddComponent<RectTransform>();
            // The content is anchored to the top edge, stretched horizontally, and pivoted at the
            // top, so it grows downward as its height increases and the first rows start at the
            // top of the viewport.
            contentRt.anchorMin = new Vector2(0f, 1f);
            contentRt.anchorMax = new Vector2(1f, 1f);
            contentRt.pivot = new Vector2(0.5f, 1f);
            contentRt.sizeDelta = new Vector2(0f, 0f);

            // scroll rect
            var scroll = scrollObj.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            scroll.vertical = true;
            // Elastic movement lets the list be dragged past its ends and then spring back. The
            // sensitivity scales how far each mouse-wheel step moves it.
            scroll.movementType = ScrollRect.MovementType.Elastic;
            scroll.scrollSensitivity = 10f;
            scroll.viewport = viewportRt;
            scroll.content = contentRt;

            BusinessListScroll = scroll;
            BusinessListContainer = contentObj;
        }

        // load sprite from embedded resource
        private static Sprite LoadEmbeddedSprite(string filename)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // The name must match the manifest resource's logical name. For an assembly named
                // Foo, "appicon.png" becomes "Foo.Assets.appicon.png".
                var resourceName = $"{assembly.GetName().Name}.Assets.{filename}";

                using var stream = assembly.GetManifestResourceStream(
                    resourceName);
                if (stream == null)
                {
                    Core.Instance.LoggerInstance.Warning(
                        $"UI: embedded resource not found, name={resourceName}"
                            );
                    return null;
                }

                // The buffer is sized to the stream's full length so the whole image file can be
                // read in at once.
                var data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);

                // LoadImage resizes the texture to the decoded image's size, so a texture still at
                // 2 by 2 is treated as a failed decode. A genuine 2 by 2 image would also be
                // rejected.
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                ImageConversion.LoadImage(texture, data);

                if (texture.width == 2 && texture.height == 2)
                {
                    Core.Instance.LoggerInstance.Error(
                        $"UI: failed to load texture, name={resourceName}");
                    return null;
                }

                // Bilinear filtering smooths the image when it is scaled. Clamp mode stops the
                // opposite edge from bleeding in at the borders.
                texture.filterMode = FilterMode.Bilinear;
                texture.wrapMode = TextureWrapMode.Clamp;

                // The pivot is the center and the scale is 100 pixels per unit, the same as
                // Sprite.Create's default.
                return Sprite.Create(
                    texture,
                    new Rect(0, 0, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f),
                    100.0f
                );
            }
            catch (Exception ex)
            {
                // Any exception is logged with the file name and turned into null, the same result
                // as a missing resource, so callers fall back instead of failing.
                Core.Instance.LoggerInstance.Error(
                    $"UI: error loading sprite, file={filename}, " +
                    $"error={ex.Message}");
                return null;
            }
        }
    }
}

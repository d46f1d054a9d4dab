/*
 * Holds the app's shared layout sizes, colors, file names, object names and message strings as
 * compile-time constants, plus a few colors and a font that need runtime construction and so are
 * static read-only. UI reads from it to build the phone app: the circle texture size and radius,
 * the icon and logo resource names, the names of the objects it creates and searches for, and the
 * header and summary text styling.
 */
using MelonLoader;
using UnityEngine;

namespace LaundryApp.App
{
    public static class Constants
    {
        public const float REFRESH_INTERVAL = 0.1f;

        // UI layout
        public const int HEADER_FONT_SIZE = 48;
        public const int BUSINESS_NAME_FONT_SIZE = 44;
        public const int CAPACITY_FONT_SIZE = 36;
        public const int OPERATION_FONT_SIZE = 38;
        public const int MESSAGE_FONT_SIZE = 34;
        public const int INPUT_FONT_SIZE = 40;
        public const float INPUT_TEXT_LEFT_PADDING = 8f;
        public const float INPUT_CURRENCY_WIDTH = 26f;
        public const string INPUT_CURRENCY_SYMBOL = "$";
        public const float BUSINESS_NAME_HEIGHT = 50f;
        public const float CAPACITY_HEIGHT = 40f;
        public const float OPERATION_HEIGHT = 50f;
        public const float BUSINESS_SPACING = 14f;
        public const float OPERATIONS_TOP_SPACING = 6f;
        public const float BUSINESS_INFO_PADDING = 8f;

        // circle progress
        public const float CIRCLE_SIZE = 40f;
        public const float CIRCLE_LEFT_OFFSET = 25f;
        /// <summary>
        /// The texture is 64 by 64 pixels with its center at (32, 32), so a radius of 30 keeps the
        /// whole disc inside the texture; any radius above 32 would clip it at the edges.
        /// </summary>
        public const int CIRCLE_TEXTURE_SIZE = 64;
        /// <summary>
        /// Pixels at most this far from the center turn white. At y = 32, x = 2 is exactly 30 away
        /// and is drawn, while x = 1 is 31 away and stays clear.
        /// </summary>
        public const float CIRCLE_TEXTURE_RADIUS = 30f;

        // colors
        public const string COLOR_LIGHT_GREEN = "#5EFF5E";
        public const string COLOR_LIGHT_ORANGE = "#FFB85D";
        public const string COLOR_ONLINE_BALANCE_BLUE = "#4CBFFF";

        // summary and pause indicator
        public const float SUMMARY_ROW_HEIGHT = 50f;
        public const int SUMMARY_FONT_SIZE = 32;

        // icon overlay
        public const float PAUSE_ICON_SIZE = 48f;
        public const float PAUSE_ICON_OFFSET = 4f;
        public const float PAUSE_PULSE_SPEED = 4f;
        public const float PAUSE_PULSE_MIN_ALPHA = 0.3f;
        public const string PAUSE_ICON_FILENAME = "pauseicon.png";
        public const string AUTO_ICON_FILENAME = "autoicon.png";
        public const float AUTO_ICON_SIZE = 48f;
        public const float AUTO_ICON_OFFSET = 4f;
        public const float AUTO_ICON_ROTATE_SPEED = 50f;

        // misc
        public const string APP_NAME = "Laundry";
        public const string APP_TITLE = "Laundry Operations";
        public const string ICON_FILENAME = "appicon.png";
        public const string LOGO_FILENAME = "applogo.png";
        public const string NO_BUSINESSES_MESSAGE = "No businesses available";
        public const string NO_OPERATIONS_MESSAGE = "No ongoing operations";
        public const int MIN_LAUNDER_AMOUNT = 100;
        public const int INPUT_CHARACTER_LIMIT = 7;

        // game object names
        public const string ICON_OBJECT_NAME = "LaundryAppIcon";
        public const string CONTAINER_OBJECT_NAME = "LaundryApp";
        /// <summary>
        /// UI looks for a canvas child with this name and copies its RectTransform so the app
        /// covers the same screen area.
        /// </summary>
        public const string DEALER_APP_NAME = "DealerManagement";
        public const string PRODUCT_MANAGER_APP_NAME = "ProductManagerApp";
        public const string COUNTEROFFER_APP_NAME = "Counteroffer";

        // built-in unity font
        public static Font ArialFont { get; } = UnityEngine.Resources.GetBuiltinResource<Font>("Arial.ttf");

        // backgrounds and buttons
        public static readonly Color32 BACKGROUND_COLOR = new(20, 20, 20, 255);
        public static readonly Color32 BUSINESS_BACKGROUND_COLOR = new(40, 40, 40, 255);
        public static readonly Color32 CIRCLE_BACKGROUND_COLOR = new(10, 10, 10, 255);

        // circle progress gradient
        public static readonly Color CIRCLE_PROGRESS_START = new Color(0.9f, 0.2f, 0.2f, 1f);
        public static readonly Color CIRCLE_PROGRESS_MID = new Color(1f, 0.6f, 0.2f, 1f);
        public static readonly Color CIRCLE_PROGRESS_END = new Color(0.3f, 0.9f, 0.3f, 1f);

        // button colors
        public static readonly Color32 BUTTON_BACKGROUND_COLOR = new(255, 184, 93, 255);
        public static readonly Color32 MAX_BUTTON_BACKGROUND_COLOR = new(33, 33, 33, 255);
        public static readonly Color32 BUTTON_DISABLED_COLOR = new(255, 103, 93, 255);

        // text colors
        public static readonly Color32 BUTTON_TEXT_COLOR = new(0, 0, 0, 255);
        public static readonly Color32 WHITE_TEXT_COLOR = new(255, 255, 255, 255);
        public static readonly Color32 PLACEHOLDER_TEXT_COLOR = new(60, 60, 60, 255);
        public static readonly Color32 INPUT_BACKGROUND_COLOR = new(43, 43, 43, 255);
        public static readonly Color32 LIGHT_ORANGE_COLOR = new(255, 184, 93, 255);
    }
}

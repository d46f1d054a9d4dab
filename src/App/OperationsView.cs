/*
 * Builds one launder form row entirely from uGUI components in code. Each control is a child
 * rectangle anchored to a fixed share of the container's width and stretched to its full height
 * with zero offsets, so the row scales with the container. The dropdown takes 0–0.4 of the width,
 * the amount field 0.42–0.66, Max 0.68–0.8 and Start 0.82–1. CreateRect underlies every object,
 * CreateText and CreateButton build on it, and the constructor keeps the controls in properties
 * that only this class sets.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LaundryApp.App
{
    /// <summary>
    /// Builds the launder form in one row of the given container: the business dropdown, the
    /// amount field, Max and Start. LaundryApp attaches the listeners.
    /// </summary>
    public class OperationsView
    {
        /// <summary>
        /// Assigned only during construction.
        /// </summary>
        public Dropdown BusinessDropdown { get; private set; }
        public InputField AmountInput { get; private set; }
        public Button MaxButton { get; private set; }
        public Button StartOperationButton { get; private set; }
        public Text StartOperationButtonText { get; private set; }

        public OperationsView(GameObject container)
        {
            CreateBusinessDropdown(container);
            CreateAmountInput(container);
            MaxButton = CreateButton(container, "MaxButton", "Max", 0.68f, 0.8f,
                Constants.MAX_BUTTON_BACKGROUND_COLOR, Constants.WHITE_TEXT_COLOR).Button;
            var start = CreateButton(container, "StartButton", "Start", 0.82f, 1f,
                Constants.BUTTON_BACKGROUND_COLOR, Constants.BUTTON_TEXT_COLOR);
            StartOperationButton = start.Button;
            // Start's label is kept so its text can be changed later; Max's label is dropped.
            StartOperationButtonText = start.Label;
        }

        // create business dropdown with its caption and the template a Dropdown needs for its list
        private void CreateBusinessDropdown(GameObject container)
        {
            var dropdownObj = CreateRect(container, "BusinessDropdown",
                new Vector2(0f, 0f), new Vector2(0.4f, 1f));
            var background = dropdownObj.AddComponent<Image>();
            background.color = Constants.INPUT_BACKGROUND_COLOR;

            // The template stays hidden; the dropdown copies it to show the list below itself,
            // one item Toggle per option with the option's name in the item label.
            var templateObj = CreateRect(dropdownObj, "Template",
                new Vector2(0f, 0f), new Vector2(1f, 0f));
            var templateRt = templateObj.GetComponent<RectTransform>();
            templateRt.pivot = new Vector2(0.5f, 1f);
            templateRt.sizeDelta = new Vector2(0f, Constants.BUSINESS_NAME_HEIGHT * 4);
            templateObj.AddComponent<Image>().color = Constants.BUSINESS_BACKGROUND_COLOR;

            // Each item is pinned to the template's top edge, one name height tall and full width.
            var itemObj = CreateRect(templateObj, "Item",
                new Vector2(0f, 1f), new Vector2(1f, 1f));
            var itemRt = itemObj.GetComponent<RectTransform>();
            itemRt.pivot = new Vector2(0.5f, 1f);
            itemRt.sizeDelta = new Vector2(0f, Constants.BUSINESS_NAME_HEIGHT);
            var itemBackground = itemObj.AddComponent<Image>();
            itemBackground.color = Constants.BUSINESS_BACKGROUND_COLOR;
            // The item background serves as the toggle's graphic, so it takes the toggle's state
            // tint.
            itemObj.AddComponent<Toggle>().targetGraphic = itemBackground;
            var itemLabel = CreateText(itemObj, "Item Label", "",
                Constants.WHITE_TEXT_COLOR, TextAnchor.MiddleLeft, Constants.INPUT_TEXT_LEFT_PADDING);
            templateObj.SetActive(false);

            // The dropdown is added once its template and item label exist, so every reference it
            // needs can be assigned right here.
            BusinessDropdown = dropdownObj.AddComponent<Dropdown>();
            BusinessDropdown.targetGraphic = background;
            BusinessDropdown.captionText = CreateText(dropdownObj, "Label", "",
                Constants.WHITE_TEXT_COLOR, TextAnchor.MiddleLeft, Constants.INPUT_TEXT_LEFT_PADDING);
            BusinessDropdown.template = templateRt;
            BusinessDropdown.itemText = itemLabel;
        }

        // create amount input: whole numbers only, with the currency symbol in front
        private void CreateAmountInput(GameObject container)
        {
            var inputObj = CreateRect(container, "AmountInput",
                new Vector2(0.42f, 0f), new Vector2(0.66f, 1f));
            var background = inputObj.AddComponent<Image>();
            background.color = Constants.INPUT_BACKGROUND_COLOR;

            var currencyText = CreateText(inputObj, "Currency", Constants.INPUT_CURRENCY_SYMBOL,
                Constants.WHITE_TEXT_COLOR, TextAnchor.MiddleLeft, Constants.INPUT_TEXT_LEFT_PADDING);
            var currencyRt = currencyText.GetComponent<RectTransform>();
            // Anchoring the right edge to the parent's left side fixes the symbol's width.
            // CreateText left offsetMin at the padding, so with offsetMax at padding plus
            // INPUT_CURRENCY_WIDTH the symbol spans exactly INPUT_CURRENCY_WIDTH.
            currencyRt.anchorMax = new Vector2(0f, 1f);
            currencyRt.offsetMax = new Vector2(
                Constants.INPUT_TEXT_LEFT_PADDING + Constants.INPUT_CURRENCY_WIDTH, 0f);

            // The typed text and the placeholder start after the symbol.
            float textLeft = Constants.INPUT_TEXT_LEFT_PADDING + Constants.INPUT_CURRENCY_WIDTH;
            var placeholder = CreateText(inputObj, "Placeholder", "Amount",
                Constants.PLACEHOLDER_TEXT_COLOR, TextAnchor.MiddleLeft, textLeft);
            // Rich text is off so typed characters are shown as they are.
            var text = CreateText(inputObj, "Text", "",
                Constants.WHITE_TEXT_COLOR, TextAnchor.MiddleLeft, textLeft);
            text.supportRichText = false;

            AmountInput = inputObj.AddComponent<InputField>();
            AmountInput.targetGraphic = background;
            AmountInput.textComponent = text;
            AmountInput.placeholder = placeholder;
            // IntegerNumber limits typing to digits with an optional leading minus. The text can
            // still be empty or exceed the allowed range, so it has to be parsed and checked where
            // it is used.
            AmountInput.contentType = InputField.ContentType.IntegerNumber;
            AmountInput.characterLimit = Constants.INPUT_CHARACTER_LIMIT;
        }

        // create button with a centered label
        private static (Button Button, Text Label) CreateButton(GameObject container, string name,
            string label, float xMin, float xMax, Color32 background, Color32 textColor)
        {
            var buttonObj = CreateRect(container, name, new Vector2(xMin, 0f), new Vector2(xMax, 1f));
            var image = buttonObj.AddComponent<Image>();
            image.color = background;
            var button = buttonObj.AddComponent<Button>();
            button.targetGraphic = image;
            var text = CreateText(buttonObj, "Text", label, textColor, TextAnchor.MiddleCenter, 0f);
            return (button, text);
        }

        // create text stretched over its parent, indented from the left by leftPadding
        private static Text CreateText(GameObject parent, string name, string content, Color32 color,
            TextAnchor alignment, float leftPadding)
        {
            var textObj = CreateRect(parent, name, Vector2.zero, Vector2.one);
            // Only the left edge is inset; the other edges stay on the parent through CreateRect's
            // zero offsets.
            textObj.GetComponent<RectTransform>().offsetMin = new Vector2(leftPadding, 0f);
            var text = textObj.AddComponent<Text>();
            text.font = Constants.ArialFont;
            text.fontSize = Constants.INPUT_FONT_SIZE;
            text.alignment = alignment;
            text.color = color;
            text.text = content;
            return text;
        }

        // create child object with a RectTransform between the given anchors
        private static GameObject CreateRect(GameObject parent, string name, Vector2 anchorMin,
            Vector2 anchorMax)
        {
            var obj = new GameObject(name);
            // With worldPositionStays false, the local values set below are kept as given rather
            // than adjusted for the parent's transform.
            obj.transform.SetParent(parent.transform, false);
            var rt = obj.AddComponent<RectTransform>();
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            // Zero offsets make the rectangle exactly span its anchors, so anchors 0.42–0.66 cover
            // 24% of the parent's width.
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            return obj;
        }
    }
}

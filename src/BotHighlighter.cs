/*
 * Colors a bot's UI image by its position among its siblings, and ToggleHighlighted swaps it
 * between highlightColor and that default.
 */
using UnityEngine;
using UnityEngine.UI;

public class BotHighlighter : MonoBehaviour
{
    public Color highlightColor;
    public bool highlighted;

    [SerializeField] int botId;
    public Color defaultColor;
    Image image;

    void Awake()
    {
        botId = transform.GetSiblingIndex();
        // Sibling index mod 4 picks the color: 0 or 1 gives radar color 7, and 2 or 3 gives cyan.
        // For example, index 6 gives 6 % 4 = 2, so cyan.
        defaultColor = botId % 4 < 2 ? ColorConversion.getRGBRadarColor(7) : Color.cyan;
        image = GetComponent<Image>();
        image.color = defaultColor;
    }

    public void ToggleHighlighted(bool toggle)
    {
        image.color = toggle ? highlightColor : defaultColor;
    }
}

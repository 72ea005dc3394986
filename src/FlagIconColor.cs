/*
 * On enable, tints each flag icon with the color whose id is its sibling index plus one.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlagIconColor : MonoBehaviour
{
    void OnEnable()
    {
        transform.GetComponent<Image>().color = ColorConversion.getRGBColor(transform.GetSiblingIndex() + 1);
    }
}

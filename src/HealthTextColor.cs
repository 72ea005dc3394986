/*
 * Recolours a numeric health label every frame: white at 40 or more, yellow below 40, red below
 * 20.
 */
using Riptide;
using UnityEngine;
using TMPro;

public class HealthTextColor : MonoBehaviour
{
    private TextMeshProUGUI UIText;

    void Start()
    {
        UIText = transform.GetComponent<TextMeshProUGUI>();
    }

    void Update()
    {
        // The label text must be a plain integer; int.Parse throws otherwise.
        int healthvalue = int.Parse(UIText.text);

        UIText.color = new Color(255f, 255f, 255f);
        if (healthvalue < 40)
            UIText.color = new Color(255f, 255f, 0f);
        if (healthvalue < 20)
            UIText.color = new Color (255f, 0f, 0f);
    }
}

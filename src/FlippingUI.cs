/*
 * Shows the countdown until flipping thrusters are enabled, drawn in red while it counts and in
 * green once done. It uses parts found by child position in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class FlippingUI : MonoBehaviour
{
    // make singleton
    static FlippingUI _singleton;
    public static FlippingUI Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else  if (_singleton != value)
            {
                Debug.Log($"{nameof(FlippingUI)} instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }



    /// <summary>
    /// Holds the last number written to the text, or 0 after the done message.
    /// </summary>
    [SerializeField] int priorValue;
    GameObject FlippingUIParent;
    TextMeshProUGUI FlippingUITextTimer;
    Image background;
    Image arrowLeft;
    Image arrowRight;

    void Awake()
    {
        Singleton = this;
        FlippingUIParent = transform.GetChild(0).gameObject;
        // Expects the timer text at child 0 of the panel and the two arrows at children 1 and 2.
        FlippingUITextTimer = FlippingUIParent.transform.GetChild(0).
            GetComponent<TextMeshProUGUI>();
        background = FlippingUIParent.GetComponent<Image>();
        arrowLeft = FlippingUIParent.transform.GetChild(1).GetComponent<Image>();
        arrowRight = FlippingUIParent.transform.GetChild(2).GetComponent<Image>();
    }


    public void ToggleActive(bool toggle)
    {
        FlippingUIParent.gameObject.SetActive(toggle);
    }

    public void UpdateTimer(float val)
    {
        // Only an exact 0 counts as done, so 0.3 still reads "IN 1" in red.
        var isDone = val == 0;
        // Redraws when the truncated value differs from priorValue or when done. For example, 2.4
        // paints red, writes "FLIPPING THRUSTERS ENABLED IN 3" and stores 3.
        if ((int)val != priorValue || isDone)
        {
            var desiredColor = isDone ? Color.green : Color.red;
            FlippingUITextTimer.color = desiredColor;
            background.color = desiredColor;
            arrowLeft.color = desiredColor;
            arrowRight.color = desiredColor;

            int newTime = isDone ? 0 : (int)val + 1;
            var remText = isDone ? "FLIPPING THRUSTERS ENABLED" : "FLIPPING THRUSTERS ENABLED IN " 
                + newTime;
            
            FlippingUITextTimer.SetText(remText);
            priorValue = newTime;
        }
    }
}

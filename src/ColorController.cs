/*
 * Each frame shows only the child whose index equals conController.colorId and hides the rest; if
 * no child matches, child 0 is shown instead.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class ColorController : MonoBehaviour {
  public BaseConController conController;
  private void Update() {
    bool anyEnabled = false;
    for (int i = 0; i < transform.childCount; i++) {
      bool isEnabled = (i == conController.colorId);
      transform.GetChild(i).gameObject.SetActive(isEnabled);
      if (isEnabled) anyEnabled = true;
    }
    if (!anyEnabled) transform.GetChild(0).gameObject.SetActive(true);
  }
}

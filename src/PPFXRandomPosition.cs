/*
 * Shakes the object each frame along its local x and/or y axis with a sine wave, whose amplitude
 * and frequency are drawn once at Start from the min and max ranges in amplitude and turbulence.
 */
using UnityEngine;

public class PPFXRandomPosition : MonoBehaviour
{
  public Vector2 amplitude;
  public Vector2 turbulence;
  public bool xAxis;
  public bool yAxis;
  private Transform target; 
  private float amp;
  private float turb;


  void Start () {
    target = transform;
    amp = Random.Range(amplitude.x, amplitude.y);
    turb = Random.Range(turbulence.x, turbulence.y);
  }
  
  void Update () {
    if(xAxis)
      transform.Translate(Vector3.right * Mathf.Sin(turb * Time.time) * amp);
    if(yAxis)
      transform.Translate(Vector3.up * Mathf.Sin(turb * Time.time) * amp);
    transform.LookAt(target.transform.position);
  }
}

/*
 * Manages the tank camera's render target, either resizing it or changing the screen resolution
 * from user preferences, and keeps a single instance through a static singleton. Awake keeps the
 * camera's first target texture so SetRenderSize can resize and reattach it later. _SetNorms then
 * records the screen-to-texture size ratios in xNormPos and yNormPos.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class TankCamera : MonoBehaviour
{

    private static TankCamera _singleton;
    public Camera tankCamera;
    private RenderTexture renderTexture;

    // paired with mouse position such that they are reversed in both axis
    public float xNormPos;
    public float yNormPos;

    public static TankCamera Singleton
    {
        get => _singleton;
        private set
        {
            if (_singleton == null)
            {
                _singleton = value;
            }
            else if (_singleton != value)
            {
                Debug.Log($"TankCamera instance already exists, destroying duplicate!");
                Destroy(value);
            }
        }
    }

    private void Awake()
    {
        Singleton = this;
        // Kept before SetRenderSize clears targetTexture, so the same RenderTexture can be resized
        // and assigned again.
        renderTexture = tankCamera.targetTexture;

    }

    private void _SetNorms()
    {

        xNormPos = 1f;
        yNormPos = 1f;

        if (tankCamera.targetTexture != null)
        {
            // For example, a 1920×1080 screen with a 960×540 texture gives 2 on each axis; with no
            // texture, both stay 1.
            xNormPos = (float)Screen.width / (float)tankCamera.targetTexture.width;
            yNormPos = (float)Screen.height / (float)tankCamera.targetTexture.height;
        }
    }

    public void SetRenderSize()
    {
        if (tankCamera.targetTexture != null)
        {
            tankCamera.targetTexture.Release();
            tankCamera.targetTexture = null;
        }

        // The texture path runs only when fullscreen is on and both width and height differ from
        // the current resolution. Otherwise the display resolution itself changes and the camera
        // keeps no target texture.
        if (UserPrefs.Singleton.userOptions.ScreenWidth != Screen.currentResolution.width && UserPrefs.Singleton.userOptions.ScreenHeight != Screen.currentResolution.height &&
            UserPrefs.Singleton.userOptions.FullScreen)
        {
            renderTexture.width = UserPrefs.Singleton.userOptions.ScreenWidth;
            renderTexture.height = UserPrefs.Singleton.userOptions.ScreenHeight;

            tankCamera.targetTexture = renderTexture;

        }
        else
        {
            Screen.SetResolution(UserPrefs.Singleton.userOptions.ScreenWidth, UserPrefs.Singleton.userOptions.ScreenHeight, UserPrefs.Singleton.userOptions.FullScreen);
        }

        _SetNorms();

    }

}

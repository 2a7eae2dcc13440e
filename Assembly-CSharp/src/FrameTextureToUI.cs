/*
 * MonoBehaviour that shows the SDK camera frame texture on this object's mesh and, each frame,
 * rotates and scales the quad so it covers the GUI camera's orthographic view. Update calls
 * UpdateGUI, which gets frame dimensions from the SDK's VideoFrameSettings and stops until they
 * are positive. UpdateGUI then computes a Z rotation from screen orientation plus cameraRotation
 * and picks scales that fill the view while keeping the frame's aspect ratio. cameraRotation is
 * shared state set from outside through setCameraRotation and affects both the dimensions and the
 * rotation.
 */
using UnityEngine;

public class FrameTextureToUI : MonoBehaviour
{
    public Camera guiCamera;
    private Renderer frameRenderer;
    private ScreenOrientation orientation;
    private CraftARSDK manager;
    /// <summary>
    /// Degrees added to the orientation angle. Only totals of exactly 90 or 270 take the
    /// swapped-axis branch in UpdateGUI.
    /// </summary>
    private int cameraRotation;
    //how much is the frame rotated on z
    private float currentFrameRotation;

    void Awake()
    {
        // CraftARSDK.instance must already exist when Awake runs, because it is dereferenced every
        // frame with no null check.
        manager = CraftARSDK.instance;
        frameRenderer = GetComponent<MeshRenderer>();
        this.orientation = Screen.orientation;
        cameraRotation = 0;
        currentFrameRotation = 0;
    }

    void Start ()
    {

    }

    void Update ()
    {
        if (frameRenderer == null)
        {
            return;
        }

        UpdateGUI();
    }

    void UpdateGUI ()
    {
        // Dimensions use the orientation cached in the previous frame, and the field is refreshed
        // only further down. After a rotation, the width and height swap therefore lags one frame
        // behind the new rotation.
        Vector3 frameDimensions = GetFrameDimensions(orientation);

        //don't update GUI if frame texture isn't initialized
        if (frameDimensions.x <= 0 || frameDimensions.y <= 0)
        {
            return;
        }
        
        // The renderer is switched on only once valid dimensions exist. The texture is reassigned
        // every frame, and Renderer.material gives this renderer its own material instance.
        frameRenderer.enabled = true;
        frameRenderer.material.mainTexture = manager.getFrameTexture();

        this.orientation = Screen.orientation;
        currentFrameRotation = GetFrameRotationZ(orientation);

        // Example: ortho size 5, a 1080x1920 screen and a 720x1280 frame with no rotation give
        // both ratios as 0.5625. The first branch then sets scaleX = 5*2*0.5625 = 5.625 and scaleY
        // = 5.625*(1280/720) = 10.
        float frameRatio = frameDimensions.x / frameDimensions.y; 
        float displayRatio = (float)Screen.width / (float)Screen.height;

        float scaleX = 1.0f;
        float scaleY = 1.0f;

        // When the frame ratio is no wider than the display, the width fills the view and the
        // height overflows. Otherwise the height fills the view and the width overflows, so the
        // view is always covered. The negative first scale component mirrors the quad.
        if (currentFrameRotation == 90 || currentFrameRotation == 270)
        {
            if (frameRatio <= displayRatio)
            {
                scaleX = guiCamera.orthographicSize * 2 * displayRatio;
                scaleY = scaleX * (frameDimensions.y / frameDimensions.x);
              
                transform.rotation = Quaternion.Euler(0, 0, currentFrameRotation);
                // X and Y are swapped because the quad is turned a quarter turn, so after rotation
                // each extent lines up with the matching screen axis.
                transform.localScale = new Vector3 (-scaleY, scaleX, 1);
            }
            else
            {
                scaleY = guiCamera.orthographicSize * 2;
                scaleX = scaleY * frameRatio;

                transform.rotation = Quaternion.Euler(0, 0, currentFrameRotation);
                transform.localScale = new Vector3 (-scaleY, scaleX, 1);
            }
        }
        else
        {
            if (frameRatio <= displayRatio)
            {
                scaleX = guiCamera.orthographicSize * 2 * displayRatio;
                scaleY = scaleX * (frameDimensions.y / frameDimensions.x);
              
                transform.rotation = Quaternion.Euler(0, 0, currentFrameRotation);
                transform.localScale = new Vector3 (-scaleX, scaleY, 1);
            }
            else
            {
                scaleY = guiCamera.orthographicSize * 2;
                scaleX = scaleY * frameRatio;

                transform.rotation = Quaternion.Euler(0, 0, currentFrameRotation);
                transform.localScale = new Vector3 (-scaleX, scaleY, 1);
            }
        }
    }

    public void setCameraRotation(int rotation) {
        cameraRotation = rotation;
    }

    //method returns rotation (along Z) that compensates frame rotation
    public float getCurrentFrameRotation()
    {
        return currentFrameRotation;
    }

    /// <summary>
    /// Example: LandscapeLeft (90) with cameraRotation 270 gives (90 + 270) % 360 = 0. Orientations
    /// not listed in the switch count as 0.
    /// </summary>
    float GetFrameRotationZ(ScreenOrientation s)
    {
        int orientationRotation = 0;
        switch (s)
        {
            case ScreenOrientation.Portrait:
                orientationRotation = 0;
                break;
            case ScreenOrientation.LandscapeLeft:
                orientationRotation = 90;
                break;
            case ScreenOrientation.PortraitUpsideDown:
                orientationRotation = 180;
                break;
            case ScreenOrientation.LandscapeRight:
                orientationRotation = 270;
                break;

        }
        return (orientationRotation + cameraRotation) % 360;
    }

    Vector3 GetFrameDimensions(ScreenOrientation s)
    {
        return GetFrameDimensions(s, -1, -1);
    }

    /// <summary>
    /// A forced size of zero or less falls back to the SDK frame size. If the settings are missing,
    /// -1 for every component signals "not ready". Landscape swaps width and height when
    /// cameraRotation is 0 or 180, so 1280x720 in LandscapeLeft with rotation 0 gives (720, 1280,
    /// 1).
    /// </summary>
    Vector3 GetFrameDimensions(ScreenOrientation s, float forcedWidth, float forcedHeight)
    {
        VideoFrameSettings videoFrameSettings = manager.GetVideoFrameSettings();
        if (videoFrameSettings == null)
        {
            return new Vector3(-1, -1, -1);
        }
        
        float frameWidth = forcedWidth;
        if (frameWidth <= 0)
        {
            frameWidth = manager.GetVideoFrameSettings().Width;
        }
        
        float frameHeight = forcedHeight;
        if (frameHeight <= 0)
        {
            frameHeight = manager.GetVideoFrameSettings().Height;
        }
        
        switch (s)
        {
            case ScreenOrientation.LandscapeLeft:
            case ScreenOrientation.LandscapeRight:
                  if (cameraRotation == 0 || cameraRotation == 180)
                  {
                      return new Vector3(frameHeight,frameWidth,1);
                  } else
                  {
                      return new Vector3(frameWidth,frameHeight,1);
                  }
            default: 
                  if (cameraRotation == 0 || cameraRotation == 180)
                  {
                      return new Vector3(frameWidth,frameHeight,1);
                  } else
                  {
                      return new Vector3(frameHeight,frameWidth,1);
                  }
        }
    }

    Vector3 GetFrameDrawingDimensions(ScreenOrientation s)
    {
        return GetFrameDrawingDimensions(s, -1, -1);
    }

    /// <summary>
    /// Uses the screen size unless a positive forced size is given. Landscape keeps width then
    /// height, and every other orientation, including portrait, swaps them.
    /// </summary>
    Vector3 GetFrameDrawingDimensions(ScreenOrientation s, float forcedWidth, float forcedHeight)
    {
        float frameWidth = forcedWidth;
        if (frameWidth <= 0)
        {
            frameWidth = Screen.width;
        }
        
        float frameHeight = forcedHeight;
        if (frameHeight <= 0)
        {
            frameHeight = Screen.height;
        }
        
        switch (s)
        {
            case ScreenOrientation.LandscapeLeft:
            case ScreenOrientation.LandscapeRight:
                return new Vector3(frameWidth,frameHeight,1);             
            default:
                return new Vector3(frameHeight,frameWidth,1);
        }
    }
}

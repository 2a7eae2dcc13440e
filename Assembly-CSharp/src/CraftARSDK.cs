using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The SDK's scene object: it lists the ARItem prefabs of the app and hands the device camera's
/// frames to FrameTextureToUI.
/// </summary>
public class CraftARSDK : MonoBehaviour
{
    [Serializable]
    public class ARItemEntry
    {
        public GameObject Prefab;
    }

    public static CraftARSDK instance;

    public List<ARItemEntry> items = new List<ARItemEntry>();

    private WebCamTexture cameraFrame;
    private VideoFrameSettings videoFrameSettings;

    void Awake ()
    {
        instance = this;
        cameraFrame = new WebCamTexture();
        cameraFrame.Play();
    }

    public Texture getFrameTexture ()
    {
        return cameraFrame;
    }

    /// <summary>
    /// Null until the camera has delivered its first frame.
    /// </summary>
    public VideoFrameSettings GetVideoFrameSettings ()
    {
        if (videoFrameSettings == null && cameraFrame != null && cameraFrame.didUpdateThisFrame) {
            videoFrameSettings = new VideoFrameSettings(cameraFrame.width, cameraFrame.height, 4, TextureFormat.RGBA32);
        }
        return videoFrameSettings;
    }
}

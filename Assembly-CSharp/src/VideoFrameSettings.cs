/*
 * Camera frame description made of pixel width, height, texture format and bytes per pixel.
 * FrameTextureToUI reads Width and Height.
 */
using UnityEngine;

public class VideoFrameSettings
{
	public int Width;
	public int Height;
	
	public TextureFormat Format;
	public int BytesPerPixel;

    /// <summary>
    /// The argument order puts bytesPerPixel before format, the reverse of the field order.
    /// </summary>
    public VideoFrameSettings(int width, int height, int bytesPerPixel, TextureFormat format)
	{
		this.Width = width;
		this.Height = height;
		this.Format = format;
		this.BytesPerPixel = bytesPerPixel;
	}

}

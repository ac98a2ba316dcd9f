/*
 * Resizes a texture on the GPU. _gpu_scale draws the source stretched across a new render texture
 * of the target size and leaves it as the active render target. The callers then copy those pixels
 * back with ReadPixels, so the read must come directly after the draw. scaled returns a new
 * mipmapped ARGB32 texture, while scale resizes the given texture in place and uploads it.
 */
using UnityEngine;

public class TextureScaler {

	public static Texture2D scaled(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear)
	{
		Rect texR = new Rect(0,0,width,height);
		_gpu_scale(src,width,height, mode);
 
		//Get rendered data back to a new texture
		Texture2D result = new Texture2D(width, height, TextureFormat.ARGB32, true);
		result.Resize(width, height);
		result.ReadPixels(texR,0,0,true);
		_release_active();
		result.Apply(true);
		return result;
	}

	public static void scale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear)
	{
		Rect texR = new Rect(0,0,width,height);
		_gpu_scale(tex,width,height,mode);

        	//Update new texture
		tex.Resize(width, height);
		tex.ReadPixels(texR,0,0,true);
		_release_active();
		// Uploads the copied pixels and rebuilds the mipmaps.
		tex.Apply(true);	
	}

	static void _gpu_scale(Texture2D src, int width, int height, FilterMode fmode)
	{
		//We need the source texture in VRAM because we render with it
		src.filterMode = fmode;
		// Uploads pending CPU-side pixel changes with mipmaps so the draw uses them; the filter
		// mode set here decides how pixels are sampled when stretched.
		src.Apply(true);		

		//Using RTT for best quality and performance. Thanks, Unity 5
		RenderTexture rtt = new RenderTexture(width, height, 32);

		//Set the RTT in order to render to it
		Graphics.SetRenderTarget(rtt);
 
		//Setup 2D matrix in range 0..1, so nobody needs to care about sized
		GL.LoadPixelMatrix(0,1,1,0);
 
		//Then clear & draw the texture to fill the entire RTT.
		GL.Clear(true,true,new Color(0,0,0,0));
		// The unit rectangle matches the 0 to 1 pixel matrix set above, so the source fills the
		// whole render texture whatever the target size.
		Graphics.DrawTexture(new Rect(0,0,1,1),src);
	}

	private static void _release_active()
	{
		RenderTexture rt = RenderTexture.active;
		RenderTexture.active = null;
		if (rt != null) rt.Release();
	}
}

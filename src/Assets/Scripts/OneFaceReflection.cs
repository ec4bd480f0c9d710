/*
 * Renders this object's surroundings into a 128-pixel cube render texture every frame and binds it
 * to the material's _Cube slot as a live reflection, unless the faster-render setting is on.
 */
using UnityEngine;
using System.Collections;
[System.Serializable]
public class OneFaceReflection : MonoBehaviour
{
	private int cubemapSize = 128;

	private Camera cam;

	private RenderTexture rtex;

	public Material skyMaterial;

	private Skybox tbox;

	[System.NonSerialized]
	public static bool updatecm = false;

	private bool secvar;

	static OneFaceReflection ()
	{
	}

	public virtual void Start()
	{
		if (!GUISettingss.noshadows)
		{
			InitCubemap();
			StartCoroutine(CubemapLoop()); 
		}
		updatecm = false;
		secvar = false;
	}

	public virtual IEnumerator CubemapLoop()
	{
		for(;;) 
		{
			cam.transform.position = transform.position;
			// The six calls use one face mask each, so together they cover every face every frame,
			// rendered from this object's current position.
			cam.RenderToCubemap (rtex, 4);
			cam.RenderToCubemap (rtex, 2);
			cam.RenderToCubemap (rtex, 16);
			cam.RenderToCubemap (rtex, 8);
			cam.RenderToCubemap (rtex, 32);
			cam.RenderToCubemap (rtex, 1);
			
			yield return null;
		}
	}

	public virtual void InitCubemap()
	{
		if (!(bool)cam) 
		{
			GameObject go = new GameObject("CubemapCamera", typeof(Camera));
			go.hideFlags = HideFlags.HideAndDontSave;
			go.transform.position = transform.position;
			go.transform.rotation = Quaternion.identity;
			cam = go.camera;
			cam.renderingPath = RenderingPath.VertexLit;
			// make setting for cubemap rendering
			cam.clearFlags = CameraClearFlags.Skybox;
			cam.farClipPlane = 100; // don't render very far-away stuff into cubemap
			// The camera is disabled so it never renders by itself and only draws through
			// RenderToCubemap.
			cam.enabled = false;
		}
		
		if (!(bool)rtex)
		{
			rtex = new RenderTexture(cubemapSize, cubemapSize, 16 );
			rtex.isPowerOfTwo = true;
			rtex.isCubemap = true;
			rtex.hideFlags = HideFlags.HideAndDontSave;
			// The texture is set on the shared material, so every renderer using that material
			// sees the change.
			renderer.sharedMaterial.SetTexture ("_Cube", rtex);
		}

		cam.transform.position = transform.position;
		// Mask 63 covers all six faces, so the texture is filled once before the loop starts.
		cam.RenderToCubemap (rtex, 1+2+4+8+16+32);

	}


	public virtual void OnDisable()
	{
		DestroyImmediate (tbox);
		if (cam) DestroyImmediate (cam.gameObject);
		DestroyImmediate (rtex);
	}


	public virtual void Main()
	{
		
	}
}

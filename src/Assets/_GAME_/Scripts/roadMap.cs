/*
 * Builds terrain splat data from the track's road texture. MakePower2 resamples a texture by
 * putting it on a quad, rendering that quad with an orthographic top-down camera into a square
 * render texture, and reading the pixels back. By default it also turns darkness into an alpha
 * mask. HandleSplatMap expands and smooths the track texture with the blur component, resamples it
 * when it is not square, and leaves the road mask in tempSplatMap2. MergeSplatMaps blends that
 * mask into the track's splat map, and the save methods write it out. splatmapOrig is a one-time
 * snapshot that Restore and MergeSplatMaps read from, so HandleSplatMap must run after splatmap is
 * set.
 */
using UnityEngine;
using System.Collections;


[System.Serializable]
public class roadMap : MonoBehaviour
{
	public Transform splatMesh;
	public Transform splatMeshBack;
	Camera renderCam;
	public Material splatMeshMaterial;
	public RenderTexture renderText;
	public Texture2D terrainSplatMap;
	public Texture2D roadSplatMap;
	public Texture2D tempSplatMap1;
	public Texture2D tempSplatMap2;
	public Texture2D splatmap;
	public Texture2D splatmapOrig;
	int terrainSplatmapSize;
	public int  roadlayer = 10;
	
	/// <summary>
	/// Coroutine that waits one frame first. It sets ModifyTerrain.splatready at the end even when
	/// splatmap is null. A negative expandWidth leaves tempSplatMap1 an unexpanded copy, and a
	/// negative smoothingLevel reuses tempSplatMap1 unsmoothed.
	/// </summary>
	public virtual IEnumerator HandleSplatMap(int expandWidth, int smoothingLevel,bool splatmapFlag)
	{
		yield return null;
		
		
		// The snapshot is taken only once, on the first call where splatmap exists. Later calls
		// keep it.
		if (!splatmapOrig && splatmap)splatmapOrig=(Texture2D)Instantiate(splatmap);
		if (splatmap)
		{
			//restore splat map back to orig values
			if (!splatmapFlag)
			{
				Restore();
			}
			else
			{
				tempSplatMap1= (Texture2D)Instantiate(GetComponent<track>().myTexture);
				tempSplatMap2= (Texture2D)Instantiate(GetComponent<track>().myTexture);
				
				if (expandWidth >= 0)
				GetComponent<blur>().ExpandTexture(expandWidth, tempSplatMap1,GetComponent<track>().myTexture);
				
				if (smoothingLevel >= 0)
				GetComponent<blur>().SmoothTexture(smoothingLevel, tempSplatMap2,tempSplatMap1);
				else	
				tempSplatMap2=tempSplatMap1;
				// A non-square result is resampled to a square of splatmap.width pixels.
				if (tempSplatMap2.width!=(int)tempSplatMap2.height)
				{
					  tempSplatMap2 = MakePower2("",tempSplatMap2,tempSplatMap2,(int)splatmap.width,false);
				}
				
				//re update the terrain width of the splats
				ModifyTerrain.widesplatmap=tempSplatMap2;
			}
		}
		
		ModifyTerrain.splatready = true;
	}
	/// <summary>
	/// Renders a copy of the track texture at swidth pixels. A non-empty path also makes MakePower2
	/// write it as a PNG.
	/// </summary>
	public virtual void HandleRoadMap(int swidth,string path)
	{
	   tempSplatMap2 = (Texture2D)Instantiate(GetComponent<track>().myTexture);
	   tempSplatMap2 = MakePower2(path,tempSplatMap2,tempSplatMap2,swidth,false);
	   
	}
	public virtual Texture2D MakePower2(string path,Texture2D matTex, Texture2D targetTex, int splatSize,bool terrainSplatMod)
	{
		splatMeshMaterial.SetTexture("_MainTex",matTex);
        GameObject.Find("orthoMesh").renderer.material=splatMeshMaterial;
		renderCam=GetComponent<track>().renderCam;
		track.road.renderer.material=GetComponent<track>().roadMaterialOrth;
		
		
		// Only the road layer is drawn. With roadlayer 10 the mask is 1<<10 = 1024.
		renderCam.cullingMask=1<<roadlayer;
		Vector3 meshScale = splatMesh.localScale;
		meshScale.x = splatSize;
		meshScale.y = splatSize;
		splatMesh.localScale = meshScale;
		Vector3 backScale = splatMeshBack.localScale;
		// The backing quad is 10 units wider, so it reaches 5 units past each edge of the splat
		// quad.
		backScale.x = splatSize+10;
		backScale.y = splatSize+10;
		splatMeshBack.localScale = backScale;
		RenderTexture rt = new RenderTexture(splatSize, splatSize, 16);
		renderCam.targetTexture = rt;
		renderCam.enabled=true;
		// Orthographic size is half the view height. For splatSize 512 it is 256, so the view
		// spans 512 units over a quad scaled to 512, at one pixel per unit, with the camera 256
		// units up.
		var ortsiz = splatSize*(.5f);
		var pos = renderCam.transform.position;
		pos.y-=1;
		renderCam.transform.LookAt(pos);
		renderCam.orthographic=true;
		
		Vector3 angles = renderCam.transform.eulerAngles;
		angles.x=90;
		angles.y=0;
		angles.z=0;
		renderCam.transform.eulerAngles = angles;
		Vector3 camPos = splatMesh.position;
		camPos.y=ortsiz;
		renderCam.transform.position = camPos;
		renderCam.orthographicSize=ortsiz;
		
		renderCam.farClipPlane=1500;
		renderCam.Render();
		
		// ReadPixels copies from RenderTexture.active, so the camera target must be made active
		// first.
		RenderTexture.active = renderCam.targetTexture;
		
		byte[] bytes = null;
		
		Texture2D tex2d  = new Texture2D(renderCam.targetTexture.width,renderCam.targetTexture.height, TextureFormat.ARGB32,false);
		tex2d.ReadPixels(renderCam.pixelRect,0,0);
		tex2d.Apply();
		
			if (!terrainSplatMod)
			{
				for (int x = 0; x < tex2d.width; x++)
				{
					for (int y = 0; y < tex2d.height; y++)
					{
						Color color = tex2d.GetPixel(x,y);
						// Alpha is how dark the pixel is. For r=g=b=0.1 alpha is 0.7, which is
						// kept. For 0.8 it is set to 1. Below 0.2, including negative values from
						// bright pixels, it becomes 0. RGB is then cleared, so only the mask
						// remains.
						color.a = 1-color.r-color.g-color.b;
						if (color.a>=.2f)
						{
						   if (color.a>.75f)
							 color.a=1;
						}
						else
						   color.a=0;
						
						color.r=0;
						color.g=0;
						color.b=0;
						tex2d.SetPixel(x,y,color);
					}
				}
			}
			if (path!="")
			{
						// When saving to a file, the four corner pixels are forced to opaque
						// black.
						tex2d.SetPixel(0,0,Color.black);
						tex2d.SetPixel(tex2d.width-1,0,Color.black);
						tex2d.SetPixel(0,tex2d.height-1,Color.black);
						tex2d.SetPixel(tex2d.width-1,tex2d.height-1,Color.black);
				
				
			}
			tex2d.Apply();
			if (path!="")
			{
					// Encode to png file.
					bytes = tex2d.EncodeToPNG();
					
					// Save screenshot as a file.
					System.IO.File.WriteAllBytes(path,bytes);
			}
			// Disables the camera, clears the active target, releases the render texture and puts
			// back the normal road material.
			renderCam.enabled=false;
			RenderTexture.active=null;
			rt.Release();
			track.road.renderer.material=GetComponent<track>().roadMaterial;
			return tex2d;
					
	}
	/// <summary>
	/// Keeps a copy of sm, not sm itself. Both loops run to width, so a square map is assumed.
	/// terrainSplatmapSize is fixed by the first call only.
	/// </summary>
	public virtual void InitSplatMap(Texture2D sm,bool abFlag)
	{
		splatmap = (Texture2D)Instantiate(sm);
		if (terrainSplatmapSize==0)
		   terrainSplatmapSize=splatmap.width;
		if (abFlag)
		{
			for (int x=0;x<splatmap.width;x++)
			{
				for (int y=0;y<splatmap.width;y++)
				{
					Color c = splatmap.GetPixel(x,y);
					c.a=1;
					splatmap.SetPixel(x,y,c);
				}
			}
			splatmap.Apply();
		}
	}
	/// <summary>
	/// Scales each original RGB weight by one minus the road alpha, which is first scaled by
	/// track.opacityLevel. Alpha then takes the remainder. For r=0.6, g=0.4 and road alpha 0.5, the
	/// result is r=0.3, g=0.2, a=0.5. The track's splat map is written in place.
	/// </summary>
	public virtual void MergeSplatMaps()
	{
		var insplatmap = GetComponent<track>().splatmap as Texture2D;
		var sm =  Instantiate(insplatmap) as Texture2D;
		for (int x=0;x<splatmapOrig.width;x++)
		{
			for (int y=0;y<splatmapOrig.width;y++)
			{
				var pixel = splatmapOrig.GetPixel(x,y);
				var pixel2 = tempSplatMap2.GetPixel(x,y);
				pixel2.a=pixel2.a*track.opacityLevel;
				if (pixel2.a>0)
				{
					pixel.r=pixel.r*(1-pixel2.a);
					pixel.g=pixel.g*(1-pixel2.a);
					pixel.b=pixel.b*(1-pixel2.a);
					pixel.a=(1-pixel.r-pixel.g-pixel.b);
				}
				else
				pixel.a=(1-pixel.r-pixel.b-pixel.g);
				
				
				var pixelcolor = pixel;
				pixelcolor.a=1;
				insplatmap.SetPixel(x,y,pixel);
			}
		}
		insplatmap.Apply();
	}
	public virtual void SaveTex(object tex)
	{
		var bytes = ((Texture2D)tex).EncodeToPNG();
		var path =System.IO.Directory.GetCurrentDirectory()+"/testtex.png";
		System.IO.File.WriteAllBytes(path,bytes);
	}
	/// <summary>
	/// Recomputes alpha as whatever weight RGB leaves unused.
	/// </summary>
	public virtual void ApplySplatMap()
	{
		for (int x=0;x<splatmap.width;x++)
		{
			for (int y=0;y<splatmap.width;y++)
			{
				var pixel = splatmap.GetPixel(x,y);
				var pixel2 = tempSplatMap2.GetPixel(x,y);
				pixel.a=(1-pixel.r-pixel.g-pixel.b);
				splatmap.SetPixel(x,y,pixel);
			}
		}
		splatmap.Apply();
	}
	/// <summary>
	/// Needs splatmapOrig, which HandleSplatMap creates.
	/// </summary>
	public virtual void Restore()
	{
		for (int x=0;x<splatmapOrig.width;x++)
		{
			for (int y=0;y<splatmapOrig.width;y++)
			{
				var pixel = splatmapOrig.GetPixel(x,y);
				pixel.a=(1-pixel.r-pixel.g-pixel.b);
				splatmap.SetPixel(x,y,pixel);
			}
		}
		splatmap.Apply();
	}
	/// <summary>
	/// Returns without writing if the active terrain has no er3dSplatmap splatmap. Alpha is set to
	/// 1. Resampling passes terrainSplatMod true so the RGB weights survive.
	/// </summary>
	public virtual void ExportMap(string path)
	{
		Texture2D tex = null;
		if (Terrain.activeTerrain.gameObject.GetComponent<er3dSplatmap>() && Terrain.activeTerrain.gameObject.GetComponent<er3dSplatmap>().splatmap != null)
		{
			tex = Instantiate(Terrain.activeTerrain.gameObject.GetComponent<er3dSplatmap>().splatmap) as Texture2D;
		}
		if (tex == null)
			return;
		
		
		for (int x=0;x<tex.width;x++)
		{
		   for (int y=0;y<tex.height;y++)
		   {
			  Color c = tex.GetPixel(x,y);
			  c.a=1;
			  tex.SetPixel(x,y,c);
		   }
		}
		tex.Apply();
		
		if (terrainSplatmapSize!=tex.width)
				  tex = MakePower2("",tex,tex,terrainSplatmapSize,true);
		byte[] bytes = null;
		bytes = tex.EncodeToPNG();
		System.IO.File.WriteAllBytes(path,bytes);
	}
	public virtual void SaveRoadSplatmap(string path)
	{
		// Resampled only when its width differs from the terrain splat map size.
		if (terrainSplatmapSize!=tempSplatMap2.width)
				  tempSplatMap2 = MakePower2("",tempSplatMap2,tempSplatMap2,terrainSplatmapSize,false);
		byte[] bytes = null;
		bytes = tempSplatMap2.EncodeToPNG();
		System.IO.File.WriteAllBytes(path,bytes);
	}
	/// <summary>
	/// Resizes the track's splat map to the imported size and fills it with the imported RGB.
	/// InitSplatMap then replaces splatmap with a copy whose alpha is 1.
	/// </summary>
	public virtual void ImportSplatMap()
	{
		var importedSplatmap = GetComponent<importTerrain>().splatTex as Texture2D;
			splatmap =  GetComponent<track>().splatmap as Texture2D;
			splatmap.Resize(importedSplatmap.width,importedSplatmap.height);
			for (int x=0;x<importedSplatmap.width;x++)
			{
				   for (int y=0;y<importedSplatmap.height;y++)
				   {
					  Color c = importedSplatmap.GetPixel(x,y);
					  c.a=1-c.r-c.g-c.b;
					  splatmap.SetPixel(x,y,c);
				   }
			}
			splatmap.Apply();
			
		InitSplatMap(splatmap,true);	
	}
	public virtual void Main ()
	{
	}
	
}

using System.IO;
using UnityEngine;

// The splat map to import into the road tool, read from the PNG file that it names.
public class importTerrain : MonoBehaviour
{
	public string splatFile;
	public Texture2D splatTex;

	public void Awake()
	{
		if (!string.IsNullOrEmpty(splatFile) && File.Exists(splatFile))
		{
			splatTex = new Texture2D(2, 2);
			splatTex.LoadImage(File.ReadAllBytes(splatFile));
		}
	}
}

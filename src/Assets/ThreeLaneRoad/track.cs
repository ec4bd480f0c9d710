/*
 * Builds a road mesh along key nodes placed over the active Unity terrain, and manages the terrain
 * heights and splatmap that go with it. Start creates four mesh objects at the world origin: the
 * visible "road" and three hidden collider surfaces. CreateTrack then turns its untyped arguments
 * into shared static settings and places one key node per input point, copying that point's left
 * and right tilting onto it. It then rebuilds the mesh and hands the splatmap to the "roadMap"
 * component. TerrainDetails reads the terrain's sample spacing and widens pathIndent to match, and
 * OnApplicationQuit puts back stored heights and splatmap data.
 */
using UnityEngine;
using System.Collections;
using System;
[Serializable]
public partial class track  : MonoBehaviour
{
	public Texture2D splatText;
	/// <summary>
	/// CreateTrack overwrites this from its sm argument and passes it to the "roadMap" component
	/// through a late-bound property set.
	/// </summary>
	public Texture2D splatmap;
	/// <summary>
	/// Start allocates this as 10000 vectors; CreateTrack's parameter named arr hides this field
	/// inside that method.
	/// </summary>
	Vector3[] arr;
	
	TerrainData terrainInfo;
	Terrain terrain;
	/// <summary>
	/// World units per heightmap sample along x, computed by TerrainDetails as terrain width over
	/// (heightmap width - 1).
	/// </summary>
	[NonSerialized]
	public static float  sampleWidth;
	[NonSerialized]
	public static float  sampleHeight;
	/// <summary>
	/// Same as sampleWidth but capped at 2 by TerrainDetails.
	/// </summary>
	[NonSerialized]
	public static float  trackSampleWidth;
	[NonSerialized]
	public static float  trackSampleHeight;
	int startPosX;
	int startPosY;
	int terrainWidth;
	int terrainHeight;
	int hMapWidth;
	int hMapHeight;
	int textureWidth;
	int textureHeight;
	float terrainStartLeft;
	float terrainStartForward;
	string vertMove;
	string horzMove;
	int posx;
	int posy;
	int px;
	int py;
	bool doScan;
	Vector3 dirVector;
	bool fBorder;
	bool upDone;
	public Transform cube;
	int cubeCount;
	int selectedCube;
	int faces;
	int maxAngle=5;
	int i;
	bool getPointsFlag;
	[NonSerialized]
	public static UnityScript.Lang.Array  cubeNodeCurveArray = new UnityScript.Lang.Array();
	[NonSerialized]
	public static UnityScript.Lang.Array  innerNodes = new UnityScript.Lang.Array();
	[NonSerialized]
	public static float  startHeightAdjustAt=5;
	[NonSerialized]
	public static float  speed=1f;
	[NonSerialized]
	public static float  camHeight=1f;
	Transform splineObject;
	UnityScript.Lang.Array floatingVertices = new UnityScript.Lang.Array();
	public float uvLengthScale = 0.01f;
	public bool higherQualityUVs = true;
	public UnityScript.Lang.Array points = new UnityScript.Lang.Array();
	[NonSerialized]
	public static int selectedNode = -1;
	[NonSerialized]
	public static UnityScript.Lang.Array keyNodeArray = new UnityScript.Lang.Array();
	[NonSerialized]
	public static string selectionTarget = "position";
	[NonSerialized]
	public static float roadUVY = 15;
	[NonSerialized]
	public static float opacityLevel = 1;
	[NonSerialized]
	public static GameObject road;
	GameObject roadSurface;
	GameObject roadSurrounding;
	GameObject roadinnerSurrounding;
	Vector3 lastPosition;
	Vector3 lastCameraPosition1;
	Vector3 lastCameraPosition2;
	float lastRebuildTime = 0.0f;
	bool lastFrameEmit = true;
	bool flag;
	bool rFlag;
	int status=0;
	public UnityScript.Lang.Array tPointsDone =new UnityScript.Lang.Array();
	public UnityScript.Lang.Array tPointsPathDone =new UnityScript.Lang.Array();
	public string pathName;
	[NonSerialized]
	public static float  pathWidth;
	[NonSerialized]
	public static float  pathIndent;
	float fixedIndent;
	bool alignPath2Terrain;
	bool autoClosePath;
	/// <summary>
	/// OnApplicationQuit calls Restore only when this is non-null.
	/// </summary>
	float[] heightmap;
	float[] tmpHeightmap;
	float[] curveHeightmaps;
	bool smoothFlag;
	float lowerPath;
	float maxHeighDifCurve;
	int curveStarNode;
	int nodeCountDone;
	System.Collections.ArrayList roadVerticesLeft = new System.Collections.ArrayList();
	System.Collections.ArrayList roadVerticesRight = new System.Collections.ArrayList();
	System.Collections.ArrayList roadUV = new System.Collections.ArrayList();
	System.Collections.ArrayList roadTriangles = new System.Collections.ArrayList();
	System.Collections.ArrayList roadColors = new System.Collections.ArrayList();
	ArrayList curveVerticesLeft = new ArrayList ();
	ArrayList curveVerticesRight = new ArrayList ();
	ArrayList curveUV = new ArrayList ();
	ArrayList curveTriangles = new ArrayList ();
	ArrayList curveColors = new ArrayList ();
	ArrayList surVerticesLeftInner = new ArrayList ();
	ArrayList surVerticesLeftOuter = new ArrayList ();
	ArrayList surUV = new ArrayList ();
	ArrayList surTriangles = new ArrayList ();
	ArrayList surColors = new ArrayList ();
	ArrayList surVerticesRightInner = new ArrayList ();
	ArrayList surVerticesRightOuter = new ArrayList ();
	ArrayList surinUV = new ArrayList ();
	ArrayList surinTriangles = new ArrayList ();
	ArrayList surinColors = new ArrayList ();
	Vector3[] rv;
	Vector2[] ru;
	int[] rt;
	Color[] rc;
	Vector3[] rsv;
	Vector2[] rsu;
	int[] rst;
	Color[] rsc;
	Vector3[] risv;
	Vector2[] risu;
	int[] rist;
	Color[] risc;
	[NonSerialized]
	public static float totalwidth;
	public Camera renderCam;
	public Material roadMaterial;
	public Material roadMaterialOrth;
	Matrix4x4 GUIMatrix;
	Rect initRect;
	Rect newRect;
	[NonSerialized]
	public static bool roadInit;
	string errorStr;
	float ltime;
	float roadHeight=0.05f;
	[NonSerialized]
	public static bool terrainDone;
	Vector3 lastInnerPoint;
	Vector3 lastNodePoint;
	bool flyBy;
	bool mouseErrorFlag=true;
	Vector3 helperDir;
	float helperTimer;
	bool addNodesMode;
	bool softTimerFlag;
	float softTimer;
	[NonSerialized]
	public static bool showTerrain;
	bool showTerrainFlag;
	bool builtTerrain;
	float terrainPerc;
	float accelerator;
	float xTotMove;
	float yTotMove;
	float zTotMove;
	Vector3 startCamPosNav ;
	Vector3 startPosLookAt ;
	Vector3 startPosCam ;
	Vector3 camLookAtBeforeFlyBy;
	Vector3 camPosBeforeFlyBy;
	[NonSerialized]
	public static bool mouseAction;
	UnityScript.Lang.Array leftTiltingIntervalArray = new UnityScript.Lang.Array();
	UnityScript.Lang.Array leftDistanceArray = new UnityScript.Lang.Array();
	UnityScript.Lang.Array rightTiltingIntervalArray = new UnityScript.Lang.Array();
	float tiltingLeftDistance;
	float tiltingRightDistance;
	public Transform LookatTransform;
	int oldSelectedNode = -1;
	bool isSelected;
	public Transform positionObject;
	[NonSerialized]
	public static bool positionPointerFlag;
	[NonSerialized]
	public static bool mouseGizmoSelected;
	bool softTimerFlagged;
	[NonSerialized]
	public static float roadLength;
	public Transform[] splatBoundaries;
	[NonSerialized]
	public static int faceCount;
	[NonSerialized]
	public static bool unfocusFlag;
	string leftIndent;
	string rightIndent;
	string leftTilting;
	string rightTilting;
	string leftSurrounding;
	string rightSurrounding;
	[NonSerialized]
	public static bool actionEnabled;
	[NonSerialized]
	public static bool updateModeFlag;
	int totalPoints;
	bool addFlag;
	int splatSize=0;
	public Texture2D myTexture;
	Texture2D mySplatmap;
	[NonSerialized]
	public static int xOffSet;
	[NonSerialized]
	public static int yOffSet;
	[NonSerialized]
	public static bool deleteFlag;
	bool insertKeynodeMode;
	public Texture2D[] backupTexs;
	bool paintApplyFlag;
	bool orthoFlag;
	bool splatmapFlag;
	bool firstRender;
	float geoQualityFloat=1;
	[NonSerialized]
	public static int statusval = 0;
	/// <summary>
	/// Start puts all four generated road objects on this layer.
	/// </summary>
	public int roadlayer=10;

	/// <summary>
	/// Every argument arrives as object. The numeric and flag arguments go through Convert, and
	/// arr, leftArray and rightArray must be IList, with the tilting lists at least as long as the
	/// node list. The static settings are set before any node is placed, so PositionCube already
	/// sees the new width and indent.
	/// </summary>
	public void CreateTrack(object arr, object pw, object pi, object ps, object leftArray, object rightArray, object expandWidth, object smoothingLevel, object ol, object sf, object terrainTextures, object sm, object rh)
	{
		pathWidth = Convert.ToSingle(pw);
		pathIndent = Convert.ToSingle(pi);
		startHeightAdjustAt = Convert.ToSingle(ps);
		opacityLevel = Convert.ToSingle(ol);
		splatmapFlag = Convert.ToBoolean(sf);
		splatmap = (Texture2D)sm;
		roadHeight = Convert.ToSingle(rh);
		keyNodeArray.Clear();
		statusval = 0;
		StoreTerrainTexs(terrainTextures);
		Component roadMap = GetComponent("roadMap");
		// The component is looked up by name, and its splatmap is set through late binding before
		// any node is placed or the mesh is built.
		Boo.Lang.Runtime.RuntimeServices.SetProperty(roadMap, "splatmap", splatmap);
		IList nodes = (IList)arr;
		IList leftTiltings = (IList)leftArray;
		IList rightTiltings = (IList)rightArray;
		for (int a = 0; a < nodes.Count; a++)
		{
			PositionCube(nodes[a], 0);
			Boo.Lang.Runtime.RuntimeServices.SetProperty(keyNodeArray[a], "leftTilting", leftTiltings[a]);
			Boo.Lang.Runtime.RuntimeServices.SetProperty(keyNodeArray[a], "rightTilting", rightTiltings[a]);
		}
		RefreshSurfaces();
		// The coroutine runs up to its first yield here, and the rest runs over later frames while
		// this method continues.
		StartCoroutine(AdjustTerrain2Curve(new Vector3(0, 0, 0)));
		paintApplyFlag = false;
		// && binds tighter than ||, so this reads (!orthoFlag && splatmapFlag) || firstRender.
		// Because firstRender is set true inside, every later call runs this block again, even
		// with splatmapFlag false.
		if (!orthoFlag && splatmapFlag || firstRender)
		{
			statusval += 10;
			// The first build uses quality 1 and false, before DoOrthograpghic. The second uses
			// the configured quality and true.
			RoadMeshUpdate(1, 0, "", false);
			DoOrthograpghic("");
			orthoFlag = true;
			firstRender = true;
			statusval += 10;
			RoadMeshUpdate((int)geoQualityFloat, 0, "", true);
			StartCoroutine(UpdateTerrainTexs());
		}
		if (splatmapFlag)
		{
			// Sends expandWidth - 1 and smoothingLevel - 1 through late-bound subtraction, so an
			// expandWidth of 3 arrives as 2.
			UnityScript.Lang.UnityRuntimeServices.Invoke(roadMap, "HandleSplatMap", new object[] {
				Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", expandWidth, 1),
				Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", smoothingLevel, 1),
				splatmapFlag
			}, typeof(MonoBehaviour));
		}
	}

	/// <summary>
	/// Polls ModifyTerrain.splatready once per frame and rebuilds the mesh only after it turns
	/// true. If it never does, the coroutine keeps waiting.
	/// </summary>
	public IEnumerator UpdateTerrainTexs()
	{
		while (!ModifyTerrain.splatready)
			yield return null;
		statusval = 40;
		RoadMeshUpdate((int)geoQualityFloat, 0, "", true);
	}

	/// <summary>
	/// Heights are put back only if a heightmap was stored. The "roadMap" Restore runs only when
	/// splatmaps are enabled and that component holds a splatmap.
	/// </summary>
	public void OnApplicationQuit()
	{
		if (heightmap != null)
			Restore();
		Component roadMap = GetComponent("roadMap");
		if (splatmapFlag && UnityScript.Lang.UnityRuntimeServices.GetProperty(roadMap, "splatmap") != null)
			UnityScript.Lang.UnityRuntimeServices.Invoke(roadMap, "Restore", new object[0], typeof(MonoBehaviour));
	}

	/// <summary>
	/// Each generated object sits at the origin with identity rotation and unit scale, so its mesh
	/// vertices are world coordinates. Only "road" gets a material and stays visible. The other
	/// three carry colliders and have their renderers turned off.
	/// </summary>
	public void Start()
	{
		startPosCam = Camera.main.transform.position;
		arr = new Vector3[10000];
		lastPosition = transform.position;

		road = new GameObject("road");
		road.transform.parent = null;
		road.transform.position = Vector3.zero;
		road.transform.rotation = Quaternion.identity;
		road.transform.localScale = Vector3.one;
		road.AddComponent(typeof(MeshFilter));
		road.AddComponent(typeof(MeshRenderer));
		road.renderer.material = roadMaterial;
		road.layer = roadlayer;

		roadSurface = new GameObject("roadSurface");
		roadSurface.transform.parent = null;
		roadSurface.transform.position = Vector3.zero;
		roadSurface.transform.rotation = Quaternion.identity;
		roadSurface.transform.localScale = Vector3.one;
		roadSurface.AddComponent(typeof(MeshFilter));
		roadSurface.AddComponent(typeof(MeshRenderer));
		roadSurface.AddComponent(typeof(MeshCollider));
		roadSurface.layer = roadlayer;
		roadSurface.renderer.enabled = false;

		roadSurrounding = new GameObject("roadSurrounding");
		roadSurrounding.transform.parent = null;
		roadSurrounding.transform.position = Vector3.zero;
		roadSurrounding.transform.rotation = Quaternion.identity;
		roadSurrounding.transform.localScale = Vector3.one;
		roadSurrounding.AddComponent(typeof(MeshFilter));
		roadSurrounding.AddComponent(typeof(MeshRenderer));
		roadSurrounding.AddComponent(typeof(MeshCollider));
		roadSurrounding.layer = roadlayer;
		roadSurrounding.renderer.enabled = false;

		roadinnerSurrounding = new GameObject("roadSurrounding");
		roadinnerSurrounding.transform.parent = null;
		roadinnerSurrounding.transform.position = Vector3.zero;
		roadinnerSurrounding.transform.rotation = Quaternion.identity;
		roadinnerSurrounding.transform.localScale = Vector3.one;
		roadinnerSurrounding.AddComponent(typeof(MeshFilter));
		roadinnerSurrounding.AddComponent(typeof(MeshRenderer));
		roadinnerSurrounding.AddComponent(typeof(MeshCollider));
		roadinnerSurrounding.layer = roadlayer;
		roadinnerSurrounding.renderer.enabled = false;

		totalwidth = pathWidth + 2 * pathIndent;
		Vector3 guiPosition = new Vector3(0, 0, 0);
		Quaternion guiRotation = Quaternion.Euler(0, 0, 0);
		// Scales GUI drawing from a 1024x768 layout, e.g. a 1920x1080 screen gives x 1.875 and y
		// 1.40625.
		Vector3 guiScale = new Vector3(1f * Screen.width / 1024f, Screen.height / 768f, 1f);
		GUIMatrix = Matrix4x4.TRS(guiPosition, guiRotation, guiScale);
		// Centers a 300x200 rect with integer division, e.g. 1920x1080 puts its corner at (810,
		// 440).
		initRect = new Rect((Screen.width - 300) / 2, (Screen.height - 200) / 2, 300, 200);
		newRect = new Rect((Screen.width - 300) / 2, (Screen.height - 200) / 2, 300, 200);
		// splatBoundaries must hold at least four entries, or this throws.
		splatBoundaries[0].gameObject.active = false;
		splatBoundaries[1].gameObject.active = false;
		splatBoundaries[2].gameObject.active = false;
		splatBoundaries[3].gameObject.active = false;
	}

	/// <summary>
	/// Terrain size is truncated to int before the spacing is computed, e.g. a 1000-unit terrain
	/// with a 513-sample heightmap gives 1000 / 512 ≈ 1.95.
	/// </summary>
	public void TerrainDetails()
	{
		terrain = Terrain.activeTerrain;
		terrainInfo = terrain.terrainData;
		if (terrainInfo != null)
		{
			terrainWidth = (int)terrainInfo.size.x;
			terrainHeight = (int)terrainInfo.size.z;
			hMapWidth = terrainInfo.heightmapWidth;
			hMapHeight = terrainInfo.heightmapHeight;
			sampleWidth = (float)terrainWidth / (hMapWidth - 1);
			sampleHeight = (float)terrainHeight / (hMapHeight - 1);
			if (sampleWidth > 2)
				trackSampleWidth = 2;
			else
				trackSampleWidth = sampleWidth;
			if (sampleHeight > 2)
				trackSampleHeight = 2;
			else
				trackSampleHeight = sampleHeight;
			// When x spacing is the larger, an indent under 1.5 samples gets one sample added and
			// is then raised to at least two samples. With sampleWidth 4 and sampleHeight 2, an
			// indent of 3 becomes 7 and an indent of 1 becomes 8. Otherwise the same test uses
			// sampleHeight.
			if (sampleWidth > sampleHeight && pathIndent < sampleWidth + sampleWidth * 0.5f)
			{
				pathIndent += sampleWidth;
				if (pathIndent < 2 * sampleWidth)
					pathIndent = 2 * sampleWidth;
			}
			else if (pathIndent < sampleHeight + sampleHeight * 0.5f)
			{
				pathIndent += sampleHeight;
				if (pathIndent < 2 * sampleHeight)
					pathIndent = 2 * sampleHeight;
			}
			// The terrain's world x and z origin, kept to map world positions onto heightmap
			// samples.
			terrainStartLeft = Terrain.activeTerrain.gameObject.transform.position.x;
			terrainStartForward = Terrain.activeTerrain.gameObject.transform.position.z;
			StoreTerrainHeights();
		}
	}

	/// <summary>
	/// Adds the larger of the two sample spacings, e.g. 2.5 with spacings 1.95 and 1.95 returns
	/// 4.45.
	/// </summary>
	public float AdaptIndent(float cIndent)
	{
		if (sampleWidth > sampleHeight)
			cIndent += sampleWidth;
		else
			cIndent += sampleHeight;
		return cIndent;
	}

	public void InitLoadedProject(int scenetype, bool doCam)
	{
	}

	public void Update()
	{
	}

	/// <summary>
	/// Uses the terrain field set by TerrainDetails, so that method must have run first.
	/// </summary>
	public void ShowTerrain()
	{
		terrain.gameObject.active = true;
	}
}

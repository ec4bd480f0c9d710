/*
 * Builds a race island when the scene starts, either by generating a random heightmap and a closed
 * loop of waypoints or by loading both from a compressed text file or a download, and then lays
 * the road, paints the textures and places checkpoints. Start resets the static flags and launches
 * GatherData, which chooses between generating and importing. Both paths set expimp once heights
 * and waypoints are ready, and CreateTheWorld polls that flag before BuildTrack, then waits on the
 * static alldone flag before splatting. In networked mode the hosting side uploads the zipped
 * island and sends its id by RPC, and the other players download and apply it.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.IO;

[System.Serializable]
public partial class ModifyTerrain : MonoBehaviour {

	/// <summary>
	/// Edited in place: its heights and alphamaps are read, rewritten and saved.
	/// </summary>
	public TerrainData terrain;
	/// <summary>
	/// Its heights are added cell by cell to the generated noise, so it sets the base shape of the
	/// island.
	/// </summary>
	public TerrainData plainterrain;
	/// <summary>
	/// Scales the random displacement: at step size s the noise lies within plus or minus
	/// s*variation, so a step of 256 gives plus or minus 1.28.
	/// </summary>
	public float variation = 0.005f;
	/// <summary>
	/// Waypoint count around the circuit. The waypoint arrays hold two extra entries that repeat
	/// points 1 and 2, and the checkpoint indices 32 to 256 fit the default of 257.
	/// </summary>
	public int numberofrays = 257;
	
	/// <summary>
	/// Largest height change BuildTrack allows between consecutive road points.
	/// </summary>
	public float roadvariation = 0.5f;
	
	/// <summary>
	/// Angle step between rays, set in Start to 2π/(numberofrays-1), which is 2π/256 for 257 rays.
	/// </summary>
	private float tf;
	/// <summary>
	/// Rotates the whole circuit by 45 degrees.
	/// </summary>
	private float offset = Mathf.PI / 4;
	
	public Texture2D[] terrainTextures;
	public Texture2D splatmap;
	
	/// <summary>
	/// Static flags outlive a scene reload, which is why Start resets them.
	/// </summary>
	[System.NonSerialized]
	public static bool progressBarFlag = false;
	public GameObject loadingText;

	[System.NonSerialized]
	public static bool islandcreated = false;
	[System.NonSerialized]
	public static bool splatready = false;
	[System.NonSerialized]
	public static bool alldone = false;

	public GameObject spawn;

	/// <summary>
	/// Handed to the PlaceTrees and PlaceDetails messages, and it is not assigned in this class.
	/// </summary>
	[System.NonSerialized]
	public static Texture2D widesplatmap;

	public Transform waypointsparent;

	public Transform checkPoint;
	public Transform checkpointsparent;
	public GUITimer timer;
	public Transform torre;
	
	public Material skyMaterial;
	
	/// <summary>
	/// Becomes true after StoreTerrainData or ApplyTerrainInformation; CreateTheWorld waits on it
	/// before building the road.
	/// </summary>
	private bool expimp = false;
	public float[] waypointx;
	public float[] waypointy;
	
	private Zipper zipper;
	
	//INITIALIZATION
	public void Start () {
		splatready = false;
		alldone = false;
		islandcreated = false;
		GUINavegation.loading = false;
		expimp = false;
		// For 257 rays this gives 2π/256, so waypoint 256 lands back on angle 0 and 257 repeats
		// the angle of waypoint 1.
		tf = 6.2831855f / (numberofrays - 1);
		
		waypointx = new float[numberofrays+2];
		waypointy = new float[numberofrays+2];
		
		zipper = new Zipper();
		
		this.StartCoroutine(GatherData());

		Resources.UnloadUnusedAssets();
	}
	
	//SPAWN THE WORLD
	public IEnumerator GatherData(){
		// A request to reuse the saved island falls back to generating one when no saved file
		// exists.
		if(GUISettingss.newisland == false){
			FileInfo info = new FileInfo(GetPath());
			if(info == null || !info.Exists){
				GUISettingss.newisland = true;
			}
		}

		yield return null;
		// Precedence makes this (mode 2 and server) or sameisland. Other networked players do
		// nothing here and wait for the IslandReady RPC.
		if(GUISettingss.selectionMode < 2 || (GUISettingss.selectionMode == 2 && GUIQuabetix.server == true || GUINavegation.sameisland)){
			if(GUISettingss.newisland == true && GUINavegation.sameisland == false){
				GenerateTerrain();
				GenerateTrack();
				PlotTrack();
				StoreTerrainData();
			}
			else{
				// StartCoroutine runs the import up to its first yield, and a successful read
				// reaches no yield, so the waypoints are filled in before PlotTrack runs.
				this.StartCoroutine(ImportTerrainData());
				PlotTrack();
			}
			this.StartCoroutine(CreateTheWorld());
		}
	}
	
	/// <summary>
	/// The order matters: the road needs the final heights, the splatmap waits for alldone, and
	/// trees and details are placed from widesplatmap after splatting.
	/// </summary>
	public IEnumerator CreateTheWorld(){
		while(expimp == false){
			yield return null;
		}
		BuildTrack();
		while(alldone == false){
			yield return null;
		}
		CreateSplatmap();
		Resources.UnloadUnusedAssets();
		yield return null;
		gameObject.SendMessage("PlaceTrees", widesplatmap);
		gameObject.SendMessage("PlaceDetails", widesplatmap);
		CreateCheckPoints();
		loadingText.active = false;
		Resources.UnloadUnusedAssets();
		yield return null;
		Terrain theTerrain = Terrain.activeTerrain;
        theTerrain.gameObject.active = false;
        theTerrain.gameObject.active = true;
		islandcreated = true;
		RenderSettings.skybox = skyMaterial;
	}
	
	//CREATE TERRAIN FROM SCRATCH
	public void GenerateTerrain(){
		
		// Midpoint displacement (diamond-square) over the whole heightmap. It needs a width of
		// 2^k+1 so that the midpoints land on whole indices; with w=5 the first pass sets (2,2)
		// from the four corners (0,0), (0,4), (4,0) and (4,4).
		int w = terrain.heightmapWidth;
		int h = terrain.heightmapHeight;
		float[,] td = terrain.GetHeights(0, 0, w, h);
		float[,] bq = plainterrain.GetHeights(0, 0, w, h);

		int size = w-1;
		int i;
		int j;
		// Starting from zero keeps the corners and edges at 0 before the base terrain is added.
		for (i = 0; i < w; i++) {
		    for(j = 0; j < h; j++) td[i,j] = 0;
		}
	   
		float variat;
		float midx;
		float midy;
		float n;
	    
		while(size > 1){
		    variat = size*0.5f;
			midx = variat;
			while(midx < w){//DIAMOND
				midy = variat;
				while(midy < h){
					n = UnityEngine.Random.Range(-size * variation, size * variation);
					td[(int)midx,(int)midy] = (td[(int)(midx - variat),(int)(midy-variat)]+td[(int)(midx-variat),(int)(midy+variat)]+td[(int)(midx+variat),(int)(midy-variat)]+td[(int)(midx+variat),(int)(midy+variat)])/4 + n;
					midy += size;
				}
				midx += size;
			}
			midx = 0;
			while(midx < w){//SQUARE
				int start = 0;
				// Alternates the column offset: with variat 2, column 0 starts at row 2 and column
				// 2 starts at row 0, which reaches the edge midpoints between the diamond centres.
				if( (midx/variat)%2 == 0 ){start = (int)variat;}
				midy = start;
				while(midy < h){	
					n = UnityEngine.Random.Range(-size * variation, size * variation);
					
					// Only interior points are updated, so the border cells stay at 0 until the
					// merge.
					if(midx > variat && midx < w-variat && midy >variat && midy < h-variat){
						td[(int)midx,(int)midy] = (td[(int)midx,(int)(midy - variat)] + td[(int)midx,(int)(midy + variat)]+ td[(int)(midx+variat),(int)midy] + td[(int)(midx-variat),(int)midy])/4 + n;
					}
					midy += size;
				}
				midx += variat;
			}
			// Halves the step until it reaches 1, so 512 gives 9 passes.
			size = (int)(size * 0.5f);
		}
		
		//merge the area
		for (i = 0; i < w; i++) {
		    for(j = 0; j < h; j++) td[i,j] = td[i,j] + bq[i,j];
		}
		
		//SMOOTH THE TERRAIN
		for(midx = 1; midx < w-1; midx+=1){
			// Works in place, so the left and upper neighbours are already smoothed. The centre is
			// left out of the 8-cell average, and the outer ring is never touched.
			for(midy = 1; midy < h-1; midy+=1){
				td[(int)midx,(int)midy] = (td[(int)(midx-1),(int)(midy-1)] + td[(int)(midx-1),(int)(midy+1)] + td[(int)(midx+1),(int)(midy-1)] + td[(int)(midx+1),(int)(midy+1)] + td[(int)midx,(int)(midy-1)] + td[(int)midx,(int)(midy+1)] + td[(int)(midx+1),(int)midy] + td[(int)(midx-1),(int)midy])/8;
			}
		}
		
		terrain.SetHeights(0, 0, td);
	}
	
	/// <summary>
	/// Gives each cell exactly one layer. Layer 2 goes to steps larger than 0.007 against the left
	/// or lower neighbour and to heights in [0.35,0.45). Layer 3 goes below 0.1 and layer 0 to
	/// [0.1,0.35). For example, a height of 0.2 whose neighbour is 0.205 differs by 0.005 and gets
	/// layer 0.
	/// </summary>
	public void CreateSplatmap(){
		
	//define terrain data
	    int w = terrain.heightmapWidth;
		int h = terrain.heightmapHeight;
		float[,] heightmap = terrain.GetHeights(0, 0, w, h);

		//Create an array to hold the alphamaps data
		float[,,] splatmap = terrain.GetAlphamaps(0, 0, w-1, h-1);
	 	
	 	//set a tolerance to define cliffs
	 	float tolerance = 0.007f;
	 	
		//for each point of the alphamap
		for(int i = 0; i < w-1; i++){
			for(int j = 0; j < h-1; j++){
				
				//set everything to 0.
				for(int k=0; k<4; k++)splatmap[i,j,k] = 0;				
				
				if(j>0 && Mathf.Abs(heightmap[i,j]-heightmap[i,j-1])>tolerance || i>0 && Mathf.Abs(heightmap[i,j]-heightmap[i-1,j])>tolerance){//no walking on cliffs for cars!
					splatmap[i,j,2] = 1;
				}
				else{					
					if(heightmap[i,j] < 0.1f)splatmap[i,j,3] = 1;
					if(heightmap[i,j] >= 0.1f && heightmap[i,j] < 0.35f)splatmap[i,j,0] = 1;
					if(heightmap[i,j] >= 0.35f && heightmap[i,j] < 0.45f)splatmap[i,j,2] = 1;
				}
				
				// Heights of 0.45 and above override the cliff test, so a steep peak gets layer 1
				// only.
				if(heightmap[i,j] >= 0.45f){
					splatmap[i,j,1] = 1;
					splatmap[i,j,2] = 0;//no walking on rocks for cars!
				}

			}
		}
	 
		terrain.SetAlphamaps(0, 0, splatmap);	  
	}
	
	/// <summary>
	/// The base radius 680+100cos(4θ) gives four lobes per turn. Each quarter is then perturbed:
	/// for 257 rays the quarters cover 0–64, 65–128, 129–192 and 193–256. The first quarter is
	/// shifted by a constant, and the others add mul*cos(per*m*tf).
	/// </summary>
	public void GenerateTrack(){
		
		//define circuit
		
		//initial circle
		float[] bx = new float[numberofrays+2];
		int j;
			
		for(j = 0; j < numberofrays; j++){
			bx[j] = 680 + 100 * Mathf.Cos(4*j*tf);			
		}
		
		float mul = UnityEngine.Random.Range(-80.0f,80.0f);
		// The integer Random.Range excludes its upper bound, so this is 8 or 12.
		int per = 4*UnityEngine.Random.Range(2,4);
		
		//pertube it (first)
		int m;
		for(m = 0; m < numberofrays*0.25f;m++){
				bx[m] = bx[m] + mul*1;
		}
		
		float mul2 = UnityEngine.Random.Range(20.0f,80.0f);
		int per2 = 4*UnityEngine.Random.Range(2,4);
		//(second)
		for(m = (int)(1+numberofrays*0.25f); m < numberofrays*0.5f;m++){
				bx[m] = bx[m] + mul*Mathf.Cos(per2*m*tf);
		}
		
		float mul3 = UnityEngine.Random.Range(20.0f,80.0f);
		int per3 = 4*UnityEngine.Random.Range(2,4);
		//(third)
		for(m = (int)(1+numberofrays*0.5f); m < numberofrays*0.75f;m++){
				bx[m] = bx[m] + mul*Mathf.Cos(per3*m*tf);
		}
		
		float mul4 = UnityEngine.Random.Range(20.0f,80.0f);
		int per4 = 4*UnityEngine.Random.Range(2,4);
		//(last)
		for(m = (int)(1+numberofrays*0.75f); m < numberofrays;m++){
				bx[m] = bx[m] + mul*Mathf.Cos(per4*m*tf);
		}
		
		// Copying radii 1 and 2 makes the two extra waypoints coincide with points 1 and 2,
		// because their angles are a full turn further on.
		bx[numberofrays] = bx[1];
		bx[numberofrays+1] = bx[2];
		//no final nem começo não pode dar varrido


		for(j = 0; j < numberofrays + 2 ; j++){
			float r = j*tf;
			float r2 = bx[j];
			// Converts polar to Cartesian around the origin; later code shifts every point by 1000
			// on x and z.
			waypointx[j] = r2*Mathf.Cos(r+offset);
			waypointy[j] = r2*Mathf.Sin(r+offset);

		}
	}
	
	/// <summary>
	/// Samples terrain height under each waypoint and limits each step to roadvariation. The 19
	/// points before the end are blended linearly from the height at index n-20 to the start
	/// height, so index n-1 (256), which sits on the same spot as index 0, matches it. Points
	/// 30–33, the finish, spawn and start area, are held flat, and every point is raised to at
	/// least 22.
	/// </summary>
	public void BuildTrack(){

		UnityScript.Lang.Array tpoints = new UnityScript.Lang.Array();
		UnityScript.Lang.Array thard = new UnityScript.Lang.Array();
		UnityScript.Lang.Array ttex = new UnityScript.Lang.Array();
		
		float prevheigh = 0;
		float roaddiference = 0;
		float lastheigh = 0;
		
		for(int i = 0; i < numberofrays + 2 ; i++){
		
			float posx = waypointx[i];
			float posy = waypointy[i];

			float height = Terrain.activeTerrain.SampleHeight(new Vector3(posx+1000, 0, posy+1000));
			
		if(i == 0){prevheigh = height;lastheigh = height;}
		// True for i ≤ n-20 or i ≥ n; the points in between take the interpolation branch.
		if(!(i > (numberofrays -20)) || (i >= numberofrays)){
			if(height - prevheigh > roadvariation){height = prevheigh + roadvariation;}
			if(prevheigh - height > roadvariation){height = prevheigh - roadvariation;}
			// Stores the clamped height at index n-20 as the start of the closing blend.
			if(i == (numberofrays -20))roaddiference = height;
		}
		else height = roaddiference + (lastheigh - roaddiference)/19*(i-(numberofrays-20));
		
		switch(i){
			case 30:
			case 31:
			case 32:
			case 33:
				height = prevheigh;
				break;
		}

		if(height < 22) height = 22;
			
		tpoints.Add(new Vector3(posx+1000, height, posy+1000));
		thard.Add(0);
		ttex.Add(0);

		
		// The spawn sits 4 units above the flattened road at waypoint 31, between the finish (30)
		// and the start checkpoint (32).
		if(i == 31)spawn.transform.position = new Vector3(posx+1000, height+4, posy+1002);
		prevheigh = height;
		
		}
		
		int start = 1;
		int finish = 2;
		int hardnessMask = 1;
		int width = 10;

		track scr = this.gameObject.GetComponent("track") as track;
		scr.CreateTrack(tpoints, 20, 6, 20, thard, ttex, start, finish, hardnessMask, true, terrainTextures, splatmap, width);
		
	}
	
	/// <summary>
	/// Heights are sampled again, with the same minimum of 22. Checkpoints 0–4 sit at waypoints 32,
	/// 64, 128, 192 and 256, with yaw alternating between 315 and 45. Checkpoint 5 at waypoint 30
	/// is the finish. The timer receives the start and finish objects, and each instance is found
	/// again by the name assigned to it.
	/// </summary>
	public void CreateCheckPoints(){
		for(int i = 0; i < numberofrays + 2 ; i++){
			float posx = waypointx[i];
			float posy = waypointy[i];

			float height = Terrain.activeTerrain.SampleHeight(new Vector3(posx+1000, 0, posy+1000));
			
			if(height < 22) height = 22;

			if(i == 32){//START1
				Transform lineObj1 = (Transform)Instantiate(checkPoint, new Vector3(posx+1000, height+4.8f, posy+1000), transform.rotation);
				lineObj1.name = "CP" + 0;
				GameObject cp1 = GameObject.Find(lineObj1.name);
				cp1.transform.parent = checkpointsparent;
				CheckPointsControl sc1 = cp1.GetComponent("CheckPointsControl") as CheckPointsControl;
				sc1.mynumber = 0;
				timer.startCheckPoint = cp1;
				// Placed 10 units below the start checkpoint on z.
				torre.position = new Vector3(posx+1000, height+10, posy+990);
			}
			
			if(i == 64){//START2
				Transform lineObj2 = (Transform)Instantiate(checkPoint, new Vector3(posx+1000, height+4.8f, posy+1000), transform.rotation);
				lineObj2.name = "CP" + 1;
				GameObject cp2 = GameObject.Find(lineObj2.name);
				cp2.transform.parent = checkpointsparent;
				Vector3 angles2 = cp2.transform.eulerAngles;
				angles2.y = 315;
				cp2.transform.eulerAngles = angles2;
				CheckPointsControl sc2 = cp2.GetComponent("CheckPointsControl") as CheckPointsControl;
				sc2.mynumber = 1;
			}
			
			if(i == 128){
				Transform lineObj3 = (Transform)Instantiate(checkPoint, new Vector3(posx+1000, height+4.8f, posy+1000), transform.rotation);
				lineObj3.name = "CP" + 2;
				GameObject cp3 = GameObject.Find(lineObj3.name);
				cp3.transform.parent = checkpointsparent;
				Vector3 angles3 = cp3.transform.eulerAngles;
				angles3.y = 45;
				cp3.transform.eulerAngles = angles3;
				CheckPointsControl sc3 = cp3.GetComponent("CheckPointsControl") as CheckPointsControl;
				sc3.mynumber = 2;
			}
			
			if(i == 192){
				Transform lineObj4 = (Transform)Instantiate(checkPoint, new Vector3(posx+1000, height+4.8f, posy+1000), transform.rotation);
				lineObj4.name = "CP" + 3;
				GameObject cp4 = GameObject.Find(lineObj4.name);
				cp4.transform.parent = checkpointsparent;
				Vector3 angles4 = cp4.transform.eulerAngles;
				angles4.y = 315;
				cp4.transform.eulerAngles = angles4;
				CheckPointsControl sc4 = cp4.GetComponent("CheckPointsControl") as CheckPointsControl;
				sc4.mynumber = 3;
			}
			
			if(i == 256){
				Transform lineObj5 = (Transform)Instantiate(checkPoint, new Vector3(posx+1000, height+4.8f, posy+1000), transform.rotation);
				lineObj5.name = "CP" + 4;
				GameObject cp5 = GameObject.Find(lineObj5.name);
				cp5.transform.parent = checkpointsparent;
				Vector3 angles5 = cp5.transform.eulerAngles;
				angles5.y = 45;
				cp5.transform.eulerAngles = angles5;
				CheckPointsControl sc5 = cp5.GetComponent("CheckPointsControl") as CheckPointsControl;
				sc5.mynumber = 4;
			}
			
			if(i == 30){//FINISH
				Transform lineObj6 = (Transform)Instantiate(checkPoint, new Vector3(posx+1000, height+4.8f, posy+1000), transform.rotation);
				lineObj6.name = "CP" + 5;
				GameObject cp6 = GameObject.Find(lineObj6.name);
				cp6.transform.parent = checkpointsparent;
				CheckPointsControl sc6 = cp6.GetComponent("CheckPointsControl") as CheckPointsControl;
				sc6.mynumber = 5;
				timer.finishCheckPoint = cp6;
			}
			
		}
	}
	
	/// <summary>
	/// Format: line one holds the x waypoints and line two the y waypoints, each space-separated.
	/// After that come all heights in row-major order with a trailing space. The whole text is
	/// zipped into one line.
	/// </summary>
	public void StoreTerrainData(){
		string path = GetPath();
		GameObject terrainobject = Terrain.activeTerrain.gameObject;

		int width = terrain.heightmapWidth;
		int height = terrain.heightmapHeight;
		float[,] heights = terrain.GetHeights(0, 0, width, height);
		
		StringBuilder output = new StringBuilder();
		
		int i;
		for(i = 0; i < numberofrays+2;i++)output.Append(waypointx[i]+" ");
		output.Append("\n");
		for(i = 0; i < numberofrays+2;i++)output.Append(waypointy[i]+" ");
		output.Append("\n");
		
		// The heights[i,j] order with i over rows matches the i*width+j indexing in
		// ApplyTerrainInformation.
		for( i = 0; i < height; ++i ) {
			for(int j = 0; j < width; j++ ) {
                output.Append(heights[i,j]+" ");
            }
        }
        StreamWriter sw = new StreamWriter(path);
        string zippedStr = Zipper.ZipString(output.ToString());
        sw.WriteLine(zippedStr);
	    sw.Close();
	    
	    // Set only after the file is written; when networked, the host then uploads the same
	    // zipped text.
	    expimp = true;
	    if(GUISettingss.selectionMode == 2 && GUIQuabetix.server == true && GUINavegation.sameisland == false){
	    this.StartCoroutine(UploadTerrainData(zippedStr));
	    }
	}
	
	/// <summary>
	/// Chooses a save folder for each platform and creates it if missing. On any other platform
	/// path stays null, and the result is only the separator plus the file name.
	/// </summary>
	public string GetPath(){
		string path = null;
		// Drops the trailing "/Assets" (7 characters) from the editor data path.
		if(Application.platform == RuntimePlatform.OSXEditor){path = Application.dataPath.Substring(0,Application.dataPath.Length-7) + "/Saved";}
		string divisorstr = "/";
		
		if(Application.platform == RuntimePlatform.OSXPlayer){
			// A per-application folder under the user's documents directory.
			path = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Library/Application Support/Sample Studio Games/Island Racer";
			if(!System.IO.Directory.Exists(path)){System.IO.Directory.CreateDirectory(path);}
		}
		
		if(Application.platform == RuntimePlatform.WindowsPlayer){
			string path1 = Application.dataPath;
			path1 = path1.Replace("/", "\\");
			path = path1 + "\\Saved";
			divisorstr = "\\";
			if(!System.IO.Directory.Exists(path)){System.IO.Directory.CreateDirectory(path);}
		}
		
		
		if(Application.platform == RuntimePlatform.LinuxPlayer){
			path = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Library/Application Support/Sample Studio Games/Island Racer";
			if(!System.IO.Directory.Exists(path)){System.IO.Directory.CreateDirectory(path);}
		}

		path = path + divisorstr + "Randomized.bkn";
		
		return path;
	}
	//LOAD TERRAIN AND TRACK FROM A .bkn FILE
	public IEnumerator ImportTerrainData(){
		string path = GetPath();
		GameObject terrainobject = Terrain.activeTerrain.gameObject;
		FileInfo info = new FileInfo(path);
		
		if(info != null && info.Exists){//FIRST TRY THE SAVED WORLDS
			string terrainInfo = System.IO.File.ReadAllText(path);
			
			//Upload the loaded island into the centralized server so as to be downloaded by another PC
			if(GUISettingss.selectionMode == 2 && GUIQuabetix.server == true && GUINavegation.sameisland == false){
				this.StartCoroutine(UploadTerrainData(terrainInfo));
			}
			//import track & terrain
			this.StartCoroutine(ApplyTerrainInformation(terrainInfo));
		}
		
		else{//IF IT FAILED, RETURN TO MENU
			if(GUISettingss.selectionMode == 2){
				GUINavegation.StopGame();//stop just in case
				yield return new WaitForSeconds (2);
			}			
			Application.LoadLevel("Settings");
		}
	}
	
	//UPLOAD TERRAIN DATA
	public IEnumerator UploadTerrainData(string terraindata){
		string gameID = String.Empty;
		
		WWW hs_id = new WWW("http://www.island-server.example/IslandRacer/getid.php");
        yield return hs_id;
		
		if(!String.IsNullOrEmpty(hs_id.error)) {
    		gameID = UnityEngine.Random.Range(0,999999999).ToString();
		}
		else { 
    		gameID = hs_id.text;
        }
        
        WWWForm form = new WWWForm();
    		form.AddField("gameID", gameID);
    		form.AddField("data", terraindata);
		
		WWW hs_post = new WWW("http://www.island-server.example/IslandRacer/addisland.php", form);
        yield return hs_post;
       
	    if(!String.IsNullOrEmpty(hs_post.error)) {
	    	Debug.Log("ERROR " + hs_post.error);
	    	yield return new WaitForSeconds (1);
	    	hs_post = new WWW("http://www.island-server.example/IslandRacer/addisland.php", form);
    	    yield return hs_post;
	    }
    	Debug.Log(hs_post.text);
    
		//Send the Game ID to all others
		networkView.RPC("IslandReady", RPCMode.Others, gameID);
	}
	
	//DOWNLOAD & APPLY TERRAIN DATA
	public IEnumerator DownloadTerrainData(string gid){
		string shot_url = "http://www.island-server.example/IslandRacer/getisland.php?gameID="+gid;
		WWW hs_post = new WWW(shot_url);
		yield return hs_post;
		if(!String.IsNullOrEmpty(hs_post.error)) {
	    	print("Error "+ hs_post.error);
	    	
			if(GUISettingss.selectionMode == 2){
				GUINavegation.StopGame();//stop just in case
				yield return new WaitForSeconds (2);
			}
			Application.LoadLevel("Settings");
	    }
		else{
			string tdata = hs_post.text;
			this.StartCoroutine(ApplyTerrainInformation(tdata));
		}
		
		
		//reset the file on the cloud
		WWW hs_del = new WWW("http://www.island-server.example/IslandRacer/deleteisland.php?gameID="+gid);
		yield return hs_del;
	}
	
	/// <summary>
	/// Parses the format written by StoreTerrainData, and any short row or unparsable token cancels
	/// the import. Commas become dots before parsing with the invariant culture, so values written
	/// under a comma-decimal locale still load.
	/// </summary>
	public IEnumerator ApplyTerrainInformation(string str){
		//decompress the list
		float myFloat;
		string textReader = Zipper.UnzipString(str);

		
		UnityScript.Lang.Array linesArr = new UnityScript.Lang.Array(textReader.Split(new char[]{'\n'}));
		
		//first row is Waypoints x	
		if(linesArr.length < 3){
			yield return this.StartCoroutine(CancelImport());
			yield break;
		}
		string line = (string)linesArr[0];
		UnityScript.Lang.Array arr = new UnityScript.Lang.Array(line.Split(new char[]{' '}));
		if(arr.length < numberofrays+2){
			yield return this.StartCoroutine(CancelImport());
			yield break;
		}
		int i;
		string arri;
		for(i = 0;i < numberofrays+2;i++){
			arri = (arr[i] as string);
			if(float.TryParse(arri.Replace(",","."),System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out myFloat)){
					waypointx[i] = myFloat;
			}
			else{
					Debug.Log("Corrupted data detected, terrain import is cancelled!");
    				if(GUISettingss.selectionMode == 2){
    					GUINavegation.StopGame();//stop just in case
    					yield return new WaitForSeconds (2);
    				}
    				Application.LoadLevel("Settings");
    				yield break;
			}
		}
		
		
		//second row is Waypoints y
		line = (string)linesArr[1];
		arr = new UnityScript.Lang.Array(line.Split(new char[]{' '}));
		if(arr.length < numberofrays+2){
			yield return this.StartCoroutine(CancelImport());
			yield break;
		}
		for(i = 0;i < numberofrays+2;i++){
			arri = (arr[i] as string);
			if(float.TryParse(arri.Replace(",","."),System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out myFloat)){
					waypointy[i] = myFloat;
			}
			else{
					Debug.Log("Corrupted data detected, terrain import is cancelled!");
    					if(GUISettingss.selectionMode == 2){
    						GUINavegation.StopGame();//stop just in case
    						yield return new WaitForSeconds (2);
    					}
    						Application.LoadLevel("Settings");
    						yield break;
			}
		}
		
		
		//data is the rest of the file: terrain heightmap
		line = (string)linesArr[2];
		arr = new UnityScript.Lang.Array(line.Split(new char[]{' '}));
		arr.pop();//the last char is a 'space' something(no need to calculate
		float[] heightData = new float[arr.length];
		i=0;
		while(i < arr.length){
			arri = (arr[i] as string);
			if(float.TryParse(arri.Replace(",","."),System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out myFloat)){
					heightData[i]=myFloat;
			}
			else{
					Debug.Log("Corrupted data detected, terrain import is cancelled!");

    					if(GUISettingss.selectionMode == 2){
    						GUINavegation.StopGame();//stop just in case
    						yield return new WaitForSeconds (2);
    					}
    					Application.LoadLevel("Settings");
    					yield break;
			}
				
			i++;
		}

		
		// Fewer values than the heightmap has cells cancels the import; any extra values are
		// ignored.
		if(heightData.Length < terrain.heightmapHeight * terrain.heightmapWidth){
			yield return this.StartCoroutine(CancelImport());
			yield break;
		}

		float[,] tData = terrain.GetHeights(0,0,terrain.heightmapWidth,terrain.heightmapHeight);

        for (i = 0; i < terrain.heightmapHeight; i++) {
            for (int j = 0; j < terrain.heightmapWidth; j++) tData[i, j] = heightData[i * terrain.heightmapWidth + j];
        }
        terrain.SetHeights(0, 0, tData);
        
        expimp = true;
        // Networked non-host players skipped generation in GatherData, so they plot, save and
        // build the world here.
        if(GUISettingss.selectionMode == 2 && GUIQuabetix.server == false && GUINavegation.sameisland == false){
        	PlotTrack();
			StoreTerrainData();
        	this.StartCoroutine(CreateTheWorld());
        }
		
	}
	
	/// <summary>
	/// Shared failure path: it logs, stops a networked game and waits two seconds, then loads
	/// Settings.
	/// </summary>
	private IEnumerator CancelImport(){
		Debug.Log("Corrupted data detected, terrain import is cancelled!");
		if(GUISettingss.selectionMode == 2){
			GUINavegation.StopGame();//stop just in case
			yield return new WaitForSeconds (2);
		}
		Application.LoadLevel("Settings");
	}
	
	//RECEIVE GAME ID FROM FIRST PLAYER & DOWNLOAD ISLAND
	[RPC]
	public void IslandReady(string GameID){
		print(GameID);
		if(GUINavegation.sameisland == false){this.StartCoroutine(DownloadTerrainData(GameID));}
	}
}

/*
 * Builds and edits a road over the active Unity terrain. Key nodes are placed as markers, spline
 * points are collected into `points`, and those points become a strip mesh two vertices wide. The
 * class can also save and restore terrain heights, and can render a top-down orthographic mask of
 * the road layer to a texture. The members share the `points`, `keyNodeArray`, `terrainInfo` and
 * heightmap arrays, and the field `i` is reused as a loop counter by several methods.
 * `StoreTerrainHeights` must run before `Restore`, which reads the saved `heightmap`, and
 * `StartActionAfterSpline` refills `points` before it picks the mesh or slope builder.
 */
using UnityEngine;
using System;
using System.IO;
using UnityScript.Lang;
using Boo.Lang.Runtime;
using System.Collections;

public partial class track  : MonoBehaviour{

	public virtual void DoOrthograpghic(string path){
		// The orthographic road material is swapped in only for this capture; it is set back to
		// `roadMaterial` during cleanup at the end.
		road.renderer.material=roadMaterialOrth;
		road.renderer.enabled=true;
		splatBoundaries[0].gameObject.active=true;
		splatBoundaries[1].gameObject.active=true;
		splatBoundaries[2].gameObject.active=true;
		splatBoundaries[3].gameObject.active=true;

		// Each boundary is centred on one terrain edge and placed 5 units outside it. Its scale
		// along that edge is set to 0.1 times the terrain size.
		var boundaryPos=splatBoundaries[0].position;
		boundaryPos.x=Terrain.activeTerrain.gameObject.transform.position.x-5;
		boundaryPos.z=Terrain.activeTerrain.gameObject.transform.position.z+0.5f*terrainInfo.size.z;
		splatBoundaries[0].position=boundaryPos;
		var boundaryScale=splatBoundaries[0].localScale;
		boundaryScale.z=0.1f*terrainInfo.size.z;
		splatBoundaries[0].localScale=boundaryScale;
		splatBoundaries[0].gameObject.renderer.enabled=true;

		boundaryPos=splatBoundaries[1].position;
		boundaryPos.x=Terrain.activeTerrain.gameObject.transform.position.x+terrainInfo.size.x+5;
		boundaryPos.z=Terrain.activeTerrain.gameObject.transform.position.z+0.5f*terrainInfo.size.z;
		splatBoundaries[1].position=boundaryPos;
		boundaryScale=splatBoundaries[1].localScale;
		boundaryScale.z=0.1f*terrainInfo.size.z;
		splatBoundaries[1].localScale=boundaryScale;
		splatBoundaries[1].gameObject.renderer.enabled=true;

		boundaryPos=splatBoundaries[2].position;
		boundaryPos.x=Terrain.activeTerrain.gameObject.transform.position.x+terrainInfo.size.x*0.5f;
		boundaryPos.z=Terrain.activeTerrain.gameObject.transform.position.z+terrainInfo.size.z+5;
		splatBoundaries[2].position=boundaryPos;
		boundaryScale=splatBoundaries[2].localScale;
		boundaryScale.x=0.1f*terrainInfo.size.x;
		splatBoundaries[2].localScale=boundaryScale;
		splatBoundaries[2].gameObject.renderer.enabled=true;

		boundaryPos=splatBoundaries[3].position;
		boundaryPos.x=Terrain.activeTerrain.gameObject.transform.position.x+terrainInfo.size.x*0.5f;
		boundaryPos.z=Terrain.activeTerrain.gameObject.transform.position.z-5;
		splatBoundaries[3].position=boundaryPos;
		boundaryScale=splatBoundaries[3].localScale;
		boundaryScale.x=0.1f*terrainInfo.size.x;
		splatBoundaries[3].localScale=boundaryScale;
		splatBoundaries[3].gameObject.renderer.enabled=true;

		var testObj=new GameObject("_OrthoCamera",typeof(Camera));
		renderCam=testObj.camera;
		// The camera draws only the road layer, so the capture holds the road, plus the boundaries
		// if they sit on that layer.
		renderCam.cullingMask=1<<roadlayer;
        // The render texture is square and matches the width of the `roadMap` splatmap when one
        // exists, otherwise 2048.
        if(UnityRuntimeServices.GetProperty(GetComponent("roadMap"),"splatmap")!=null){
			splatSize=RuntimeServices.UnboxInt32(UnityRuntimeServices.GetProperty(UnityRuntimeServices.GetProperty(GetComponent("roadMap"),"splatmap"),"width"));
		}else{
			splatSize=2048;
		}
        var targetTexture=new RenderTexture(splatSize,splatSize,16);
		renderCam.targetTexture=targetTexture;
		renderCam.enabled=true;
		float length=0;
        // `length` is half the larger terrain side, and it is used both as the camera height and
        // as `orthographicSize`. A 1000x500 terrain gives 500, so the square view spans 1000 units
        // and leaves margin on the shorter side.
        if(terrainInfo.size.z<terrainInfo.size.x){
			length=terrainInfo.size.x*0.5f;
		}else if(terrainInfo.size.z>=terrainInfo.size.x){
			length=terrainInfo.size.z*0.5f;
		}
        var lookPos=renderCam.transform.position;
        lookPos.y=lookPos.y-1;
		renderCam.transform.LookAt(lookPos);
		renderCam.orthographic=true;
		renderCam.backgroundColor=new Color(1,1,1,0);
        // The angles are set to (90,0,0), which aims the camera straight down with no roll, so
        // texture x follows world x and texture y follows world z.
        var camAngles=renderCam.transform.eulerAngles;
        camAngles.x=90;
        renderCam.transform.eulerAngles=camAngles;
        camAngles=renderCam.transform.eulerAngles;
        camAngles.y=0;
        renderCam.transform.eulerAngles=camAngles;
        camAngles=renderCam.transform.eulerAngles;
        camAngles.z=0;
        renderCam.transform.eulerAngles=camAngles;
        renderCam.transform.position=Terrain.activeTerrain.gameObject.transform.position+new Vector3(terrainInfo.size.x*0.5F,0,terrainInfo.size.z*0.5F);
		var camPos=renderCam.transform.position;
		camPos.y=length;
		renderCam.transform.position=camPos;
		renderCam.orthographicSize=length;
		renderCam.Render();
		// `ReadPixels` reads from `RenderTexture.active`, so the target must be made active before
		// the read.
		RenderTexture.active=renderCam.targetTexture;
		byte[] bytes=null;
        var startX=0;
        var width=renderCam.targetTexture.width;
        var startZ=0;
        var height=renderCam.targetTexture.height;
        var texForAlpha=new Texture2D(renderCam.targetTexture.width,renderCam.targetTexture.height,TextureFormat.ARGB32,true);
		texForAlpha.ReadPixels(renderCam.pixelRect,0,0);
		texForAlpha.Apply();
		
		// A non-square terrain leaves unused margin in the square capture, so the crop bounds are
		// searched for. Row 50 gives the x range and column 50 gives the y range. After a bright
		// run (red above 0.22), the first dark pixel becomes the start, and the next bright pixel
		// becomes the exclusive end. If no such change is found, the full texture size is kept.
		if(terrainInfo.size.x!=terrainInfo.size.z){
			var lookForWidth=false;
			var lookForWidthRange=false;
			var lookForHeight=false;
			
			for(int j=0;j<texForAlpha.width;j++){
				var colMagCheck=texForAlpha.GetPixel(j,50);
				if(colMagCheck.r>0.22f&&!lookForWidth&&!lookForWidthRange){
					lookForWidth=true;
				}else if(colMagCheck.r<0.22f&&lookForWidth&&!lookForWidthRange){
					startX=j;
					lookForWidthRange=true;
				}else if(colMagCheck.r>0.22f){
					if(lookForWidthRange&&!lookForHeight){
						width=j;
						lookForHeight=true;
					}
				}
			}
			lookForWidth=false;
			lookForWidthRange=false;
			lookForHeight=false;
			for(int j=0;j<texForAlpha.height;j++){
				var colMagCheck=texForAlpha.GetPixel(50,j);
				if(colMagCheck.r>0.22f&&!lookForWidth&&!lookForWidthRange){
					lookForWidth=true;
				}else if(colMagCheck.r<0.22f&&lookForWidth&&!lookForWidthRange){
					startZ=j;
					lookForWidthRange=true;
				}else if(colMagCheck.r>0.22f){
					if(lookForWidthRange&&!lookForHeight){
						height=j;
						lookForHeight=true;
					}
				}
			}
		}
		
		// Every pixel that is not pure white becomes opaque black, and pure white becomes fully
		// transparent. The mask is written shifted by `xOffSet`/`yOffSet`.
		myTexture=new Texture2D(width-startX,height-startZ,TextureFormat.ARGB32,true);
		var myTextCounter=0;
		var myTextCounterZ=0;
		for(var z=startX;z<width;z++){
			myTextCounterZ=0;
			for(var o=startZ;o<height;o++){
				var colType=texForAlpha.GetPixel(z,o);
				if(colType.r<1||colType.g<1||colType.b<1){
                    myTexture.SetPixel(myTextCounter+xOffSet,myTextCounterZ+yOffSet,new Color(0,0,0,1));
				}else{
                    myTexture.SetPixel(myTextCounter+xOffSet,myTextCounterZ+yOffSet,new Color(0,0,0,0));
				}
				myTextCounterZ++;
			}
			myTextCounter++;
		}
        // The four corners are forced opaque black. This happens whatever was captured there.
        myTexture.SetPixel(0,0,new Color(0,0,0,1));
        myTexture.SetPixel(0,height-startZ-1,new Color(0,0,0,1));
        myTexture.SetPixel(width-startX-1,0,new Color(0,0,0,1));
        myTexture.SetPixel(width-startX-1,height-startZ-1,new Color(0,0,0,1));
		myTexture.Apply();
		
		// A PNG is written only when a path is given and the terrain is square; otherwise the mask
		// stays only in `myTexture`.
		if(path!=""){
			if(terrainInfo.size.x==terrainInfo.size.z){
                bytes=myTexture.EncodeToPNG();
                File.WriteAllBytes(path,bytes);
			}
		}
		
		// Cleanup hides the boundaries, turns off the camera, releases the render texture and
		// destroys the temporary camera object, so repeated calls do not pile up cameras.
		splatBoundaries[0].gameObject.renderer.enabled=false;
		splatBoundaries[1].gameObject.renderer.enabled=false;
		splatBoundaries[2].gameObject.renderer.enabled=false;
		splatBoundaries[3].gameObject.renderer.enabled=false;
		splatBoundaries[0].gameObject.active=false;
		splatBoundaries[1].gameObject.active=false;
		splatBoundaries[2].gameObject.active=false;
		splatBoundaries[3].gameObject.active=false;
		renderCam.enabled=false;
		RenderTexture.active=null;
		targetTexture.Release();
		road.renderer.material=roadMaterial;
		UnityEngine.Object.DestroyImmediate(testObj);
	}
	
    public virtual void StartActionAfterSpline(object arr,Vector3 innerPoint){
        points.Clear();
        if(points.length>0){
            lastNodePoint=(Vector3)UnityRuntimeServices.GetProperty(points[points.length-1],"position");
        }
        var preNodeCount=(points.length>0)?points.length:0;
        var preNodePoint=(points.length>0)?(Vector3)UnityRuntimeServices.GetProperty(points[points.length-1],"position"):new Vector3(0.000F,0.000F,0.000F);
        i=0;
        var prePNum=-1;
        // The first entry of `arr` is skipped and each later one is appended. A point's `Time` is
        // used as a key node index. When it names an existing node and differs from the previous
        // point's, that node's `pointsArray` length is subtracted from `totalPoints` before each
        // new point is counted.
        foreach(object wayPoint in (IEnumerable)arr){
            var varPoint=(Point)wayPoint;
            if(i>0){
                var p=new Point();
                p=varPoint;
                points.Add(varPoint);
                if(keyNodeArray.length>varPoint.Time&&prePNum!=varPoint.Time){
                    totalPoints-=RuntimeServices.UnboxInt32(UnityRuntimeServices.GetProperty(UnityRuntimeServices.GetProperty(keyNodeArray[(int)varPoint.Time],"pointsArray"), "length"));
                }
                prePNum=(int)varPoint.Time;
                totalPoints++;
            }
            i+=1;
        }
        // `getPointsFlag` decides the builder; `BuiltMesh` clears it again.
        if(getPointsFlag){
            BuiltMesh();
        }else{
            BuiltSlopes(preNodeCount,innerPoint);
        }
    }
    public virtual void PositionCube(object pos,int curve){
        if(terrain==null&&Terrain.activeTerrain){
            TerrainDetails();
        }
        addFlag=true;
        string nodeName;
        // The node count is zero-padded to four digits: 7 gives "Marker0007", 42 gives
        // "Marker0042", 123 gives "Marker0123". At 1000 or more the name grows to "Marker01000".
        if(keyNodeArray.length<10){
			nodeName="Marker000"+keyNodeArray.length;
        }else if(keyNodeArray.length<100){
			nodeName="Marker00"+keyNodeArray.length;
        }else{
			nodeName="Marker0"+keyNodeArray.length;
        }
        var n1=new KeyNode();
        n1.position=(Vector3)pos;
        n1.num=keyNodeArray.length;
        n1.name=nodeName;
        // A new node inherits the indents, tilting and surroundings of the last node, while both
        // defaults are reset to `startHeightAdjustAt`. The first node starts from `pathIndent`,
        // zero tilt and `startHeightAdjustAt`.
        if(keyNodeArray.length>0){
            n1.leftIndent=RuntimeServices.UnboxSingle(UnityRuntimeServices.GetProperty(keyNodeArray[(int)(keyNodeArray.length-1)],"leftIndent"));
            n1.rightIndent=RuntimeServices.UnboxSingle(UnityRuntimeServices.GetProperty(keyNodeArray[(int)(keyNodeArray.length-1)],"rightIndent"));
            n1.leftTilting=RuntimeServices.UnboxSingle(UnityRuntimeServices.GetProperty(keyNodeArray[(int)(keyNodeArray.length-1)],"leftTilting"));
            n1.rightTilting=RuntimeServices.UnboxSingle(UnityRuntimeServices.GetProperty(keyNodeArray[(int)(keyNodeArray.length-1)],"rightTilting"));
            n1.leftSurrounding=RuntimeServices.UnboxSingle(UnityRuntimeServices.GetProperty(keyNodeArray[(int)(keyNodeArray.length-1)],"leftSurrounding"));
            n1.defaultLeftSurrounding=startHeightAdjustAt;
            n1.rightSurrounding=RuntimeServices.UnboxSingle(UnityRuntimeServices.GetProperty(keyNodeArray[(int)(keyNodeArray.length-1)],"rightSurrounding"));
            n1.defaultRightSurrounding=startHeightAdjustAt;
        }else{
            n1.leftIndent=pathIndent;
            n1.rightIndent=pathIndent;
            n1.leftTilting=0;
            n1.rightTilting=0;
            n1.leftSurrounding=startHeightAdjustAt;
            n1.defaultLeftSurrounding=startHeightAdjustAt;
            n1.rightSurrounding=startHeightAdjustAt;
            n1.defaultRightSurrounding=startHeightAdjustAt;
        }
        keyNodeArray.Add(n1);
        cubeCount+=1;
    }
    public virtual void GetKeyNodeHit(float x,float y){
        var point=new Vector3(x,y,0);
        var ray=Camera.main.ScreenPointToRay(Input.mousePosition);
        var hit=new RaycastHit();
        // Only layer 30 is tested. The ray starts at the main camera and follows the mouse ray
        // direction for up to 1000 units, and a hit calls `InitSelect` on the object's
        // `wayPointScript` by name.
        int layerMask=1<<30;
		if(UnityEngine.Physics.Raycast(Camera.main.transform.position,ray.direction,out hit,1000,layerMask)){
            UnityRuntimeServices.Invoke(hit.collider.gameObject.GetComponent("wayPointScript"),"InitSelect",new object[]{},typeof(MonoBehaviour));
        }
    }
    public virtual void BuiltMesh(){
		getPointsFlag=false;
        lastRebuildTime=Time.time;
        i=0;
        Vector3[] v=null;
        Vector2[] uv=null;
        int[] triangles=null;
        Color[] colors=null;
        Vector3 curve=Vector3.zero;
        // At least two points are needed; with fewer, the mesh is left untouched. Each point adds
        // a left and a right vertex, and the arrays hold `floatingVertices.length` extra vertex
        // slots beyond them.
        if(points.length>1){
            v=new Vector3[ points.length*2 + floatingVertices.length];
            uv=new Vector2[ points.length*2];
            triangles=new int[ (points.length - 1)*6];
            colors=new Color[(points.length)*2];
            i=0;
            float distance=0;
            foreach(object wayPoint in points){
                var point=(Point)wayPoint;
                point.position.y=terrain.SampleHeight(point.position);
                // The direction at point 0 is its difference from the next point. Inner points use
                // the next minus the previous point. The second-to-last point uses the next minus
                // itself, and the last point reuses the direction from the step before.
                if(i==0){
                    curve=point.position - (Vector3)UnityRuntimeServices.GetProperty(points[(i + 1)],"position");
                }else if(i < points.length-2){
                    curve=(Vector3)UnityRuntimeServices.GetProperty(points[(i + 1)],"position") - (Vector3)UnityRuntimeServices.GetProperty(points[(i - 1)],"position");
                }else if(i < points.length-1){
                    curve=(Vector3)UnityRuntimeServices.GetProperty(points[(i + 1)],"position") - point.position;
                }
                curve=curve.normalized;
                // `(z, y, -x)` turns the direction 90 degrees about Y, and scaling by half of
                // `pathWidth` puts the edges either side of the centre. With direction (0,0,1) and
                // width 10, the vertices land at x+5 and x-5.
                v[i*2]=point.position + new Vector3(curve.z, curve.y, curve.x * -1) * (pathWidth * 0.5f);
                if(alignPath2Terrain){
                    // The vertex is lifted 0.005 above the sampled terrain height so the road
                    // draws over the ground.
                    v[i*2].y=terrain.SampleHeight(v[i*2]) + 0.005f;
				}
                v[i*2+1]=point.position + new Vector3(curve.z * -1, curve.y, curve.x) * (pathWidth * 0.5f);
                if(alignPath2Terrain){
                    v[i*2+1].y=terrain.SampleHeight(v[i*2+1]) + 0.005f;
				}
                colors[i*2]=colors[i*2+1]=Color.white;
                // U is the running distance times `uvLengthScale`, and V is 0 on one edge and 1 on
                // the other. If `higherQualityUVs` is off, squared segment lengths are summed
                // instead of lengths.
                uv[i*2]=new Vector2(distance*uvLengthScale, 0);
                uv[i*2+1]=new Vector2(distance*uvLengthScale, 1);
                if(i>0){
					if(higherQualityUVs){
						distance+=(point.position - (Vector3)UnityRuntimeServices.GetProperty(points[(i - 1)],"position")).magnitude;
					}else{
						distance+=(point.position - (Vector3)UnityRuntimeServices.GetProperty(points[(i - 1)],"position")).sqrMagnitude;
					}
                    // Each segment joins the previous and current vertex pairs with two triangles:
                    // (2i-2, 2i-1, 2i) and (2i+1, 2i, 2i-1). `faces` keeps counting across
                    // rebuilds.
                    triangles[(i - 1)*6 + 0]=i*2 - 2;
                    triangles[(i - 1)*6 + 1]=i*2 - 1;
                    triangles[(i - 1)*6 + 2]=i*2;
                    triangles[(i - 1)*6 + 3]=i*2 + 1;
                    triangles[(i - 1)*6 + 4]=i*2;
                    triangles[(i - 1)*6 + 5]=i*2 - 1;
                    faces+=2;
                }
                i+=1;
            }
            // The mesh is cleared before the new arrays are assigned, so the vertex and triangle
            // counts never mismatch mid-update.
            Mesh m=((MeshFilter)road.GetComponent(typeof(MeshFilter))).mesh;
            m.Clear();
            m.vertices=v;
            m.colors=colors;
            m.uv=uv;
            m.triangles=triangles;
            m.RecalculateNormals();
        }
    }
    public virtual void StoreTerrainHeights(){
		var heightMapWidth=terrainInfo.heightmapWidth;
		var heightMapHeight=terrainInfo.heightmapHeight;
		// `GetHeights` returns the grid indexed [row, column]. It is flattened row-major into
		// `index = row*width + column`, so on a 513-wide map, row 2, column 3 lands at index 1029.
		// `curveHeightmaps` is only allocated here, and stays zero-filled.
		var heightsArr=(float[,])terrainInfo.GetHeights(0,0,heightMapWidth,heightMapHeight);
		heightmap=new float[terrainInfo.heightmapWidth*terrainInfo.heightmapHeight];
		tmpHeightmap=new float[terrainInfo.heightmapWidth*terrainInfo.heightmapHeight];
		curveHeightmaps=new float[terrainInfo.heightmapWidth*terrainInfo.heightmapHeight];
		i=0;
		while(i<terrainInfo.heightmapHeight){
            for (var j=0; j<terrainInfo.heightmapWidth; j++){
                heightmap[i*terrainInfo.heightmapWidth+j]=heightsArr[i,j];
                tmpHeightmap[i*terrainInfo.heightmapWidth+j]=heightsArr[i,j];
			}
			i+=1;
		}
    }
    /// <summary>
    /// Writes the heights saved by `StoreTerrainHeights` back to the terrain and resets
    /// `tmpHeightmap` to them as well. The heightmap must keep the same size as when it was stored.
    /// </summary>
    public virtual void Restore(){
        float[,] tmpArr;
        if(terrainInfo !=null){
            tmpArr=terrainInfo.GetHeights(0,0,terrainInfo.heightmapWidth,terrainInfo.heightmapHeight);
            i=0;
            while(i<terrainInfo.heightmapHeight){
                for (var j=0; j<terrainInfo.heightmapWidth; j++ ){
                    tmpArr[i,j]=heightmap[i*terrainInfo.heightmapWidth+j];
                    tmpHeightmap[i*terrainInfo.heightmapWidth+j]=heightmap[i*terrainInfo.heightmapWidth+j];
                }
                i+=1;
            }
            terrainInfo.SetHeights(0,0,tmpArr);
        }
    }
    public virtual void GetSlopePoints(){
        float distance=Vector3.Distance(splineObject.position, lastPosition);
        // A point is added once the spline object has moved more than either threshold from the
        // last recorded point, so in practice the smaller of `sampleWidth` and `sampleHeight` sets
        // the spacing.
        if(distance>sampleWidth||distance>sampleHeight){
            var p=new Point();
            p.position=splineObject.position;
            p.timeCreated=Time.time;
            points.Add(p);
            lastPosition=splineObject.position;
        }
    }
}

/*
 * Builds the track's road meshes from per-node vertex data and reshapes the terrain heightmap
 * under the path. BuiltCurvedRoad appends one cross-section per call to shared vertex lists.
 * BuiltTriangles turns the key-node rows into quad index lists, and MeshUpdate and RoadMeshUpdate
 * copy vertices and indices into new arrays and assign them to MeshFilter and MeshCollider
 * components. The coroutines AdjustTerrain2Path, AdjustTerrain2Curve and SmoothenPath raycast or
 * average heights in a flat working buffer (tmpHeightmap or curveHeightmaps); two of them then
 * write the whole buffer back to the terrain data. Index lists must be built before the mesh
 * updates read them, and the vertex arrays are sized from totalPoints.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class track : MonoBehaviour
{

    /// <summary>
    /// Returns the y of the surface under a point, boxed as object. The ray starts 10 units above
    /// the input and travels 20 units down, so hits up to 10 units above or below the input height
    /// count. For example, an input y of 5 casts from 15 down to -5: a hit at 2 returns 2, and no
    /// hit returns 5.
    /// </summary>
    public virtual object CheckHeight(object vect) {
        // Inverting the single bit gives a mask of every layer except layer 8, so colliders on
        // that layer are ignored.
        int i = 1 << 8;
        i = ~i;
        RaycastHit hit = default(RaycastHit);
        Vector3 position = (Vector3)vect;
        position.y = position.y + 10;

        if (Physics.Raycast(position, Vector3.down, out hit, 20, i)) {
            float distanceToGround = hit.point.y;
            position.y = position.y - 10;
            return distanceToGround;
        }
        else {
            return position.y - 10;
        }
    }

    /// <summary>
    /// Records one cross-section while fewer than points.length nodes are done; later calls change
    /// nothing. The inner right and left vertices go both into the curve lists and, as inner edges,
    /// into the surrounding lists, so each margin strip shares its inner border with the curve.
    /// Each call adds two UVs, counts two faces and advances nodeCountDone.
    /// </summary>
    public virtual void BuiltCurvedRoad(Vector3 rightVert, Vector3 leftVert, Vector3 rightMarginVert, Vector3 leftMarginVert, Vector3 roadRight, Vector3 roadLeft) {
        if (nodeCountDone < points.length) {
            int nCount = nodeCountDone;

            curveVerticesRight.Add(rightVert);
            curveVerticesLeft.Add(leftVert);

            surVerticesRightOuter.Add(rightMarginVert);
            surVerticesRightInner.Add(rightVert);
            surVerticesLeftInner.Add(leftVert);
            surVerticesLeftOuter.Add(leftMarginVert);

            roadVerticesRight.Add(roadRight);
            roadVerticesLeft.Add(roadLeft);

            // Every node gets the same two UV corners, so these UVs do not vary along the road.
            roadUV.Add(new Vector2(0, 0));
            roadUV.Add(new Vector2(1, 1));
            faces += 2;
            nodeCountDone++;
        }
    }
    
    /// <summary>
    /// Clears and refills the four index lists. k counts rows across all key nodes in order; row k
    /// owns vertices 2k and 2k+1, and each row after the first is joined to the row before by two
    /// triangles. For example, k=3 adds 4,5,6 and 7,6,5, which spans rows 2 and 3.
    /// </summary>
    public virtual void BuiltTriangles() {

        roadTriangles.Clear();
        curveTriangles.Clear();
        surTriangles.Clear();
        surinTriangles.Clear();
        int k = 0;

        for (int i = 0; i < keyNodeArray.length; i++) {
            for (int j = 0; j < keyNodeArray[i].rightRoadArray.length; j++) {
                // The very first row has no row before it, so it adds no quad, but k still
                // advances past it.
                if (k > 0) {
                    // Curve and surrounding quads come only from nodes flagged renderFlag or
                    // distHeightsFlag.
                    if (keyNodeArray[i].renderFlag || keyNodeArray[i].distHeightsFlag) {
                        bool draw = true;
                        // For a distHeightsFlag node, its last row is not drawn when the previous
                        // node has renderFlag, and its first row is not drawn when the next node
                        // has renderFlag.
                        if (keyNodeArray[i].distHeightsFlag) {
                            if (i > 0 && keyNodeArray[i - 1].renderFlag && j == keyNodeArray[i].rightRoadArray.length - 1) {
                                draw = false;
                            }

                            if (i + 1 < keyNodeArray.length && keyNodeArray[i + 1].renderFlag && j == 0)
                                draw = false;
                        }

                        if (draw) {
                            // distHeightsFlag rows feed the surrounding lists but are kept out of
                            // curveTriangles.
                            if (!keyNodeArray[i].distHeightsFlag) {
                                curveTriangles.Add(k * 2 - 2);
                                curveTriangles.Add(k * 2 - 1);
                                curveTriangles.Add(k * 2);
                                curveTriangles.Add(k * 2 + 1);
                                curveTriangles.Add(k * 2);
                                curveTriangles.Add(k * 2 - 1);
                            }

                            surinTriangles.Add(k * 2 - 2);
                            surinTriangles.Add(k * 2 - 1);
                            surinTriangles.Add(k * 2);
                            surinTriangles.Add(k * 2 + 1);
                            surinTriangles.Add(k * 2);
                            surinTriangles.Add(k * 2 - 1);

                            surTriangles.Add(k * 2 - 2);
                            surTriangles.Add(k * 2 - 1);
                            surTriangles.Add(k * 2);
                            surTriangles.Add(k * 2 + 1);
                            surTriangles.Add(k * 2);
                            surTriangles.Add(k * 2 - 1);
                        }
                    }

                    // The road list gets a quad for every row after the first, whatever the flags;
                    // RoadMeshUpdate reads it when bridges are rendered.
                    roadTriangles.Add(k * 2 - 2);
                    roadTriangles.Add(k * 2 - 1);
                    roadTriangles.Add(k * 2);
                    roadTriangles.Add(k * 2 + 1);
                    roadTriangles.Add(k * 2);
                    roadTriangles.Add(k * 2 - 1);
                }
                k++;
            }
        }

        // Reads the last two key nodes, so keyNodeArray needs at least two entries here.
        SetPathHelper(keyNodeArray[keyNodeArray.length - 2].position, keyNodeArray[keyNodeArray.length - 1].position);

        // The surface meshes are rebuilt only once more than two rows exist.
        if (k > 2)
            MeshUpdate();
    }

    /// <summary>
    /// Fills three meshes from key nodes 1 onward: the road surface between the right and left
    /// surface edges, a strip from the left surface edge to the left surrounding edge, and a strip
    /// from the right surrounding edge to the right surface edge. Each row writes two vertices at
    /// 2k and 2k+1.
    /// </summary>
    public virtual void MeshUpdate() {
        // The arrays are reallocated only when totalPoints is positive; otherwise the previous
        // arrays are kept. With totalPoints=10 they hold 20 vertices and (10-1)*6=54 indices.
        if (totalPoints > 0) {
            rv = new Vector3[totalPoints * 2];
            ru = new Vector2[totalPoints * 2];
            rt = new int[(totalPoints - 1) * 6];
            rc = new Color[totalPoints * 2];

            rsv = new Vector3[totalPoints * 2];
            rsu = new Vector2[totalPoints * 2];
            rst = new int[(totalPoints - 1) * 6];
            rsc = new Color[totalPoints * 2];

            risv = new Vector3[totalPoints * 2];
            risu = new Vector2[totalPoints * 2];
            rist = new int[(totalPoints - 1) * 6];
            risc = new Color[totalPoints * 2];
        }
        int k = 0;
        int k2 = 0;

        Vector3 v = new Vector3();

        for (int i = 1; i < keyNodeArray.length; i++) {
            k2 = k2 + keyNodeArray[i].rightRoadArray.length;
            for (int j = 0; j < keyNodeArray[i].rightRoadArray.length; j++) {
                // The first row is skipped because v still holds the zero vector. roadLength adds
                // onto its current value and is not reset here.
                if (j > 0 || (i>1))
                    roadLength += Vector3.Distance(keyNodeArray[i].pointsArray[j], v);
                v = keyNodeArray[i].pointsArray[j];

                rv[k*2] = keyNodeArray[i].rightSurfaceRoadArray[j];
                rv[k*2+1] = keyNodeArray[i].leftSurfaceRoadArray[j];

                rsv[k*2] = keyNodeArray[i].leftSurfaceRoadArray[j];
                rsv[k*2+1] = keyNodeArray[i].leftSurroundingArray[j];

                risv[k*2] = keyNodeArray[i].rightSurroundingArray[j];
                risv[k*2+1] = keyNodeArray[i].rightSurfaceRoadArray[j];

                k++;
            }
        }
        k++;

        k = 0;

        // All but the last six indices are copied. Array entries beyond the copied ones keep the
        // default 0.
        for (; k < surTriangles.Count - 6; k++) {
            rt[k] = ((int)(surTriangles[k]));
            rst[k] = ((int)(surTriangles[k]));
            rist[k] = ((int)(surinTriangles[k]));
        }
        // The three objects are switched on before their meshes are filled.
        roadSurface.active = true;
        roadSurrounding.active = true;
        roadinnerSurrounding.active = true;
        // The mesh is cleared before new vertices are set, so the old triangle list is never
        // checked against a shorter vertex array.
        Mesh mesh = ((MeshFilter)roadSurface.GetComponent(typeof(MeshFilter))).mesh;
        mesh.Clear();
        mesh.vertices = rv;
        mesh.colors = rc;
        mesh.uv = ru;
        mesh.triangles = rt;
        mesh.RecalculateNormals();
        // The collider is updated only when the object has one, so physics follows the new shape.
        if ((bool)((MeshCollider)roadSurface.GetComponent(typeof(MeshCollider))))
            ((MeshCollider)roadSurface.GetComponent(typeof(MeshCollider))).sharedMesh = mesh;

        mesh = ((MeshFilter)roadSurrounding.GetComponent(typeof(MeshFilter))).mesh;
        mesh.Clear();
        mesh.vertices = rsv;
        mesh.colors = rsc;
        mesh.uv = rsu;
        mesh.triangles = rst;
        mesh.RecalculateNormals();
        if ((bool)((MeshCollider)roadSurrounding.GetComponent(typeof(MeshCollider))))
            ((MeshCollider)roadSurrounding.GetComponent(typeof(MeshCollider))).sharedMesh = mesh;

        mesh = ((MeshFilter)roadinnerSurrounding.GetComponent(typeof(MeshFilter))).mesh;
        mesh.Clear();
        mesh.vertices = risv;
        mesh.colors = risc;
        mesh.uv = risu;
        mesh.triangles = rist;
        mesh.RecalculateNormals();
        if ((bool)((MeshCollider)roadinnerSurrounding.GetComponent(typeof(MeshCollider))))
            ((MeshCollider)roadinnerSurrounding.GetComponent(typeof(MeshCollider))).sharedMesh = mesh;
    }

    /// <summary>
    /// Builds the drivable road mesh. It can keep only every level-th row and can append
    /// extraVertices corner vertices, then places the road and optionally rebuilds at full detail.
    /// The UV v coordinate is the distance travelled along pointsArray divided by roadUVY, so the
    /// texture repeats every roadUVY units; u is 0 on the right edge and 1 on the left.
    /// </summary>
    public virtual void RoadMeshUpdate(int level, int extraVertices, string path, bool renderBridges) {
        rv = new Vector3[totalPoints * 2];
        ru = new Vector2[totalPoints * 2];
        rt = new int[(totalPoints - 1) * 6];
        rc = new Color[totalPoints * 2];
        int k = 0;
        int k2 = 0;
        float rUV = 0;
        Vector3 v = new Vector3();
        float v2;

        for (int i = 1; i < keyNodeArray.length; i++) {
            for (int j = 0; j < keyNodeArray[i].rightRoadArray.length; j++) {
                // The first row starts at v=0, and each later row adds its distance from the
                // previous point.
                if (i > 1 || j > 0) {
                    rUV += Vector3.Distance(v, keyNodeArray[i].pointsArray[j]);
                    v2 = rUV / (roadUVY);
                }
                else {
                    v2 = 0;
                }
                v = keyNodeArray[i].pointsArray[j];

                rv[k*2] = keyNodeArray[i].rightRoadArray[j];
                rv[k*2+1] = keyNodeArray[i].leftRoadArray[j];
                ru[k*2] = new Vector2(0, v2);
                ru[k*2+1] = new Vector2(1, v2);
                k++;
            }
        }

        // renderBridges selects roadTriangles, which cover every row. Otherwise curveTriangles is
        // used, which has no quads for unflagged or distHeightsFlag rows. In both cases the final
        // six indices are left out.
        if (renderBridges) {
            k = 0;
            for (; k < roadTriangles.Count - 6; k++)
                rt[k] = ((int)(roadTriangles[k]));
        }
        else {
            k = 0;
            for (; k < curveTriangles.Count - 6; k++)
                rt[k] = ((int)(curveTriangles[k]));
        }

        // f is the vertex count after keeping every level-th row, raised to an even number so
        // vertices stay in pairs. For example, 40 vertices at level 3 gives 13, which becomes 14.
        int f = rv.Length / (level);
        if (f/2.0f != Mathf.Round(f/2.0f))
            f++;
        Vector3[] finalVertices = new Vector3[f + extraVertices];
        Vector2[] finalUVs = new Vector2[f + extraVertices];
        // A strip of f vertices has f/2-1 quads of six indices each, which is 3f-6.
        int[] finalTri = new int[3 * f - 6 + extraVertices];
        Color[] finalC = new Color[f + extraVertices];
        k = 0;
        k2 = 0;
        // Steps level rows (level*2 vertices) at a time and copies both vertices of each row. It
        // stops once the output array is full.
        for (int i = 0; i < rv.Length; i += level * 2) {
            finalVertices[k] = rv[i];
            finalVertices[k + 1] = rv[i + 1];
            finalUVs[k] = ru[i];
            finalUVs[k + 1] = ru[i + 1];
            finalC[k] = rc[i];
            finalC[k + 1] = rc[i + 1];
            k += 2;
            if (k >= finalVertices.Length) {
                break;
            }
        }

        // Puts the original first row back if the sampling did not start on it.
        if (rv[0] != finalVertices[0]) {
            finalVertices[0] = rv[0];
            finalVertices[1] = rv[1];
        }

        // Writes the original last row into the last two slots before the extra vertices.
        if (rv[rv.Length - 1 - extraVertices] != finalVertices[finalVertices.Length - 1]) {
            finalVertices[finalVertices.Length - 2 - extraVertices] = rv[rv.Length - 2];
            finalVertices[finalVertices.Length - 1 - extraVertices] = rv[rv.Length - 1];
        }
        k = 0;
        k2 = 0;
        // The leading indices of the full-resolution list are copied as they stand.
        for (; k < finalTri.Length - extraVertices; k++) {
            finalTri[k] = rt[k];
            k2++;
        }

        // Adds three vertices at each terrain corner: the corner itself and points rand units
        // inward along x and along z, giving one small triangle per corner. Writes reach offset 11
        // in both the vertex and index arrays, so extraVertices must be at least 12 when positive.
        if (extraVertices > 0) {
            int rand = 50;
            int k3 = finalVertices.Length - extraVertices;
            finalVertices[k3] = terrain.transform.position + new Vector3(0, 0, terrainHeight);
            finalVertices[k3 + 1] = finalVertices[k3] + new Vector3(rand, 0, 0);
            finalVertices[k3 + 2] = finalVertices[k3] + new Vector3(0, 0, -rand);
            finalVertices[k3 + 3] = terrain.transform.position + new Vector3(terrainWidth, 0, terrainHeight);
            finalVertices[k3 + 4] = finalVertices[k3 + 3] + new Vector3(-rand, 0, 0);
            finalVertices[k3 + 5] = finalVertices[k3 + 3] + new Vector3(0, 0, -rand);
            finalVertices[k3 + 6] = terrain.transform.position;
            finalVertices[k3 + 7] = finalVertices[k3 + 6] + new Vector3(rand, 0, 0);
            finalVertices[k3 + 8] = finalVertices[k3 + 6] + new Vector3(0, 0, rand);
            finalVertices[k3 + 9] = terrain.transform.position + new Vector3(terrainWidth, 0, 0);
            finalVertices[k3 + 10] = finalVertices[k3 + 9] + new Vector3(-rand, 0, 0);
            finalVertices[k3 + 11] = finalVertices[k3 + 9] + new Vector3(0, 0, rand);

            // The corner UVs alternate between (0,0) and (1,1).
            for (int i = 0; i < 12; i += 2) {
                finalUVs[k3 + i] = new Vector2(0, 0);
                finalUVs[k3 + i + 1] = new Vector2(1, 1);
            }

            // The corner triangles go in the last extraVertices index slots, after the copied road
            // indices.
            int k4 = finalTri.Length - extraVertices;
            finalTri[k4] = k3 + 1;
            finalTri[k4 + 1] = k3;
            finalTri[k4 + 2] = k3 + 2;
            finalTri[k4 + 3] = k3 + 3;
            finalTri[k4 + 4] = k3 + 4;
            finalTri[k4 + 5] = k3 + 5;
            finalTri[k4 + 6] = k3 + 6;
            finalTri[k4 + 7] = k3 + 7;
            finalTri[k4 + 8] = k3 + 8;
            finalTri[k4 + 9] = k3 + 11;
            finalTri[k4 + 10] = k3 + 10;
            finalTri[k4 + 11] = k3 + 9;
        }

        // A strip of n vertices forms n-2 triangles; the corner vertices are not counted.
        faceCount = finalVertices.Length - 2 - extraVertices;
        // The vertices are world positions, so the road object is moved to the origin. It is then
        // raised by roadHeight hundredths; for example, roadHeight=5 lifts it 0.05.
        road.transform.position = new Vector3(0, 0, 0);
        Mesh mesh = ((MeshFilter)road.GetComponent(typeof(MeshFilter))).mesh;
        mesh.Clear();
        mesh.vertices = finalVertices;
        mesh.uv = finalUVs;
        mesh.triangles = finalTri;
        mesh.RecalculateNormals();
        float y;
        Vector3 temp;
        y = road.transform.position.y + roadHeight * 0.01f;
        temp = road.transform.position;
        temp.y = y;
        road.transform.position = temp;
        road.renderer.enabled = true;

        // When a path is given and level differs from geoQualityFloat, the road is built again at
        // full detail with no corners and bridges on. That call passes an empty path, so it does
        // not recurse further.
        if (path != String.Empty && (level != geoQualityFloat))
            RoadMeshUpdate(1, 0, String.Empty, true);

        // When statusval is 40, the road is lifted another 0.06, a new MeshCollider is added and
        // ModifyTerrain.alldone is set.
        if (statusval == 40) {
            y = road.transform.position.y + 0.06f;
            temp = road.transform.position;
            temp.y = y;
            road.transform.position = temp;
            road.AddComponent(typeof(MeshCollider));
            ModifyTerrain.alldone = true;
        }
    }

    /// <summary>
    /// Measures the turn at v2 on the horizontal plane. Above 90 degrees the path doubles back, so
    /// curveVerticesRight[el-1] becomes v3, its old value moves to [el], and false is returned; el
    /// must be at least 1. For example, v1=(0,0,0), v2=(1,0,0), v3=(0,0,0.1) gives headings
    /// (-1,0,0) and (1,0,-0.1), about 174 degrees, so the swap happens.
    /// </summary>
    public virtual bool CheckRoadOverlap(Vector3 v1, Vector3 v2, Vector3 v3, int el) {
        Vector3 heading = v1 - v2;
        Vector3 heading2 = v2 - v3;
        heading.y = 0;
        heading2.y = 0;
        float angle = Vector3.Angle(heading, heading2);
        if (angle > 90) {
            Vector3 v = (Vector3)curveVerticesRight[el - 1];
            curveVerticesRight[el - 1] = v3;
            curveVerticesRight[el] = v;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Stores the horizontal direction from v1 to v2 in helperDir, loading terrain through
    /// TerrainDetails first if needed. It then samples terrain heights 1.5 units beyond v2,
    /// tan(38°)*1.5 ≈ 1.17 units to each side of that spot, and 3 units beyond v2. The sampled
    /// positions are kept only in local variables.
    /// </summary>
    public virtual void SetPathHelper(Vector3 v1, Vector3 v2) {
        float helperAngle = 38;

        Vector3 direction = v2 - v1;
        direction.Normalize();
        helperDir = direction;
        helperDir.y = 0;

        Vector3 scenePosition = v2 + direction * 1.5f;
        if (terrain == null)
            TerrainDetails();
        scenePosition.y = terrain.SampleHeight(scenePosition);

        float offset = Mathf.Tan((helperAngle) * 0.017453292f) * 1.5f;

        Vector3 nextPoint = scenePosition + (new Vector3(direction.z, direction.y, -direction.x) * offset);
        nextPoint.y = terrain.SampleHeight(nextPoint);

        nextPoint = scenePosition + (new Vector3(-direction.z, direction.y, direction.x) * offset);
        nextPoint.y = terrain.SampleHeight(nextPoint);

        scenePosition = v2 + direction * 3;
        scenePosition.y = terrain.SampleHeight(scenePosition);
    }

    /// <summary>
    /// Coroutine that flattens the path one frame per point. Each path cell's height becomes the
    /// midpoint of the highest and lowest of its eight neighbours that are themselves path cells,
    /// and the buffer is then written to the terrain. For example, neighbours 0.2, 0.3 and 0.5 give
    /// (0.5+0.2)/2=0.35. Cells change in place, so later cells see the new heights of earlier ones.
    /// </summary>
    public virtual IEnumerator SmoothenPath() {
        yield return null;
        foreach (tPoint pathPoint in tPointsPathDone) {
            int cz = pathPoint.z;
            int cx = pathPoint.x;
            // tmpHeightmap is row-major, with z as the row and heightmapWidth entries per row.
            float curHeight = tmpHeightmap[cz * terrainInfo.heightmapWidth + cx];

            // Starting at 1 and 0, the bounds of normalized height, means a cell with no neighbour
            // on the path gets (0+1)/2=0.5.
            float lowest = 1;
            float highest = 0;

            int ltx = cx - 1;
            int ltz = cz + 1;

            if (CheckPoint(ltx, ltz)) {
                float ltH = tmpHeightmap[ltz * terrainInfo.heightmapWidth + ltx];
                if (ltH < lowest)
                    lowest = ltH;
                if (ltH > highest)
                    highest = ltH;
            }

            int rtx = cx + 1;
            int rtz = cz + 1;

            if (CheckPoint(rtx, rtz)) {
                float rtH = tmpHeightmap[rtz * terrainInfo.heightmapWidth + rtx];
                if (rtH < lowest)
                    lowest = rtH;
                if (rtH > highest)
                    highest = rtH;
            }

            int lbx = cx - 1;
            int lbz = cz - 1;

            if (CheckPoint(lbx, lbz)) {
                float lbH = tmpHeightmap[lbz * terrainInfo.heightmapWidth + lbx];
                if (lbH < lowest)
                    lowest = lbH;
                if (lbH > highest)
                    highest = lbH;
            }

            int rbx = cx + 1;
            int rbz = cz - 1;

            if (CheckPoint(rbx, rbz)) {
                float rbH = tmpHeightmap[rbz * terrainInfo.heightmapWidth + rbx];
                if (rbH < lowest)
                    lowest = rbH;
                if (rbH > highest)
                    highest = rbH;
            }

            int tx = cx;
            int tz = cz + 1;

            if (CheckPoint(tx, tz)) {
                float tH = tmpHeightmap[tz * terrainInfo.heightmapWidth + tx];
                if (tH < lowest)
                    lowest = tH;
                if (tH > highest)
                    highest = tH;
            }


            int rx = cx + 1;
            int rz = cz;

            if (CheckPoint(rx, rz)) {
                float rH = tmpHeightmap[rz * terrainInfo.heightmapWidth + rx];
                if (rH < lowest)
                    lowest = rH;
                if (rH > highest)
                    highest = rH;
            }


            int bx = cx;
            int bz = cz - 1;

            if (CheckPoint(bx, bz)) {
                float bH = tmpHeightmap[bz * terrainInfo.heightmapWidth + bx];
                if (bH < lowest)
                    lowest = bH;
                if (bH > highest)
                    highest = bH;
            }

            int lx = cx - 1;
            int lz = cz;

            if (CheckPoint(lx, lz)) {
                float lH = tmpHeightmap[lz * terrainInfo.heightmapWidth + lx];
                if (lH < lowest)
                    lowest = lH;
                if (lH > highest)
                    highest = lH;
            }

            float av = (highest + lowest) * 0.5f;
            // Logs the cell, its old height and the new average.
            Debug.Log((((((((("" + cz) + " - ") + cx) + " - ") + curHeight) + " - ") + av)));
            tmpHeightmap[cz * terrainInfo.heightmapWidth + cx] = av;
            yield return null;
        }

        // GetHeights indexes as [z, x], matching the row-major buffer, so the whole grid is copied
        // back before SetHeights.
        float[,] tData = terrainInfo.GetHeights(0, 0, terrainInfo.heightmapWidth, terrainInfo.heightmapHeight);

        for (int i = 0; i < terrainInfo.heightmapHeight; i++) {
            for (int j = 0; j < terrainInfo.heightmapWidth; j++) {
                tData[i, j] = tmpHeightmap[i * terrainInfo.heightmapWidth + j];
            }
        }

        terrainInfo.SetHeights(0, 0, tData);
    }

    /// <summary>
    /// Linear search of tPointsPathDone for a cell at (x, z). Each call costs time in proportion to
    /// the path length, so SmoothenPath does work that grows with the square of the path.
    /// </summary>
    public virtual bool CheckPoint(int x, int z) {
        bool r = false;
        foreach (tPoint tp in tPointsPathDone) {
            if (tp.x == x && tp.z == z) {
                r = true;
                return r;
            }
        }
        return r;
    }

    /// <summary>
    /// Coroutine that lowers the heightmap under each point. World x and z become a cell index: the
    /// terrain start is subtracted, the result is divided by the sample size and truncated. A ray
    /// is then cast down from 201 units above the cell's stored height.
    /// </summary>
    public virtual IEnumerator AdjustTerrain2Path() {
        yield return null;
        foreach (Point p in points) {
            int centerX = (int)((((p.position.x - terrainStartLeft)) / (sampleWidth)));
            int centerZ = (int)((((p.position.z - terrainStartForward)) / (sampleHeight)));

            float height = tmpHeightmap[centerZ * terrainInfo.heightmapWidth + centerX];
            Vector3 vect;
            vect = (Terrain.activeTerrain.transform.position + new Vector3(centerX * sampleWidth, height * terrainInfo.size.y, centerZ * sampleHeight));
            vect.y = vect.y + 1;
            // The mask excludes layer 0, Unity's Default layer.
            int l = 1 << 0;
            l = ~l;
            RaycastHit hit = default(RaycastHit);
            vect.y = vect.y + 200;
            if (Physics.Raycast(vect, Vector3.down, out hit, 300, l)) {
                // A hit more than 10 units below the ray start (below height+191) sets the cell to
                // the hit height minus lowerPath, normalized by terrain position and size. For
                // example, terrain y=0, size.y=600, a hit at 120 and lowerPath 0.5 give 119.5/600
                // ≈ 0.199.
                if (hit.point.y < vect.y - 10) {
                    float newHeight = hit.point.y - lowerPath;
                    newHeight = (newHeight - (Terrain.activeTerrain.transform.position.y)) / (terrainInfo.size.y);
                    tmpHeightmap[centerZ * terrainInfo.heightmapWidth + centerX] = newHeight;
                }
            }
        }
        // The whole buffer is written back to the terrain after all points are processed.
        float[,] tData = terrainInfo.GetHeights(0, 0, terrainInfo.heightmapWidth, terrainInfo.heightmapHeight);

        for (int i = 0; i < terrainInfo.heightmapHeight; i++) {
            for (int j = 0; j < terrainInfo.heightmapWidth; j++) {
                tData[i, j] = tmpHeightmap[i * terrainInfo.heightmapWidth + j];
            }
        }
        terrainInfo.SetHeights(0, 0, tData);
    }

    /// <summary>
    /// Applies the same raycast sampling to one position, using terrain instead of
    /// Terrain.activeTerrain. The result goes into curveHeightmaps, which is indexed with
    /// heightmapWidth, and the terrain itself is not written. The coroutine yields only after a
    /// successful write; otherwise it ends at once.
    /// </summary>
    public virtual IEnumerator AdjustTerrain2Curve(Vector3 pos) {
        int centerX = (int)((((pos.x - terrainStartLeft)) / (sampleWidth)));
        int centerZ = (int)((((pos.z - terrainStartForward)) / (sampleHeight)));

        float height = tmpHeightmap[centerZ * terrainInfo.heightmapWidth + centerX];
        Vector3 vect;
        vect = ((terrain).transform.position + new Vector3(centerX * sampleWidth, height * terrainInfo.size.y, centerZ * sampleHeight));
        vect.y = vect.y + 1;
        int l = 1 << 0;
        l = ~l;
        RaycastHit hit = default(RaycastHit);
        vect.y = vect.y + 200;			
        if (Physics.Raycast(vect, Vector3.down, out hit, 300, l)) {
            if (hit.point.y < vect.y - 10) {
                float newHeight = hit.point.y - lowerPath;
                newHeight = (newHeight - ((terrain).transform.position.y)) / (terrainInfo.size.y);
                curveHeightmaps[centerZ * terrainInfo.heightmapWidth + centerX] = newHeight;
                yield return null;
            }
        }
    }
}

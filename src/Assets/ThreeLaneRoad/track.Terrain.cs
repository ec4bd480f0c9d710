/*
 * Builds the edge geometry of a path laid over a Unity terrain and then smooths the terrain
 * heightmap under it. GetTerrainPoint turns one path position into road, surface and outer points
 * on both sides and appends them to the current KeyNode's parallel lists. RightIndent2,
 * RecalculateRoadSurface and RecalculateSurrounding later rederive the surface and outer points
 * from those lists. SplineSmooth picks key points along the right-hand curve vertices and rebuilds
 * the left-hand vertices from them. The tPointsDone and tPointsPathDone lists record heightmap
 * cells with distances. Smoothen blends those cells in tmpHeightmap and writes the result back to
 * the terrain.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class track : MonoBehaviour
{
    /// <summary>
    /// Recomputes each point's right indent from the stored geometry, then rebuilds that point's
    /// surface and outer points. Nodes run from start - 1 through end inclusive, so start must be
    /// at least 1 and end below keyNodeArray's count.
    /// </summary>
    public virtual void RightIndent2(int start, int end)
    {
        for (int nodeIndex = start - 1; nodeIndex <= end; nodeIndex++)
        {
            if ((((KeyNode)keyNodeArray[nodeIndex]).rightSurfaceRoadArray.length > 0))
            {
                // The last point of each node is left unchanged.
                for (int pointIndex = 0; (pointIndex < (((KeyNode)keyNodeArray[nodeIndex]).rightSurfaceRoadArray.length - 1)); pointIndex++)
                {
                    Debug.Log((((((((nodeIndex + " - ") + pointIndex) + " - ") + keyNodeArray.length) + " - ") + ((KeyNode)keyNodeArray[nodeIndex]).rightSurfaceRoadArray.length)));
                    Debug.Log(("right surface: " + ((KeyNode)keyNodeArray[nodeIndex]).rightRoadArray[pointIndex]));
                    // The indent is the center-to-road-edge distance minus (surrounding - half the
                    // path width). For example, a distance of 6, a surrounding of 4 and pathWidth
                    // 8 give 6 - (4 - 4) = 6.
                    float indent = Vector3.Distance(((Vector3)((KeyNode)keyNodeArray[nodeIndex]).pointsArray[pointIndex]), ((Vector3)((KeyNode)keyNodeArray[nodeIndex]).rightRoadArray[pointIndex]));
                    indent = ((float)((indent - ((float)((KeyNode)keyNodeArray[nodeIndex]).rightSurroundingNodeArray[pointIndex] - (pathWidth * 0.5f)))));
                    ((KeyNode)keyNodeArray[nodeIndex]).rightRoadIndentArray[pointIndex] = indent;
                    // Surface must be rebuilt before surrounding, because RecalculateSurrounding
                    // offsets from the new rightSurfaceRoadArray entry.
                    RecalculateRoadSurface(((KeyNode)(keyNodeArray[nodeIndex])), pointIndex);
                    RecalculateSurrounding(((KeyNode)(keyNodeArray[nodeIndex])), pointIndex);
                }

            }

        }

    }

    /// <summary>
    /// Returns the horizontal unit vector from a node's last left road point to its last right road
    /// point.
    /// </summary>
    public virtual Vector3 GetDir(KeyNode keyNode)
    {
        // Both lists are indexed by the right list's count, so the two lists are expected to have
        // equal length.
        Vector3 direction = ((Vector3)((Vector3)(keyNode.rightRoadArray[(keyNode.rightRoadArray.length - 1)]) - (Vector3)(keyNode.leftRoadArray[(keyNode.rightRoadArray.length - 1)])));
        // The vertical part is zeroed before normalizing, so the result lies flat even on a slope.
        direction.y = 0;
        direction.Normalize();
        return direction;
    }

    /// <summary>
    /// Moves each surface point outward from its road edge by that point's stored indent: right
    /// along the left-to-right direction, left against it.
    /// </summary>
    public virtual void RecalculateRoadSurface(KeyNode keyNode, int nodeNum)
    {
        // Unlike GetDir, this direction keeps its vertical part, so on a banked section the
        // surface points follow the tilt.
        Vector3 direction = ((Vector3)((Vector3)(keyNode.rightRoadArray[nodeNum]) - (Vector3)(keyNode.leftRoadArray[nodeNum])));
        direction.Normalize();
        keyNode.rightSurfaceRoadArray[nodeNum] = ((Vector3)((Vector3)(keyNode.rightRoadArray[nodeNum]) + (Vector3)((float)(keyNode.rightRoadIndentArray[nodeNum]) * (Vector3)direction)));
        keyNode.leftSurfaceRoadArray[nodeNum] = ((Vector3)((Vector3)(keyNode.leftRoadArray[nodeNum]) + (Vector3)((float)(keyNode.leftRoadIndentArray[nodeNum]) * (Vector3)(-direction))));
    }

    /// <summary>
    /// Places each outer point beyond its surface point by the per-point surrounding width, then
    /// drops it onto the terrain.
    /// </summary>
    public virtual void RecalculateSurrounding(KeyNode keyNode, int nodeNum)
    {
        Vector3 direction = ((Vector3)((Vector3)(keyNode.rightRoadArray[nodeNum]) - (Vector3)(keyNode.leftRoadArray[nodeNum])));
        direction.Normalize();
        keyNode.rightSurroundingArray[nodeNum] = ((Vector3)((Vector3)(keyNode.rightSurfaceRoadArray[nodeNum]) + (Vector3)((float)(keyNode.rightSurroundingNodeArray[nodeNum]) * (Vector3)direction)));
        Vector3 rightPoint = ((Vector3)(keyNode.rightSurroundingArray[nodeNum]));
        // Only y is replaced; SampleHeight uses the point's x and z, so the outer point sits on
        // the current terrain surface.
        rightPoint.y = terrain.SampleHeight(rightPoint);
        keyNode.rightSurroundingArray[nodeNum] = rightPoint;
        keyNode.leftSurroundingArray[nodeNum] = ((Vector3)((Vector3)(keyNode.leftSurfaceRoadArray[nodeNum]) + (Vector3)((float)(keyNode.leftSurroundingNodeArray[nodeNum]) * (Vector3)(-direction))));
        Vector3 leftPoint = ((Vector3)(keyNode.leftSurroundingArray[nodeNum]));
        leftPoint.y = terrain.SampleHeight(leftPoint);
        keyNode.leftSurroundingArray[nodeNum] = leftPoint;
    }

    /// <summary>
    /// Same as RecalculateSurrounding, but uses the node-wide leftSurrounding and rightSurrounding
    /// widths instead of the per-point lists.
    /// </summary>
    public virtual void RecalculateSurrounding2(KeyNode keyNode, int nodeNum)
    {
        Vector3 direction = ((Vector3)((Vector3)(keyNode.rightRoadArray[nodeNum]) - (Vector3)(keyNode.leftRoadArray[nodeNum])));
        direction.Normalize();
        keyNode.rightSurroundingArray[nodeNum] = ((Vector3)((Vector3)(keyNode.rightSurfaceRoadArray[nodeNum]) + (Vector3)((float)(keyNode.rightSurrounding) * (Vector3)direction)));
        Vector3 rightPoint = ((Vector3)(keyNode.rightSurroundingArray[nodeNum]));
        rightPoint.y = terrain.SampleHeight(rightPoint);
        keyNode.rightSurroundingArray[nodeNum] = rightPoint;
        keyNode.leftSurroundingArray[nodeNum] = ((Vector3)((Vector3)(keyNode.leftSurfaceRoadArray[nodeNum]) + (Vector3)((float)(keyNode.leftSurrounding) * (Vector3)(-direction))));
        Vector3 leftPoint = ((Vector3)(keyNode.leftSurroundingArray[nodeNum]));
        leftPoint.y = terrain.SampleHeight(leftPoint);
        keyNode.leftSurroundingArray[nodeNum] = leftPoint;
    }

    /// <summary>
    /// Converts a path position into left and right road, surface and outer points perpendicular to
    /// the heading toward lastPos. It appends them with the node's current indents and widths to
    /// the KeyNode at keyNodeElement and returns pos.
    /// </summary>
    public virtual Vector3 GetTerrainPoint(Vector3 pos, int keyNodeElement, Vector3 lastPos, int curveFlag, int count, bool tiltingLeftFlag, bool tiltingRightFlag)
    {
        KeyNode keyNode = ((KeyNode)keyNodeArray[keyNodeElement]);
        Vector3 direction = ((Vector3)(lastPos - pos));
        direction.y = 0;
        direction.Normalize();
        Vector3 leftNormal;
        Vector3 rightNormal;
        // The first call of a new count (count 0 while nodeCountDone differs) swaps which
        // perpendicular counts as right. The two normals are always exact opposites.
        if ((nodeCountDone != count && count == 0))
        {
            leftNormal = new Vector3((-direction.z), direction.y, direction.x);
            rightNormal = new Vector3(direction.z, direction.y, (-direction.x));
        }
        else
        {
            rightNormal = new Vector3((-direction.z), direction.y, direction.x);
            leftNormal = new Vector3(direction.z, direction.y, (-direction.x));
        }

        // Surface points lie half the path width plus the indent from pos. Outer points add the
        // surrounding width and take their height from the active terrain.
        Vector3 rightSurface = ((Vector3)(pos + (Vector3)((float)((float)(keyNode.rightIndent + 0.5 * pathWidth)) * (Vector3)rightNormal)));
        Vector3 rightOuter = ((Vector3)(pos + (Vector3)((float)((float)(keyNode.rightIndent + 0.5 * pathWidth + (float)(keyNode.rightSurrounding))) * (Vector3)rightNormal)));
        rightOuter.y = Terrain.activeTerrain.SampleHeight(rightOuter);
        Vector3 leftSurface = ((Vector3)(pos + (Vector3)((float)((float)(keyNode.leftIndent + 0.5 * pathWidth)) * (Vector3)leftNormal)));
        Vector3 leftOuter = ((Vector3)(pos + (Vector3)((float)((float)(keyNode.leftIndent + 0.5 * pathWidth + (float)(keyNode.leftSurrounding))) * (Vector3)leftNormal)));
        leftOuter.y = Terrain.activeTerrain.SampleHeight(leftOuter);
        // Surface heights are forced to the path height after the outer points were sampled.
        rightSurface.y = pos.y;
        leftSurface.y = pos.y;
        // Both road edges are measured from the right surface along the right-to-left line, which
        // leaves them centered on pos. With rightIndent 2 and pathWidth 8, rightSurface is 6 to
        // the right, rightRoad 4 to the right and leftRoad 4 to the left.
        direction = ((Vector3)(leftSurface - rightSurface));
        direction.Normalize();
        Vector3 rightRoad = ((Vector3)(rightSurface + (Vector3)((float)(keyNode.rightIndent) * (Vector3)direction)));
        Vector3 leftRoad = ((Vector3)(rightSurface + (Vector3)((float)((float)(keyNode.rightIndent + pathWidth)) * (Vector3)direction)));
        // Keeps a running distance along each road edge. It adds the step from this node's last
        // point, restarts from the previous node's last point when this node is empty, and
        // otherwise leaves the running value as it was.
        if (keyNode.leftRoadArray.Count != 0)
        {
            tiltingLeftDistance += Vector3.Distance(((Vector3)(leftRoad)), ((Vector3)(keyNode.leftRoadArray[(keyNode.leftRoadArray.Count - 1)])));
            tiltingRightDistance += Vector3.Distance(((Vector3)(rightRoad)), ((Vector3)(keyNode.rightRoadArray[(keyNode.rightRoadArray.Count - 1)])));
        }
        else if ((keyNodeElement > 0 && keyNodeArray.length > 1 && ((KeyNode)keyNodeArray[keyNodeElement - 1]).leftRoadArray.length > 0))
        {
            tiltingLeftDistance = Vector3.Distance(((Vector3)(leftRoad)), ((Vector3)((KeyNode)keyNodeArray[keyNodeElement - 1]).leftRoadArray[(((KeyNode)keyNodeArray[keyNodeElement - 1]).leftRoadArray.length - 1)]));
            tiltingRightDistance = Vector3.Distance(((Vector3)(rightRoad)), ((Vector3)((KeyNode)keyNodeArray[keyNodeElement - 1]).rightRoadArray[(((KeyNode)keyNodeArray[keyNodeElement - 1]).rightRoadArray.length - 1)]));
        }

        // The running distances are appended on every call, but the lists below grow only when
        // points is non-empty, so their counts can differ.
        keyNode.leftIntervalArray.Add((object)tiltingLeftDistance);
        keyNode.rightIntervalArray.Add((object)tiltingRightDistance);
        // Every per-point list below receives exactly one entry per call, which keeps them
        // index-aligned for the recalculation methods.
        if (points.length > 0)
        {
            keyNode.leftRoadArray.Add((object)leftRoad);
            keyNode.leftRoadTempArray.Add((object)leftRoad);
            keyNode.rightRoadArray.Add((object)rightRoad);
            keyNode.rightRoadTempArray.Add((object)rightRoad);
            keyNode.leftSurfaceRoadArray.Add((object)leftSurface);
            keyNode.rightSurfaceRoadArray.Add((object)rightSurface);
            keyNode.leftSurroundingArray.Add((object)leftOuter);
            keyNode.rightSurroundingArray.Add((object)rightOuter);
            keyNode.verticeDirArray.Add((object)rightNormal);
            keyNode.leftRoadIndentArray.Add((object)keyNode.leftIndent);
            keyNode.rightRoadIndentArray.Add((object)keyNode.rightIndent);
            keyNode.rightSurroundingNodeArray.Add((object)keyNode.rightSurrounding);
            keyNode.leftSurroundingNodeArray.Add((object)keyNode.leftSurrounding);
            keyNode.pointsArray.Add((object)pos);
            keyNode.deformTerrain = true;
        }

        lastPosition = pos;
        return lastPosition;
    }

    /// <summary>
    /// Reads the key nodes at p.Time - 1 and p.Time, so p.Time must be at least 1 and below
    /// keyNodeArray's count.
    /// </summary>
    public virtual int TiltingHeight(Point p)
    {
        if ((((KeyNode)keyNodeArray[(int)(p.Time - 1)]).leftTilting == 0 && ((KeyNode)keyNodeArray[(int)(p.Time - 1)]).rightTilting == 0 && ((KeyNode)keyNodeArray[(int)p.Time]).leftTilting == 0 && ((KeyNode)keyNodeArray[(int)p.Time]).rightTilting == 0))
        {
        }
        else
        {
            return 0;
        }

        return 0;
    }

    /// <summary>
    /// Scans the right curve vertices from curveStartNode to curveEndNode for key points where the
    /// spacing between consecutive vertices has kept one trend. It then writes innerNodes into the
    /// right vertices, rebuilds matching left vertices and refreshes the mesh.
    /// </summary>
    public virtual void SplineSmooth(int curveStartNode, int curveEndNode)
    {
        // Key points start with the vertex before the curve and the first curve vertex.
        UnityScript.Lang.Array keyPoints = new UnityScript.Lang.Array();
        keyPoints.Add((object)curveVerticesRight[curveStartNode - 1]);
        keyPoints.Add((object)curveVerticesRight[curveStartNode]);
        float lastDistance = 0;
        string trend = string.Empty;
        int steadyCount = 0;
        Vector3 previousPoint = ((Vector3)curveVerticesRight[curveStartNode - 1]);
        Vector3 lastKeyPoint = ((Vector3)curveVerticesRight[curveStartNode - 1]);
        // Key points closer than this to the previous key point are not added.
        int minSpacing = 1;
        int index;
        for (index = curveStartNode; index <= curveEndNode; index = index + 1)
        {
            float distance = Vector3.Distance(((Vector3)curveVerticesRight[index]), previousPoint);
            // Once the trend is set and more than two steps have matched it, the vertex before
            // index becomes a key point and the count restarts. If the spacing check fails, the
            // count stays above two and the next step is tested again.
            if ((distance <= lastDistance && trend == "decr" && steadyCount > 2))
            {
                if ((!(Vector3.Distance(lastKeyPoint, ((Vector3)curveVerticesRight[index - 1])) <= minSpacing)))
                {
                    keyPoints.Add((object)curveVerticesRight[index - 1]);
                    lastKeyPoint = ((Vector3)curveVerticesRight[index - 1]);
                    trend = "decr";
                    steadyCount = 0;
                }

            }
            else if ((distance >= lastDistance && trend == "incr" && steadyCount > 2))
            {
                if ((!(Vector3.Distance(lastKeyPoint, ((Vector3)curveVerticesRight[index - 1])) <= minSpacing)))
                {
                    keyPoints.Add((object)curveVerticesRight[index - 1]);
                    lastKeyPoint = ((Vector3)curveVerticesRight[index - 1]);
                    trend = "incr";
                    steadyCount = 0;
                }

            }
            else if ((trend == string.Empty && lastDistance != 0))
            {
                // The trend is set once, on the second step, because the first step compares
                // against lastDistance 0. After that it is only reassigned to the same value.
                if ((lastDistance <= distance))
                {
                    trend = "decr";
                }
                else
                {
                    trend = "incr";
                }

            }
            else
            {
                // Any step that neither sets the trend nor adds a key point counts toward
                // steadyCount.
                steadyCount = steadyCount + 1;
            }

            lastDistance = distance;
            previousPoint = ((Vector3)curveVerticesRight[index]);
        }

        // Appends the end vertex unless the last key point equals it exactly, so the end is not
        // added twice.
        if ((!(keyPoints[(keyPoints.length - 1)].Equals((object)curveVerticesRight[curveEndNode]))))
        {
            keyPoints.Add((object)curveVerticesRight[curveEndNode]);
        }

        ((System.Collections.CollectionBase)innerNodes).Clear();
        int nodeSpan = ((int)(curveEndNode - curveStartNode));
        int innerCount = ((int)innerNodes.length);
        int innerIndex = 1;
        // Each pass takes the next innerNodes entry, starting at its index 1.
        for (index = curveStartNode; index < (curveStartNode + innerCount - 2); index = index + 1)
        {
            // Slots beyond nodeSpan are overwritten in place. Otherwise the entry is inserted at
            // index if the run fits inside the list, or appended.
            if (index - 1 - nodeSpan > 0)
            {
                curveVerticesRight[index - 1] = innerNodes[innerIndex];
            }
            else if (curveStartNode + innerCount - 2 < curveVerticesRight.Count)
            {
                curveVerticesRight.Insert(index, (object)innerNodes[innerIndex]);
            }
            else
            {
                curveVerticesRight.Add((object)innerNodes[innerIndex]);
            }

            // Places a cube at each written vertex.
            UnityEngine.Object.Instantiate(cube, ((Vector3)curveVerticesRight[index - 1]), cube.rotation);
            if (index < curveVerticesRight.Count)
            {
                Debug.Log(curveVerticesRight[index]);
            }

            // Heights are dropped so the left offset is horizontal even where the curve climbs.
            Vector3 current = ((Vector3)curveVerticesRight[index]);
            current.y = 0;
            Vector3 previous = ((Vector3)curveVerticesRight[index - 1]);
            previous.y = 0;
            Vector3 segmentDir = ((Vector3)(current - previous));
            segmentDir.Normalize();
            Vector3 normal = new Vector3((-segmentDir.z), (float)0, segmentDir.x);
            // The left vertex sits 2 * pathIndent + pathWidth along the perpendicular (-z, 0, x).
            // With pathIndent 1 and pathWidth 8 and a segment along +z, a right vertex at (5,0,0)
            // gives (-5,0,0).
            Vector3 leftPoint = ((Vector3)((Vector3)(curveVerticesRight[index]) + (Vector3)((float)((2 * pathIndent + pathWidth)) * (Vector3)normal)));
            // Left vertices use the same overwrite, insert or append choice as the right ones, so
            // both lists stay the same length.
            if (index - 1 - nodeSpan > 0)
            {
                curveVerticesLeft[index - 1] = (object)leftPoint;
            }
            else if (curveStartNode + innerCount - 2 < curveVerticesRight.Count)
            {
                curveVerticesLeft.Insert(index, (object)leftPoint);
            }
            else
            {
                curveVerticesLeft.Add((object)leftPoint);
            }

            innerIndex = innerIndex + 1;
        }

        // The mesh is rebuilt only after both vertex lists are updated.
        MeshUpdate();
    }

    /// <summary>
    /// Returns true when cell (x, z) is still open. It is closed by a done entry with a smaller
    /// recorded distance, or by a path entry with a smaller distance whose dist2Node is below
    /// dist2Pos + 1.3 * biggestSample.
    /// </summary>
    public virtual bool CheckDone(float z, float x, float dist, float dist2Node, float dist2Pos, float biggestSample)
    {
        bool found = false;
        foreach (tPoint point in tPointsDone)
        {
            // An entry with an equal or larger recorded distance does not close the cell.
            if ((point.x == x && point.z == z && !(point.dist >= dist)))
            {
                found = true;
                break;
            }
        }

        if ((!found))
        {
            foreach (tPoint pathPoint in tPointsPathDone)
            {
                // For example, dist2Pos 5 and biggestSample 2 give a limit of 7.6, so a path entry
                // closes the cell only when dist2Node is under 7.6.
                if ((pathPoint.x == x && pathPoint.z == z && !(pathPoint.dist >= dist) && !(dist2Node >= dist2Pos + biggestSample * 1.3f)))
                {
                    found = true;
                    break;
                }
            }

        }

        return !(found);
    }

    /// <summary>
    /// Keeps one entry per cell in tPointsDone and holds the largest distance seen. With a stored
    /// 2, a new 3 raises it to 3 and a new 1 leaves 2. The search is linear in the list length.
    /// </summary>
    public virtual void AddTotPointArray(int x, int z, float dist)
    {
        bool expected = true;
        bool found = false;
        tPoint point;
        for (int index = 0; index < tPointsDone.length; index++)
        {
            point = ((tPoint)tPointsDone[index]);
            if ((point.x == x && point.z == z))
            {
                found = true;
                // The raised entry is stored back into its slot.
                if (!(point.dist >= dist))
                {
                    point.dist = dist;
                    tPointsDone[index] = point;
                }
                break;
            }
        }

        // Runs only when no entry matched, adding a new cell marked done.
        if (found != expected)
        {
            tPoint newPoint = new tPoint();
            newPoint.x = x;
            newPoint.z = z;
            newPoint.done = true;
            newPoint.dist = dist;
            tPointsDone.Add((object)newPoint);
        }
    }

    /// <summary>
    /// Same per-cell maximum bookkeeping as AddTotPointArray, applied to tPointsPathDone.
    /// </summary>
    public virtual void AddTotPointPathArray(int x, int z, float dist)
    {
        bool expected = true;
        bool found = false;
        tPoint point;
        for (int index = 0; index < tPointsPathDone.length; index++)
        {
            point = ((tPoint)tPointsPathDone[index]);
            if ((point.x == x && point.z == z))
            {
                found = true;
                if (!(point.dist >= dist))
                {
                    point.dist = dist;
                    tPointsPathDone[index] = point;
                }
                break;
            }
        }

        if (found != expected)
        {
            tPoint newPoint = new tPoint();
            newPoint.x = x;
            newPoint.z = z;
            newPoint.done = true;
            newPoint.dist = dist;
            tPointsPathDone.Add((object)newPoint);
        }
    }

    /// <summary>
    /// Coroutine that blends each recorded cell in tmpHeightmap toward the midpoint of its eight
    /// neighbours and then writes the whole heightmap to the terrain.
    /// </summary>
    public virtual IEnumerator Smoothen()
    {
        // The first yield defers all work until the next frame.
        yield return null;
        smoothFlag = true;
        int i;
        // With no recorded cells, every edge point of every key node is converted to a grid cell.
        // Points that fall in the same cell are added more than once, so that cell is smoothed
        // repeatedly.
        if (tPointsDone.length == 0)
        {
            foreach (KeyNode keynode in keyNodeArray)
            {
                i = 0;
                while (i < keynode.rightSurfaceRoadArray.length)
                {
                    tPoint pp = new tPoint();
                    // A world position maps to the nearest sample. For example, x 105 with
                    // terrainStartLeft 100 and sampleWidth 2 gives RoundToInt(2.5) = 2, since
                    // Mathf rounds halves to even.
                    int posX = Mathf.RoundToInt((((Vector3)keynode.rightSurfaceRoadArray[i]).x - terrainStartLeft) / sampleWidth);
                    int posZ = Mathf.RoundToInt((((Vector3)keynode.rightSurfaceRoadArray[i]).z - terrainStartForward) / sampleHeight);
                    pp.x = posX;
                    pp.z = posZ;
                    tPointsDone.Add((object)pp);
                    pp = new tPoint();
                    posX = Mathf.RoundToInt((((Vector3)keynode.leftSurfaceRoadArray[i]).x - terrainStartLeft) / sampleWidth);
                    posZ = Mathf.RoundToInt((((Vector3)keynode.leftSurfaceRoadArray[i]).z - terrainStartForward) / sampleHeight);
                    pp.x = posX;
                    pp.z = posZ;
                    tPointsDone.Add((object)pp);
                    pp = new tPoint();
                    posX = Mathf.RoundToInt((((Vector3)keynode.leftSurroundingArray[i]).x - terrainStartLeft) / sampleWidth);
                    posZ = Mathf.RoundToInt((((Vector3)keynode.leftSurroundingArray[i]).z - terrainStartForward) / sampleHeight);
                    pp.x = posX;
                    pp.z = posZ;
                    tPointsDone.Add((object)pp);
                    pp = new tPoint();
                    posX = Mathf.RoundToInt((((Vector3)keynode.rightSurroundingArray[i]).x - terrainStartLeft) / sampleWidth);
                    posZ = Mathf.RoundToInt((((Vector3)keynode.rightSurroundingArray[i]).z - terrainStartForward) / sampleHeight);
                    pp.x = posX;
                    pp.z = posZ;
                    tPointsDone.Add((object)pp);
                    i++;
                }

            }

        }

        // Cells are blended in place, so a cell visited later reads neighbours that were already
        // smoothed. Each cell must lie at least one sample inside the grid for the neighbour
        // indices to stay in its row and in the array.
        foreach (tPoint p in tPointsDone)
        {
            int cz = ((int)p.z);
            int cx = ((int)p.x);
            // tmpHeightmap is a flat row-major grid with z as the row and heightmapWidth as the
            // stride.
            float height = ((float)tmpHeightmap[cz * terrainInfo.heightmapWidth + cx]);
            // The extremes start at 1 and 0, the bounds of normalized terrain heights, so any
            // neighbour in that range replaces them.
            float lowest = 1;
            float highest = 0;
            int ltx;
            int ltz;
            // smoothFlag was set just above, so the diagonal corner neighbours are used here.
            if (smoothFlag)
            {
                ltx = cx - 1;
                ltz = cz + 1;
            }
            else
            {
                ltx = cx;
                ltz = cz + 1;
            }

            float ltH = ((float)tmpHeightmap[ltz * terrainInfo.heightmapWidth + ltx]);
            if ((!(ltH >= lowest)))
            {
                lowest = ltH;
            }

            if ((!(ltH <= highest)))
            {
                highest = ltH;
            }

            int rtx;
            int rtz;
            if (smoothFlag)
            {
                rtx = cx + 1;
                rtz = cz + 1;
            }
            else
            {
                rtx = cx + 1;
                rtz = cz;
            }

            float rtH = ((float)tmpHeightmap[rtz * terrainInfo.heightmapWidth + rtx]);
            if ((!(rtH >= lowest)))
            {
                lowest = rtH;
            }

            if ((!(rtH <= highest)))
            {
                highest = rtH;
            }

            int lbx;
            int lbz;
            if (smoothFlag)
            {
                lbx = cx - 1;
                lbz = cz - 1;
            }
            else
            {
                lbx = cx;
                lbz = cz - 1;
            }

            float lbH = ((float)tmpHeightmap[lbz * terrainInfo.heightmapWidth + lbx]);
            if ((!(lbH >= lowest)))
            {
                lowest = lbH;
            }

            if ((!(lbH <= highest)))
            {
                highest = lbH;
            }

            int rbx;
            int rbz;
            if (smoothFlag)
            {
                rbx = cx + 1;
                rbz = cz - 1;
            }
            else
            {
                rbx = cx + 1;
                rbz = cz - 1;
            }

            float rbH = ((float)tmpHeightmap[rbz * terrainInfo.heightmapWidth + rbx]);
            if ((!(rbH >= lowest)))
            {
                lowest = rbH;
            }

            if ((!(rbH <= highest)))
            {
                highest = rbH;
            }

            int tx = cx;
            int tz = cz + 1;
            float tH = ((float)tmpHeightmap[tz * terrainInfo.heightmapWidth + tx]);
            if ((!(tH >= lowest)))
            {
                lowest = tH;
            }

            if ((!(tH <= highest)))
            {
                highest = tH;
            }

            int rx = cx + 1;
            int rz = cz;
            float rH = ((float)tmpHeightmap[rz * terrainInfo.heightmapWidth + rx]);
            if ((!(rH >= lowest)))
            {
                lowest = rH;
            }

            if ((!(rH <= highest)))
            {
                highest = rH;
            }

            int bx = cx;
            int bz = cz - 1;
            float bH = ((float)tmpHeightmap[bz * terrainInfo.heightmapWidth + bx]);
            if ((!(bH >= lowest)))
            {
                lowest = bH;
            }

            if ((!(bH <= highest)))
            {
                highest = bH;
            }

            int lx = cx - 1;
            int lz = cz;
            float lH = ((float)tmpHeightmap[lz * terrainInfo.heightmapWidth + lx]);
            if ((!(lH >= lowest)))
            {
                lowest = lH;
            }

            if ((!(lH <= highest)))
            {
                highest = lH;
            }

            // The centre itself is excluded from the min and max.
            float av = (highest + lowest) * 0.5f;
            // The new height is four fifths the old height plus one fifth the neighbour midpoint.
            // Height 0.5 with neighbours from 0.4 to 0.9 gives (2 + 0.65) * 0.2 = 0.53.
            tmpHeightmap[cz * terrainInfo.heightmapWidth + cx] = (height * 4 + av) * 0.2f;
        }

        // The full heightmap is read only to get a correctly sized array; every entry is
        // overwritten below.
        float[,] tData = terrainInfo.GetHeights(0, 0, terrainInfo.heightmapWidth, terrainInfo.heightmapHeight);
        i = 0;
        while (i < terrainInfo.heightmapHeight)
        {
            for (int j = 0; j < terrainInfo.heightmapWidth; j = j + 1)
                tData[i, j] = tmpHeightmap[i * terrainInfo.heightmapWidth + j];
            i = i + 1;
        }

        // All changes reach the terrain only through this single write, starting at sample (0, 0).
        terrainInfo.SetHeights(0, 0, tData);
    }
}

/*
 * Editing and geometry helpers for the track component. CheckMouseAngle gates where a new node may
 * be placed relative to the last key node. OverLap, DistributeVertices and CheckAngle repair the
 * vertex strips by removing fold-backs, matching left and right spacing and flattening height
 * spikes. UpdateGeometry rebuilds only a window of key nodes around an edited node through the
 * cubicHermite component, then reapplies tilting and triangles, with updateModeFlag set while it
 * runs. The remaining methods drive the road-test camera and reset the track state shared through
 * fields such as keyNodeArray and points.
 */
using UnityEngine;
using System.Collections;
using UnityScript.Lang;
using Boo.Lang.Runtime;

public partial class track : MonoBehaviour {
    /// <summary>
    /// Accepts any position while points holds fewer than two entries; otherwise rejects positions
    /// within pathWidth + 2 * trackSampleWidth of the last key node (e.g. 10 + 2 * 2 = 14 units)
    /// and positions whose heading from that node differs from helperDir by more than 38 degrees.
    /// </summary>
    public virtual bool CheckMouseAngle(Vector3 pos)
    {
        var maxMouseAngle = 38;// Degree
        bool result;
        if (points.length > 1)
        {
            var d = Vector3.Distance(pos, (Vector3)UnityRuntimeServices.GetProperty(keyNodeArray[(keyNodeArray.length - 1)], "position"));
            if (d < (track.pathWidth + 2 * track.trackSampleWidth))
            {
                result = false;
            }
            else
            {
                var dir = (pos - (Vector3)UnityRuntimeServices.GetProperty(keyNodeArray[(keyNodeArray.length - 1)], "position"));
                // Only the horizontal heading from the last node is compared; the height
                // difference is dropped.
                dir.y = 0;
                var dAngle = Vector3.Angle(dir, helperDir);
                if (dAngle > maxMouseAngle)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
        }
        else
        {
            result = true;
        }
        return result;
    }
    /// <summary>
    /// Runs OverLap over all eight vertex lists in place, so each step already sees the replaced
    /// vertices n-2 and n-1; MeshUpdate then pushes the result to the meshes.
    /// </summary>
    public virtual void TestGeo(int i)
    {
        for (int n = 0; n < curveVerticesRight.Count; n++)
        {
            // Starting at 2 keeps n-2 valid; the last four vertices are never changed, and lists
            // of six or fewer vertices are left alone. Every list is indexed by
            // curveVerticesRight.Count.
            if ((n >= 2) && (n < (curveVerticesRight.Count - 4)))
            {
                curveVerticesRight[n] = OverLap(((Vector3)(curveVerticesRight[(n - 2)])), (Vector3)(curveVerticesRight[(n - 1)]), ((Vector3)(curveVerticesRight[n])), (Vector3)(curveVerticesRight[(n + 1)]));
                curveVerticesLeft[n] = OverLap(((Vector3)(curveVerticesLeft[(n - 2)])), (Vector3)(curveVerticesLeft[(n - 1)]), ((Vector3)(curveVerticesLeft[n])), (Vector3)(curveVerticesLeft[(n + 1)]));
                roadVerticesLeft[n] = OverLap(((Vector3)(roadVerticesLeft[(n - 2)])), (Vector3)(roadVerticesLeft[(n - 1)]), ((Vector3)(roadVerticesLeft[n])), (Vector3)(roadVerticesLeft[(n + 1)]));
                roadVerticesRight[n] = OverLap(((Vector3)(roadVerticesRight[(n - 2)])), (Vector3)(roadVerticesRight[(n - 1)]), ((Vector3)(roadVerticesRight[n])), (Vector3)(roadVerticesRight[(n + 1)]));
                surVerticesLeftInner[n] = OverLap(((Vector3)(surVerticesLeftInner[(n - 2)])), (Vector3)(surVerticesLeftInner[(n - 1)]), ((Vector3)(surVerticesLeftInner[n])), (Vector3)(surVerticesLeftInner[(n + 1)]));
                surVerticesLeftOuter[n] = OverLap(((Vector3)(surVerticesLeftOuter[(n - 2)])), (Vector3)(surVerticesLeftOuter[(n - 1)]), ((Vector3)(surVerticesLeftOuter[n])), (Vector3)(surVerticesLeftOuter[(n + 1)]));
                surVerticesRightOuter[n] = OverLap(((Vector3)(surVerticesRightOuter[(n - 2)])), (Vector3)(surVerticesRightOuter[(n - 1)]), ((Vector3)(surVerticesRightOuter[n])), (Vector3)(surVerticesRightOuter[(n + 1)]));
                surVerticesRightInner[n] = OverLap(((Vector3)(surVerticesRightInner[(n - 2)])), (Vector3)(surVerticesRightInner[(n - 1)]), ((Vector3)(surVerticesRightInner[n])), (Vector3)(surVerticesRightInner[(n + 1)]));
            }
        }
        MeshUpdate();
    }
    /// <summary>
    /// Returns v3 unless the step from v3 back to v2 points more than 90 degrees away from the step
    /// from v2 back to v1, i.e. the strip folds back; then v3 becomes the horizontal midpoint of v2
    /// and v4 at their mean height. Example: v1 (0,0,0), v2 (1,0,0), v3 (0.5,0,0), v4 (2,2,2) gives
    /// an angle of 180 and the result (1.5,1,1).
    /// </summary>
    public virtual Vector3 OverLap(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4)
    {
        Vector3 dir = (v1 - v2);
        dir.Normalize();
        Vector3 _dir = (v2 - v3);
        _dir.y = 0;
        Vector3 result;
        if (Vector3.Angle(dir, _dir) > 90)
        {
            var oldY = ((v2.y + v4.y) * 0.5f);
            v2.y = 0;
            v4.y = 0;
            var d = Vector3.Distance(v2, v4);
            var lerpDir = (v4 - v2);
            lerpDir.Normalize();
            var intersPos = (v2 + (lerpDir * d * 0.5f));
            intersPos.y = oldY;
            result = intersPos;
        }
        else
        {
            result = v3;
        }
        return result;
    }
    /// <summary>
    /// Uses the side whose chord from el-1 to el+1 is shorter, takes the fraction of that chord at
    /// which its vertex el lies, and moves the other side's vertex el to the same fraction of its
    /// own straight chord. Example: a chord of 4 with el 1 unit in gives 0.25, so on a chord of 8
    /// the other vertex lands 2 units from el-1. Needs 1 &lt;= el &lt;= Count-2.
    /// </summary>
    public virtual void DistributeVertices(ArrayList rvertices, ArrayList lvertices, int el)
    {
        float dL = Vector3.Distance(((Vector3)(rvertices[(el - 1)])), (Vector3)(rvertices[(el + 1)]));
        float dR = Vector3.Distance(((Vector3)(lvertices[(el - 1)])), (Vector3)(lvertices[(el + 1)]));
        float interS;
        float pos;
        Vector3 lerpDir;
        if (dL < dR)
        {
            interS = Vector3.Distance(((Vector3)(rvertices[(el - 1)])), (Vector3)(rvertices[el]));
            pos = (interS / dL);
            lerpDir = (((Vector3)(lvertices[(el + 1)])) - ((Vector3)(lvertices[(el - 1)])));
            lerpDir.Normalize();
            lvertices[el] = (((Vector3)(lvertices[(el - 1)])) + (lerpDir * (dR * pos)));
        }
        else
        {
            interS = Vector3.Distance(((Vector3)(lvertices[(el - 1)])), (Vector3)(lvertices[el]));
            pos = (interS / dR);
            lerpDir = (((Vector3)(rvertices[(el + 1)])) - ((Vector3)(rvertices[(el - 1)])));
            lerpDir.Normalize();
            rvertices[el] = (((Vector3)(rvertices[(el - 1)])) + (lerpDir * (dL * pos)));
        }
    }
    /// <summary>
    /// Measures the slope (angle to its horizontal projection) of the segments el-1..el, el..el+1
    /// and el+1..el+2. If the middle one is the steepest, the heights of el and el+1 are reset onto
    /// the straight line from el-1 to el+2 at their path distances. The list is modified in place
    /// and returned. Needs 1 &lt;= el &lt;= Count-3.
    /// </summary>
    public virtual ArrayList CheckAngle(ArrayList mvertices, int el)
    {
        var lerpDir = (((Vector3)(mvertices[el])) - ((Vector3)(mvertices[(el + 1)])));
        lerpDir.Normalize();
        var dir1 = lerpDir;
        dir1.y = 0;
        float d1 = Vector3.Angle(lerpDir, dir1);
        lerpDir = (((Vector3)(mvertices[(el + 1)])) - ((Vector3)(mvertices[(el + 2)])));
        lerpDir.Normalize();
        dir1 = lerpDir;
        dir1.y = 0;
        float d2 = Vector3.Angle(lerpDir, dir1);
        lerpDir = (((Vector3)(mvertices[(el - 1)])) - ((Vector3)(mvertices[el])));
        lerpDir.Normalize();
        dir1 = lerpDir;
        dir1.y = 0;
        float d = Vector3.Angle(lerpDir, dir1);
        float alL;
        float intersD;
        if ((Mathf.Abs(d1) > Mathf.Abs((d2)))) {
            if ((Mathf.Abs(d1) > Mathf.Abs((d)))) {
                lerpDir = (((Vector3)(mvertices[(el + 2)])) - ((Vector3)(mvertices[(el - 1)])));
                lerpDir.Normalize();
                alL = ((Vector3.Distance(((Vector3)(mvertices[(el - 1)])), ((Vector3) (mvertices[(el)]))) + Vector3.Distance(((Vector3) (mvertices[(el)])), ((Vector3) (mvertices[(el + 1)])))) + Vector3.Distance(((Vector3) (mvertices[(el + 1)])), ((Vector3) (mvertices[(el + 2)]))));
                intersD = Vector3.Distance(((Vector3) (mvertices[(el - 1)])), ((Vector3) (mvertices[(el)])));
                var tempY = (intersD + Vector3.Distance(((Vector3) (mvertices[(el)])), ((Vector3) (mvertices[(el + 1)]))));
                var iPos = (((Vector3) (mvertices[(el - 1)])) + (lerpDir * intersD));
                Vector3 vertex = (Vector3)mvertices[el];
                vertex.y = iPos.y;
                mvertices[el] = vertex;
                iPos = (((Vector3) (mvertices[(el - 1)])) + (lerpDir * tempY));
                vertex = (Vector3)mvertices[(el + 1)];
                vertex.y = iPos.y;
                mvertices[(el + 1)] = vertex;
            }
        }
        // A vertex higher or lower than both neighbours gets its height interpolated by path
        // distance. Example: heights 0, 5, 2 with distances 3 and 1 give 3/4 * (2 - 0) + 0 = 1.5.
        if (((((Vector3)mvertices[el]).y > ((Vector3)mvertices[el - 1]).y) && (((Vector3)mvertices[el]).y > ((Vector3)mvertices[el + 1]).y)) || ((((Vector3)mvertices[el]).y < ((Vector3)mvertices[el - 1]).y) && (((Vector3)mvertices[el]).y < ((Vector3)mvertices[el + 1]).y)))
        {
            alL = ((Vector3.Distance(((Vector3) (mvertices[(el - 1)])), ((Vector3) (mvertices[(el)]))) + Vector3.Distance(((Vector3) (mvertices[(el)])), ((Vector3) (mvertices[(el + 1)])))));
            intersD = Vector3.Distance(((Vector3) (mvertices[(el - 1)])), ((Vector3) (mvertices[(el)])));
            var relativeD = (intersD / alL);
            Vector3 vertex = (Vector3)mvertices[el];
            vertex.y = ((relativeD * ((((Vector3)mvertices[(el + 1)]).y) - (((Vector3)mvertices[(el - 1)]).y))) + (((Vector3)mvertices[(el - 1)]).y));
            mvertices[el] = vertex;
        }
        return mvertices;
    }
    public virtual void InnerPathHeightCheck() => MeshUpdate();
    /// <summary>
    /// Intersects the line through a1 and b1 with the line through c1 and d1 in the x/z plane and
    /// returns the point as (x, z). Only direction vectors that are exactly equal or exactly
    /// negated are treated as parallel, and the point is then pushed a factor of 1000000 along a-b.
    /// </summary>
    public virtual Vector2 LineIntersection(Vector3 a1, Vector3 b1, Vector3 c1, Vector3 d1)
    {
        Vector2 a = new Vector2(a1.x, a1.z);
        Vector2 b = new Vector2(b1.x, b1.z);
        Vector2 c = new Vector2(c1.x, c1.z);
        Vector2 d = new Vector2(d1.x, d1.z);
        Vector2 ba = (a - b);
        Vector2 dc = (c - d);
        Vector2 ac = new Vector2((c.x - a.x), (c.y - a.y));
        float iuB;
        if (((ba.x == dc.x) && (ba.y == dc.y)) || ((ba.x == -dc.x) && (ba.y == -dc.y)))
        {
            iuB = 1000000;
        }
        else
        {
            // Solving a + t*ba = c + u*dc and taking Perp with dc on both sides removes u.
            // Example: a (0,0), ba (1,0), c (2,-1), dc (0,1) gives t = 2 / 1 = 2 and the point
            // (2,0).
            iuB = (this.Perp(ac, dc) / this.Perp(ba, dc));
        }
        Vector2 s;
        s = new Vector2();
        s.x = (a.x + (ba.x * iuB));
        s.y = (a.y + (ba.y * iuB));
        return s;
    }
    /// <summary>
    /// The 2D cross product, zero when the vectors are parallel.
    /// </summary>
    public virtual float Perp(Vector2 va, Vector2 vb) => ((va.x * vb.y) - (va.y * vb.x));
    /// <summary>
    /// Rebuilds the spline and mesh only around key node num plus the indices in arr. The sorted
    /// index window is padded on both sides and clamped to 0 and the last key node, repeating the
    /// end index rather than going past it. Example with 10 key nodes and num 5: 4,5,6 grows to
    /// 2..8, RunSpline gets index 3, tilting is checked on 2..8 and height adjustment runs on 4..6.
    /// </summary>
    public virtual void UpdateGeometry(int num, Array arr)
    {
        updateModeFlag = true;
        points.Clear();
        ArrayList holder = new ArrayList();
        Array interS = new Array();

        if (arr.length > 0)
        {
            // Sorting is ascending and duplicates of num are kept.
            foreach (int n in arr) holder.Add(n);

            holder.Add(num);
            holder.Sort();
            foreach (int i in holder)
                interS.Add(i);

            if ((int)interS[0] == 0)
            {
                interS.Unshift(interS[0]);
            }
            else
            {
                interS.Unshift((int)interS[0] - 1);
            }
            if ((int)interS[(interS.length - 1)] != (keyNodeArray.length - 1))
            {
                interS.Add((int)interS[interS.length - 1] + 1);
            }
        }
        else
        {
            // For num 0 this yields 0,0,1, because index 0 stands in for the missing left
            // neighbour.
            if (num == 0) holder.Add(0);
            else holder.Add(num - 1);

            if (num != (keyNodeArray.length - 1)) holder.Add(num + 1);

            holder.Add(num);
            holder.Sort();

            foreach (int p in holder)
                interS.Add(p);
        }

        if ((int)interS[0] != 0) interS.Unshift((int)interS[0] - 1);

        // At the last key node its index is repeated instead of going past the end.
        if ((int)interS[((interS.length - 1))] == (keyNodeArray.length - 1)) interS.Add(interS[((interS.length - 1))]);
        else interS.Add((int)interS[((interS.length - 1))] + 1);

        if ((int)interS[0] > 0)
        {
            interS.Unshift((int)interS[0] - 1);
        }
        else if (num > 0)
        {
            interS.Unshift(0);
        }

        if ((int)interS[(interS.length - 1)] < (keyNodeArray.length - 1))
        {
            interS.Add((int)interS[(interS.length - 1)] + 1);
        }
        else if (((int)interS[(interS.length - 1)] == (keyNodeArray.length - 1)) && ((int)interS[(interS.length - 2)] != (keyNodeArray.length - 1)))
        {
            interS.Add(interS[(interS.length - 1)]);
        }
        Array keyNodesPos = new Array();
        foreach (int j in interS)
            keyNodesPos.Add(UnityRuntimeServices.GetProperty(keyNodeArray[j], "position"));

        // RunSpline is called by name on the cubicHermite component with the window's key-node
        // positions and the second window index.
        UnityRuntimeServices.Invoke(GetComponent("cubicHermite"), "RunSpline", new object[] { false, 0, keyNodesPos, interS[1] }, typeof(MonoBehaviour));
        int start = (int)interS[0];
        int ende = (int)interS[(interS.length - 1)];
        bool ani = false; bool ampleit = false;

        for (int i = start; i <= ende; i++)
        {
            // A tilt on any node in the full window enables the matching height adjustment for the
            // inner window.
            if (!RuntimeServices.EqualityOperator(UnityRuntimeServices.GetProperty(keyNodeArray[i], "leftTilting"), 0)) ani = true;
            if (!RuntimeServices.EqualityOperator(UnityRuntimeServices.GetProperty(keyNodeArray[i], "rightTilting"), 0)) ampleit = true;
        }
        start = (int)interS[2];
        ende = (int)interS[(interS.length - 3)];
        if (ani) AdjustHeights2TiltingLeft(start, ende);
        if (ampleit) AdjustHeights2TiltingRight(start, ende);
        BuiltTriangles();
        updateModeFlag = false;
    }
    /// <summary>
    /// Reactivates the terrain and calls RunSpline with no positions and index -1, unlike the
    /// windowed call in UpdateGeometry. Road parameters are initialised before the triangles are
    /// rebuilt.
    /// </summary>
    public virtual void RefreshSurfaces()
    {
        terrain.gameObject.active = true;
        UnityRuntimeServices.Invoke(GetComponent("cubicHermite"), "RunSpline", new object[] { true, 0, new Array(), -1 }, typeof(MonoBehaviour));
        InitRoadParams();
        BuiltTriangles();
    }
    /// <summary>
    /// Exact float comparison, so any difference counts as a change.
    /// </summary>
    public virtual bool CheckInputChange(float f1, float f2)
    {
        return !((f1 == f2));
    }
    /// <summary>
    /// n is in degrees measured clockwise from the +y axis: n 0 gives (cx, cy+r), n 90 gives (cx+r,
    /// cy). The constant converts degrees to radians, and z is 0.
    /// </summary>
    public virtual Vector3 Circle(Vector2 center, float n, float radius)
    {
        var x = (center.x + (radius * Mathf.Cos((90 - n) * 0.017453292f)));
        var y = (center.y + (radius * Mathf.Sin((90 - n) * 0.017453292f)));
        return new Vector3(x, y);
    }
    public virtual void SizeHelpers()
    {
    }
    /// <summary>
    /// Saves the camera position and a look-at point 100 units ahead so ResetCamAfterFlyby(true)
    /// can restore them after cubicHermite runs the road test over keyNodeArray.
    /// </summary>
    public virtual void RoadTest()
    {
        EnableKeynodes(false);
        camPosBeforeFlyBy = Camera.main.transform.position;
        LookatTransform.position = (Camera.main.transform.position + (Camera.main.transform.forward * 100));
        camLookAtBeforeFlyBy = LookatTransform.position;
        UnityRuntimeServices.Invoke(GetComponent("cubicHermite"), "RunRoadTest", new object[] { UnityRuntimeServices.GetProperty(GetComponent("track"), "keyNodeArray") }, typeof(MonoBehaviour));
    }
    /// <summary>
    /// Must be started as a coroutine. With wait it yields once per frame until 3 seconds of
    /// Time.time have passed, then restores the pre-flyby camera. Without wait it jumps straight to
    /// startPosCam and startPosLookAt.
    /// </summary>
    public virtual IEnumerator ResetCamAfterFlyby(bool wait)
    {
        if (wait)
        {
            var t = Time.time;
            var flag = false;
            while (!(flag))
            {
                yield return null;
                if ((Time.time - t) >= 3) flag = true;
            }
            LookatTransform.position = camLookAtBeforeFlyBy;
            Camera.main.transform.position = camPosBeforeFlyBy;
            Camera.main.transform.LookAt(LookatTransform.position);
        }
        else
        {
            LookatTransform.position = startPosLookAt;
            Camera.main.transform.position = startPosCam;
            Camera.main.transform.LookAt(LookatTransform.position);
        }
    }
    /// <summary>
    /// Restore runs both before and after the keynode-tagged objects are destroyed. Unity's Destroy
    /// takes effect at the end of the frame. Because terrain is set to null, RefreshSurfaces would
    /// dereference null until a terrain is assigned again.
    /// </summary>
    public virtual void ResetRoad()
    {
        Restore();
        GameObject[] arr = GameObject.FindGameObjectsWithTag("keynode");

        foreach (GameObject n in arr)
            Destroy(n);

        Restore();
        heightmap = null;
        road.renderer.enabled = false;
        cubeCount = 0;
        points.Clear();
        keyNodeArray.Clear();
        selectedNode = -1;
        terrainDone = false;
        roadInit = false;
        totalPoints = 0;
        roadinnerSurrounding.renderer.enabled = false;
        roadSurrounding.renderer.enabled = false;
        roadSurface.renderer.enabled = false;
        terrain = null;
        tPointsDone.Clear();
    }
    /// <summary>
    /// Hides the road and shows the three surface objects, setting both their active flag and their
    /// renderer.
    /// </summary>
    public virtual void ResetToSurfaceGeometry()
    {
        Restore();
        terrainDone = false;
        road.renderer.enabled = false;
        roadinnerSurrounding.active = true;
        roadinnerSurrounding.renderer.enabled = true;
        roadSurrounding.active = true;
        roadSurrounding.renderer.enabled = true;
        roadSurface.active = true;
        roadSurface.renderer.enabled = true;
        EnableKeynodes(true);
    }
    public virtual void EnableKeynodes(bool flag)
    {
    }
    /// <summary>
    /// Instantiate gives independent copies of the first four textures. tTexs must be indexable
    /// from 0 to 3.
    /// </summary>
    public virtual void StoreTerrainTexs(object tTexs)
    {
        backupTexs = new Texture2D[4];

        for (int i = 0; (i < backupTexs.Length); i++)
        {
            backupTexs[i] = ((Texture2D)(Instantiate((Object)RuntimeServices.GetSlice(tTexs, string.Empty, new object[] { i }))));
        }
    }
}

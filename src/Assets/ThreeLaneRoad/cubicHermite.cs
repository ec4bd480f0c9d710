/*
 * Turns the track's key node positions into a smooth path of kept points and moves the main camera
 * along the same kind of curve. BuiltSplineArray collects node positions and pads each end.
 * RunSpline walks each Catmull-Rom segment through GetCubicHermitePos in steps of 0.02 and passes
 * the samples to GetPoints, which keeps one only after enough distance or turning. The kept points
 * go to the track component, or a camera reset coroutine starts in flyby mode. RunSplineInterval
 * evaluates the curve at given parameters, and RunRoadTest steps the camera along it frame by
 * frame. The sampling methods share nodePos, lastPosition, dirVector, maxAngle and startArrayEl.
 */
using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class cubicHermite : MonoBehaviour
{
    private float Duration;

    /// <summary>
    /// Turn threshold in degrees for GetPoints. Only BuiltSplineArray sets it (to 10), so a
    /// RunSpline call given a non-empty tr uses whatever value was left before.
    /// </summary>
    private float maxAngle;

    /// <summary>
    /// Position of the most recently kept point; GetPoints measures distance and direction from
    /// here.
    /// </summary>
    private Vector3 lastPosition;

    private Vector3 lastlastPosition;

    /// <summary>
    /// Rolling buffer of the last 50 samples, with index 49 the newest, used to catch gradual bends
    /// whose turn per sample stays under maxAngle.
    /// </summary>
    private Vector3[] nodePos;

    private Vector3 dirVector;

    private bool curveFlag;

    private Array innerNodes;

    private Vector3 lastP;

    private float totalDistance;

    private bool firstNodeFlag;

    private float timeIncr;

    /// <summary>
    /// Offset added to each kept Point's Time: 0 for a full rebuild, keyNodeArray.Count - 3 for a
    /// partial one.
    /// </summary>
    private int startArrayEl;

    public Array points;

    public Array keyNodes;

    /// <summary>
    /// Set by BuiltSplineArray when flybyTime is positive. RunSpline then starts a camera reset
    /// instead of handing the points to the track, and clears the flag.
    /// </summary>
    private bool flyby;

    public Array flybyArray;

    public float speed;

    public cubicHermite()
    {
        this.innerNodes = new Array();
        this.timeIncr = 0.02f;
        this.points = new Array();
        this.keyNodes = new Array();
    }

    public virtual void Start()
    {
        this.nodePos = new Vector3[50];
        for (int i = 0; i <= 49; i++)
        {
            ref Vector3 reference = ref this.nodePos[i];
            reference = Vector3.zero;
        }
    }

    public virtual Vector3 GetHermite(Vector3 p0, Vector3 m0, Vector3 p1, Vector3 m1, float t)
    {
        // t_3 holds t squared and t_2 holds t cubed, so the four coefficients are the Hermite
        // basis for points p0, p1 and tangents m0, m1: t = 0 returns p0 and t = 1 returns p1.
        float t_3 = t * t;
        float t_2 = t_3 * t;
        float p_x = (2 * t_2 - 3 * t_3 + 1) * p0.x + (t_2 - 2 * t_3 + t) * m0.x + (-2 * t_2 + 3 * t_3) * p1.x + (t_2 - t_3) * m1.x;
        float p_y = (2 * t_2 - 3 * t_3 + 1) * p0.y + (t_2 - 2 * t_3 + t) * m0.y + (-2 * t_2 + 3 * t_3) * p1.y + (t_2 - t_3) * m1.y;
        float p_z = (2 * t_2 - 3 * t_3 + 1) * p0.z + (t_2 - 2 * t_3 + t) * m0.z + (-2 * t_2 + 3 * t_3) * p1.z + (t_2 - t_3) * m1.z;
        Vector3 pp = new Vector3(p_x, p_y, p_z);
        return pp;
    }

    public virtual Array BuiltSplineArray(bool doReset, float flybyTime)
    {
        this.maxAngle = 10;
        int counter = 0;
        Vector3 tempPos = default(Vector3);
        var TR = (track)this.GetComponent("track");
        Array tr = new Array();
        this.points.Clear();
        this.firstNodeFlag = false;
        if (!(flybyTime <= 0))
        {
            this.flyby = true;
        }
        else
        {
            this.flyby = false;
        }
        float todist;
        // A reset rebuilds from every key node and restarts the distance total; otherwise only the
        // last three nodes are taken, and startArrayEl marks where they begin.
        if (doReset)
        {
            this.startArrayEl = 0;
            todist = 0;
            this.totalDistance = 0;
        }
        else
        {
            this.startArrayEl = track.keyNodeArray.Count - 3;
        }
        foreach (KeyNode n in track.keyNodeArray)
        {
            if (doReset)
            {
                tr.Add(n.position);
            }
            else
            {
                if (counter >= track.keyNodeArray.Count - 3)
                {
                    tr.Add(n.position);
                }
            }
            // On a reset the tr index equals counter, so each node adds its distance from the
            // previous node. Without a reset only the final node adds the last gap. For example,
            // with 5 nodes tr holds nodes 2, 3 and 4, and the node 3 to node 4 distance is added.
            if (counter > 0 && doReset != false)
            {
                this.totalDistance += Vector3.Distance((Vector3)tr[counter - 1], (Vector3)tr[counter]);
            }
            else
            {
                if (counter > track.keyNodeArray.Count - 2)
                {
                    this.totalDistance += Vector3.Distance((Vector3)tr[tr.length - 2], (Vector3)tr[tr.length - 1]);
                }
            }
            counter++;
        }
        // Pads the front with a guide point for the first segment: the node before the last three
        // on a partial rebuild, or otherwise a copy of the first point. The back gets a copy of
        // the last point. A reset over n0..n4 returns n0, n0, n1, n2, n3, n4, n4, so the curve
        // runs from n0 to n4.
        if (track.keyNodeArray.Count > 3 && !doReset)
        {
            tr.Unshift(RuntimeServices.GetProperty(track.keyNodeArray[track.keyNodeArray.Count - 4], "position"));
        }
        else
        {
            tr.Unshift(tr[0]);
        }
        tr.Add(tr[tr.length - 1]);
        return tr;
    }

    public virtual Vector3 GetCubicHermitePos(Vector3 P0, Vector3 P1, Vector3 P2, Vector3 P3, float t, float tension)
    {
        float t_2 = t * t;
        float t_3 = t_2 * t;
        // Tangents come from the neighbours on each side (tension 0.5 gives Catmull-Rom), and the
        // curve runs from P1 at t = 0 to P2 at t = 1. For example, points at x = 0, 1, 2, 3 with t
        // = 0.5 give tangents of 1 and weights 0.5, 0.5, 0.125, -0.125, so x = 1.5.
        Vector3 T0 = tension * (P2 - P0);
        Vector3 T1 = tension * (P3 - P1);
        float h1 = 2 * t_3 - 3 * t_2 + 1;
        float h2 = -2 * t_3 + 3 * t_2;
        float h3 = t_3 - 2 * t_2 + t;
        float h4 = t_3 - t_2;
        Vector3 P = h1 * P1 + h2 * P2 + h3 * T0 + h4 * T1;
        return P;
    }

    public virtual void GetPoints(Vector3 pos, int cubeCountNode)
    {
        // Distance and direction are measured from the last kept point, not from the previous
        // sample.
        float dPos = Vector3.Distance(pos, this.lastPosition);
        Vector3 nodeDirection = pos - this.lastPosition;
        nodeDirection.Normalize();
        float NodeAngle = Vector3.Angle(this.dirVector, nodeDirection);
        // When the turn is under maxAngle, the buffer is scanned from newest to oldest for a
        // sample from which pos lies more than maxAngle off dirVector. The scan stops there and
        // leaves that angle and direction for the tests below; if no sample matches, the oldest
        // sample's values remain.
        if (!(NodeAngle >= this.maxAngle))
        {
            for (int i = 49; i >= 0; --i)
            {
                nodeDirection = pos - this.nodePos[i];
                nodeDirection.Normalize();
                NodeAngle = Vector3.Angle(this.dirVector, nodeDirection);
                if (!(NodeAngle <= this.maxAngle))
                {
                    break;
                }
            }
        }
        // Shifts the buffer one slot toward index 0, dropping the oldest sample, then stores pos
        // as the newest.
        for (int i = 0; i <= 49; ++i)
        {
            if (i < 49)
            {
                ref Vector3 reference = ref this.nodePos[i];
                reference = this.nodePos[i + 1];
            }
        }
        this.nodePos[49] = pos;
        float ns;
        // The spacing limit is the track's sample width when the direction's x component exceeds
        // its z component, and the sample height otherwise; the comparison uses signed values.
        if (!(nodeDirection.x <= nodeDirection.z))
        {
            ns = track.trackSampleWidth;
        }
        else
        {
            ns = track.trackSampleHeight;
        }
        if (dPos > ns || !(NodeAngle <= this.maxAngle))
        {
            // The first sample that qualifies only sets the flag; nothing is recorded and
            // lastPosition is left unchanged.
            if (!this.firstNodeFlag)
            {
                this.firstNodeFlag = true;
            }
            else
            {
                float tWidth = track.totalwidth;
                Point p = new Point();
                p.position = pos;
                p.timeCreated = Time.time;
                // Time stores the spline segment index plus startArrayEl.
                p.Time = cubeCountNode + this.startArrayEl;
                this.points.Add(p);
                track.innerNodes.Add(pos);
                this.dirVector = pos - this.lastPosition;
                this.dirVector.Normalize();
                this.lastlastPosition = this.lastPosition;
                this.lastPosition = pos;
                // Filling the whole buffer with the new point restarts the bend scan from here.
                for (int i = 49; i >= 0; --i) this.nodePos[i] = pos;
            }
        }
        this.lastP = pos;
    }

    public virtual Array RunSpline(bool doReset, float rtime, Array tr, int start)
    {
        this.points.Clear();
        this.nodePos = new Vector3[50];
        if (start != -1)
        {
            this.startArrayEl = start;
        }
        else
        {
            this.startArrayEl = 0;
        }
        Vector3 lastPoint = default(Vector3);
        // lastPoint goes to the track along with the points. It is the first key node on a reset,
        // and otherwise the last pointsArray entry of the third node from the end, or of the node
        // at start. It falls back to the first node, or to the origin, when there are too few
        // nodes.
        if (doReset)
        {
            lastPoint = (Vector3)RuntimeServices.GetProperty(track.keyNodeArray[0], "position");
        }
        else
        {
            if (tr.length == 0 || RuntimeServices.EqualityOperator(tr, null))
            {
                if (track.keyNodeArray.length > 3)
                {
                    lastPoint = (Vector3)RuntimeServices.GetSlice(track.keyNodeArray[track.keyNodeArray.length - 3], "pointsArray", new object[1]
                    {
                        RuntimeServices.InvokeBinaryOperator("op_Subtraction", RuntimeServices.GetProperty(RuntimeServices.GetProperty(track.keyNodeArray[track.keyNodeArray.length - 3], "pointsArray"), "length"), 1)
                    });
                }
                else
                {
                    if (track.keyNodeArray.length > 0)
                    {
                        lastPoint = (Vector3)RuntimeServices.GetProperty(track.keyNodeArray[0], "position");
                    }
                    else
                    {
                        lastPoint = Vector3.zero;
                    }
                }
            }
            else
            {
                if (start > 1)
                {
                    lastPoint = (Vector3)RuntimeServices.GetSlice(track.keyNodeArray[start], "pointsArray", new object[1]
                    {
                        RuntimeServices.InvokeBinaryOperator("op_Subtraction", RuntimeServices.GetProperty(RuntimeServices.GetProperty(track.keyNodeArray[start], "pointsArray"), "length"), 1)
                    });
                }
                else
                {
                    if (track.keyNodeArray.length >= 0)
                    {
                        lastPoint = (Vector3)RuntimeServices.GetProperty(track.keyNodeArray[0], "position");
                    }
                }
            }
        }
        // An empty tr is rebuilt from the key nodes. BuiltSplineArray also resets startArrayEl and
        // maxAngle, replacing the value chosen from start above.
        if (tr.length == 0)
        {
            tr = this.BuiltSplineArray(doReset, rtime);
        }
        if (tr.length < 1)
        {
            return tr;
        }
        Vector3 p = Vector3.zero;
        float tens = default(float);
        if (tr.length > 2)
        {
            // Segment i runs from tr[i] to tr[i + 1], with tr[i - 1] and tr[i + 2] as guides.
            // Thanks to the end padding, seven entries give four segments that cover all five
            // nodes.
            for (int i = 1; i < tr.length - 2; i++)
            {
                tens = 0.5f;
                for (float t = 0; t < 1; t += 0.02f)
                {
                    Vector3 pos = this.GetCubicHermitePos((Vector3)tr[i - 1], (Vector3)tr[i], (Vector3)tr[i + 1], (Vector3)tr[i + 2], t, tens);
                    // The t = 0 sample is skipped because it equals the previous segment's end
                    // node, which has already been fed in.
                    if (!(t <= 0))
                    {
                        this.GetPoints(pos, i);
                    }
                    p = pos;
                }
                // If the final sample is within 0.5 units of the segment's end node, the last
                // entry in points is removed before the exact end node goes through GetPoints.
                if (Vector3.Distance(p, (Vector3)tr[i + 1]) < 0.5f)
                {
                    this.points.pop();
                }
                this.GetPoints((Vector3)tr[i + 1], i);
            }
        }
        // Both branches return null, unlike the early exit above, which returns tr.
        if (!this.flyby)
        {
            ((track)this.GetComponent("track")).StartActionAfterSpline(this.points, lastPoint);
            this.transform.position = new Vector3(0, 0, 0);
        }
        else
        {
            this.flyby = false;
            this.StartCoroutine(((track)this.GetComponent("track")).ResetCamAfterFlyby(true));
        }
        return null;
    }

    public virtual Array RunSplineInterval(Array ndArray, Array intervalArray, int returnType)
    {
        Array distArray = default(Array);
        Array outArray = default(Array);
        // Needs at least three control points; otherwise both arrays stay null and null is
        // returned.
        if (ndArray.length > 2)
        {
            distArray = new Array();
            outArray = new Array();
            float cte = default(float);
            int n = 1;
            int kc = 0;
            float tt = 0.5f;
            bool flag = false;
            // Each intervalArray entry is a parameter on segment n, and n advances whenever the
            // next entry is smaller. For example, 0, 0.5, 0, 0.5 samples the start and middle of
            // segment 1, then of segment 2. ndArray must hold n + 2 entries for the last segment
            // reached.
            while (!flag)
            {
                float t = RuntimeServices.UnboxSingle(intervalArray[kc]);
                float tNow = t;
                Vector3 campos = this.GetCubicHermitePos((Vector3)ndArray[n - 1], (Vector3)ndArray[n], (Vector3)ndArray[n + 1], (Vector3)ndArray[n + 2], tNow, tt);
                // returnType 0 collects only heights (y); any other value collects full positions.
                if (returnType == 0)
                {
                    distArray.Add(campos.y);
                }
                else
                {
                    outArray.Add(campos);
                }
                Vector3 oldPos = campos;
                if (kc == intervalArray.length - 1)
                {
                    flag = true;
                }
                else
                {
                    if (RuntimeServices.ToBool(RuntimeServices.InvokeBinaryOperator("op_LessThan", intervalArray[kc + 1], t)))
                    {
                        n++;
                    }
                }
                kc++;
            }
        }
        return returnType != 0 ? outArray : distArray;
    }

    public virtual System.Collections.IEnumerator RunRoadTest(Array arr)
    {
        Array ndArray = new Array();
        Array distArray = new Array();
        float totalDist;
        totalDist = default(float);
        System.Collections.IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(arr);
        // For each key node, records its position and the length of its pointsArray polyline,
        // summed over consecutive points.
        while (enumerator.MoveNext())
        {
            object i = enumerator.Current;
            if (!(i is KeyNode)) i = RuntimeServices.Coerce(i, typeof(KeyNode));
            KeyNode keynode = (KeyNode)i;
            ndArray.Add(keynode.position);
            UnityRuntimeServices.Update(enumerator, keynode);
            int j = 0;
            float dist = 0;
            Vector3 oldPos = default(Vector3);
            System.Collections.IEnumerator enumerator2 = UnityRuntimeServices.GetEnumerator(keynode.pointsArray);
            UnityRuntimeServices.Update(enumerator, keynode);
            while (enumerator2.MoveNext())
            {
                Vector3 pos = (Vector3)enumerator2.Current;
                if (j > 0)
                {
                    dist += Vector3.Distance(pos, oldPos);
                    UnityRuntimeServices.Update(enumerator2, pos);
                }
                oldPos = pos;
                UnityRuntimeServices.Update(enumerator2, pos);
                j++;
            }
            distArray.Add(dist);
            totalDist = totalDist + dist;
        }
        // Repeats the first and last positions so the curve starts and ends on real nodes.
        ndArray.Unshift(ndArray[0]);
        ndArray.Add(ndArray[ndArray.length - 1]);
        if (ndArray.length > 2)
        {
            int n = 1;
            int kc = 0;
            float tt = 0.5f;
            float t;
            t = default(float);
            // The per-frame step uses the second node's share of the total length for every
            // segment, times 0.1 and then track.speed. For example, 20 of 100 units gives 0.02, so
            // at speed 1 each segment takes 50 frames. Reading distArray[1] needs at least two key
            // nodes.
            object segmentTime = RuntimeServices.InvokeBinaryOperator("op_Multiply", RuntimeServices.InvokeBinaryOperator("op_Division", distArray[1], totalDist), 0.1f);
            bool flag = false;
            while (!flag)
            {
                t = RuntimeServices.UnboxSingle(RuntimeServices.InvokeBinaryOperator("op_Addition", t, RuntimeServices.InvokeBinaryOperator("op_Multiply", segmentTime, track.speed)));
                // Going past 1 carries the remainder into the next segment.
                if (!(t <= 1))
                {
                    t -= 1;
                    n++;
                }
                Vector3 campos = this.GetCubicHermitePos((Vector3)ndArray[n - 1], (Vector3)ndArray[n], (Vector3)ndArray[n + 1], (Vector3)ndArray[n + 2], t, tt);
                campos.y = campos.y + track.camHeight;
                // The look-at point is one step further along the same segment; its parameter may
                // pass 1, where the cubic continues beyond the segment's end.
                object tNow = RuntimeServices.InvokeBinaryOperator("op_Addition", t, RuntimeServices.InvokeBinaryOperator("op_Multiply", segmentTime, track.speed));
                Vector3 lookpos = this.GetCubicHermitePos((Vector3)ndArray[n - 1], (Vector3)ndArray[n], (Vector3)ndArray[n + 1], (Vector3)ndArray[n + 2], RuntimeServices.UnboxSingle(tNow), tt);
                lookpos.y = lookpos.y + track.camHeight;
                Camera.main.transform.position = campos;
                Camera.main.transform.LookAt(lookpos);
                yield return null;
                // Stops once the next step would pass 1 on the last real segment (n = length - 3);
                // the track's reset coroutine then takes over the camera.
                if (RuntimeServices.ToBool(RuntimeServices.InvokeBinaryOperator("op_GreaterThan", RuntimeServices.InvokeBinaryOperator("op_Addition", t, RuntimeServices.InvokeBinaryOperator("op_Multiply", segmentTime, track.speed)), 1)) && n == ndArray.length - 3)
                {
                    flag = true;
                }
            }
            this.StartCoroutine(((track)this.GetComponent("track")).ResetCamAfterFlyby(true));
        }
    }

    public virtual void Main()
    {
    }
}

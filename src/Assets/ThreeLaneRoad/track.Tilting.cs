/*
 * Re-fits the heights along the left or right road edge over a span of key nodes after tilting
 * changes have been recorded on those nodes. Each method builds a list of spline control points:
 * two leading points, then the last edge point of each node in the span raised by that node's
 * pending tilting change, then two trailing points. It also builds interval fractions from each
 * node's interval array. It passes both lists to the cubicHermite component's RunSplineInterval,
 * then writes the returned values back as y heights of the edge points, node by node from start,
 * calling RecalculateRoadSurface for each point. After a node's tilting change is folded into a
 * control point, it is set to 0 on that node, and the two methods are mirror copies over the
 * left-hand and right-hand arrays.
 */
using System;

public partial class track : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Refits left-edge heights for key nodes start through end, where both are key node indices. A
    /// start of 0 is moved to 1 only after the leading control points are chosen, so node 0 is
    /// never rewritten. An end at or past the last index is handled by falling back to the final
    /// node.
    /// </summary>
    public virtual void AdjustHeights2TiltingLeft(System.Int32 start, System.Int32 end)
    {
        // adjPoints holds the spline control points in order: two leading points, one point per
        // node from start to to, then two trailing points.
        UnityScript.Lang.Array adjPoints = new UnityScript.Lang.Array();
        // lv is a Vector3 value, so raising its y changes only the control point added to
        // adjPoints, never the stored road point it was read from.
        UnityEngine.Vector3 lv;
        // With start above 2, two earlier nodes exist, and their last left points are used
        // unchanged as the leading pair. Example: start 5 takes the last points of nodes 3 and 4.
        if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThan", start, 2)))
        {
            adjPoints.Add(Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[start - 2], "leftRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[start - 2], "leftRoadArray"), "length"), 1) }));
            adjPoints.Add(Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[start - 1], "leftRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[start - 1], "leftRoadArray"), "length"), 1) }));
        }
        else
        {
            // Near the beginning there are not two earlier nodes, so the first left point of node
            // 1, raised by node 0's pending change, becomes the first leading point.
            lv = (UnityEngine.Vector3) Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[1], "leftRoadArray", new System.Object[] { 0 });
            lv.y = (System.Single) Boo.Lang.Runtime.RuntimeServices.UnboxSingle(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", lv.y, UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[0], "leftTiltingChange")));
            adjPoints.Add(lv);
            // For start 0 or 1 the same point is added twice so the spline still gets two leading
            // points; for start 2 the second one is node 1's last left point, taken unchanged.
            if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_LessThan", start, 2)))
            {
                adjPoints.Add(lv);
            }
            else
            {
                adjPoints.Add(Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[start - 1], "leftRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[start - 1], "leftRoadArray"), "length"), 1) }));
            }
            // Node 0's change now lives in a control point, so it is cleared here to keep a later
            // call from adding it again.
            Boo.Lang.Runtime.RuntimeServices.SetProperty(keyNodeArray[0], "leftTiltingChange", 0);
        }
        // adjIntervals receives, for each node from start to to + 1, every left interval value
        // divided by that node's last one, so each node contributes fractions ending at 1.
        UnityScript.Lang.Array adjIntervals = new UnityScript.Lang.Array();
        // Holds the divisor for the node being read; it is refreshed at the top of each pass and
        // reset to 0 at the end.
        System.Single oldLeftDis = 0;
        // The span to rewrite starts at node 1 at the earliest; the leading points above were
        // already picked using the original start.
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(start, 0))
        {
            start = 1;
        }
        System.Int32 to;
        // to is the last node that adds a middle control point, kept at most two below the length
        // so that node to + 1, read in the loop, still exists. Example: with 6 nodes, end 5 gives
        // to 4, while end 3 keeps to 3.
        if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThanOrEqual", Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", end, 1), keyNodeArray.length)))
        {
            to = keyNodeArray.length - 2;
        }
        else
        {
            to = end;
        }
        {
            // The loop runs one node past to: node to + 1 supplies interval fractions but no
            // middle point, because its end point is added among the trailing points.
            System.Int32 first = (System.Int32) start;
            System.Int32 upTo = (System.Int32) to + 1;
            for (System.Int32 i = first; i <= upTo; i++)
            {
                // The divisor is the node's last interval entry. Example: entries 2, 5 and 10 give
                // the fractions 0.2, 0.5 and 1.0.
                System.Int32 last = (System.Int32) Boo.Lang.Runtime.RuntimeServices.UnboxInt32(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[i], "leftIntervalArray"), "length"), 1));
                oldLeftDis = Boo.Lang.Runtime.RuntimeServices.UnboxSingle(Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[i], "leftIntervalArray", new System.Object[] { last }));
                System.Int32 k = (System.Int32) 0;
                while (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_LessThan", k, UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[i], "leftIntervalArray"), "length"))))
                {
                    adjIntervals.Add(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Division", Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[i], "leftIntervalArray", new System.Object[] { k }), oldLeftDis));
                    k++;
                }
                // Nodes up to to each add their last left point raised by their pending change,
                // and that change is then cleared on the node.
                if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_LessThanOrEqual", i, to)))
                {
                    lv = (UnityEngine.Vector3) Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[i], "leftRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[i], "leftRoadArray"), "length"), 1) });
                    lv.y = (System.Single) Boo.Lang.Runtime.RuntimeServices.UnboxSingle(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", lv.y, UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[i], "leftTiltingChange")));
                    Boo.Lang.Runtime.RuntimeServices.SetProperty(keyNodeArray[i], "leftTiltingChange", 0);
                    adjPoints.Add(lv);
                }
                oldLeftDis = 0;
            }
        }
        // needAddition becomes true only when end + 1 is not a valid node index, that is when end
        // reaches the last node or beyond.
        System.Boolean needAddition = false;
        // First trailing point: when node end + 1 exists, its last left point plus its pending
        // change, which is then cleared. Example: with 10 nodes and end 5 this is node 6.
        if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThan", keyNodeArray.length, Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", end, 1))))
        {
            lv = (UnityEngine.Vector3) Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[end + 1], "leftRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[end + 1], "leftRoadArray"), "length"), 1) });
            lv.y = (System.Single) Boo.Lang.Runtime.RuntimeServices.UnboxSingle(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", lv.y, UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[end + 1], "leftTiltingChange")));
            Boo.Lang.Runtime.RuntimeServices.SetProperty(keyNodeArray[end + 1], "leftTiltingChange", 0);
            adjPoints.Add(lv);
        }
        else if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThan", keyNodeArray.length, end)))
        {
            // Reached only when end is exactly the last index; the final node's last point plus
            // its change stands in for the missing node end + 1.
            lv = (UnityEngine.Vector3) Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[keyNodeArray.length - 1], "leftRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "leftRoadArray"), "length"), 1) });
            lv.y = (System.Single) Boo.Lang.Runtime.RuntimeServices.UnboxSingle(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", lv.y, UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "leftTiltingChange")));
            Boo.Lang.Runtime.RuntimeServices.SetProperty(keyNodeArray[keyNodeArray.length - 1], "leftTiltingChange", 0);
            needAddition = true;
            adjPoints.Add(lv);
        }
        else
        {
            // Reached when end is at or past the length; again the final node's last point plus
            // its change is used and the change is cleared.
            lv = (UnityEngine.Vector3) Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[keyNodeArray.length - 1], "leftRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "leftRoadArray"), "length"), 1) });
            lv.y = (System.Single) Boo.Lang.Runtime.RuntimeServices.UnboxSingle(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", lv.y, UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "leftTiltingChange")));
            Boo.Lang.Runtime.RuntimeServices.SetProperty(keyNodeArray[keyNodeArray.length - 1], "leftTiltingChange", 0);
            needAddition = true;
            adjPoints.Add(lv);
        }
        // Second trailing point: node end + 2's last left point, unchanged, when it exists.
        // Example: with 10 nodes and end 5 this is node 7.
        if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThan", keyNodeArray.length, Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", end, 2))))
        {
            adjPoints.Add(Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[end + 2], "leftRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[end + 2], "leftRoadArray"), "length"), 1) }));
        }
        else if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThan", keyNodeArray.length, Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", end, 1))))
        {
            // Here end + 1 is the last index, so that node's stored last point is added again;
            // because lv was a copy, this entry has no tilting change in it.
            adjPoints.Add(Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[end + 1], "leftRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[end + 1], "leftRoadArray"), "length"), 1) }));
        }
        else if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThan", keyNodeArray.length, end)))
        {
            // This branch means end is the last index, where needAddition was set above, so the
            // choice turns on lv being the zero vector. If it is, the point is rebuilt from the
            // final node with its current change, which was cleared above; otherwise the stored
            // final point is used.
            if (lv == UnityEngine.Vector3.zero || !needAddition)
            {
                lv = (UnityEngine.Vector3) Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[keyNodeArray.length - 1], "leftRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "leftRoadArray"), "length"), 1) });
                lv.y = (System.Single) Boo.Lang.Runtime.RuntimeServices.UnboxSingle(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", lv.y, UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "leftTiltingChange")));
            }
            else
            {
                lv = (UnityEngine.Vector3) Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[keyNodeArray.length - 1], "leftRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "leftRoadArray"), "length"), 1) });
            }
            adjPoints.Add(lv);
        }
        else
        {
            // Same choice as the branch above, for an end past the last index, where needAddition
            // was also set.
            if (lv == UnityEngine.Vector3.zero || !needAddition)
            {
                lv = (UnityEngine.Vector3) Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[keyNodeArray.length - 1], "leftRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "leftRoadArray"), "length"), 1) });
                lv.y = (System.Single) Boo.Lang.Runtime.RuntimeServices.UnboxSingle(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", lv.y, UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "leftTiltingChange")));
            }
            else
            {
                lv = (UnityEngine.Vector3) Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[keyNodeArray.length - 1], "leftRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "leftRoadArray"), "length"), 1) });
            }
            adjPoints.Add(lv);
        }
        // Calls RunSplineInterval by name on the cubicHermite component of this object with the
        // control points, the interval fractions and 0. The result is coerced to a UnityScript
        // Array and read as a sequence of new heights.
        System.Object newXYs = UnityScript.Lang.UnityRuntimeServices.Invoke(this.GetComponent("cubicHermite"), "RunSplineInterval", new System.Object[] { adjPoints, adjIntervals, 0 }, typeof(UnityEngine.MonoBehaviour));
        if (!(newXYs is UnityScript.Lang.Array)) newXYs = Boo.Lang.Runtime.RuntimeServices.Coerce(newXYs, typeof(UnityScript.Lang.Array));
        // counter is the point index inside the node being written, and j is that node's offset
        // from start.
        System.Int32 counter = 0;
        System.Int32 j = 0;
        {
            UnityScript.Lang.Array newHeights = ((UnityScript.Lang.Array) (newXYs));
            for (System.Int32 i = 0; i < newHeights.length; i++)
            {
                // Each returned value is assigned as the y of point counter in node start + j's
                // left road array. The node and point index are then passed to
                // RecalculateRoadSurface.
                Boo.Lang.Runtime.RuntimeServices.SetProperty(Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[start + j], "leftRoadArray", new System.Object[] { counter }), "y", newHeights[i]);
                object el = keyNodeArray[start + j];
                if (!(el is KeyNode)) el = Boo.Lang.Runtime.RuntimeServices.Coerce(el, typeof(KeyNode));
                this.RecalculateRoadSurface((KeyNode) el, counter);
                // After a node's last left point, writing moves on to point 0 of the next node.
                // Example: with 4 points per node, values 0 to 3 go to node start and values 4 to
                // 7 to node start + 1.
                if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(counter, Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[start + j], "leftRoadArray"), "length"), 1)))
                {
                    j++;
                    counter = 0;
                }
                else
                {
                    counter++;
                }
            }
        }
    }

    /// <summary>
    /// Right-edge counterpart of AdjustHeights2TiltingLeft, using rightRoadArray,
    /// rightIntervalArray and rightTiltingChange in the same steps. Here lv is typed as object, so
    /// its y is read and written through runtime property calls instead of a Vector3 field.
    /// </summary>
    public virtual void AdjustHeights2TiltingRight(System.Int32 start, System.Int32 end)
    {
        // Control points in the same order as on the left: leading pair, one point per node from
        // start to to, then trailing pair.
        UnityScript.Lang.Array adjPoints = new UnityScript.Lang.Array();
        System.Object lv;
        // Two earlier nodes exist, so their last right points are taken unchanged as the leading
        // pair. Example: start 4 uses nodes 2 and 3.
        if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThan", start, 2)))
        {
            adjPoints.Add(Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[start - 2], "rightRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[start - 2], "rightRoadArray"), "length"), 1) }));
            adjPoints.Add(Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[start - 1], "rightRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[start - 1], "rightRoadArray"), "length"), 1) }));
        }
        else
        {
            // Without two earlier nodes, node 1's first right point plus node 0's pending right
            // change becomes the first leading point.
            lv = Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[1], "rightRoadArray", new System.Object[] { 0 });
            Boo.Lang.Runtime.RuntimeServices.SetProperty(lv, "y", Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", UnityScript.Lang.UnityRuntimeServices.GetProperty(lv, "y"), UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[0], "rightTiltingChange")));
            adjPoints.Add(lv);
            // For start 0 or 1 that point is repeated to fill the leading pair; for start 2 node
            // 1's last right point follows it.
            if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_LessThan", start, 2)))
            {
                adjPoints.Add(lv);
            }
            else
            {
                adjPoints.Add(Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[start - 1], "rightRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[start - 1], "rightRoadArray"), "length"), 1) }));
            }
            // Node 0's right change has been used in a control point, so it is reset to 0 here.
            Boo.Lang.Runtime.RuntimeServices.SetProperty(keyNodeArray[0], "rightTiltingChange", 0);
        }
        // Per-node right interval values, each divided by that node's last right interval value,
        // are appended here in node order.
        UnityScript.Lang.Array adjIntervals = new UnityScript.Lang.Array();
        System.Single oldRightDis = 0;
        // Node 0 is never rewritten; the span begins at node 1 once the leading points are
        // settled.
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(start, 0))
        {
            start = 1;
        }
        System.Int32 to;
        // Keeps to at most two below the length so the loop's extra node to + 1 exists. Example:
        // with 8 nodes, end 7 gives to 6.
        if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThanOrEqual", Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", end, 1), keyNodeArray.length)))
        {
            to = keyNodeArray.length - 2;
        }
        else
        {
            to = end;
        }
        {
            System.Int32 first = (System.Int32) start;
            System.Int32 upTo = (System.Int32) to + 1;
            // Visits nodes start to to + 1; the last one adds only interval fractions.
            for (System.Int32 i = first; i <= upTo; i++)
            {
                // Fractions end at 1 for each node. Example: right intervals 3, 6 and 12 give
                // 0.25, 0.5 and 1.0.
                System.Int32 last = (System.Int32) Boo.Lang.Runtime.RuntimeServices.UnboxInt32(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[i], "rightIntervalArray"), "length"), 1));
                oldRightDis = Boo.Lang.Runtime.RuntimeServices.UnboxSingle(Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[i], "rightIntervalArray", new System.Object[] { last }));
                System.Int32 k = (System.Int32) 0;
                while (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_LessThan", k, UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[i], "rightIntervalArray"), "length"))))
                {
                    adjIntervals.Add(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Division", Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[i], "rightIntervalArray", new System.Object[] { k }), oldRightDis));
                    k++;
                }
                // Nodes up to to add their last right point raised by their pending right change,
                // then have that change cleared.
                if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_LessThanOrEqual", i, to)))
                {
                    lv = Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[i], "rightRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[i], "rightRoadArray"), "length"), 1) });
                    Boo.Lang.Runtime.RuntimeServices.SetProperty(lv, "y", Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", UnityScript.Lang.UnityRuntimeServices.GetProperty(lv, "y"), UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[i], "rightTiltingChange")));
                    Boo.Lang.Runtime.RuntimeServices.SetProperty(keyNodeArray[i], "rightTiltingChange", 0);
                    adjPoints.Add(lv);
                }
                oldRightDis = 0;
            }
        }
        // Set true only when there is no node end + 1, so the trailing points must come from the
        // final node.
        System.Boolean needAddition = false;
        // First trailing point from node end + 1 when it exists, with its right change folded in
        // and cleared.
        if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThan", keyNodeArray.length, Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", end, 1))))
        {
            lv = Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[end + 1], "rightRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[end + 1], "rightRoadArray"), "length"), 1) });
            Boo.Lang.Runtime.RuntimeServices.SetProperty(lv, "y", Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", UnityScript.Lang.UnityRuntimeServices.GetProperty(lv, "y"), UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[end + 1], "rightTiltingChange")));
            Boo.Lang.Runtime.RuntimeServices.SetProperty(keyNodeArray[end + 1], "rightTiltingChange", 0);
            adjPoints.Add(lv);
        }
        else if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThan", keyNodeArray.length, end)))
        {
            // end is exactly the last index here, so the final node's last right point with its
            // change is used instead.
            lv = Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[keyNodeArray.length - 1], "rightRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "rightRoadArray"), "length"), 1) });
            Boo.Lang.Runtime.RuntimeServices.SetProperty(lv, "y", Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", UnityScript.Lang.UnityRuntimeServices.GetProperty(lv, "y"), UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "rightTiltingChange")));
            Boo.Lang.Runtime.RuntimeServices.SetProperty(keyNodeArray[keyNodeArray.length - 1], "rightTiltingChange", 0);
            needAddition = true;
            adjPoints.Add(lv);
        }
        else
        {
            // end is at or past the length here, and the same final-node point with its change is
            // used.
            lv = Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[keyNodeArray.length - 1], "rightRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "rightRoadArray"), "length"), 1) });
            Boo.Lang.Runtime.RuntimeServices.SetProperty(lv, "y", Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", UnityScript.Lang.UnityRuntimeServices.GetProperty(lv, "y"), UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "rightTiltingChange")));
            Boo.Lang.Runtime.RuntimeServices.SetProperty(keyNodeArray[keyNodeArray.length - 1], "rightTiltingChange", 0);
            needAddition = true;
            adjPoints.Add(lv);
        }
        // Second trailing point: node end + 2's last right point, unchanged, when it exists.
        if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThan", keyNodeArray.length, Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", end, 2))))
        {
            adjPoints.Add(Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[end + 2], "rightRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[end + 2], "rightRoadArray"), "length"), 1) }));
        }
        else if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThan", keyNodeArray.length, Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", end, 1))))
        {
            // Here end + 1 is the last index, so keyNodeArray.length - 1 names the same node,
            // whose change was already cleared when the first trailing point was built.
            lv = Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[end + 1], "rightRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[end + 1], "rightRoadArray"), "length"), 1) });
            Boo.Lang.Runtime.RuntimeServices.SetProperty(lv, "y", Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", UnityScript.Lang.UnityRuntimeServices.GetProperty(lv, "y"), UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "rightTiltingChange")));
            Boo.Lang.Runtime.RuntimeServices.SetProperty(keyNodeArray[end + 1], "rightTiltingChange", 0);
            adjPoints.Add(lv);
        }
        else if (Boo.Lang.Runtime.RuntimeServices.ToBool(Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_GreaterThan", keyNodeArray.length, end)))
        {
            // This branch means end is the last index, so needAddition is true and only a zero lv
            // sends the point through the rebuild with the final node's current right change.
            if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(lv, UnityEngine.Vector3.zero) || !needAddition)
            {
                lv = Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[keyNodeArray.length - 1], "rightRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "rightRoadArray"), "length"), 1) });
                Boo.Lang.Runtime.RuntimeServices.SetProperty(lv, "y", Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", UnityScript.Lang.UnityRuntimeServices.GetProperty(lv, "y"), UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "rightTiltingChange")));
            }
            else
            {
                lv = Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[keyNodeArray.length - 1], "rightRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "rightRoadArray"), "length"), 1) });
            }
            adjPoints.Add(lv);
        }
        else
        {
            // Same choice as above for an end past the last index, where needAddition was also
            // set.
            if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(lv, UnityEngine.Vector3.zero) || !needAddition)
            {
                lv = Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[keyNodeArray.length - 1], "rightRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "rightRoadArray"), "length"), 1) });
                Boo.Lang.Runtime.RuntimeServices.SetProperty(lv, "y", Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Addition", UnityScript.Lang.UnityRuntimeServices.GetProperty(lv, "y"), UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "rightTiltingChange")));
            }
            else
            {
                lv = Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[keyNodeArray.length - 1], "rightRoadArray", new System.Object[] { Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[keyNodeArray.length - 1], "rightRoadArray"), "length"), 1) });
            }
            adjPoints.Add(lv);
        }
        // The spline is run by name on the cubicHermite component with the right-edge control
        // points, the fractions and 0, and its result is treated as the new heights in order.
        System.Object newXYs = UnityScript.Lang.UnityRuntimeServices.Invoke(this.GetComponent("cubicHermite"), "RunSplineInterval", new System.Object[] { adjPoints, adjIntervals, 0 }, typeof(UnityEngine.MonoBehaviour));
        if (!(newXYs is UnityScript.Lang.Array)) newXYs = Boo.Lang.Runtime.RuntimeServices.Coerce(newXYs, typeof(UnityScript.Lang.Array));
        // counter indexes points inside the current node; j is that node's offset from start.
        System.Int32 counter = 0;
        System.Int32 j = 0;
        {
            UnityScript.Lang.Array newHeights = ((UnityScript.Lang.Array) (newXYs));
            for (System.Int32 i = 0; i < newHeights.length; i++)
            {
                // Writes each returned height as the y of point counter in node start + j's right
                // road array, then passes the node and index to RecalculateRoadSurface.
                Boo.Lang.Runtime.RuntimeServices.SetProperty(Boo.Lang.Runtime.RuntimeServices.GetSlice(keyNodeArray[start + j], "rightRoadArray", new System.Object[] { counter }), "y", newHeights[i]);
                object el = keyNodeArray[start + j];
                if (!(el is KeyNode)) el = Boo.Lang.Runtime.RuntimeServices.Coerce(el, typeof(KeyNode));
                this.RecalculateRoadSurface((KeyNode) el, counter);
                // When counter reaches the node's last right point, j advances to the next node
                // and counter restarts at 0. Example: with 3 points per node, values 0 to 2 fill
                // node start and values 3 to 5 fill node start + 1.
                if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(counter, Boo.Lang.Runtime.RuntimeServices.InvokeBinaryOperator("op_Subtraction", UnityScript.Lang.UnityRuntimeServices.GetProperty(UnityScript.Lang.UnityRuntimeServices.GetProperty(keyNodeArray[start + j], "rightRoadArray"), "length"), 1)))
                {
                    j++;
                    counter = 0;
                }
                else
                {
                    counter++;
                }
            }
        }
    }
}

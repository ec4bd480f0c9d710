using UnityEngine;
using System;
using Array = UnityScript.Lang.Array;

public partial class track : MonoBehaviour {

	/// <summary>
	/// Rebuilds the road, curve and surrounding geometry from points. innerPoint seeds the
	/// per-point terrain walk and its final value is kept.
	/// </summary>
	public virtual void BuiltSlopes(int start, Vector3 innerPoint) {
		// for a full recompute of the road -> clear all list and give 0 to start
		if(start == 0) {
			nodeCountDone = 0;
			roadUV.Clear();
			roadTriangles.Clear();
			roadColors.Clear();
			curveUV.Clear();
			curveTriangles.Clear();
			curveColors.Clear();
			surUV.Clear();
			surTriangles.Clear();
			surColors.Clear();
			surinUV.Clear();
			surinTriangles.Clear();
			surinColors.Clear();
			nodeCountDone = 0;
			tPointsDone.Clear();
			tPointsPathDone.Clear();
		}
		else
			nodeCountDone = start; // start recompute at index of start
		
		// total length of the road
		roadLength = 0;
		// start is zeroed here, so the skip below never fires and every point goes to
		// GetTerrainPoint. Only nodeCountDone keeps the value passed in.
		start = 0;
		
		// loop index for all nodes
		int j = 0;
		
		// for counting the processed nodes
		int c = 0;

		 // time of the last KeyNode
		int lastTime = -1;

		// time of the second last KeyNode, used for adding elements to keyNodeArray
		int twoLastTime = keyNodeArray.length-3;

		// only for first Node, the middle flag of the coord should be false to side calculate the path
		bool firstFlag = false;
		
		// used for counting the processed nodes
		int kn = 0;

		// for indicating a move of a node in length direction of the road
		bool movedInLength = false;

		// computing the left, right tiltings of the road for all nodes -> left, right are heigthendifferences of the edges of the road
		tiltingLeftDistance = 0;
		tiltingRightDistance = 0;
		
		// interate over full node array
		foreach (Point c_point in points) {
			// for start recompute we can omit visualized nodes of the road
			if(j < start) {
				Debug.Log("skipped!");
				j++;
				continue;
			}

			var point = c_point;
	
			// for a new enumerated time value
			if(lastTime != point.Time) {
				// reset distance sum for tiltings
				tiltingLeftDistance = 0;
	
				// add array elements to KeyNodes (needed for identifying correct nodes for direct computations of nodes)
				if(keyNodeArray.length > point.Time) {
						((KeyNode)keyNodeArray[(int)point.Time]).leftIntervalArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).rightIntervalArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).leftRoadArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).leftRoadTempArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).rightRoadArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).rightRoadTempArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).leftSurfaceRoadArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).rightSurfaceRoadArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).leftSurroundingArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).rightSurroundingArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).verticeDirArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).leftRoadIndentArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).rightRoadIndentArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).rightSurroundingNodeArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).leftSurroundingNodeArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).pointsArray.Clear();
						((KeyNode)keyNodeArray[(int)point.Time]).ResetTiltingChange();				
				}
				
				// increment last time after adding new elements
				twoLastTime++;
			}
			
			// Each call receives the previous call's innerPoint. kn is 0 only for the first point;
			// firstFlag and movedInLength are always false here.
			innerPoint = GetTerrainPoint(point.position, (int) point.Time, innerPoint, point.curveFlag, kn, firstFlag, movedInLength);
			// set variable for first node
			if(kn == 0)
				kn = 1;
			
			// set current time
			lastTime = (int) point.Time;
			
			// increment c and j at end of loop
			c++;
			j++;
		
		}
		
		// check for changed nodes in the last 2 nodes of the road, path couldn't computed corrected for already computed roadsx
		if(keyNodeArray.length > 2 && addFlag) {
			Array softSelArray = new Array(keyNodeArray.length-2, keyNodeArray.length-1);
			
			// identify changed nodes
			if(((KeyNode)keyNodeArray[keyNodeArray.length-1]).leftTilting != 0 || ((KeyNode)keyNodeArray[keyNodeArray.length-2]).leftTilting != 0 || ((KeyNode)keyNodeArray[keyNodeArray.length-3]).leftTilting != 0) {
				// target 0 is tilting, 1 indent and 2 surrounding. side 1 is left and 0 is right.
				HandleNodeParams((KeyNode)keyNodeArray[keyNodeArray.length-2], softSelArray, 0, 1);
			}
			
			if(((KeyNode)keyNodeArray[keyNodeArray.length-1]).rightTilting != 0 || ((KeyNode)keyNodeArray[keyNodeArray.length-2]).rightTilting != 0 || ((KeyNode)keyNodeArray[keyNodeArray.length-3]).rightTilting != 0) {
				HandleNodeParams((KeyNode)keyNodeArray[keyNodeArray.length-2], softSelArray, 0, 0);
			}
			
			if(((KeyNode)keyNodeArray[keyNodeArray.length-1]).leftIndent != pathIndent || ((KeyNode)keyNodeArray[keyNodeArray.length-2]).leftIndent != pathIndent || ((KeyNode)keyNodeArray[keyNodeArray.length-3]).leftIndent != pathIndent) {
				HandleNodeParams((KeyNode)keyNodeArray[keyNodeArray.length-2], softSelArray, 1, 1);
			}
			
			if(((KeyNode)keyNodeArray[keyNodeArray.length-1]).rightIndent != pathIndent || ((KeyNode)keyNodeArray[keyNodeArray.length-2]).rightIndent != pathIndent || ((KeyNode)keyNodeArray[keyNodeArray.length-3]).rightIndent != pathIndent) {
				HandleNodeParams((KeyNode)keyNodeArray[keyNodeArray.length-2], softSelArray, 1, 0);
			}
			
			if(((KeyNode)keyNodeArray[keyNodeArray.length-1]).leftSurrounding != startHeightAdjustAt || ((KeyNode)keyNodeArray[keyNodeArray.length-2]).leftSurrounding != startHeightAdjustAt || ((KeyNode)keyNodeArray[keyNodeArray.length-3]).leftSurrounding != startHeightAdjustAt) {
				HandleNodeParams((KeyNode)keyNodeArray[keyNodeArray.length-2], softSelArray, 2, 1);
			}
			
			if(((KeyNode)keyNodeArray[keyNodeArray.length-1]).rightSurrounding != startHeightAdjustAt || ((KeyNode)keyNodeArray[keyNodeArray.length-2]).rightSurrounding != startHeightAdjustAt || ((KeyNode)keyNodeArray[keyNodeArray.length-3]).rightSurrounding != startHeightAdjustAt)
				HandleNodeParams((KeyNode)keyNodeArray[keyNodeArray.length-2], softSelArray, 2, 0);
		}
		
		// computing the bridges between the start and end terrain ways
		HandleBridges();
	
		// computing the triangles for the road
		if(addFlag)
			BuiltTriangles();
		
		// saving the last point to know if we can refine the road or inner editor points
		lastInnerPoint = innerPoint;
		addFlag = false;
	}
	
	/// <summary>
	/// Nodes that are not rendered but carry distHeightsFlag are treated as bridges. Their edge
	/// heights are interpolated linearly along the cumulative distance from the previous key node.
	/// </summary>
	public virtual void HandleBridges() {
		// only if there are enough nodes inserted
		for (int i = 2; i < keyNodeArray.length-1; i++) {
			if(((KeyNode)keyNodeArray[i]).renderFlag == false && ((KeyNode)keyNodeArray[i]).distHeightsFlag) {
				// compute height equalization between start and end of the bridge
				float bridgeLength = 0;
				Array d = new Array();
				int ta;
				
				// calculate distance from start to end from start to every point in distance
				for (ta = 0; ta < ((KeyNode)keyNodeArray[i]).pointsArray.length-1; ta++) {
					if(ta == 0)
						bridgeLength = System.Convert.ToSingle(Vector3.Distance(((KeyNode)keyNodeArray[i-1]).position, (Vector3)((KeyNode)keyNodeArray[i]).pointsArray[ta]));
					else
						bridgeLength =System.Convert.ToSingle(bridgeLength + Vector3.Distance((Vector3)((KeyNode)keyNodeArray[i]).pointsArray[ta-1], (Vector3)((KeyNode)keyNodeArray[i]).pointsArray[ta]));
					
					d.Push(bridgeLength);
				}
				
				// now set the heights of the bridge edges
				for (ta = 0; ta < ((KeyNode)keyNodeArray[i]).pointsArray.length-1; ta++) {
					// apply actual edge of the road to the bridges edge
					if(((KeyNode)keyNodeArray[i-1]).renderFlag) {
						// After a rendered node, the deck falls from that node's height toward the
						// terrain below this node. With d 25 of 100, it drops 25% of the
						// difference.
						float terrainHeight = System.Convert.ToSingle(((KeyNode)keyNodeArray[i-1]).position.y - terrain.SampleHeight(((KeyNode)keyNodeArray[i]).position));
						Vector3 leftPoint = (Vector3)((KeyNode)keyNodeArray[i]).leftSurfaceRoadArray[ta];
						leftPoint.y = Convert.ToSingle(((KeyNode)keyNodeArray[i-1]).position.y - (terrainHeight * ((float)d[ta] / bridgeLength)));
						((KeyNode)keyNodeArray[i]).leftSurfaceRoadArray[ta] = leftPoint;
						Vector3 rightPoint = (Vector3)((KeyNode)keyNodeArray[i]).rightSurfaceRoadArray[ta];
						// Both edges get the same height, so the deck stays level across its
						// width.
						rightPoint.y = leftPoint.y;
						((KeyNode)keyNodeArray[i]).rightSurfaceRoadArray[ta] = rightPoint;
						
					} else if(((KeyNode)keyNodeArray[i+1]).renderFlag) {
						// Before a rendered node, the height is instead measured from this node,
						// with the weight running from 1 at the start to 0 at the full length.
						float terrainHeight = Convert.ToSingle(terrain.SampleHeight(((KeyNode)keyNodeArray[i-1]).position) - ((KeyNode)keyNodeArray[i]).position.y);
						Vector3 leftPoint = (Vector3)((KeyNode)keyNodeArray[i]).leftSurfaceRoadArray[ta];
						leftPoint.y = Convert.ToSingle(((KeyNode)keyNodeArray[i]).position.y + terrainHeight * (1 - ((float)d[ta] / bridgeLength)));
						((KeyNode)keyNodeArray[i]).leftSurfaceRoadArray[ta] = leftPoint;
						Vector3 rightPoint = (Vector3)((KeyNode)keyNodeArray[i]).rightSurfaceRoadArray[ta];
						rightPoint.y = leftPoint.y;
						((KeyNode)keyNodeArray[i]).rightSurfaceRoadArray[ta] = rightPoint;
						
					}
				}
			}
		}
	}

	// init all Keynodes, but only if set to new setup step. After this, changes will be separately 
	public virtual void InitRoadParams() {
		// initialize all nodes with new params, one some params were changed
		if(keyNodeArray.length > 2) {
			bool checkLeftTilting = false;
			bool checkRightTilting = false;
			bool checkLeftIndent = false;
			bool checkRightIndent = false;
			bool checkLeftSurrounding = false;
			bool checkRightSurrounding = false;	
	
			for (int i = 0; i <= keyNodeArray.length-1; i++) {
				if(((KeyNode)keyNodeArray[i]).leftTilting != 0)
					checkLeftTilting = true;
				if(((KeyNode)keyNodeArray[i]).rightTilting != 0)
					checkRightTilting = true;
				if(((KeyNode)keyNodeArray[i]).leftIndent != pathIndent)
					checkLeftIndent = true;
				if(((KeyNode)keyNodeArray[i]).rightIndent != pathIndent)
					checkRightIndent = true;
				if(((KeyNode)keyNodeArray[i]).leftSurrounding != startHeightAdjustAt)
					checkLeftSurrounding = true;
				if(((KeyNode)keyNodeArray[i]).rightSurrounding != startHeightAdjustAt)
					checkRightSurrounding = true;
			}
			
			// The range runs from node 2 to the last node.
			Array softSelArray = new Array(2, keyNodeArray.length-1);
			
			// identify changed nodes
			if(checkLeftTilting) {
				HandleNodeParams((KeyNode)keyNodeArray[2], softSelArray, 0, 1);
			}
			
			if(checkRightTilting) {
				HandleNodeParams((KeyNode)keyNodeArray[2], softSelArray, 0, 0);
			}
			
			// A tilting change also triggers the indent pass, and either one triggers the
			// surrounding pass.
			if(checkLeftIndent || checkLeftTilting) {
				HandleNodeParams((KeyNode)keyNodeArray[2], softSelArray, 1, 1);
			}
			
			if(checkRightIndent || checkRightTilting) {
				HandleNodeParams((KeyNode)keyNodeArray[2], softSelArray, 1, 0);
			}
			
			if(checkLeftSurrounding || checkLeftIndent || checkLeftTilting) {
				HandleNodeParams((KeyNode)keyNodeArray[2], softSelArray, 2, 1);
			}
			
			if(checkRightSurrounding || checkRightTilting || checkRightIndent)
				HandleNodeParams((KeyNode)keyNodeArray[2], softSelArray, 2, 0);
		}

	}
	
	/// <summary>
	/// Turns softSelArray plus keyNode.num into a node range: j is the lowest index and i the
	/// highest. For (2,9) with num 5 the range is 2..9; with num 12 it is 2..12. An empty array
	/// gives just keyNode.num.
	/// </summary>
	public virtual void HandleNodeParams(KeyNode keyNode, Array softSelArray, int target, int side) {
		int i;
		int j;
		if(softSelArray.length > 0) {
			i = 0;
			// The starting value is above any node index, so the first entry always replaces it.
			j = 10000000;
			int c;
			
			foreach (int num in softSelArray) {
				c = num;
				if(c > i)
					i = c;
				if(c < j)
					j = c;
			}

			if(keyNode.num > i)
				i = keyNode.num;
			else if(keyNode.num < j)
				j = keyNode.num;
		} else {
			j = keyNode.num;
			i = keyNode.num;
		}
		
		// The tilting adjustment takes the range lowest index first.
		if(target == 0)
			if(side == 0)
				AdjustHeights2TiltingRight(j, i);
			else
				AdjustHeights2TiltingLeft(j, i);
	}

}

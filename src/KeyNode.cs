/*
 * Holds the settings of one road key node: its position, indent, tilting, surrounding and
 * soft-selection values. It also keeps untyped UnityScript Arrays of the deformed road, surface,
 * surrounding and terrain-sculptor points, plus flags about terrain deformation and changed
 * parameters. Its one method copies the current left and right tilting into the change fields.
 */
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class KeyNode
{
	public int num;
	public bool selected;
	public string name;
	public Vector3 position;
	public float leftIndent;
	public float rightIndent;
	public float leftTilting;
	public float leftTiltingChange;
	public float rightTilting;
	public float rightTiltingChange;
	public float leftSurrounding;
	public float defaultLeftSurrounding;
	public float rightSurrounding;
	public float defaultRightSurrounding;
	/// <summary>
	/// Defaults to the string "position".
	/// </summary>
	public string selectionTarget = "position";
	public bool softSelection;
	public float softSelDistance;
	public float softSelectionPerc;
	/// <summary>
	/// Each Array field starts as a new empty list for every node; elements are untyped and must be
	/// cast when read.
	/// </summary>
	public Array softArray = new Array();
	public Transform @object;

	public Array leftIntervalArray = new Array();
	public Array rightIntervalArray = new Array();
	//store deformed node for editing section
	public Array leftRoadArray = new Array();
	/// <summary>
	/// The Temp and Indent lists sit beside each side's road list, one set for the left side and
	/// one for the right.
	/// </summary>
	public Array leftRoadTempArray = new Array();
	public Array leftRoadIndentArray = new Array();
	public Array rightRoadArray = new Array();
	public Array rightRoadTempArray = new Array();
	public Array rightRoadIndentArray = new Array();
	//store surface road node
	public Array leftSurfaceRoadArray = new Array();
	public Array rightSurfaceRoadArray = new Array();
	//store surrounding for editing section
	public Array leftSurroundingArray = new Array();
	public Array rightSurroundingArray = new Array();
	public Array rightSurroundingNodeArray = new Array();
	public Array leftSurroundingNodeArray = new Array();

	// terrain sculptor
	public Array pointsArray = new Array();
	public Array verticeDirArray = new Array();
	public bool deformTerrain;
	public bool paramChanged;
	public bool paramAction;
	/// <summary>
	/// Starts true, unlike the other flags, which start false.
	/// </summary>
	public bool renderFlag = true;
	public bool distHeightsFlag;
	
	
	/// <summary>
	/// Sets the change fields back to the current tilting values so that later edits start from
	/// what is set now.
	/// </summary>
	public virtual void ResetTiltingChange(){
		rightTiltingChange = rightTilting;
		leftTiltingChange = leftTilting;
	}
}

/*
 * Receives a string by RPC and only writes it to the log.
 */
using UnityEngine;
[System.Serializable]
public class TerrainDataTransfer : MonoBehaviour
{
	[RPC]
	public virtual void ApplyTerrainInfo(string str)
	{
		Debug.Log(str);
	}

	public virtual void Main()
	{
		
	}
}

using UnityEngine;

// Places the chosen car in the chosen colour at the start (and the computer's car in Match).
public class CarSpawnPrefab : MonoBehaviour
{
	[System.NonSerialized]
	public static bool carcreated;

	public GameObject[] carModels;
	public Material[] colors;
	public float sideOffset = 6;

	public void Awake()
	{
		carcreated = false;
		Wheel.splatMap = null;
	}

	// Before each physics step, so that the other player's copy is CarRemote when it first meets a trigger.
	public void FixedUpdate()
	{
		if (carcreated && GUISettingss.selectionMode == 2)
			FindRemoteCar();
	}

	public void Update()
	{
		if (carcreated)
			return;
		Vector3 position = transform.position;
		Quaternion rotation = transform.rotation;
		ModifyTerrain island = (ModifyTerrain)FindObjectOfType(typeof(ModifyTerrain));
		if (island)
		{
			if (!ModifyTerrain.islandcreated)
				return;
			position = island.spawn.transform.position;
			GameObject next = GameObject.Find("WP" + (GUISettingss.countercourse ? 30 : 32));
			if (next)
				rotation = Quaternion.LookRotation(new Vector3(next.transform.position.x - position.x, 0, next.transform.position.z - position.z));
		}
		if (GUISettingss.selectionMode == 2 && !GUIQuabetix.server)
			position += rotation * new Vector3(sideOffset, 0, 0);
		GameObject model = carModels[GUISettingss.selectCar];
		GameObject car;
		if (GUISettingss.selectionMode == 2)
			car = (GameObject)Network.Instantiate(model, position, rotation, 0);
		else
			car = (GameObject)Instantiate(model, position, rotation);
		car.name = "Car";
		Transform body = car.transform.Find("Body");
		if (body)
			body.renderer.material = colors[GUISettingss.selectedColor];
		GUIRadar.mycar = car.transform;
		if (GUISettingss.selectionMode == 1)
		{
			GameObject ai = (GameObject)Instantiate(carModels[(GUISettingss.selectCar + 1) % carModels.Length], position + rotation * new Vector3(sideOffset, 0, 0), rotation);
			ai.name = "CarAI";
			ai.GetComponent<Car>().AIDriven = true;
			GUIRadar.othercar = ai.transform;
		}
		Camera.main.GetComponent<CameraControl>().SetTarget(car.transform);
		GUINavegation.loading = false;
		carcreated = true;
	}

	// In Online mode the car that the other player owns is named CarRemote and follows its owner.
	public void FindRemoteCar()
	{
		foreach (Car other in FindObjectsOfType(typeof(Car)))
		{
			if (other.name == "CarRemote" || !other.networkView || other.networkView.isMine)
				continue;
			other.name = "CarRemote";
			other.SetEnableUserInput(false);
			other.rigidbody.isKinematic = true;
			GUIRadar.othercar = other.transform;
		}
	}
}

/*
 * Each physics step casts a ray down along the car's up axis. On a hit, the wheel pushes the car's
 * body up with a spring-damper force and eases its friction toward the car's road or dirt values.
 * It then adds sideways grip and, on driven wheels, forward drive whose reaction goes back to the
 * car's motor. OnRoad reads the alpha of a splat mask at the hit point, using the shared splatMap
 * before ModifyTerrain.widesplatmap, and the first child is moved and spun as the visible wheel.
 */
using UnityEngine;

// One wheel of a Car: suspension, grip on road or dirt, drive from the motor.
public class Wheel : MonoBehaviour
{
	public Car car;
	public bool driven;
	public float speed;
	public bool collision;
	[System.NonSerialized]
	public static Texture2D splatMap;

	public float radius = 0.35f;
	public float suspensionTravel = 0.4f;
	public float spring = 35000;
	public float damper = 4000;

	float forwardFriction;
	float sidewaysFriction;
	float sidewaysSlipFriction;
	float spin;

	public void Start()
	{
		forwardFriction = car.forwardFrictionRoad;
		sidewaysFriction = car.sidewaysFrictionRoad;
		sidewaysSlipFriction = car.sidewaysSlipFrictionRoad;
	}

	// The road mask of the area the car is in (the island's on a Randomized island) says road or dirt.
	public bool OnRoad(Vector3 point)
	{
		Texture2D mask = splatMap ? splatMap : ModifyTerrain.widesplatmap;
		Terrain terrain = Terrain.activeTerrain;
		if (!mask || !terrain)
			return true;
		Vector3 local = point - terrain.transform.position;
		Vector3 size = terrain.terrainData.size;
		// Scales the point's offset from the terrain corner to mask pixels: a 1000-unit-wide
		// terrain with a 512-pixel mask maps x = 250 to column 128, and an alpha above 0.5 there
		// means road.
		return mask.GetPixel((int)(local.x / size.x * mask.width), (int)(local.z / size.z * mask.height)).a > 0.5f;
	}

	public void FixedUpdate()
	{
		Rigidbody body = car.rigidbody;
		Vector3 up = car.transform.up;
		RaycastHit hit;
		collision = Physics.Raycast(transform.position, -up, out hit, radius + suspensionTravel, ~(1 << 9));
		Transform model = transform.childCount > 0 ? transform.GetChild(0) : null;
		if (!collision)
		{
			if (model)
				model.localPosition = new Vector3(0, -suspensionTravel, 0);
			return;
		}

		bool road = OnRoad(hit.point);
		car.offRoad = !road;
		// With frictionSmoothing 2 and a 0.02 s step, smoothing is 0.4, so each step covers 40% of
		// the gap to the target friction.
		float smoothing = Mathf.Clamp01(car.frictionSmoothing * Time.fixedDeltaTime * 10);
		forwardFriction = Mathf.Lerp(forwardFriction, road ? car.forwardFrictionRoad : car.forwardFrictionDirt, smoothing);
		sidewaysFriction = Mathf.Lerp(sidewaysFriction, road ? car.sidewaysFrictionRoad : car.sidewaysFrictionDirt, smoothing);
		sidewaysSlipFriction = Mathf.Lerp(sidewaysSlipFriction, road ? car.sidewaysSlipFrictionRoad : car.sidewaysSlipFrictionDirt, smoothing);

		Vector3 pointVelocity = body.GetPointVelocity(transform.position);
		float compression = radius + suspensionTravel - hit.distance;
		// With the default radius and travel and a hit at 0.5, compression is 0.75 - 0.5 = 0.25,
		// which gives 8750 N less the damping on the speed along up; Max(0, …) keeps the spring
		// from pulling the car down.
		float load = Mathf.Max(0, spring * compression - damper * Vector3.Dot(pointVelocity, up));
		body.AddForceAtPosition(up * load, transform.position);

		float share = body.mass * 0.25f;
		// grip is 1 when the wheel carries a quarter of the car's weight, and it scales both
		// friction limits with the load.
		float grip = load / (share * 9.81f);
		Vector3 forward = (transform.forward - hit.normal * Vector3.Dot(transform.forward, hit.normal)).normalized;
		Vector3 side = Vector3.Cross(hit.normal, forward);
		float groundSpeed = Vector3.Dot(pointVelocity, forward);
		float sideSpeed = Vector3.Dot(pointVelocity, side);

		if (driven)
		{
			float slip = speed - groundSpeed;
			float limit = (Mathf.Abs(slip) > car.forwardSlipVelocity ? car.forwardSlipFriction : car.forwardSlipForce) * 0.2f * grip;
			float accel = Mathf.Clamp(slip * forwardFriction * car.forwardStiffnessFactor * 0.5f, -limit, limit);
			body.AddForceAtPosition(forward * accel * share, transform.position);
			car.AddForceOnMotor(-accel * car.motorMass * Time.fixedDeltaTime);
		}
		float sideLimit = (Mathf.Abs(sideSpeed) > car.sidewaysSlipVelocity ? sidewaysSlipFriction : car.sidewaysSlipForce) * 0.6f * grip;
		float sideAccel = Mathf.Clamp(-sideSpeed * (sidewaysFriction * car.sidewaysStiffnessFactor * 0.1f + car.sidewaysDamp), -sideLimit, sideLimit);
		body.AddForceAtPosition(side * sideAccel * share, transform.position);

		if (model)
		{
			spin += (driven ? speed : groundSpeed) / radius * Mathf.Rad2Deg * Time.fixedDeltaTime;
			model.localPosition = new Vector3(0, radius - hit.distance, 0);
			model.localRotation = Quaternion.Euler(spin % 360, 0, 0);
		}
	}
}

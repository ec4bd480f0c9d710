// Stand-in for Unity's physics (UnityEngine), plain: bodies integrate forces, torque and gravity each
// fixed step; rays hit terrain heights, mesh triangles, boxes and spheres; overlaps send
// OnTriggerEnter and OnCollisionEnter. No contact response beyond what the game's scripts do.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public float mass { get; set; } = 1;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public Vector3 centerOfMass { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		internal Vector3 force, torque;

		public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
		public void AddForceAtPosition(Vector3 f, Vector3 p)
		{
			force += f;
			torque += Vector3.Cross(p - worldCenterOfMass, f);
		}
		public Vector3 GetPointVelocity(Vector3 p) => velocity + Vector3.Cross(angularVelocity, p - worldCenterOfMass);

		// Inertia of the box around the body's colliders (a unit box without one).
		internal Vector3 Inertia()
		{
			Vector3 s = Vector3.one;
			// Inertia comes from the first box collider found alone, while Unity derives the
			// inertia tensor from all the body's colliders.
			foreach (BoxCollider b in gameObject.GetComponentsInChildren<BoxCollider>()) { s = Vector3.Scale(b.size, b.transform.lossyScale); break; }
			return new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
		}

		internal void Integrate(float dt)
		{
			if (isKinematic) { force = torque = Vector3.zero; return; }
			velocity += (force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
			velocity *= 1 / (1 + drag * dt);
			Quaternion r = transform.rotation;
			Vector3 lt = Quaternion.Inverse(r) * torque, I = Inertia();
			angularVelocity += r * new Vector3(lt.x / I.x, lt.y / I.y, lt.z / I.z) * dt;
			angularVelocity *= 1 / (1 + angularDrag * dt);
			Vector3 com = worldCenterOfMass;
			Vector3 w = angularVelocity;
			Quaternion turn = w.sqrMagnitude > 1e-12f ? Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) : Quaternion.identity;
			transform.rotation = turn * r;
			transform.position = com + velocity * dt + turn * (transform.position - com);
			force = torque = Vector3.zero;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody
		{
			get { for (Transform t = transform; t != null; t = t.parent) if (t.GetComponent<Rigidbody>() is Rigidbody r) return r; return null; }
		}
		internal virtual bool Raycast(Vector3 o, Vector3 d, float max, out float dist, out Vector3 normal) { dist = 0; normal = Vector3.up; return false; }
		// World centre and radius of a sphere that holds the collider, for overlaps.
		internal virtual bool Bounds(out Vector3 c, out float r) { c = transform.position; r = 0; return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override bool Raycast(Vector3 o, Vector3 d, float max, out float dist, out Vector3 normal)
		{
			Vector3 lo = transform.InverseTransformPoint(o) - center;
			Vector3 ld = transform.InverseTransformPoint(o + d) - center - lo;
			float t0 = 0, t1 = float.MaxValue; int axis = 1; float sign = 1;
			for (int i = 0; i < 3; i++)
			{
				float p = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, v = i == 0 ? ld.x : i == 1 ? ld.y : ld.z, h = (i == 0 ? size.x : i == 1 ? size.y : size.z) / 2;
				if (Math.Abs(v) < 1e-9f) { if (p < -h || p > h) { dist = 0; normal = Vector3.up; return false; } continue; }
				float a = (-h - p) / v, b = (h - p) / v;
				if (a > b) { float s = a; a = b; b = s; }
				if (a > t0) { t0 = a; axis = i; sign = v > 0 ? -1 : 1; }
				t1 = Math.Min(t1, b);
			}
			var n = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
			normal = transform.TransformDirection(n);
			// An origin inside the box gives a hit at distance zero, while a Unity raycast reports
			// no collider it starts inside.
			dist = t0;
			return t0 <= t1 && t0 <= max;
		}
		internal override bool Bounds(out Vector3 c, out float r)
		{
			c = transform.TransformPoint(center);
			r = Vector3.Scale(size, transform.lossyScale).magnitude / 2;
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override bool Bounds(out Vector3 c, out float r)
		{
			c = transform.TransformPoint(center);
			Vector3 s = transform.lossyScale;
			r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			return true;
		}
		internal override bool Raycast(Vector3 o, Vector3 d, float max, out float dist, out Vector3 normal)
		{
			Bounds(out Vector3 c, out float r);
			Vector3 m = o - c;
			float b = Vector3.Dot(m, d), q = Vector3.Dot(m, m) - r * r, disc = b * b - q;
			dist = -b - (float)Math.Sqrt(Math.Max(0, disc));
			// As with boxes, a ray starting inside the sphere hits at distance zero, while Unity
			// ignores a collider the ray starts inside.
			if (dist < 0) dist = 0;
			normal = (o + d * dist - c).normalized;
			return disc >= 0 && (q <= 0 || b < 0) && dist <= max;
		}
	}

	public class MeshCollider : Collider
	{
		Mesh mesh;
		Vector3[] cachedFrom, world;
		Matrix4x4 cachedPose;
		Vector3 low, high;
		// Added beside a MeshFilter, it takes that mesh, as Unity does.
		public Mesh sharedMesh { get => mesh ?? GetComponent<MeshFilter>()?.sharedMesh; set => mesh = value; }
		internal override bool Raycast(Vector3 o, Vector3 d, float max, out float dist, out Vector3 normal)
		{
			dist = max; normal = Vector3.up;
			if (sharedMesh == null) return false;
			Vector3[] v = sharedMesh.vertices; int[] t = sharedMesh.triangles;
			Matrix4x4 pose = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
			if (v != cachedFrom || !pose.Equals(cachedPose))
			{
				cachedFrom = v; cachedPose = pose;
				world = new Vector3[v.Length];
				for (int i = 0; i < v.Length; i++) world[i] = transform.TransformPoint(v[i]);
				low = high = world.Length > 0 ? world[0] : Vector3.zero;
				foreach (Vector3 p in world)
				{
					low = new Vector3(Math.Min(low.x, p.x), Math.Min(low.y, p.y), Math.Min(low.z, p.z));
					high = new Vector3(Math.Max(high.x, p.x), Math.Max(high.y, p.y), Math.Max(high.z, p.z));
				}
			}
			Vector3[] w = world;
			Vector3 end = o + d * max;
			if (Math.Max(o.x, end.x) < low.x || Math.Min(o.x, end.x) > high.x || Math.Max(o.z, end.z) < low.z || Math.Min(o.z, end.z) > high.z || Math.Min(o.y, end.y) > high.y)
				return false;
			bool hit = false;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 a = w[t[i]], e1 = w[t[i + 1]] - a, e2 = w[t[i + 2]] - a;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (Math.Abs(det) < 1e-9f) continue;
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0 || u > 1) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float vv = Vector3.Dot(d, q) / det;
				if (vv < 0 || u + vv > 1) continue;
				float k = Vector3.Dot(e2, q) / det;
				if (k >= 0 && k < dist) { dist = k; normal = Vector3.Cross(e1, e2).normalized; if (normal.y < 0) normal = -normal; hit = true; }
			}
			return hit;
		}
	}

	public class TerrainCollider : Collider
	{
		public TerrainData terrainData { get; set; }
		internal override bool Raycast(Vector3 o, Vector3 d, float max, out float dist, out Vector3 normal)
		{
			dist = 0; normal = Vector3.up;
			Terrain t = GetComponent<Terrain>();
			TerrainData td = terrainData ?? t?.terrainData;
			if (td == null) return false;
			float step = Math.Max(0.05f, td.size.x / td.heightmapWidth / 4), prev = 0;
			Func<float, float> above = k => { Vector3 p = o + d * k - transform.position; return p.y - td.GetInterpolatedHeight(p.x / td.size.x, p.z / td.size.z); };
			if (above(0) < 0) return false;
			for (float k = step; k <= max + step; k += step)
			{
				if (above(k) > 0) { prev = k; continue; }
				float lo = prev, hi = k;
				for (int i = 0; i < 20; i++) { float mid = (lo + hi) / 2; if (above(mid) > 0) lo = mid; else hi = mid; }
				dist = hi;
				if (dist > max) return false;
				Vector3 p = o + d * dist - transform.position;
				float e = td.size.x / (td.heightmapWidth - 1);
				float hx = td.GetInterpolatedHeight((p.x + e) / td.size.x, p.z / td.size.z) - td.GetInterpolatedHeight((p.x - e) / td.size.x, p.z / td.size.z);
				float hz = td.GetInterpolatedHeight(p.x / td.size.x, (p.z + e) / td.size.z) - td.GetInterpolatedHeight(p.x / td.size.x, (p.z - e) / td.size.z);
				normal = new Vector3(-hx, 2 * e, -hz).normalized;
				return true;
			}
			return false;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
	}

	public class Collision
	{
		public Vector3 relativeVelocity { get; set; }
		public GameObject gameObject { get; set; }
		public Collider collider { get; set; }
		public ContactPoint[] contacts { get; set; }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		internal static void Reset() => touching.Clear();

		static List<Collider> All()
		{
			var list = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider))) if (c.enabled) list.Add(c);
			return list;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance) => Raycast(origin, direction, out hit, distance, -1);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask)
		{
			hit = new RaycastHit();
			Vector3 d = direction.normalized;
			float best = distance;
			bool found = false;
			foreach (Collider c in All())
			{
				// Trigger colliders are always skipped, while Unity's rays hit them by default.
				if (c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.Raycast(origin, d, best, out float k, out Vector3 n) && k <= best)
				{
					best = k; found = true;
					hit = new RaycastHit { point = origin + d * k, normal = n, distance = k, collider = c };
				}
			}
			return found;
		}

		internal static void Simulate(float dt)
		{
			var bodies = Object.FindObjectsOfType(typeof(Rigidbody));
			foreach (Rigidbody b in bodies) b.Integrate(dt);
			List<Collider> all = All();
			var now = new HashSet<(Collider, Collider)>();
			foreach (Rigidbody b in bodies)
				foreach (Collider mine in b.gameObject.GetComponentsInChildren<Collider>())
				{
					if (!mine.enabled || !mine.Bounds(out Vector3 c1, out float r1)) continue;
					foreach (Collider other in all)
					{
						if (other.attachedRigidbody == b || (!mine.isTrigger && !other.isTrigger && other.attachedRigidbody != null && other.attachedRigidbody.GetInstanceID() < b.GetInstanceID())) continue;
						// Overlap is judged on bounding spheres, so boxes can touch here before
						// their faces meet, while Unity tests the real shapes.
						if (!other.Bounds(out Vector3 c2, out float r2) || (c1 - c2).magnitude > r1 + r2) continue;
						var pair = (mine, other);
						now.Add(pair);
						// Only Enter messages are sent: pairs already touching are skipped, and no
						// Stay or Exit messages come, while Unity sends OnTriggerStay,
						// OnTriggerExit, OnCollisionStay and OnCollisionExit.
						if (touching.Contains(pair)) continue;
						if (mine.isTrigger || other.isTrigger)
						{
							Send(other.gameObject, "OnTriggerEnter", mine);
							Send(mine.gameObject, "OnTriggerEnter", other);
						}
						else
						{
							Vector3 rv = b.velocity - (other.attachedRigidbody != null ? other.attachedRigidbody.velocity : Vector3.zero);
							var contact = new[] { new ContactPoint { point = (c1 * r2 + c2 * r1) / Math.Max(1e-5f, r1 + r2), normal = (c1 - c2).normalized } };
							Send(mine.gameObject, "OnCollisionEnter", new Collision { relativeVelocity = rv, gameObject = other.gameObject, collider = other, contacts = contact });
							Send(other.gameObject, "OnCollisionEnter", new Collision { relativeVelocity = rv, gameObject = mine.gameObject, collider = mine, contacts = contact });
							if (mine.gameObject != b.gameObject) Send(b.gameObject, "OnCollisionEnter", new Collision { relativeVelocity = rv, gameObject = other.gameObject, collider = other, contacts = contact });
							Rigidbody ob = other.attachedRigidbody;
							if (ob != null && other.gameObject != ob.gameObject) Send(ob.gameObject, "OnCollisionEnter", new Collision { relativeVelocity = rv, gameObject = mine.gameObject, collider = mine, contacts = contact });
						}
					}
				}
			touching = now;
		}

		static void Send(GameObject g, string msg, object arg)
		{
			foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour m && m.enabled) Engine.Call(m, msg, arg);
		}
	}
}

// Stand-in for the Unity engine (UnityEngine): plain physics. Rigidbodies move by their velocity; box colliders are boxes turned
// with their transforms and sphere colliders spheres; overlaps give trigger and collision messages and push bodies apart.
// Raycasts, OverlapSphere and bounds use the world-space axis-aligned box around a turned box.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public float maxAngularVelocity { get; set; } = 7f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		public Vector3 centerOfMass { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		static Vector3 Change(Vector3 v, ForceMode mode, float m)
		{
			switch (mode)
			{
				case ForceMode.Force: return v * (Time.fixedDeltaTime / m);
				case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
				case ForceMode.Impulse: return v / m;
				default: return v;
			}
		}
		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		/// <summary>
		/// The velocity changes at once here. Unity collects added forces and applies them in its
		/// next physics step, so velocity read right after AddForce differs between the two.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode) { if (!isKinematic) velocity += Change(force, mode, mass); }
		public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
		// Torque is divided by the inertia of the first box or sphere collider of the body (its own axes), else by the mass.
		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			if (isKinematic) return;
			Vector3 local = transform.InverseTransformDirection(torque), i = Inertia();
			bool byInertia = mode == ForceMode.Force || mode == ForceMode.Impulse;
			float k = mode == ForceMode.Force || mode == ForceMode.Acceleration ? Time.fixedDeltaTime : 1f;
			// Angular velocity also changes at once here, rather than in Unity's next physics
			// step.
			angularVelocity += transform.TransformDirection(byInertia ? new Vector3(local.x / i.x, local.y / i.y, local.z / i.z) * k : local * k);
		}
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - transform.TransformPoint(centerOfMass), force), mode);
		}
		public Vector3 GetPointVelocity(Vector3 worldPoint) { return velocity + Vector3.Cross(angularVelocity, worldPoint - transform.TransformPoint(centerOfMass)); }

		Vector3 Inertia()
		{
			float m = Mathf.Max(mass, 1e-6f);
			BoxCollider box = GetComponentInChildren<BoxCollider>();
			if (box != null)
			{
				Vector3 s = Vector3.Scale(box.size, box.transform.lossyScale);
				return new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (m / 12f) + Vector3.one * 1e-6f;
			}
			SphereCollider sphere = GetComponentInChildren<SphereCollider>();
			float r = sphere != null ? sphere.radius : 0f;
			return r > 0f ? Vector3.one * (0.4f * m * r * r) : Vector3.one * m;
		}

		internal void Constrain()
		{
			RigidbodyConstraints c = constraints;
			Vector3 v = velocity, w = angularVelocity;
			if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
			if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
			if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
			if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
			if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
			if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
			velocity = v; angularVelocity = w;
		}

		internal void Integrate(float dt)
		{
			if (useGravity) velocity += Physics.gravity * dt;
			velocity *= Mathf.Max(0f, 1f - drag * dt);
			angularVelocity *= Mathf.Max(0f, 1f - angularDrag * dt);
			if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
			Constrain();
			transform.position += velocity * dt;
			float w = angularVelocity.magnitude;
			if (w > 1e-6f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get { return enabledSelf; } set { enabledSelf = value; } }
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent) { Rigidbody rb = t.gameObject.GetComponent<Rigidbody>(); if (rb != null) return rb; }
				return null;
			}
		}
		public Bounds bounds { get { Vector3 e = HalfSize(); return new Bounds(WorldCenter(), e * 2f); } }
		internal virtual bool IsSphere { get { return false; } }
		internal virtual Vector3 WorldCenter() { return transform.position; }
		internal virtual Vector3 HalfSize() { return Vector3.zero; }
		internal virtual Vector3 Extents() { return HalfSize(); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		internal override Vector3 WorldCenter() { return transform.TransformPoint(center); }
		// Half size along the box's own axes.
		internal override Vector3 Extents()
		{
			Vector3 s = transform.lossyScale;
			return new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f;
		}
		// Half size of the world-space axis-aligned box around the (possibly rotated) box.
		internal override Vector3 HalfSize()
		{
			Vector3 h = Extents();
			Quaternion q = transform.rotation;
			Vector3 r = q * Vector3.right, u = q * Vector3.up, f = q * Vector3.forward;
			return new Vector3(
				Mathf.Abs(r.x) * h.x + Mathf.Abs(u.x) * h.y + Mathf.Abs(f.x) * h.z,
				Mathf.Abs(r.y) * h.x + Mathf.Abs(u.y) * h.y + Mathf.Abs(f.y) * h.z,
				Mathf.Abs(r.z) * h.x + Mathf.Abs(u.z) * h.y + Mathf.Abs(f.z) * h.z);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override bool IsSphere { get { return true; } }
		internal override Vector3 WorldCenter() { return transform.TransformPoint(center); }
		internal override Vector3 HalfSize()
		{
			Vector3 s = transform.lossyScale;
			return Vector3.one * (radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))));
		}
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }       // points from the other collider towards this one
		public Collider thisCollider { get; internal set; }
		public Collider otherCollider { get; internal set; }
	}

	// What the receiver hit: the other collider, its body, the contact and the velocities before the contact was resolved.
	public class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
		public Vector3 relativeVelocity { get; internal set; }
		public Vector3 impactForceSum { get; internal set; }
		public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null; } }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		const float Skin = 0.01f;   // a contact lasts while the shapes stay this close
		static Dictionary<long, Collider[]> contacts = new Dictionary<long, Collider[]>();

		internal static void Clear() { contacts.Clear(); gravity = new Vector3(0f, -9.81f, 0f); }
		static long Key(Collider a, Collider b)
		{
			long x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x << 32) | (uint)y : (y << 32) | (uint)x;
		}

		// A collider as seen this step: world centre, half size of the axis-aligned box around it (a sphere's radius in every
		// component), and for a box its own unit axes and half size along them.
		sealed class Shape { public Collider c; public Rigidbody rb; public Vector3 center, half, ext; public Vector3[] axes; public bool sphere; }
		static List<Shape> Shapes()
		{
			List<Shape> list = new List<Shape>();
			foreach (GameObject go in EngineHost.SceneObjects())
				if (go.activeInHierarchy)
					foreach (Component comp in go.components)
					{
						Collider c = comp as Collider;
						if (c != null && c.enabledSelf && !c.destroyed)
						{
							Quaternion q = c.transform.rotation;
							list.Add(new Shape { c = c, rb = c.attachedRigidbody, center = c.WorldCenter(), half = c.HalfSize(), ext = c.Extents(), sphere = c.IsSphere,
								axes = new Vector3[] { q * Vector3.right, q * Vector3.up, q * Vector3.forward } });
						}
					}
			return list;
		}

		static bool Dynamic(Rigidbody rb) { return rb != null && !rb.isKinematic; }

		// Penetration depth (negative: apart by that much), the normal from b towards a, and a contact point.
		static float Overlap(Shape a, Shape b, out Vector3 normal, out Vector3 point)
		{
			if (b.sphere && !a.sphere) { float d = Overlap(b, a, out normal, out point); normal = -normal; return d; }
			Vector3 ca = a.center, cb = b.center, ea = a.half, eb = b.half;
			if (a.sphere && b.sphere)
			{
				Vector3 d = ca - cb; float dist = d.magnitude;
				normal = dist > 1e-6f ? d / dist : Vector3.up;
				point = cb + normal * eb.x;
				return ea.x + eb.x - dist;
			}
			if (a.sphere)
			{
				Vector3 q = Closest(b, ca), d = ca - q;
				float dist = d.magnitude;
				point = q;
				if (dist > 1e-6f) { normal = d / dist; return ea.x - dist; }
				return BoxAxis(b, ca - cb, b.ext + Vector3.one * ea.x, out normal);
			}
			point = (Closest(a, cb) + Closest(b, ca)) * 0.5f;
			return BoxBox(a, b, out normal);
		}
		// For box b and an offset p from its centre, within half sizes e along its axes: how deep p is inside, along the axis
		// where it is least deep.
		static float BoxAxis(Shape b, Vector3 p, Vector3 e, out Vector3 normal)
		{
			float depth = float.MaxValue; normal = Vector3.up;
			for (int i = 0; i < 3; i++)
			{
				float pi = Vector3.Dot(p, b.axes[i]), d = e[i] - Mathf.Abs(pi);
				if (d < depth) { depth = d; normal = pi >= 0f ? b.axes[i] : -b.axes[i]; }
			}
			return depth;
		}
		// The point of box s nearest to p.
		static Vector3 Closest(Shape s, Vector3 p)
		{
			Vector3 q = s.center, d = p - s.center;
			for (int i = 0; i < 3; i++)
				q += s.axes[i] * Mathf.Clamp(Vector3.Dot(d, s.axes[i]), -s.ext[i], s.ext[i]);
			return q;
		}
		// Two turned boxes, by separating axes (the six face normals and the nine edge crossings): the least overlap and
		// its axis from b towards a. Edge axes win only when clearly shallower than a face.
		static float BoxBox(Shape a, Shape b, out Vector3 normal)
		{
			Vector3 d = a.center - b.center;
			float depth = float.MaxValue, best = float.MaxValue;
			normal = Vector3.up;
			for (int k = 0; k < 15; k++)
			{
				Vector3 l = k < 3 ? a.axes[k] : k < 6 ? b.axes[k - 3] : Vector3.Cross(a.axes[(k - 6) / 3], b.axes[(k - 6) % 3]);
				float len = l.magnitude;
				if (len < 1e-3f) continue;
				l /= len;
				float dl = Vector3.Dot(d, l), o = Reach(a, l) + Reach(b, l) - Mathf.Abs(dl), score = k < 6 ? o : o + Skin;
				if (score < best) { best = score; depth = o; normal = dl >= 0f ? l : -l; }
			}
			return depth;
		}
		// Half the length of box s projected on the unit axis l.
		static float Reach(Shape s, Vector3 l)
		{
			return Mathf.Abs(Vector3.Dot(s.axes[0], l)) * s.ext.x + Mathf.Abs(Vector3.Dot(s.axes[1], l)) * s.ext.y + Mathf.Abs(Vector3.Dot(s.axes[2], l)) * s.ext.z;
		}

		static void Send(Collider c, string message, object arg)
		{
			List<GameObject> targets = new List<GameObject> { c.gameObject };
			Rigidbody rb = c.attachedRigidbody;
			if (rb != null && rb.gameObject != c.gameObject) targets.Add(rb.gameObject);
			EngineHost.Deliver(targets, message, arg, SendMessageOptions.DontRequireReceiver);
		}

		static Collision MakeCollision(Collider self, Collider other, Vector3 normalToSelf, Vector3 point, Vector3 relVel, Vector3 force)
		{
			return new Collision
			{
				collider = other, rigidbody = other.attachedRigidbody, relativeVelocity = relVel, impactForceSum = force,
				contacts = new ContactPoint[] { new ContactPoint { point = point, normal = normalToSelf, thisCollider = self, otherCollider = other } }
			};
		}

		// One physics step: move the bodies, then find the overlaps, resolve them and send the messages.
		internal static void Step(float dt)
		{
			foreach (GameObject go in new List<GameObject>(EngineHost.SceneObjects()))
			{
				// Only a Rigidbody on the object itself is moved, one step of velocity then
				// position each call. There is no sleeping or interpolation as in Unity, and
				// kinematic bodies move only when scripts move them.
				Rigidbody rb = go.activeInHierarchy ? go.GetComponent<Rigidbody>() : null;
				if (rb != null && !rb.isKinematic) rb.Integrate(dt);
			}
			List<Shape> all = Shapes();
			Dictionary<long, Collider[]> now = new Dictionary<long, Collider[]>();
			List<Action> messages = new List<Action>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					Shape sa = all[i], sb = all[j];
					Vector3 gap = sa.center - sb.center, reach = sa.half + sb.half;
					if (Mathf.Abs(gap.x) > reach.x + Skin || Mathf.Abs(gap.y) > reach.y + Skin || Mathf.Abs(gap.z) > reach.z + Skin) continue;
					Collider a = sa.c, b = sb.c;
					Rigidbody ra = sa.rb, rb = sb.rb;
					if ((ra == null && rb == null) || ra == rb) continue;
					long key = Key(a, b);
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !Dynamic(ra) && !Dynamic(rb)) continue;
					Vector3 n, p;
					float depth = Overlap(sa, sb, out n, out p);
					bool was = contacts.ContainsKey(key);
					if (depth <= (was && !trigger ? -Skin : 0f)) continue;
					now[key] = new Collider[] { a, b };
					if (trigger)
					{
						if (!was) messages.Add(() => { Send(a, "OnTriggerEnter", b); Send(b, "OnTriggerEnter", a); });
						continue;
					}
					Vector3 va = ra != null ? ra.GetPointVelocity(p) : Vector3.zero, vb = rb != null ? rb.GetPointVelocity(p) : Vector3.zero;
					float ia = Dynamic(ra) ? 1f / ra.mass : 0f, ib = Dynamic(rb) ? 1f / rb.mass : 0f;
					// Contacts are solved one pair at a time in a single pass. The overlap is
					// pushed out in proportion to inverse mass, and only the closing speed along
					// the normal is removed. No friction acts, unlike under Unity's default physic
					// material, and a contact never changes angular velocity.
					if (depth > 0f)
					{
						Vector3 push = n * (depth / (ia + ib));
						if (ia > 0f) ra.transform.position += push * ia;
						if (ib > 0f) rb.transform.position -= push * ib;
					}
					float vn = Vector3.Dot(va - vb, n), jn = 0f;
					if (vn < 0f)
					{
						jn = -vn / (ia + ib);
						if (ia > 0f) { ra.velocity += n * (jn * ia); ra.Constrain(); }
						if (ib > 0f) { rb.velocity -= n * (jn * ib); rb.Constrain(); }
					}
					Vector3 force = n * (jn / dt);
					// Only the first step of a contact sends OnCollisionEnter, and it carries a
					// single contact point. OnCollisionStay and OnCollisionExit are never sent,
					// whereas Unity sends them while a contact lasts and when it ends.
					if (was) continue;
					Collision ca = MakeCollision(a, b, n, p, va - vb, force), cb = MakeCollision(b, a, -n, p, vb - va, -force);
					messages.Add(() => { Send(a, "OnCollisionEnter", ca); Send(b, "OnCollisionEnter", cb); });
				}
			foreach (KeyValuePair<long, Collider[]> ended in contacts)
			{
				Collider a = ended.Value[0], b = ended.Value[1];
				// Triggers get only Enter and Exit messages here. Unity also sends OnTriggerStay
				// every step while the overlap lasts.
				if (!now.ContainsKey(ended.Key) && a && b && (a.isTrigger || b.isTrigger)) messages.Add(() => { Send(a, "OnTriggerExit", b); Send(b, "OnTriggerExit", a); });
			}
			contacts = now;
			foreach (Action m in messages) m();
		}

		// The nearest collider (in the layer mask) that the ray enters within maxDistance; a ray starting inside a collider misses it.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			Vector3 dir = direction.normalized;
			float best = maxDistance;
			bool hit = false;
			foreach (Shape s in Shapes())
			{
				Collider c = s.c;
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Vector3 cc = s.center, e = s.half, n;
				float t;
				if (s.sphere)
				{
					Vector3 o = origin - cc;
					float bq = Vector3.Dot(o, dir), cq = o.sqrMagnitude - e.x * e.x, disc = bq * bq - cq;
					if (cq <= 0f || disc < 0f) continue;
					t = -bq - Mathf.Sqrt(disc);
					n = (origin + dir * t - cc).normalized;
				}
				else
				{
					float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
					n = Vector3.zero;
					bool miss = false;
					for (int i = 0; i < 3 && !miss; i++)
					{
						float lo = cc[i] - e[i], hi = cc[i] + e[i];
						if (Mathf.Abs(dir[i]) < 1e-9f) { miss = origin[i] < lo || origin[i] > hi; continue; }
						float t1 = (lo - origin[i]) / dir[i], t2 = (hi - origin[i]) / dir[i];
						float near = Mathf.Min(t1, t2), far = Mathf.Max(t1, t2);
						if (near > tmin) { tmin = near; n = Vector3.zero; n[i] = dir[i] > 0f ? -1f : 1f; }
						tmax = Mathf.Min(tmax, far);
						miss = tmin > tmax;
					}
					if (miss || tmin < 0f) continue;
					t = tmin;
				}
				if (t < 0f || t > best) continue;
				best = t;
				hit = true;
				hitInfo = new RaycastHit { point = origin + dir * t, normal = n, distance = t, collider = c };
			}
			return hit;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			List<Collider> found = new List<Collider>();
			foreach (Shape s in Shapes())
			{
				Vector3 q = s.sphere ? s.center : Vector3.Max(s.center - s.half, Vector3.Min(s.center + s.half, position));
				if ((position - q).magnitude <= radius + (s.sphere ? s.half.x : 0f)) found.Add(s.c);
			}
			return found.ToArray();
		}
	}
}

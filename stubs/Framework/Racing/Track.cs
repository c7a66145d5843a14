// Replacement for the studio framework's racing part: the race manager, the track (branches of a road
// centre line, built from BranchNode objects whose child Transforms are the centre-line points) and its tokens.
// Track positions are metres along the track from its first point; the transversal is -1..1 of the half
// width, positive to the right of the driving direction.
using System;
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Math;

// Race-wide registry: the level's track (a Track registers itself in Awake) and the racing cars
// (every VehicleRaceData registers itself in Awake, traffic does not).
public class RacingManager
{
	static RacingManager instance;
	public static RacingManager Instance { get { if (instance == null) instance = new RacingManager(); return instance; } }

	public Track track;
	public List<VehicleRaceData> vehicles = new List<VehicleRaceData>();
}

// A stretch of road: one segment between two centre-line points of a branch.
public class Token
{
	public enum TokenType { Straight, Curve }

	public TokenType type;
	public float width;		// full road width, metres
	public int curveDir;	// 1 bends right, -1 bends left, 0 straight
}

// One road of the track: a centre-line polyline with a width. Ordered by startLength.
public class TrackBranch : IComparable<TrackBranch>, IComparable
{
	public float startLength;	// track position of the first point
	public int mask = 1;		// bit 1: main branch (gets traffic)
	public float width = 16f;
	public Token[] tokens = new Token[0];

	Vector3[] points = new Vector3[0];
	Vector3[] tangents;		// per point, mean of the neighbouring segments
	float[] dist;			// distance along the branch at each point

	public float Length { get { return points.Length < 2 ? 0f : dist[dist.Length - 1]; } }

	public int CompareTo(TrackBranch other) { return startLength.CompareTo(other.startLength); }
	int IComparable.CompareTo(object other) { return CompareTo((TrackBranch)other); }

	public void SetPoints(List<Vector3> pts, float roadWidth)
	{
		width = roadWidth;
		points = pts.ToArray();
		int n = points.Length;
		dist = new float[n];
		tangents = new Vector3[n];
		tokens = new Token[Mathf.Max(0, n - 1)];
		if (n < 2)
			return;
		Vector3[] dirs = new Vector3[n - 1];
		for (int i = 0; i < n - 1; i++)
		{
			Vector3 d = points[i + 1] - points[i];
			dist[i + 1] = dist[i] + d.magnitude;
			dirs[i] = d.normalized;
		}
		for (int i = 0; i < n; i++)
			tangents[i] = (dirs[Mathf.Max(i - 1, 0)] + dirs[Mathf.Min(i, n - 2)]).normalized;
		for (int i = 0; i < n - 1; i++)
		{
			// mean turn at the two ends of the segment, per metre: radius under 1 km counts as a curve
			float turn = (i > 0 ? Turn(dirs[i - 1], dirs[i]) : 0f) + (i < n - 2 ? Turn(dirs[i], dirs[i + 1]) : 0f);
			float k = turn * 0.5f / Mathf.Max(dist[i + 1] - dist[i], 0.01f);
			Token t = new Token();
			t.width = width;
			t.type = Mathf.Abs(k) > 0.001f ? Token.TokenType.Curve : Token.TokenType.Straight;
			t.curveDir = t.type == Token.TokenType.Curve ? (k > 0f ? 1 : -1) : 0;
			tokens[i] = t;
		}
	}

	// signed heading change in radians from a to b on the ground plane, positive turning right
	static float Turn(Vector3 a, Vector3 b)
	{
		return Mathf.Atan2(a.z * b.x - a.x * b.z, a.x * b.x + a.z * b.z);
	}

	// centre point, unit tangent and right vector at s metres from the first point
	// (before the first or past the last point the end segments are extended)
	public int Sample(float s, out Vector3 centre, out Vector3 tangent, out Vector3 right)
	{
		int i = Segment(s);
		float len = dist[i + 1] - dist[i];
		float t = len > 0f ? (s - dist[i]) / len : 0f;
		centre = points[i] + (points[i + 1] - points[i]) * t;
		tangent = Vector3.Lerp(tangents[i], tangents[i + 1], Mathf.Clamp01(t)).normalized;
		right = new Vector3(tangent.z, 0f, -tangent.x).normalized;
		return i;
	}

	int Segment(float s)
	{
		int lo = 0, hi = points.Length - 2;
		while (lo < hi)
		{
			int mid = (lo + hi + 1) / 2;
			if (dist[mid] <= s) lo = mid; else hi = mid - 1;
		}
		return lo;
	}

	// distance along the branch of the centre-line point nearest to p; sqrDist its squared distance
	// (the end segments run on past an open end, where no other branch continues the road)
	public float Project(Vector3 p, bool openStart, bool openEnd, out float sqrDist)
	{
		float best = 0f;
		sqrDist = float.MaxValue;
		for (int i = 0; i < points.Length - 1; i++)
		{
			Vector3 d = points[i + 1] - points[i];
			float len2 = d.sqrMagnitude;
			float t = len2 > 0f ? Vector3.Dot(p - points[i], d) / len2 : 0f;
			if (t < 0f && (i > 0 || !openStart)) t = 0f;
			if (t > 1f && (i < points.Length - 2 || !openEnd)) t = 1f;
			float sq = (p - (points[i] + d * t)).sqrMagnitude;
			if (sq < sqrDist)
			{
				sqrDist = sq;
				best = dist[i] + t * Mathf.Sqrt(len2);
			}
		}
		return best;
	}
}

// A branch of the track: its child Transforms, in order, are the centre-line points.
public class BranchNode : MonoBehaviour
{
	public float width = 16f;		// full road width, metres
	public int mask = 1;			// bit 1: main branch with traffic
	public float startLength = -1f;	// track position of the first point; below 0: where the previous branch ends

	TrackBranch branch;
	public TrackBranch Branch { get { return branch; } }

	public void Build(float autoStart)
	{
		if (branch == null)
			branch = new TrackBranch();
		List<Vector3> pts = new List<Vector3>();
		foreach (Transform child in transform)
			pts.Add(child.position);
		branch.SetPoints(pts, width);
		branch.mask = mask;
		branch.startLength = startLength >= 0f ? startLength : autoStart;
	}
}

// The track object: BranchNode children describe the road.
public class Track : MonoBehaviour
{
	[NonSerialized] public List<TrackBranch> branches = new List<TrackBranch>();
	float length;
	int version;	// counts builds, so projections made before a rebuild are redone

	public float Length { get { EnsureBuilt(); return length; } }
	public int Version { get { return version; } }

	void Awake()
	{
		RacingManager.Instance.track = this;
	}

	void OnDestroy()
	{
		if (RacingManager.Instance.track == this)
			RacingManager.Instance.track = null;
	}

	// Collects the branches from the BranchNode components under the track, in hierarchy order.
	public void Build()
	{
		branches.Clear();
		float end = 0f;
		foreach (BranchNode node in GetComponentsInChildren<BranchNode>())
		{
			node.Build(end);
			if (node.Branch.Length <= 0f)
				continue;
			branches.Add(node.Branch);
			end = Mathf.Max(end, node.Branch.startLength + node.Branch.Length);
		}
		length = end;
		version++;
	}

	void EnsureBuilt()
	{
		if (version == 0)
			Build();
	}

	// Track positions start at the first point of the first branch.
	public float GetStartOffset()
	{
		return 0f;
	}

	// World point at track position pos (metres) on the branch, transversal trasv (-1..1 of the half
	// width, positive right), and the unit tangent there. Past the branch's ends it continues on the
	// branch (of the mask) that holds pos, else along the branch's end segments.
	public void EvaluateAt(TrackBranch branch, float pos, float trasv, int branchesMask, ref DALTETECVector3 position, ref DALTETECVector3 tangent)
	{
		EnsureBuilt();
		pos -= GetStartOffset();
		if (branch == null || pos < branch.startLength || pos > branch.startLength + branch.Length)
			branch = FindBranch(pos, branchesMask) ?? branch;
		if (branch == null || branch.Length <= 0f)
			return;
		Vector3 c, t, r;
		branch.Sample(pos - branch.startLength, out c, out t, out r);
		position = c + r * (trasv * branch.width * 0.5f);
		tangent = t;
	}

	public TrackBranch FindBranch(float pos, int branchesMask)
	{
		TrackBranch any = null;
		foreach (TrackBranch b in branches)
		{
			if (pos < b.startLength || pos > b.startLength + b.Length)
				continue;
			if ((b.mask & branchesMask) != 0)
				return b;
			if (any == null)
				any = b;
		}
		return any;
	}

	// whether another branch than b holds track position pos
	bool Continues(TrackBranch b, float pos)
	{
		foreach (TrackBranch other in branches)
			if (other != b && pos >= other.startLength && pos <= other.startLength + other.Length)
				return true;
		return false;
	}

	// Projects a world point onto the nearest branch of the mask (any branch if none matches).
	public bool Project(Vector3 p, int branchesMask, out TrackBranch branch, out float trackPos, out float trasv, out Token token, out Vector3 tangent)
	{
		EnsureBuilt();
		branch = null; trackPos = 0f; trasv = 0f; token = null; tangent = Vector3.forward;
		float best = float.MaxValue, s = 0f;
		for (int pass = 0; pass < 2 && branch == null; pass++)
		{
			foreach (TrackBranch b in branches)
			{
				if (pass == 0 && (b.mask & branchesMask) == 0)
					continue;
				float sq;
				float bs = b.Project(p, !Continues(b, b.startLength), !Continues(b, b.startLength + b.Length), out sq);
				if (sq < best)
				{
					best = sq;
					branch = b;
					s = bs;
				}
			}
		}
		if (branch == null)
			return false;
		Vector3 c, r;
		int seg = branch.Sample(s, out c, out tangent, out r);
		trackPos = branch.startLength + s + GetStartOffset();
		trasv = Vector3.Dot(p - c, r) / (branch.width * 0.5f);
		token = branch.tokens[seg];
		return true;
	}
}

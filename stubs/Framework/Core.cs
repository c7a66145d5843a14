// Replacement for the studio framework: small core pieces - CoreUtils, DALTETEC.Core.Asserts, DepthOfField,
// DALTETEC.VFX.Polyline (skid-mark strip), SBS.Core.StringUtils, SBS.Math.SBSMath, and the framework
// namespaces that the scripts only name in `using` lines.
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Math;

public static class CoreUtils
{
	// A path relative to the game's folder (Application.dataPath); there is no server.
	public static string GetFullPath(string relativePath)
	{
		return System.IO.Path.Combine(Application.dataPath, relativePath);
	}
}

// Image effect on the camera: holds what the scripts set (nothing is rendered here).
public class DepthOfField : MonoBehaviour
{
	public Transform focalPoint;
	public float strength;
}

namespace DALTETEC.Core
{
	public static class Asserts
	{
		public static void Assert(bool condition)
		{
			if (!condition)
				Debug.LogError("Assertion failed\n" + new System.Diagnostics.StackTrace(1, true));
		}
	}
}

namespace DALTETEC.Core.FSM { }
namespace DALTETEC.Constants { }
namespace DALTETEC.Utils { }

namespace DALTETEC.VFX
{
	// A strip of points (e.g. a skid mark) of at most maxPoints; the oldest points go first.
	// Flush() turns the points into the mesh's vertices (two per point, width apart).
	public class Polyline
	{
		public struct Point
		{
			public DALTETECVector3 point, tangent, normal;
			public float width, u0, u1, v;
			public bool isFirst;
		}

		public float minDistBetweenPoints;
		public float minTimeBetweenPoints;

		List<Point> points = new List<Point>();
		int maxPoints;
		float length, lastTime = float.MinValue;
		Mesh mesh;

		public Polyline(string name, int maxPoints, Point initialPoint)
		{
			this.maxPoints = maxPoints < 1 ? 1 : maxPoints;
			mesh = new Mesh();
			mesh.name = name;
			points.Add(initialPoint);
		}

		public Mesh Mesh { get { return mesh; } }
		public float Length { get { return length; } }
		public int Count { get { return points.Count; } }

		public Point Back
		{
			get { return points[points.Count - 1]; }
			set
			{
				length -= Segment(points.Count - 1);
				points[points.Count - 1] = value;
				length += Segment(points.Count - 1);
			}
		}

		// false when the point is too close (in distance or time) to the last one and was not appended
		public bool AddPoint(Point p)
		{
			float now = TimeManager.Instance.MasterSource.TotalTime;
			if (!p.isFirst && points.Count > 0)
			{
				if ((p.point - Back.point).magnitude < minDistBetweenPoints || now - lastTime < minTimeBetweenPoints)
					return false;
			}
			points.Add(p);
			length += Segment(points.Count - 1);
			if (points.Count > maxPoints)
			{
				length -= Segment(1);
				points.RemoveAt(0);
			}
			lastTime = now;
			return true;
		}

		// length of the piece that ends at point i (a point starting a new mark has none)
		float Segment(int i)
		{
			if (i <= 0 || points[i].isFirst) return 0f;
			return (points[i].point - points[i - 1].point).magnitude;
		}

		public void Flush()
		{
			Vector3[] vertices = new Vector3[points.Count * 2];
			for (int i = 0; i < points.Count; i++)
			{
				Point p = points[i];
				DALTETECVector3 side = DALTETECVector3.Cross(p.normal, p.tangent);
				side.Normalize();
				side = side * (p.width * 0.5f);
				vertices[i * 2] = p.point - side;
				vertices[i * 2 + 1] = p.point + side;
			}
			mesh.vertices = vertices;
		}
	}
}

namespace SBS.Core
{
	public static class StringUtils
	{
		// The callers pass seconds (gameplay time, time-limit targets): "MM:SS", with hundredths "MM:SS.cc".
		public static string MillisecondsToTime(this float time, bool hundredths = false)
		{
			if (time < 0f) time = 0f;
			int cs = (int)(time * 100f + 0.5f);
			if (!hundredths) cs = (int)time * 100;
			int minutes = cs / 6000, seconds = cs / 100 % 60;
			string s = minutes.ToString("00") + ":" + seconds.ToString("00");
			return hundredths ? s + "." + (cs % 100).ToString("00") : s;
		}
	}
}

namespace SBS.Math
{
	public static class SBSMath
	{
		public static float Floor(float f) { return (float)global::System.Math.Floor(f); }
	}
}

namespace SBS.Events { }
namespace SBS.System { }

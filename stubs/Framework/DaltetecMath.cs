// Replacement for the studio framework (DALTETEC.Math): vector, quaternion, matrix, math and easing helpers.
// Conventions follow Unity's (left-handed, y up, z forward): AngleAxis and Angle work in degrees,
// Vector3.Rotate and the trigonometry in radians.
using UnityEngine;

namespace DALTETEC.Math
{
	public struct DALTETECVector3
	{
		public float x, y, z;

		public DALTETECVector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static DALTETECVector3 zero { get { return new DALTETECVector3(0f, 0f, 0f); } }
		public static DALTETECVector3 up { get { return new DALTETECVector3(0f, 1f, 0f); } }
		public static DALTETECVector3 down { get { return new DALTETECVector3(0f, -1f, 0f); } }
		public static DALTETECVector3 right { get { return new DALTETECVector3(1f, 0f, 0f); } }
		public static DALTETECVector3 forward { get { return new DALTETECVector3(0f, 0f, 1f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)System.Math.Sqrt(x * x + y * y + z * z); } }
		public DALTETECVector3 normalized { get { DALTETECVector3 v = this; v.Normalize(); return v; } }

		public void Normalize()
		{
			float m = magnitude;
			if (m > DALTETECMath.Epsilon) { x /= m; y /= m; z /= m; }
			else { x = 0f; y = 0f; z = 0f; }
		}

		public void IncrementBy(DALTETECVector3 v) { x += v.x; y += v.y; z += v.z; }

		public static float Dot(DALTETECVector3 a, DALTETECVector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

		public static DALTETECVector3 Cross(DALTETECVector3 a, DALTETECVector3 b)
		{
			return new DALTETECVector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		// angle between the two directions, in degrees
		public static float Angle(DALTETECVector3 from, DALTETECVector3 to)
		{
			float d = from.magnitude * to.magnitude;
			if (d < DALTETECMath.Epsilon) return 0f;
			float c = Dot(from, to) / d;
			if (c > 1f) c = 1f; else if (c < -1f) c = -1f;
			return (float)System.Math.Acos(c) * DALTETECMath.ToDegrees;
		}

		// rotates v about axis by angle radians
		public static DALTETECVector3 Rotate(DALTETECVector3 v, DALTETECVector3 axis, float angle)
		{
			DALTETECQuaternion q = new DALTETECQuaternion(0f, 0f, 0f, 1f);
			q.SetAngleAxis(angle * DALTETECMath.ToDegrees, axis);
			return q * v;
		}

		public static DALTETECVector3 operator +(DALTETECVector3 a, DALTETECVector3 b) { return new DALTETECVector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static DALTETECVector3 operator +(DALTETECVector3 a, Vector3 b) { return new DALTETECVector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static DALTETECVector3 operator +(Vector3 a, DALTETECVector3 b) { return new DALTETECVector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static DALTETECVector3 operator -(DALTETECVector3 a, DALTETECVector3 b) { return new DALTETECVector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static DALTETECVector3 operator -(DALTETECVector3 a, Vector3 b) { return new DALTETECVector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static DALTETECVector3 operator -(Vector3 a, DALTETECVector3 b) { return new DALTETECVector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static DALTETECVector3 operator -(DALTETECVector3 a) { return new DALTETECVector3(-a.x, -a.y, -a.z); }
		public static DALTETECVector3 operator *(DALTETECVector3 a, float s) { return new DALTETECVector3(a.x * s, a.y * s, a.z * s); }
		public static DALTETECVector3 operator *(float s, DALTETECVector3 a) { return new DALTETECVector3(a.x * s, a.y * s, a.z * s); }
		public static DALTETECVector3 operator /(DALTETECVector3 a, float s) { return new DALTETECVector3(a.x / s, a.y / s, a.z / s); }

		public static implicit operator Vector3(DALTETECVector3 v) { return new Vector3(v.x, v.y, v.z); }
		public static implicit operator DALTETECVector3(Vector3 v) { return new DALTETECVector3(v.x, v.y, v.z); }

		public override string ToString() { return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ", " + z.ToString("F2") + ")"; }
	}

	public struct DALTETECQuaternion
	{
		public float x, y, z, w;

		public DALTETECQuaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static DALTETECQuaternion identity { get { return new DALTETECQuaternion(0f, 0f, 0f, 1f); } }

		// angle in degrees, as Unity's Quaternion.AngleAxis; the rotations are computed by the engine's Quaternion
		public static DALTETECQuaternion AngleAxis(float angle, DALTETECVector3 axis) { return (DALTETECQuaternion)Quaternion.AngleAxis(angle, axis); }

		public void SetAngleAxis(float angle, DALTETECVector3 axis) { this = AngleAxis(angle, axis); }

		public void Normalize()
		{
			float m = (float)System.Math.Sqrt(x * x + y * y + z * z + w * w);
			if (m > DALTETECMath.Epsilon) { x /= m; y /= m; z /= m; w /= m; }
			else { x = 0f; y = 0f; z = 0f; w = 1f; }
		}

		public void Rotate(DALTETECVector3 v, out DALTETECVector3 result) { result = this * v; }

		public static DALTETECQuaternion Slerp(DALTETECQuaternion a, DALTETECQuaternion b, float t) { return (DALTETECQuaternion)Quaternion.Slerp((Quaternion)a, (Quaternion)b, t); }

		public static DALTETECQuaternion operator *(DALTETECQuaternion a, DALTETECQuaternion b) { return (DALTETECQuaternion)((Quaternion)a * (Quaternion)b); }

		public static DALTETECVector3 operator *(DALTETECQuaternion q, DALTETECVector3 v) { return (Quaternion)q * (Vector3)v; }

		public static explicit operator Quaternion(DALTETECQuaternion q) { return new Quaternion(q.x, q.y, q.z, q.w); }
		public static explicit operator DALTETECQuaternion(Quaternion q) { return new DALTETECQuaternion(q.x, q.y, q.z, q.w); }
	}

	// Rigid transform kept as three axes (the rotation's columns) and a position.
	public struct DALTETECMatrix4x4
	{
		DALTETECVector3 x, y, z, p;
		bool hasAxes;

		public DALTETECVector3 xAxis { get { return hasAxes ? x : DALTETECVector3.right; } set { Init(); x = value; } }
		public DALTETECVector3 yAxis { get { return hasAxes ? y : DALTETECVector3.up; } set { Init(); y = value; } }
		public DALTETECVector3 zAxis { get { return hasAxes ? z : DALTETECVector3.forward; } set { Init(); z = value; } }
		public DALTETECVector3 position { get { return p; } set { p = value; } }

		void Init()
		{
			if (hasAxes) return;
			x = DALTETECVector3.right; y = DALTETECVector3.up; z = DALTETECVector3.forward; hasAxes = true;
		}

		public DALTETECQuaternion rotation
		{
			get { return (DALTETECQuaternion)Quaternion.FromBasis(xAxis, yAxis, zAxis); }
			set
			{
				hasAxes = true;
				x = value * DALTETECVector3.right; y = value * DALTETECVector3.up; z = value * DALTETECVector3.forward;
			}
		}

		public DALTETECVector3 MultiplyVector(DALTETECVector3 v) { return xAxis * v.x + yAxis * v.y + zAxis * v.z; }
		public DALTETECVector3 MultiplyPoint(DALTETECVector3 v) { return MultiplyVector(v) + p; }

		public static DALTETECVector3 operator *(DALTETECMatrix4x4 m, DALTETECVector3 v) { return m.MultiplyPoint(v); }
	}

	public static class DALTETECMath
	{
		public const float PI = 3.14159265f;
		public const float Epsilon = 1e-6f;
		public const float SqrEpsilon = 1e-12f;
		public const float ToDegrees = 180f / PI;
		public const float ToRadians = PI / 180f;

		public static float Abs(float f) { return f < 0f ? -f : f; }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static float Sin(float f) { return (float)System.Math.Sin(f); }
		public static float Cos(float f) { return (float)System.Math.Cos(f); }
		public static float Atan2(float y, float x) { return (float)System.Math.Atan2(y, x); }
		public static float Pow(float f, float p) { return (float)System.Math.Pow(f, p); }
	}

	// Robert Penner's easing: t = elapsed, b = start value, c = change, d = duration
	public static class DALTETECEasing
	{
		public static float EaseInOutQuad(float t, float b, float c, float d)
		{
			if (d <= 0f) return b + c;
			t /= d * 0.5f;
			if (t < 1f) return c * 0.5f * t * t + b;
			t -= 1f;
			return -c * 0.5f * (t * (t - 2f) - 1f) + b;
		}
	}
}

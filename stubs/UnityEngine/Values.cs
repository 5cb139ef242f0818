// A plain stand-in for the Unity engine, not the engine: the vectors, rotations and animation clips
// that the project's scripts call. The math is handed on to System.Numerics.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Numerics = System.Numerics;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		internal Vector3(Numerics.Vector3 value) : this(value.X, value.Y, value.Z) { }

		internal Numerics.Vector3 AsNumerics => new Numerics.Vector3(x, y, z);

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.AsNumerics + b.AsNumerics);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.AsNumerics - b.AsNumerics);

		/// <summary>
		/// One step of Time.deltaTime toward target, as a critically damped spring that settles in
		/// about smoothTime; velocity carries over between calls, and the target is never passed.
		/// </summary>
		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime) =>
			new Vector3(
				Damp(current.x, target.x, ref currentVelocity.x, smoothTime),
				Damp(current.y, target.y, ref currentVelocity.y, smoothTime),
				Damp(current.z, target.z, ref currentVelocity.z, smoothTime));

		static float Damp(float current, float target, ref float velocity, float smoothTime)
		{
			// x(t) = (x0 + (v0 + w x0) t) e^(-w t) solves x'' = -2 w x' - w^2 x.
			float omega = 2f / smoothTime, offset = current - target;
			float drive = (velocity + omega * offset) * Time.deltaTime;
			float decay = MathF.Exp(-omega * Time.deltaTime);
			float next = (offset + drive) * decay;
			velocity = (velocity - omega * drive) * decay;
			if (next * offset < 0)
			{
				next = 0;
				velocity = 0;
			}
			return target + next;
		}

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		internal Quaternion(Numerics.Quaternion value)
		{
			x = value.X;
			y = value.Y;
			z = value.Z;
			w = value.W;
		}

		internal Numerics.Quaternion AsNumerics => new Numerics.Quaternion(x, y, z, w);

		public static Quaternion identity => new Quaternion(Numerics.Quaternion.Identity);

		/// <summary>For a host building a scene: degrees about z, then x, then y.</summary>
		public static Quaternion Euler(float x, float y, float z) =>
			new Quaternion(Numerics.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180, x * MathF.PI / 180, z * MathF.PI / 180));
	}

	/// <summary>A straight line between two keys, held at their values outside them.</summary>
	public class AnimationCurve
	{
		float startTime, startValue;
		internal float endTime;
		float endValue;

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
			new AnimationCurve { startTime = timeStart, startValue = valueStart, endTime = timeEnd, endValue = valueEnd };

		public float Evaluate(float time) =>
			startValue + (endValue - startValue) * Math.Clamp((time - startTime) / (endTime - startTime), 0, 1);
	}

	/// <summary>Curves on the local position of transforms at paths under the object it samples.</summary>
	public class AnimationClip
	{
		readonly List<(string path, string property, AnimationCurve curve)> curves = new List<(string, string, AnimationCurve)>();

		/// <summary>The time of the latest key.</summary>
		public float length => curves.Select(c => c.curve.endTime).DefaultIfEmpty().Max();

		/// <summary>For a host giving the clip something to play: "localPosition.x", ".y" or ".z" of a Transform.</summary>
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) =>
			curves.Add((relativePath, propertyName, curve));

		/// <summary>Sets each curve's value at that time on the transform at its path ("" is the object itself).</summary>
		public void SampleAnimation(GameObject go, float time)
		{
			foreach (var (path, property, curve) in curves)
			{
				var target = path == "" ? go.transform : go.transform.Find(path);
				if (target == null)
					continue;
				var value = target.localPosition;
				switch (property[property.Length - 1])
				{
				case 'x': value.x = curve.Evaluate(time); break;
				case 'y': value.y = curve.Evaluate(time); break;
				default: value.z = curve.Evaluate(time); break;
				}
				target.localPosition = value;
			}
		}
	}
}

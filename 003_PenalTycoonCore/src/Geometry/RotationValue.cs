/*
 * Rotation held as one of four quarter-turn modes or a custom angle in radians. Setting Angle
 * normalizes it into [-PI, PI] and picks the matching mode, while reading it derives radians from
 * the mode. Implicit conversions let modes and floats stand in for a RotationValue.
 */
using System;

namespace PenalTycoon.Core.Geometry
{
	public class RotationValue
	{
		public RotationMode Mode;
		private float _angle;	// [-PI, PI]
		public float Angle
		{
			get => Mode switch
			{
				RotationMode.None => 0,
				RotationMode.Rotate90 => MathF.PI / 2,
				RotationMode.Rotate180 => MathF.PI,
				RotationMode.Rotate270 => -MathF.PI / 2,
				RotationMode.Custom => _angle,
				_ => 0,
			};
			set
			{
				_angle = NormalizeAngle(value);
				// Exact float matches only: PI/2 gives Rotate90, both PI and -PI give Rotate180,
				// and 1.0 gives Custom.
				switch (_angle)
				{
					case 0:
						Mode = RotationMode.None;
						break;
					case MathF.PI / 2:
						Mode = RotationMode.Rotate90;
						break;
					case MathF.PI:
					case -MathF.PI:
						Mode = RotationMode.Rotate180;
						break;
					case -MathF.PI / 2:
						Mode = RotationMode.Rotate270;
						break;
					default:
						Mode = RotationMode.Custom;
						break;
				}
			}
		}

		private static float NormalizeAngle(float angle)
		{
			if (angle >= -MathF.PI && angle <= MathF.PI)
			{
				return angle;
			}
			// Shifts into [0, 2PI) and back: 4 gives (4+PI)%2PI ≈ 0.858, minus PI ≈ -2.283, which
			// is 4-2PI.
			angle = (angle + MathF.PI) % (2 * MathF.PI);
			// C# % keeps the dividend's sign, so -4 gives ≈ -0.858 here and needs 2PI added.
			if (angle < 0)
			{
				angle += 2 * MathF.PI;
			}
			return angle - MathF.PI;
		}

		public enum RotationMode
		{
			None,
			Rotate90,
			Rotate180,
			Rotate270,
			Custom
		}

		public RotationValue(RotationMode rotationMode = RotationMode.None)
		{
			if (rotationMode == RotationMode.Custom)
			{
				throw new ArgumentException("Cannot initialize RotationValue with Custom mode. Use the other construcor to set a custom angle.");
			}
			this.Mode = rotationMode;
		}
		public RotationValue(float angle)
		{
			this.Angle = angle;
		}
		public RotationValue(RotationValue other)
		{
			this.Mode = other.Mode;
			this._angle = other._angle;
		}

		public static implicit operator RotationValue(RotationMode rotationMode) => new RotationValue(rotationMode);
		public static implicit operator RotationValue(float angle) => new RotationValue(angle);
		public static implicit operator float(RotationValue rotation) => rotation.Angle;
	}
}

/*
 * Serializable description of one door: its room-local position, facing, size and in/out role.
 * IsSame compares position and facing, and can first shift this door by an integer offset. The
 * other helpers map a facing to its unit vector or to its opposite facing.
 */
using System;
using UnityEngine;

namespace Magic.Generator
{
	[System.Serializable]
	public class DoorData
	{
		public enum DoorInOut
		{
			Both,
			In,
			Out,
			None
		}

		public Vector2 localPosition;
		public Door.Orientation orientation;

		public int size;

		public DoorInOut doorInOut;

		public bool IsSame(DoorData other)
		{
			return this.localPosition == other.localPosition && this.orientation == other.orientation;
		}

		public bool IsSame(DoorData other, Vector2Int offset)
		{
			// Example: this door at (1, 0) with offset (2, 3) matches another at (3, 3) with the
			// same facing; Unity's Vector2 equality tolerates tiny float differences.
			return this.localPosition + offset == other.localPosition && this.orientation == other.orientation;
		}

		public Vector2 GetOrientationVector()
		{
			switch (orientation)
			{
				case Door.Orientation.up:
					return Vector2.up;
				case Door.Orientation.down:
					return Vector2.down;
				case Door.Orientation.left:
					return Vector2.left;
				case Door.Orientation.right:
					return Vector2.right;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public static Door.Orientation GetOpposedOrientation(Door.Orientation or)
		{
			switch (or)
			{
				case Door.Orientation.up:
					return Door.Orientation.down;
				case Door.Orientation.down:
					return Door.Orientation.up;
				case Door.Orientation.left:
					return Door.Orientation.right;
				case Door.Orientation.right:
					return Door.Orientation.left;
			}

			// Only reached for undefined enum values, which map to down.
			return Door.Orientation.down;
		}
	}
}

/*
 * Marks a door point on a room object. GetData turns the door's local position plus a link offset,
 * and its facing, into a serializable DoorData. DisableRoom tints the debug sprite red and turns
 * on a replacement object, each only if it is assigned. In the editor, a green gizmo arrow shows
 * the facing.
 */
using System;
using Magic.Helpers;
using UnityEngine;

namespace Magic.Generator
{
	public class Door : MonoBehaviour
	{
		public enum Orientation
		{
			up,
			down,
			left,
			right
		}

		public Vector2 offsetLinkOtherDoors;
		public Orientation orientation;

		public GameObject toEnableOnDisableDoor;

		[Header("Debug")]
		public SpriteRenderer myRend;


		public DoorData GetData()
		{
			DoorData data = new DoorData();
			// The cast drops z, so local position (3, 0, 1) with offset (0.5, 0) gives (3.5, 0).
			data.localPosition = (Vector2) this.transform.localPosition + offsetLinkOtherDoors; //offsetLinkOtherDoor
			data.orientation = orientation;
			return data;
		}


		public void OnDrawGizmos()
		{
			DrawArrow.ForGizmo(this.transform.position, GetDirection(), Color.green, .25f, 20f);

		}

		public void DisableRoom()
		{
			if (this.myRend)
			{
				this.myRend.color = Color.red;
			}

			if (this.toEnableOnDisableDoor)
			{
				this.toEnableOnDisableDoor.SetActive(true);
			}
		}

		private Vector2 GetDirection()
		{

			switch (orientation)
			{
				case Orientation.up:
					return Vector2.up;
				case Orientation.down:
					return Vector2.down;
				case Orientation.left:
					return Vector2.left;
				case Orientation.right:
					return Vector2.right;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public static Orientation GetOpposedOrientation(Orientation or)
		{
			switch (or)
			{
				case Orientation.up:
					return Orientation.down;
				case Orientation.down:
					return Orientation.up;
				case Orientation.left:
					return Orientation.right;
				case Orientation.right:
					return Orientation.left;
			}

			// Only reached for values outside the four names; these map to down instead of
			// throwing as GetDirection does.
			return Orientation.down;
		}
	}
}

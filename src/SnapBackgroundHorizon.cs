/*
 * When enabled, moves the object tagged BackgroundArt to this object's height and keeps its x and
 * z.
 */
using UnityEngine;

public class SnapBackgroundHorizon : MonoBehaviour
{
	private void OnEnable()
	{
		GameObject obj = GameObject.FindGameObjectWithTag("BackgroundArt");
		
		if (obj != null)
		{
			Vector3 sPos = obj.transform.position;
			obj.transform.position = new Vector3(sPos.x, transform.position.y, sPos.z);
		}
	}
}

/*
 * Keeps the sky transform following the main camera at a fixed offset in each LateUpdate, after
 * the camera has moved, and can hold the sky's Y at its starting height.
 */
using UnityEngine;

public class TR3_CameraSky : MonoBehaviour
{
	public Transform sky;

	public Vector3 offset;

	protected Transform cam;

	protected float height;

	public bool staticHeight = true;

	private void Awake()
	{
		if (staticHeight)
		{
			height = sky.position.y;
		}
		cam = GameObject.FindGameObjectWithTag("MainCamera").transform;
	}

	private void LateUpdate()
	{
		sky.transform.position = cam.position + offset;
		if (staticHeight)
		{
			sky.transform.position = new Vector3(sky.transform.position.x, height, sky.transform.position.z);
		}
	}
}

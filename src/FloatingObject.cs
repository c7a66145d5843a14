/*
 * Once the level starts, spins the object about its local up axis at rotationSpeed degrees per
 * second and bobs it around its Awake position.
 */
using UnityEngine;

public class FloatingObject : MonoBehaviour
{
	protected bool	started;
	protected Vector3 startPos;

	public float rotationSpeed = 90;
	public float floatingAmplitude = 0.5f;

	// Use this for initialization
	void OnLevelStarted () {
		started = true;
	}

	private void Awake() {
		startPos = transform.position;
	}
	
	// Update is called once per frame
	void Update () {
		if(!started) return;

		transform.rotation = transform.rotation * Quaternion.AngleAxis(TimeManager.Instance.MasterSource.DeltaTime * rotationSpeed, Vector3.up);
		// The offset is (0.1 + sin t) times floatingAmplitude, which gives -0.45 to 0.55 at the
		// default 0.5.
		transform.position  = startPos + new Vector3(0,(0.1f + Mathf.Sin(TimeManager.Instance.MasterSource.TotalTime))*floatingAmplitude,0);
	}
}

/*
 * On each Shooted message, spawns effectSource at a randomly chosen placement and parents it to
 * this object so it moves with it. The effect is destroyed after four seconds.
 */
using UnityEngine;
using System;

public class ShotSparkles : MonoBehaviour
{
	public GameObject[] placements;
	public GameObject effectSource;

	void Shooted()
	{
		GameObject place = placements[UnityEngine.Random.Range(0,placements.Length)];
		GameObject effect = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(effectSource, place.transform.position, place.transform.rotation);
		effect.transform.parent = transform;
		GameObject.Destroy(effect, 4.0f);
	}
}

/*
 * Receives animation event calls by name and either starts matching particle emitters or switches
 * matching colliders on and off. The emitter and collider lists are filled in the inspector.
 */
using UnityEngine;
[ExecuteInEditMode]
public class AnimEvents : MonoBehaviour {

	public ParticleSystem[] emitters;
	
	public void PlayEmitter(string name)
	{
		foreach (ParticleSystem emitter in emitters)
		{
			// Matching is by substring, so every emitter whose name contains the text plays; for
			// example, "Dust" plays both "DustLeft" and "DustRight".
			if(emitter.name.Contains(name))
			{
				emitter.Play();
			}
		}
	}
	public Collider[] colliders;
	
	public void EnableCollider(string name)
	{
        Debug.Log("enable" + name);
			foreach (Collider collider in colliders)
			{
            Debug.Log("name to check" + collider.name);
				// Unlike PlayEmitter, collider names must match exactly.
				if(collider.name == name)
				{
                    Debug.Log("found");
					// This switches on the whole GameObject and the Collider component that
					// DisableCollider switches off.
					collider.gameObject.active = true;
					collider.enabled = true;
				}
			}
	}
	
	public void DisableCollider(string name)
	{
			foreach (Collider collider in colliders)
			{
				if(collider.name == name)
				{
					collider.enabled = false;
				}
			}
	}
}

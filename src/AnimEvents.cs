using UnityEngine;
[ExecuteInEditMode]
public class AnimEvents : MonoBehaviour {

	public ParticleSystem[] emitters;
	
	public void PlayEmitter(string name)
	{
		foreach (ParticleSystem emitter in emitters)
		{
			// Contains matches on a substring, so one event name can start several emitters whose
			// names share it.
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
				if(collider.name == name)
				{
                    Debug.Log("found");
					// This switches on the whole GameObject, while DisableCollider only switches
					// off the Collider component, so the two calls do not undo each other.
					collider.gameObject.active = true;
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

/*
 * On a hit against an object whose name looks like ground or road, spawns effectSource at the
 * first contact point, parents it to the vehicle and destroys it after 4 seconds. The Die and
 * Resurrect messages switch this off and on.
 */
using UnityEngine;

public class VehicleSparklesOnGround : MonoBehaviour
{
    public GameObject effectSource;
    public bool isActive = true;

    private void Start()
    {
        isActive = true;
    }

    private void Resurrect()
    {
        isActive = true;
    }

    private void Die()
    {
        isActive = false;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if(! isActive)
            return;
        
        if(collision.transform == null)
            return;
        
        // Only the first test reads the collider's name, as a prefix; the rest match substrings of
        // the hit object's name.
        if(collision.collider.name.StartsWith("Ground") || 
           collision.gameObject.name.Contains("Road") || 
           collision.gameObject.name.Contains("Stright") ||
           collision.gameObject.name.Contains("Straight") ||
           collision.gameObject.name.Contains("Rise") ) 
        {
            GameObject effect = Instantiate(effectSource, collision.contacts[0].point, Quaternion.identity) as GameObject;
            effect.transform.parent = transform;
            Destroy (effect, 4f);
            Debug.Log("VEHICLESPARKLESONGROUND");
        }
    }

}

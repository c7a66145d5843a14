/*
 * Places this object above the track a little behind its parent vehicle and aims it at the
 * vehicle, reading the parent's VehicleTrackData each frame.
 */
using UnityEngine;

using DALTETEC.Math;

public class FollowAi : MonoBehaviour
{
    protected VehicleTrackData trackData;
    
    void Start()
    {
        trackData = transform.parent.GetComponent<VehicleTrackData>();
        
    }

    void Update()
    {
        DALTETECVector3 wayPosition = new DALTETECVector3();
        DALTETECVector3 wayForward = new DALTETECVector3();

        // Acts only once the vehicle has a positive track position; before that the object stays
        // where it is.
        if (trackData.TrackPosition > 0.0f)
        {
            // The update is forced first so the point is evaluated from a current track position,
            // at that position minus 10 on the same branch and lateral offset, then raised 4
            // units.
            trackData.ForceUpdate();
            RacingManager.Instance.track.EvaluateAt(trackData.TrackBranch, trackData.TrackPosition - 10.0f, trackData.Trasversal, 
                trackData.branchesMask, ref wayPosition, ref wayForward);
            
            transform.position = wayPosition + new DALTETECVector3(0.0f, 4.0f, 0.0f);

            transform.LookAt(transform.parent.transform.position);


            VehiclePhysicsSimple physics = transform.parent.gameObject.GetComponent<VehiclePhysicsSimple>();
            float throttle = 0.0f;
            float steering = 0.0f;

            VehicleInputs[] inputs = transform.parent.gameObject.GetComponents<VehicleInputs>();
            // When several input components are enabled, the last one in component order supplies
            // the values.
            foreach (VehicleInputs inp in inputs)
            {
                if (true == inp.enabled)
                {
                    throttle = inp.Throttle;
                    steering = inp.Steering;
                }
            }
        }

    }
}

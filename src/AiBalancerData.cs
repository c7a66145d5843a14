/*
 * Copies per-vehicle skill settings from the inspector onto each listed vehicle's AIBalancer at
 * startup, so one object can tune every listed vehicle.
 */
using UnityEngine;

public class AiBalancerData : MonoBehaviour
{
    [System.Serializable]
    public class AiBalancerInfo
    {
        public GameObject vehicle;
        public float minSkill = 1.0f;
        public float maxSkill = 1.0f;
        public float minSkillDistance = 150.0f;
        public float maxSkillDistance = 25.0f;
    }

    public AiBalancerInfo[] datas;

	// Use this for initialization
	void Start ()
    {
        foreach(AiBalancerInfo data in datas)
        {
            // The first AIBalancer in the vehicle's hierarchy is used, so each listed vehicle must
            // have one.
            AIBalancer ai = data.vehicle.GetComponentInChildren<AIBalancer>();
            ai.minSkill = data.minSkill;
            ai.maxSkill = data.maxSkill;
            ai.minSkillDistance = data.minSkillDistance;
            ai.maxSkillDistance = data.maxSkillDistance;
        }
	}
}

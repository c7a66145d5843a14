/*
 * Reads throttle and steering from Unity's input axes, and turns itself off when AI is enabled or
 * inputs are disabled.
 */
using UnityEngine;

public class PlayerKeyboardInputs : VehicleInputs {
		
	void SetAIEnabled(bool flag){
		enabled = !flag;
	}
	
	
	void DisableInputs() {
		enabled = false;
	}
	
	public override float Throttle{
		get{
			return Input.GetAxis("Vertical");
		}
	}
	
	public override float Steering{
		get{
			float a = Input.GetAxis("Horizontal");
			
			if(a >= 0){
				// The sign is split off so Pow gets a non-negative base, then restored below.
				return DALTETEC.Math.DALTETECMath.Pow(a, 0.55f);
			}
			return -DALTETEC.Math.DALTETECMath.Pow(-a, 0.55f);
		}
	}
}

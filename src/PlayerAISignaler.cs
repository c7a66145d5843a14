/*
 * Relays player events to the level, either by broadcasting them from LevelRoot or by sending them
 * to the game manager. Each relay happens only while isActive is true. gameManager is set by
 * OnLevelStarted, so the start-position and elimination relays need that message first.
 */
using UnityEngine;

public class PlayerAISignaler : MonoBehaviour {
	
	public bool isActive = true;
	
	protected TR3_GameManager gameManager;
	
	private void OnLevelStarted(){
		gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
	}
	
	
	private void SetAIEnabled(bool enabled){
		// Unlike IsBoosting, this also checks that LevelRoot.Instance exists before broadcasting.
		if((TimeManager.Instance!=null) && isActive && (LevelRoot.Instance != null)){
			LevelRoot.Instance.BroadcastMessage("IsPlayerAiEnabled", enabled);
		}
	}

	private void IsBoosting(bool value){
		if((TimeManager.Instance!=null) && isActive){
			LevelRoot.Instance.BroadcastMessage("IsPlayerBoosting", value);
		}
	}

	private void OnStartPosReached(GameObject go){
		if(isActive){
			gameManager.SendMessage("OnPlayerReachedStartPos");
		}
	}

	// notification received from the player
	private void OnElimination(){
		if(isActive){
			gameManager.SendMessage("OnPlayerElimination");
		}
	}

	private void OnStartAutoDrift(){
		if(isActive){
			LevelRoot.Instance.BroadcastMessage("OnPlayerStartAutoDrift");
		}
	}
	
	private void OnEndAutoDrift(){
		if(isActive){
			LevelRoot.Instance.BroadcastMessage("OnPlayerEndAutoDrift");
		}
	}
}

/*
 * Polls debug keys every frame and turns each press into a message or a call. Slow motion goes
 * through LevelRoot broadcasts, the player's AI through broadcasts on the Player-tagged object,
 * reward screens through the Interface-tagged object, and a forced game-over state through the
 * game manager.
 */
using UnityEngine;

public class CheatsManager : MonoBehaviour
{
	protected TR3_GameManager gameManager;


	/// <summary>
	/// Key 1 slows time to 0.25 and key 2 ends the slow motion; keys 3 and 4 switch the player's AI on and off.
	/// </summary>
	private void HandleCheats () {
		if(Input.GetKeyDown(KeyCode.Alpha1))
		{
			//rallentizzo
			LevelRoot.Instance.BroadcastMessage("BeginRallenty",new RallentyManager.RallentyData(0.25f,0),SendMessageOptions.DontRequireReceiver);
		}
		if(Input.GetKeyDown(KeyCode.Alpha2))
		{
			LevelRoot.Instance.BroadcastMessage("StopRallenty",SendMessageOptions.DontRequireReceiver);
		}

		if(Input.GetKeyDown(KeyCode.Alpha3))
		{
			GameObject playerGameObject = GameObject.FindGameObjectWithTag("Player");
			Debug.Log ("GameObject.Find(player) " + playerGameObject.name);
			playerGameObject.BroadcastMessage("SetAIEnabled",true);
		}

		if(Input.GetKeyDown(KeyCode.Alpha4))
		{
			GameObject playerGameObject = GameObject.FindGameObjectWithTag("Player");
			Debug.Log ("GameObject.Find(player) " + playerGameObject.name);
			playerGameObject.BroadcastMessage("SetAIEnabled",false);
		}


		// Keypad 7, 8 and 9 look up the Interface object on each press and jump to the reward,
		// negative reward and final reward screens.
		if(Input.GetKeyDown(KeyCode.Keypad7))
		{
			GameObject.FindGameObjectWithTag("Interface").GetComponent<TR3_Interface> ().GoToRewardCheat();
		}
		if(Input.GetKeyDown(KeyCode.Keypad8))
		{
			GameObject.FindGameObjectWithTag("Interface").GetComponent<TR3_Interface> ().GoToNegRewardCheat();
		}
		if(Input.GetKeyDown(KeyCode.Keypad9))
		{
			GameObject.FindGameObjectWithTag("Interface").GetComponent<TR3_Interface> ().GoToFinalRewardCheat();
		}
		if(Input.GetKeyDown(KeyCode.Alpha5))
		{
			// Key 5 needs gameManager, which only OnLevelStarted assigns.
			gameManager.GameOverType = TR3_GameManager.GameOverTypes.Eliminated; //per debug
		}

	}

	void OnLevelStarted() {
		gameManager = GameObject.FindGameObjectWithTag ("GameManagers").GetComponent<TR3_GameManager>();
	}

	/// <summary>
	/// Checks keys once per rendered frame, so GetKeyDown reports each press once.
	/// </summary>
	void Update() {
		HandleCheats();
	}


}

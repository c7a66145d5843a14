using UnityEngine;

public class EliminationCheckpoint : MonoBehaviour {

	public int ckpId;
	protected bool started = false;
	public bool isActive = false;
	
	protected VehicleTrackData trackData;
	protected TR3_GameManager gameManager;
	
	void OnLevelStarted() {

		gameManager = GameObject.FindGameObjectWithTag ("GameManagers").GetComponent<TR3_GameManager>();


		trackData = gameObject.GetComponent<VehicleTrackData> ();
		started = true;
		isActive = true;
	}
	private void Awake() {
		started = false;
	}

	//elimination only change checkpoint position
	void OnTriggerEnter(Collider collider)
	{
		// Once it has eliminated cars, the checkpoint stays off until OnRestart.
		if(!isActive)
			return;
		VehicleController vehicle = collider.gameObject.GetComponent<VehicleController>();
		if(vehicle == null)
		{
			return;
		}
		PlayerKeyboardInputs pl = collider.gameObject.GetComponent<PlayerKeyboardInputs>();
		if(pl != null)
		{
			//call the last when someone (player) passed this ckp, then we are ensured that we are resuming a valid checkpoint (not on elimination)
			LevelRoot.Instance.BroadcastMessage("CkpPassedByPlayer",SendMessageOptions.DontRequireReceiver);
		}



		VehicleRaceData rpv = collider.gameObject.GetComponent<VehicleRaceData>();

		//ci passano alcune macchine ma se e' una di quelle che sono dopo sullo schermo, e' ok
		if(rpv.Position == RacingManager.Instance.vehicles.Count - ckpId)
		{
			//qui devo cercare tutte le macchine che heanno un numero maggiore di ckp di quelli restanti, cioe' tutte le macchine con position in output maggiore nel manager
			foreach(VehicleRaceData rpv2 in RacingManager.Instance.vehicles)
			{
				Debug.Log (rpv2.transform.parent.gameObject.name + " has pos: " + rpv2.Position);
				// With 8 cars and ckpId 2, every car from position 7 back is eliminated.
				if(rpv2.Position >= RacingManager.Instance.vehicles.Count - (ckpId) + 1) //+1 alla fine perche' proprio quello di adesso va eliminato (perche' cmq sta comodo sennoc non si spiega il piu uno)
				{
					rpv2.gameObject.SendMessage("OnElimination"); 
				}
			}
			//ok, qui ho eliminato. adesso non elimino piu' nessuno
			isActive = false;
		}
	}

	private void OnRestart() 
	{
		isActive = true;
	}
}

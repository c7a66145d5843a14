using UnityEngine;

using DALTETEC.Racing;
using DALTETEC.Core;
using DALTETEC.Math;

// Veicolo che camibia linea per evitare altri veicoli. Funziona con VehicleAIBase + VehicleAISensor
public class HighRoadVehicleAi : MonoBehaviour {

	// Enumeratore exe usata per l'evasione attiva
	public enum EvadeDir {None, Right, Left};
	// Velocità limite
	public float limitSpeed;
	// coeff per vedere più avanti
	public float		lookAheadCoeff = 0.35f;
	/// <summary>
	/// This lookahead term grows with speed; an evasive steer cuts the whole lookahead to 20% so
	/// the lane change is sharp.
	/// </summary>
	public float		lookAheddCoeffSpeed = 0.9f;
	// Distanza per cui deve aggirare il veicolo davanti
	public float		evadeWidth = 0.45f;
	
	protected VehiclePhysics vehiclePhysics;
	protected VehicleAIBase aiBase;
	protected VehicleTrackData trackData;
	
	protected EvadeDir evadeDir;
	
	void Awake(){
		vehiclePhysics = gameObject.GetComponent<VehiclePhysics>();
		aiBase = gameObject.GetComponent<VehicleAIBase>();
		trackData = gameObject.GetComponent<VehicleTrackData>();
	}

	
	void Update () {
		
		TrackBranch		tb = trackData.TrackBranch;
		Token			t = trackData.Token;
		if( tb == null || (null == t)){
			return;
		}

		// The target point lies dSpace ahead, for example width 10 and speed 20 give 10*0.35 +
		// 20*0.9 = 21.5.
		float		width = trackData.Token.width;
		float		dSpace = width*lookAheadCoeff + vehiclePhysics.CurrentSpeed*lookAheddCoeffSpeed;
		
		
		// Linea di behaviour di default
		float		nearestLine = HighRoadVehicleAi.nearestRoadLine(trackData.Trasversal);
		
		// Trasversale a cui stare
		float		trasv = 0;
		
		// Calcolo dei vicini
		GameObject	goF = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.FW);		// avanti
		GameObject	goFL = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.FL);	// avanti sinistra
		GameObject	goFR = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.FR);	// avanti destra
		
		VehicleTrackData	fcF = null == goF ? null : goF.GetComponent<VehicleTrackData>();
		VehicleTrackData	fcFL = null == goFL ? null : goFL.GetComponent<VehicleTrackData>();
		VehicleTrackData	fcFR = null == goFR ? null : goFR.GetComponent<VehicleTrackData>();
		
		// A forward neighbour more than 0.75 to the side is in another lane and does not count as
		// blocking.
		if((goF != null) && ( Mathf.Abs(fcF.Trasversal - trackData.Trasversal) > 0.75f )){
			goF = null;
			fcF = null;
		}
		
		
		
		IVehiclePhysics		fcNeighbour = null;
		if(null != goF){
			fcNeighbour = goF.GetComponent<VehiclePhysics>();
			if(fcNeighbour == null){
				fcNeighbour = goF.GetComponent<VehiclePhysicsSimple>();
			}
			if(fcNeighbour == null){
				Debug.Log("fcNeighbour NON HA fcVehiclePhys "+goF.gameObject.name);
			}
		}

		
		
		
		// Calcolo dei laterali
		GameObject	goR = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.R);	// a destra
		GameObject	goL = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.L);	// a sinistra
		
		VehicleTrackData	fcR = null == goR ? null : goR.GetComponent<VehicleTrackData>();
		VehicleTrackData	fcL = null == goL ? null : goL.GetComponent<VehicleTrackData>();
		
		bool	bRightTaken = false;
		// The right or left side counts as taken only when the neighbour is within 0.65 on that
		// side or is on the wrong side of us.
		if((null != goR) && (fcR.Trasversal - trackData.Trasversal <= 0.65f)){
			bRightTaken = true;
		}
		
		bool	bLeftTaken = false;
		if((null != goL) && (fcL.Trasversal - trackData.Trasversal >= -0.65f)){
			bLeftTaken = true;
		}
	
		
		// Calcolo volante
		bool		bLeft = false;
		bool		bRight = false;
		
		// Se la macchina davanti non è messa tanto male, vado in fase di attesa
		if(null != goF){
			// Calcolo traversali
			float		dT = fcF.TrackPosition - trackData.TrackPosition;
			
			// When the car ahead faces the other way, its gap is treated as 0, so any side gap
			// wins and we swerve.
			if(Vector3.Dot(goF.transform.forward, transform.forward) < 0){
				dT = 0;
			}
			
			// A missing diagonal neighbour counts as 150 past the front gap, so that side is
			// always preferred as open.
			float		dTandR = null == goFR ? dT + 150 : fcFR.TrackPosition - trackData.TrackPosition;
			float		dTandL = null == goFL ? dT + 150 : fcFL.TrackPosition - trackData.TrackPosition;
			
			// A car ahead with neither physics component counts as standing still.
			float fcNeighbourSpeed = null == fcNeighbour ? 0.0f : fcNeighbour.CurrentSpeed;
			
			// Se posso ed è conveniente causa safeDistance e troppa differenza velocità, evado con lo sterzo
			if((vehiclePhysics.CurrentSpeed > fcNeighbourSpeed - 4) || ((vehiclePhysics.Speed*VehicleUtils.ToKmh) < 60) || (Vector3.Dot(goF.transform.forward, transform.forward) < 0)){
				if( (dTandR > dT )){
					if((dTandR < dTandL) || ( nearestLine <= -0.7f )){	// se posso evitare, evito
						if( (!bRightTaken) && (nearestLine < 0.75f) ){
							bRight = true;
						}
					}
				}
				
				if( (!bRight) && (dTandL >= dT ) && (!bLeftTaken)  && (nearestLine > -0.75f)){	// se non è meglio andare a destra
					bLeft = true;
				}
			}
		}
		// Se macchina davanti è bloccata, traverso in sola evasione
		else if( (bRightTaken) && (nearestLine > -0.75f)){
			bLeft = (null == goF) ? true : fcF.TrackPosition - trackData.TrackPosition > 10;
			// With a neighbour on each side, a right one nearer than the left one cancels the move.
			if( goL && (Mathf.Abs(fcR.Trasversal - trackData.Trasversal) < Mathf.Abs(fcL.Trasversal - trackData.Trasversal)) ){
				bLeft = false;
			}
		}
		else if( (bLeftTaken) && (nearestLine < 0.75f) && (!bRightTaken) && (null == goF) ){
			bRight = (null == goF) ? true : fcF.TrackPosition - trackData.TrackPosition > 10;
			if( goR && (Mathf.Abs(fcL.Trasversal - trackData.Trasversal) < Mathf.Abs(fcR.Trasversal - trackData.Trasversal)) ){
				bRight = false;
			}
		}
		
		// Gestisco il comportamento
		if((!bLeft) && (!bRight)){	// torna clean
			trasv = nearestLine;
			evadeDir = HighRoadVehicleAi.EvadeDir.None;
		}
		else if(bRight){
			trasv = trackData.Trasversal + 0.25f;
			// On a curve bending toward the evade side the step shrinks from 0.25 to 0.1 to avoid
			// over-steering.
			if((trackData.Token.type == Token.TokenType.Curve) && (trackData.Token.curveDir == 1)){
				trasv = trackData.Trasversal + 0.1f;
			}
			evadeDir = HighRoadVehicleAi.EvadeDir.Right;
			dSpace*=0.2f;
			trasv = Mathf.Clamp(trasv, -1, 1);
		}
		else if(bLeft){
			trasv = trackData.Trasversal - 0.25f;
			if((trackData.Token.type == Token.TokenType.Curve) && (trackData.Token.curveDir == -1)){
				trasv = trackData.Trasversal - 0.1f;
			}
			evadeDir = HighRoadVehicleAi.EvadeDir.Left;
			dSpace*=0.2f;
			trasv = Mathf.Clamp(trasv, -1, 1);
		}
		
		
		
		DALTETECVector3 p = new DALTETECVector3();
		DALTETECVector3 p2 = new DALTETECVector3();
		
		RacingManager.Instance.track.EvaluateAt(tb, trackData.TrackPosition + dSpace, trasv, trackData.branchesMask, ref p, ref p2);
		
		// regolo le informazioni sull'AI
		aiBase.targetSpeed = limitSpeed;
		aiBase.targetPosition = p;
		aiBase.forceBrake = false;
		
		// Se sta a braccetto la macchina davanti, forcing perchè tra le tante macchine ce ne facciamo pure male
		
		
		if((null != goF)  && (fcF.TrackPosition - trackData.TrackPosition < 20) && (null != fcNeighbour)){
			
			float fcNeighbourSpeed = fcNeighbour.CurrentSpeed;
			if(Vector3.Dot(goF.transform.forward, transform.forward) > 0){
				fcNeighbourSpeed -= 2;
			}
			else {
				fcNeighbourSpeed = 5;
			}
			aiBase.targetSpeed = fcNeighbourSpeed;
			aiBase.forceBrake = true;
		}
	}
	
	/// <summary>
	/// Lanes 0 to 3 map to the transversal values -0.75 to 0.75; any other lane gives the centre,
	/// 0.
	/// </summary>
	public static float GetTrasversalFromLane(int roadLane){
		switch(roadLane){
			case 0: return -0.75f;
			case 1: return -0.25f;
			case 2: return 0.25f;
			case 3: return 0.75f;
			default:
				return 0.0f;
		}
	}
	
	
	/// <summary>
	/// Snaps to the closest of the four lane centres; on a tie, such as at 0, the lower lane wins.
	/// </summary>
	public static float nearestRoadLine(float trasv){
		float[] possibleLine = new float[]{-0.75f, -0.25f, 0.25f, 0.75f};
		int nearestI = 0;
		float d;
		float minD = 10;
		for(int i=0; i<4; i++){
			d = Mathf.Abs(possibleLine[i] - trasv);
			if(d < minD){
				minD = d;
				nearestI = i;
			}
		}
		return possibleLine[nearestI];
	}
}

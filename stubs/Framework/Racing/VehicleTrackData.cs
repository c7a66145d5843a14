// Replacement for the studio framework's racing part: where an object is on the track (VehicleTrackData)
// and a racing car's rank (VehicleRaceData).
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Math;

// Projects its transform onto RacingManager.Instance.track. The values are recomputed whenever they are
// read after the transform has moved (so a car's data follows it every frame), on ForceUpdate and on
// the OnPostInit message.
public class VehicleTrackData : MonoBehaviour
{
	public int branchesMask = -1;	// branches this object may be on (all by default)

	float trackPosition, trasversal;
	TrackBranch trackBranch;
	Token token;
	Vector3 tokenTangent = Vector3.forward;
	Vector3 lastPos;
	Track lastTrack;
	int lastVersion = -1;

	public float TrackPosition { get { Refresh(); return trackPosition; } }
	public float Trasversal { get { Refresh(); return trasversal; } }
	public TrackBranch TrackBranch { get { Refresh(); return trackBranch; } }
	public Token Token { get { Refresh(); return token; } }
	public DALTETECVector3 TokenTangent { get { Refresh(); return tokenTangent; } }

	public void ForceUpdate()
	{
		lastVersion = -1;
		Refresh();
	}

	void OnPostInit()
	{
		ForceUpdate();
	}

	void Refresh()
	{
		Track track = RacingManager.Instance.track;
		if (track == null)
			return;
		Vector3 p = transform.position;
		if (track == lastTrack && track.Version == lastVersion && p == lastPos)
			return;
		track.Project(p, branchesMask, out trackBranch, out trackPosition, out trasversal, out token, out tokenTangent);
		lastTrack = track;
		lastVersion = track.Version;
		lastPos = p;
	}
}

// A racing car (player or rival). Registers in RacingManager.Instance.vehicles from Awake until destroyed;
// while enabled it follows the race distance (the VehicleTrackData's track position).
public class VehicleRaceData : MonoBehaviour
{
	VehicleTrackData trackData;
	float raceTrackPosition;

	public float RaceTrackPosition { get { return raceTrackPosition; } }

	// 1-based rank by race distance among RacingManager.Instance.vehicles (ties: earlier registered first)
	public int Position
	{
		get
		{
			List<VehicleRaceData> all = RacingManager.Instance.vehicles;
			all.RemoveAll(v => v == null);
			int me = all.IndexOf(this), rank = 1;
			for (int i = 0; i < all.Count; i++)
			{
				float d = all[i].raceTrackPosition;
				if (i != me && (d > raceTrackPosition || (d == raceTrackPosition && i < me)))
					rank++;
			}
			return rank;
		}
	}

	void Awake()
	{
		trackData = GetComponent<VehicleTrackData>();
		if (!RacingManager.Instance.vehicles.Contains(this))
			RacingManager.Instance.vehicles.Add(this);
	}

	void Update()
	{
		if (trackData != null)
			raceTrackPosition = trackData.TrackPosition;
	}

	void OnDestroy()
	{
		RacingManager.Instance.vehicles.Remove(this);
	}
}

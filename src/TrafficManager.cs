/*
 * Keeps a fixed pool of traffic cars and spawns them on the main track branches around the player.
 * OnLevelStarted builds the pool of inactive instances, InitTrafficBranches gathers and sorts the
 * branches, and each Update or LateUpdate hands free cars a lane and track position through a
 * "Spawn" message. LateUpdate spawns one car every spawnDeltaTime once the race starts, and
 * returns cars to the pool once they are past their minimum lifetime and outside the window of
 * track positions around the player. OnRestart returns every car and re-arms the start spawn.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DALTETEC.Core;
using DALTETEC.Racing;
using DALTETEC.Math;

public class TrafficManager : MonoBehaviour
{
	/// <summary>
	/// Bit tested against each branch's mask in InitTrafficBranches.
	/// </summary>
	public static int TrafficBranchMask = 1; // solo branch principali

    protected static TrafficManager instance;
    public static TrafficManager Instance { get { return instance; } }

    //------------------------------------------------
    //		publics
    //------------------------------------------------

    public int carsCount = 10;
    /// <summary>
    /// Cars placed at once on the first started Update and after each restart, limited by
    /// carsCount.
    /// </summary>
    public int carsOnStart = 4;
    public float spawnDeltaTime = 3.0f;
    public float carMinLifeTime = 3.0f;

    /// <summary>
    /// Window around the player's track position that is used for spawn offsets and for recycling.
    /// With the defaults, cars stay from 10 m behind to 40 m ahead.
    /// </summary>
    public float trackPosRangeMin = -10.0f;
    public float trackPosRangeMax = 40.0f;

    public VehicleTrackData playerTrackData;
    public TrafficCar[] carPrefabs;

    //------------------------------------------------
    //		privates & protecteds
    //------------------------------------------------

    protected TR3_GameManager gameManager;
	

    /// <summary>
    /// Holds exactly carsCount instances. A car's used flag tells whether it is on the track.
    /// </summary>
    private List<TrafficCar> carsPool = new List<TrafficCar>();
    protected List<TrackBranch> trafficBranches = new List<TrackBranch>();
	
    protected bool started = false;
    protected bool startCarsSpawned = false;
    protected bool spawnEnabled = false;
    /// <summary>
    /// Number of pooled cars with used set. SpawnCar stops when it equals carsCount.
    /// </summary>
    protected int activeCarsCount = 0;

    protected float lastSpawnTime = 0.0f;
    /// <summary>
    /// Cycles lanes 0, 1, 2, 3 across spawns, and advances even when a spawn is abandoned.
    /// </summary>
    protected int laneCounter = 0;

    protected bool _aiEnabled;

    //------------------------------------------------
    //		methods
    //------------------------------------------------

    protected TrackBranch FindBranch(float trackPos)
    {
        // Maps a track position to the traffic branch that contains it, or returns null when the
        // position falls between branches.
        var track = RacingManager.Instance.track;
        
        trackPos -= track.GetStartOffset();
        // Wraps the position into the track's length once. Example: length 1000 turns 1030 into 30
        // and -20 into 980.
        trackPos = trackPos < 0.0f ? trackPos + track.Length : trackPos > track.Length ? trackPos - track.Length : trackPos;
        var trackBranch = new TrackBranch(); 
        trackBranch.startLength = trackPos;
        // trafficBranches is sorted in InitTrafficBranches, so TrackBranch is assumed to compare
        // by startLength. An exact hit is the branch starting there; a miss returns the complement
        // of the insertion index, and index-1 is then the last branch starting before the position.
        var foundBranchIndex = trafficBranches.BinarySearch(trackBranch);

        if (foundBranchIndex < 0)
        {
            foundBranchIndex = ~foundBranchIndex - 1;
        }

        // A position before every branch start clamps to the first branch, and the range check
        // below then rejects it.
        foundBranchIndex = Mathf.Clamp(foundBranchIndex, 0, trafficBranches.Count - 1);
        var branch = trafficBranches[foundBranchIndex];

        if (trackPos >= branch.startLength && branch.Length > (trackPos - branch.startLength))
        {
            return branch;
        }
        return null;
    }

    /// <summary>
    /// Activates one free pooled car in the next lane of the cycle. Lanes 2 and 3 usually appear 28
    /// to 38 m ahead of the player with the defaults, but 9.5 m behind when the player is slower
    /// than 10 along the track past 250. Lanes 0 and 1, which drive toward the player, appear 40 m
    /// ahead. Nothing spawns if the pool is full or if that position has no branch.
    /// </summary>
    protected void SpawnCar()
    {
        if (carsCount == activeCarsCount)
        {
            return;
        }

        int roadLane = laneCounter++ % 4;
        var spawnData = new TrafficCar.SpawnData();
        spawnData.roadLane = roadLane;
        float direction = TrafficCar.GetDirectionFromLane(roadLane);
        if (direction >= 0.0f)
        {
            if( Vector3.Dot( playerTrackData.gameObject.rigidbody.velocity, playerTrackData.TokenTangent) < 10.0f && 
               playerTrackData.TrackPosition > 250.0f ) {
                spawnData.trackPos = playerTrackData.TrackPosition + trackPosRangeMin * 0.95f;
            }else{
                spawnData.trackPos = playerTrackData.TrackPosition + trackPosRangeMax*0.7f + UnityEngine.Random.Range(0.0f, 0.25f) * trackPosRangeMax;
            }
        }
        else
        {
            spawnData.trackPos = playerTrackData.TrackPosition + trackPosRangeMax;
        }

        spawnData.trackBranch = FindBranch(spawnData.trackPos);
        if (spawnData.trackBranch == null)
        {
            return;
        }

        foreach (var car in carsPool)
        {
            if (car.used)
            {
                continue;
            }

            car.used = true;
            car.spawnTime = TimeManager.Instance.MasterSource.TotalTime;
            car.gameObject.transform.position = car.gameObject.transform.position - Vector3.up * 10.0f;
            // Activation comes before the message, so Spawn runs on active components. Spawn then
            // sets the final position itself.
            car.gameObject.SetActiveRecursively(true);
            car.gameObject.BroadcastMessage("Spawn", spawnData);
            ++activeCarsCount;
            return;
        }
        // Reached only if no car is free while activeCarsCount is below carsCount, which would
        // break the pool count.
        Asserts.Assert(false);
    }

    public void InitTrafficBranches()
    {

		BranchNode[] branchNodes = RacingManager.Instance.track.gameObject.GetComponentsInChildren<BranchNode>();

		foreach(var node in branchNodes)
		{
			if( (node.Branch.mask & TrafficManager.TrafficBranchMask) != 0 ){
				trafficBranches.Add (node.Branch);
			}
		}

        // Sorting is needed for the binary search in FindBranch.
        trafficBranches.Sort();
    }


    private void Awake()
    {
        // Only one TrafficManager may exist; Instance points to it until OnDestroy.
        Asserts.Assert(null == instance);
        instance = this;
        playerTrackData = GameObject.FindGameObjectWithTag("Player").GetComponentInChildren<VehicleTrackData>();
    }

    private void OnStart()
    {
        // Fills the pool by cycling through the prefabs. Example: 10 cars from 3 prefabs gives 4,
        // 3 and 3.
        int prefabsCount = carPrefabs.Length;
        Asserts.Assert(prefabsCount > 0);

        for (int i = 0; i < carsCount; ++i)
        {
            var prefab = carPrefabs[i % prefabsCount].gameObject;
            var go = Instantiate(prefab) as GameObject;
            carsPool.Add(go.GetComponent<TrafficCar>());
            go.GetComponent<MovableLevelObject>().Initialize();
			go.AddComponent<VehicleCollisionHandler> ();
            go.SetActiveRecursively(false);
        }
    }

    /// <summary>
    /// Moves pooled cars under the level root, and keeps timed spawning off until OnStartRace.
    /// </summary>
    private void OnLevelSetupped()
    {
        for (int i = 0; i < carsPool.Count; ++i)
        {
            carsPool[i].transform.parent = LevelRoot.Instance.Root;
        }
        spawnEnabled = false;
    }

    private void OnStartRace()
    {
        spawnEnabled = true;
    }

    private void Update()
    {
        if (!started)
        {
            return;
        }

        // Spawns the initial cars once on the first started frame, and again after a restart. Each
        // call still needs a valid branch, so fewer cars may appear.
        if (!startCarsSpawned)
        {
            for (int i = 0; i < carsOnStart; ++i)
            {
                SpawnCar();
            }
            startCarsSpawned = true;
        }
    }

    /// <summary>
    /// Timed spawning runs before recycling, so a car spawned this frame is within its
    /// carMinLifeTime and is not recycled.
    /// </summary>
    private void LateUpdate()
    {
        if (!started)
        {
            return;
        }

        if (!spawnEnabled)
        {
            return;
        }

        // lastSpawnTime starts at 0, so the first timed spawn happens as soon as the time reaches
        // spawnDeltaTime.
        var expiredTime = lastSpawnTime + spawnDeltaTime;
        var totalTime = TimeManager.Instance.MasterSource.TotalTime;
        if (totalTime >= expiredTime)
        {
            lastSpawnTime = totalTime;
            SpawnCar();
        }

        if (_aiEnabled)
        {
            return;
        }

		float trackPosMin = playerTrackData.TrackPosition + trackPosRangeMin;
        float trackPosMax = playerTrackData.TrackPosition + trackPosRangeMax;

        foreach (var car in carsPool)
        {
            if (!car.used)
            {
                continue;
            }

            float pos = car.TrackPosition;

            // Cars younger than carMinLifeTime are kept even when outside the window. This gives a
            // car time to move after Spawn has shifted it along its search.
            if (totalTime > car.spawnTime + carMinLifeTime)
            {
                if (pos > trackPosMax || pos < trackPosMin)
                {
                    car.used = false;
                    car.Deactivate();
                    car.gameObject.SetActiveRecursively(false);
                    --activeCarsCount;
                }
            }
        }
    }

    private void OnDestroy()
    {
        Asserts.Assert(this == instance);
        instance = null;
    }

    /// <summary>
    /// Sets started and builds the pool in one step, so Update and LateUpdate only run once the
    /// pool exists.
    /// </summary>
    private void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<TR3_GameManager>();
        started = true;
        OnStart();
    }

    /// <summary>
    /// Returns every car to the pool, has the start cars placed again and stops timed spawning until
    /// OnStartRace. activeCarsCount is reset directly to match.
    /// </summary>
    private void OnRestart()
    {
        spawnEnabled = false;

        foreach (TrafficCar car in carsPool)
        {
            if (!car.used)
            {
                continue;
            }

            car.used = false;
            car.Deactivate();
            car.gameObject.SetActiveRecursively(false);
        }

        // Every used car was just released, so the count starts again from 0.
        activeCarsCount = 0;
        startCarsSpawned = false;
    }

    void IsPlayerAiEnabled(bool flag){}
}

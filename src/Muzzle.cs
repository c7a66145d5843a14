/*
 * Plays a muzzle flash that starts hidden at Awake. After startMuzzle it grows from near zero to
 * ScaleFactor while its tint alpha falls from 1 to 0 over TimeLength seconds, following
 * TransformRef if it is set.
 */
using UnityEngine;

 
public class Muzzle : MonoBehaviour
{
    protected float _startTime;
	public float _timeLength = 1.0f;
	public float _scaleFactor = 1.0f;
	protected Transform _transformRef;

	/// <summary>
	/// True means idle: Update does nothing until startMuzzle clears it.
	/// </summary>
	protected bool done = true;
	
	public float TimeLength
	{
		get { return _timeLength; }
		set { _timeLength = value; }
	}
	public float ScaleFactor
	{
		get { return _scaleFactor; }
		set { _scaleFactor = value; }
	}
	
	public Transform TransformRef
	{
		get { return _transformRef; }
		set { _transformRef = value; }
	}
	
	public void startMuzzle(float now)
	{
		_startTime = now;
		done = false;
	}
	
	protected void SetAlpha(float value)
	{
		Color color = gameObject.renderer.material.GetColor("_TintColor");
		color.a = value;
		gameObject.renderer.material.SetColor("_TintColor",color);
	}
	
	public void Awake()
	{
		SetAlpha (0);
	}

	// Update is called once per frame
	public void Update ()
	{
		if(done)
			return;
		float tt = TimeManager.Instance.MasterSource.TotalTime;
		float value = (tt - _startTime) / _timeLength;
		if(value > 1)
			value = 1;
		
		// On this last frame, at full progress, alpha is still set to 0 and scale to full. Updates
		// then stop, and the object stays active but invisible.
		if(value == 1.0f)
			done = true;
		
		float scaleFactor = ScaleFactor*value;
		if(scaleFactor < 0.01f)
			scaleFactor = 0.01f;
		
		//fade out alpha
		SetAlpha (1-value);
		gameObject.transform.localScale= new Vector3(scaleFactor,scaleFactor,scaleFactor);
		
		if(TransformRef != null)
		{
			gameObject.transform.position = TransformRef.position;
		}
	}
}

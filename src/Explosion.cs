/*
 * Animates a one-shot explosion sprite. startExpl records a start time and can scatter particle
 * copies at the object's children. Each Update then grows the object from near zero to ScaleFactor
 * and fades its tint alpha from 0.5 to 0 over TimeLength seconds, following TransformRef if it is
 * set. The object is deactivated at the end.
 */
using UnityEngine;
using System;
using DALTETEC.Math;

 
public class Explosion : MonoBehaviour
{

	public ParticleSystem particleSource;
	
	
	
	protected float _startTime;
	protected float _timeLength = 1.0f;
	protected float _scaleFactor = 1.0f;
	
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
	
	protected bool _explParticlesActive=false;
	public bool ExplParticlesActive
	{
		get { return _explParticlesActive; }
		set { _explParticlesActive = value; }
	}
	
	protected Transform _transformRef;
	public Transform TransformRef
	{
		get { return _transformRef; }
		set { _transformRef = value; }
	}
	
	public void startExpl(float now)
	{
		_startTime = now;
		
		if(_explParticlesActive)
		{
			for(int i=0; i< gameObject.transform.childCount; i++)
			{
				Transform child = gameObject.transform.GetChild(i);
				// Each particle gets the child's rotation plus a random turn of 0 to 180 degrees
				// about the up axis.
				Quaternion rot = child.rotation*Quaternion.AngleAxis(UnityEngine.Random.Range(0f,180f),DALTETECVector3.up);
				GameObject p = UnityEngine.Object.Instantiate( particleSource, child.position,  rot ) as UnityEngine.GameObject;
			}
		}
	}
	
	protected void SetAlpha(float value)
	{
		Color color = gameObject.renderer.material.GetColor("_TintColor");
		color.a = value;
		gameObject.renderer.material.SetColor("_TintColor",color);
	}	

	// Update is called once per frame
	public void Update ()
	{
		float tt = TimeManager.Instance.MasterSource.TotalTime;
		// Progress clamps to 1. With TimeLength 2, one second in gives 0.5, so the scale is half
		// of ScaleFactor and the alpha is 0.25.
		float value = (tt - _startTime) / _timeLength;
		if(value > 1)
			value = 1;
		
		bool destroy = false;
		if(value == 1.0f)
			destroy = true;
		
		float scaleFactor = ScaleFactor*value;
		if(scaleFactor < 0.01f)
			scaleFactor = 0.01f;
		
		//fade out alpha
		SetAlpha (0.5f*(1-value));
		gameObject.transform.localScale= new Vector3(scaleFactor,scaleFactor,scaleFactor);
		
		if(TransformRef != null)
		{
			gameObject.transform.position = TransformRef.position;
		}
		
		if(destroy)
		{
			gameObject.active = false;
		}
	}

}

/*
 * Keeps an object turned toward the main camera about the vertical axis and bobs it above its
 * starting position.
 */
using UnityEngine;

public class BillboardObject : MonoBehaviour
{
    protected Camera camRef;
    protected bool started;

    protected Vector3 startPos;

    public float floatingAmplitude = 0.5f;

    void OnLevelStarted()
    {
        started = true;
    }

    void Awake()
    {
        camRef = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        startPos = transform.position;
    }

    void Update()
    {
        Vector3 toTarget = camRef.transform.position - transform.position;
        // Zeroing the height difference keeps the object upright, so it turns only around world
        // up.
        toTarget.y = 0.0f;
        toTarget.Normalize();

        transform.LookAt(transform.position + toTarget * 5.0f, Vector3.up);

        // (1 + sin) runs from 0 to 2, so with amplitude 0.5 the object rises 0 to 1 unit above
        // startPos and never goes below it.
        transform.position = startPos + new Vector3(0.0f, (1.0f + Mathf.Sin(TimeManager.Instance.MasterSource.TotalTime)) * floatingAmplitude, 0.0f);
    }
}

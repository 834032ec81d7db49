/*
 * Calls each event's UIMover.DoMoveAnim once per cycle of SequenceDuration seconds, at that
 * event's startTime. Update advances a shared timer, and when the timer reaches SequenceDuration
 * it resets both the timer and the list of fired indices. OnEnable resets both as well.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages multiple UIMovers, in a sequence, on a loop.
/// </summary>
public class UIMoverDirector : MonoBehaviour
{
    public float SequenceDuration = 10f;

    public List<UIMoveEvent> UIMoveEvents;

    float elapsed;

    void Start ()
    {
		
	}

    private void OnEnable()
    {
        elapsed = 0f;
        OccuredEvents.Clear();
    }

    private List<int> OccuredEvents = new List<int>();

    void Update ()
    {
        elapsed += Time.deltaTime;

        if (elapsed >= SequenceDuration)
        {
            elapsed = 0f;
            OccuredEvents.Clear();
        }

        foreach (var uiMoveEvent in UIMoveEvents)
        {
            // Structs compare by value here, so identical events share one index and only the
            // first of them fires.
            int eventIndex = UIMoveEvents.IndexOf(uiMoveEvent);

            // An event whose startTime is at or past SequenceDuration is never reached, because
            // elapsed resets first.
            if (elapsed >= uiMoveEvent.startTime && !OccuredEvents.Contains(eventIndex))
            {
                OccuredEvents.Add(eventIndex);
                uiMoveEvent.uiMover.DoMoveAnim();
            }
        }
    }
}

[Serializable]
public struct UIMoveEvent
{
    public UIMover uiMover;
    public float startTime;

    public UIMoveEvent(UIMover _uiMover, float _startTime)
    {
        uiMover = _uiMover;
        startTime = _startTime;
    }
}

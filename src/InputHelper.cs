/*
 * Builds a touch list from mouse button 0 so touch-driven code can be tried without a touchscreen.
 * Pressing yields one Began touch, holding yields a Moved touch with its delta from the previous
 * sample, releasing yields an Ended touch, and no button yields an empty list. Each call yields at
 * most one touch, always with finger id 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputHelper : MonoBehaviour {

    static TouchCreator lastFakeTouch = new TouchCreator();
    /// <summary>
    /// Keeps the last Began or Moved sample across calls as the base for deltas.
    /// </summary>
    static TouchCreator prevFakeTouch = new TouchCreator();

    public static List<Touch> GetTouches() {
        List<Touch> ret = new List<Touch>();

		// A new object each call keeps prevFakeTouch, which may still refer to the old one,
		// unchanged.
		lastFakeTouch = new TouchCreator();

        if (Input.GetMouseButtonDown(0)) {
            lastFakeTouch.phase = TouchPhase.Began;
            lastFakeTouch.deltaPosition = new Vector2(0f, 0f);
            lastFakeTouch.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            lastFakeTouch.fingerId = 0;
            prevFakeTouch = lastFakeTouch;
        } else if (Input.GetMouseButtonUp(0)) {
            lastFakeTouch.phase = TouchPhase.Ended;
            Vector2 position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            lastFakeTouch.deltaPosition = position - prevFakeTouch.position;
            lastFakeTouch.position = position;
            lastFakeTouch.fingerId = 0;
        } else if (Input.GetMouseButton(0)) {
            lastFakeTouch.phase = TouchPhase.Moved;
            Vector2 position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            // Pressing at (100,200) and holding at (130,200) on the next call gives a delta of
            // (30,0).
            lastFakeTouch.deltaPosition = position - prevFakeTouch.position;
            lastFakeTouch.position = position;
            lastFakeTouch.fingerId = 0;
            prevFakeTouch = lastFakeTouch;
        }
        else
        {
            lastFakeTouch = null;
        }

        
        if (lastFakeTouch != null)
        {
            ret.Add(lastFakeTouch.Create());
        }
		else{
		// Leaves a non-null object for the next call after an idle frame.
		lastFakeTouch=new TouchCreator();
		}
        return ret;

    }
    
}

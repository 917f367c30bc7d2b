/*
 * Turns touches into aiming for the gun object this is attached to. In FixedUpdate, while
 * Controller.step is 99 or less, the first finger on the left half of the screen sets an anchor,
 * and later drags move the gun sideways, tilt it, and move the target transform to match. Any
 * touch on the right half sets the static shoot flag for that physics step.
 */
using System.Collections.Generic;
using UnityEngine;

public class Aimer : MonoBehaviour {
	bool touching;
	public Transform target; 
	public Touch touch;
	public Touch touch1;
	public Touch touch2;
	
	/// <summary>
	/// Gun x position and pitch captured when the anchor is set; each drag is applied as an offset
	/// from these.
	/// </summary>
	float px;
	float py;
	public static bool shoot;
    public GameObject[] guns;
	
	void Awake() {

		if (target == null) {
            if (target == null)
            {
                target = GameObject.Find("Controller").GetComponent<Controller>().target.transform;

            }
        }
	
		
		// Pitch above 180 degrees is turned into its negative form before the target height is
		// derived from it.
		target.position=new Vector3(19.8f-transform.position.x*50, -1-(transform.eulerAngles.x > 180 ? transform.eulerAngles.x - 360 : transform.eulerAngles.x)*0.875f, target.position.z);
		transform.eulerAngles=new Vector3(transform.eulerAngles.x, (0.375f-transform.position.x)*48, 0);
		shoot=false;
	}
	// Use this for initialization
	void Start () {
		
	
	}
	
	// Update is called once per frame
	void Update () {

	}

    void FixedUpdate() {
        if (Controller.step > 99)
        {
            return;
        }
        shoot = false;
        bool left = false;
        List<Touch> listTouches = new List<Touch>(Input.touches);
        if (listTouches.Count > 0)
        {
            for (int i = 0; i < listTouches.Count; i++)
            {
                touch = listTouches[i];
                if (touch.position.x < Screen.width / 2)
                {
                    left = true;
                    if (touching == true)
                    {
                        float x1 = touch1.position.x;
                        float y1 = touch1.position.y;
                        float x2 = touch.position.x;
                        float y2 = touch.position.y;
                        // Horizontal drag is scaled by 3.5 per screen width and clamped to
                        // -0.5..1.4. For example, from px 0.375 a drag of half the screen width
                        // gives 2.125, clamped to 1.4, which yaws the gun by (0.375-1.4)*48 =
                        // -49.2 degrees.
                        float x = (x2 - x1) * 3.5f / Screen.width + px;
                        x = x < 1.4f ? x : 1.4f;
                        x = x > -0.5f ? x : -0.5f;
                        float deltay = (y2 - y1) * 1.85f;
                        float y = py + deltay / 14;
                        // eulerAngles returns pitch in 0..360, so values past 180 are made
                        // negative before clamping to -36..6.
                        y = y > 180 ? y - 360 : y;
                        y = y > 6 ? 6 : y;
                        y = y < -36 ? -36 : y;
                        transform.position = new Vector3(x, transform.position.y, -19.5f - y / 18);
                        transform.eulerAngles = new Vector3(y, (0.375f - x) * 48, 0);
                        target.position = new Vector3(21 - transform.position.x * 55, -1 - y * 0.91f, target.position.z);
                    }
                    else
                    {

                        // A first left-half touch only records the anchor; movement starts on the
                        // next physics step.
                        touching = true;
                        touch1 = touch;
                        px = transform.position.x;
                        py = transform.eulerAngles.x;


                    }
                }
				else{
						shoot=true;
				
				}
            }
            // The anchor resets when no finger is down on the left half.
            touching = left;
        }
        else
        {
            touching = false;
        }
    }

}

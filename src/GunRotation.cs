using UnityEngine;

public class GunRotation : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		 // Turns one degree about y per rendered frame, so the spin speed follows the frame rate.
		 transform.eulerAngles= new Vector3(transform.eulerAngles.x, transform.eulerAngles.y + 1, transform.eulerAngles.z);
		
		
	}
}

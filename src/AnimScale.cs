using UnityEngine;

public class AnimScale : MonoBehaviour
{
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		float y = Mathf.Sin(Time.time);
		// Maps sin into a 0.7 to 1.0 scale. Sign(0) is 1 in Unity, so zero never collapses it; sin
		// -0.5 gives 0.85.
		y = 0.7f * Mathf.Sign(y) + y * 0.3f;
		y = Mathf.Abs(y);
		transform.localScale = new Vector3(y,Mathf.Abs(y),y);
	}
}

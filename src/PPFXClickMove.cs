/*
 * Each frame moves the object toward a target point at speed units per second; a left click on a
 * collider tagged tagName sets that point, which starts at the object's own position.
 */
using UnityEngine;

public class PPFXClickMove : MonoBehaviour {
	public float speed = 5f;
	public string tagName = "plane";
	private Vector3 pos = new Vector3(0, 0, 0);

	void Start () {
		pos = transform.position;
	}

	void Update () {
		if(Input.GetMouseButtonDown(0)){
	    	RaycastHit hit;
	    	var ray = Camera.main.ScreenPointToRay (Input.mousePosition);
	    	if(Physics.Raycast (ray, out hit)){
	    		if(hit.collider.tag == tagName){
	    			pos = hit.point;
	    		}
	    	}
	    }	

		var step = speed * Time.deltaTime;
		transform.position = Vector3.MoveTowards(transform.position, pos, step);

	}
}

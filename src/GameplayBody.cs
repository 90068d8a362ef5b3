/*
 * Moves a rigidbody by its own velocity each physics step, adding gravity, acceleration and
 * proportional friction. When collisionCheck is set, it sphere-casts ahead and stops at
 * Default-layer geometry.
 */
using UnityEngine;

public class GameplayBody : MonoBehaviour 
{
	private Vector3 speed;
	public Vector3 Speed{get{return speed;}set{speed = value;}}
	[SerializeField]
	private bool collisionCheck;
	[SerializeField]
	private float friction;
	[SerializeField]
	private Vector3 gravity;
	[SerializeField]
	private Vector3 acceleration;
	public Vector3 Acceleration{get{return acceleration;}set{acceleration = value;}}

	void Start () 
	{
	
	}
	
	void FixedUpdate () 
	{
		speed += gravity + acceleration * Time.fixedDeltaTime;
		Ray ray = new Ray(transform.position, speed * Time.fixedDeltaTime);
		RaycastHit hit;
		if(collisionCheck && Physics.SphereCast(ray, 0.2f,out hit, (speed * Time.fixedDeltaTime).magnitude, LayerMask.GetMask("Default")))
		{
			transform.position = hit.point + speed.normalized * -0.5f;
			// A full head-on hit adds one unit of the normal: speed (10,0,0) against normal
			// (-1,0,0) becomes (9,0,0).
			speed += hit.normal * Vector3.Dot(hit.normal, -speed.normalized);
		}
		else
		{
			GetComponent<Rigidbody>().MovePosition(transform.position + speed * Time.fixedDeltaTime);
		}
		// Removes friction times dt of the speed each step; friction 5 at 0.02 s takes off 10%.
		speed -= speed * friction * Time.fixedDeltaTime;
	}

	void OnCollisionEnter(Collision collision)
	{
		speed *= 1 - Mathf.Max(Vector3.Dot(collision.impulse.normalized, -speed.normalized), 0);
	}
}

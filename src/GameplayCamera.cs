/*
 * Follows the target Player from cameraOffset each physics step, easing position and rotation and
 * leading slightly by half the target's velocity. Nothing moves until Target is set.
 */
using UnityEngine;

public class GameplayCamera : MonoBehaviour 
{
	[SerializeField]
	private Vector3 cameraOffset;
	private Player target;
	private Vector3 lookAtPosition;
	public Player Target {set{target = value;}}

	private void Start()
	{
	}
	void FixedUpdate()
	{
		if(target == null)
			return;
		Vector3 targetPos = target.GetMiddleTarget(0.3f);
		
		transform.position = Vector3.Slerp(transform.position, targetPos + cameraOffset, Time.deltaTime * 8) + target.Body.Speed * 0.5f * Time.deltaTime;
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(-cameraOffset), Time.deltaTime * 3);
	}
}

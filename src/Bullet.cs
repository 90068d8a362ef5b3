/*
 * A pooled projectile that points along its body's velocity, trails a detached particle system
 * while active and bursts an impact effect where it was disabled. BulletFirer supplies its
 * velocity, facing and owner through Fire. Any collision disables it except one with a rigidbody
 * that carries a Player.
 */
using UnityEngine;

public class Bullet : MonoBehaviour 
{
	[SerializeField]
	private GameplayBody body;
	[SerializeField]
	private ParticleSystem particleSystem;
	[SerializeField]
	private ParticleSystem impactParticleSystem;
	private int playerIndex;

	public int PlayerIndex{get{return playerIndex;}}

	private void Update()
	{
		particleSystem.transform.position = transform.position;
		particleSystem.transform.forward = -transform.forward;
		transform.forward = body.Speed;
	}

	public void OnEnable()
	{
		body.Speed = Vector3.zero;
		particleSystem.transform.position = transform.position;
		particleSystem.Play();
		// Detaching both particle systems lets the trail and the impact burst keep playing after
		// this object is disabled.
		particleSystem.transform.parent = null;
		impactParticleSystem.transform.parent = null;
	}

	public void Fire(Vector3 dir, Vector3 speed, int playerIndex)
	{
		body.Speed = speed;
		transform.forward = dir;
		this.playerIndex = playerIndex;
	}

	public void OnDisable()
	{
		particleSystem.Stop();
		impactParticleSystem.gameObject.SetActive(true);
		impactParticleSystem.transform.position = transform.position;
		impactParticleSystem.transform.forward = -transform.forward;
		impactParticleSystem.Emit(80);
	}

	void OnCollisionEnter(Collision collision)
	{
		if(collision.rigidbody == null || collision.rigidbody.GetComponent<Player>() == null)
			gameObject.SetActive(false);
	}

}

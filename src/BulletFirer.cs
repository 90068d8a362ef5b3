/*
 * Fires pooled bullets, limited by a magazine and a per-shot cooldown, and refills the magazine
 * once reloadDelay seconds pass without a shot. Shoot checks the timers and the count, places and
 * launches a bullet, then reports the new count through BulletEvent, which BulletUI listens to.
 * Update does the refill.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BulletFirer : MonoBehaviour 
{
	[SerializeField]
	private GameObject bulletPrefab;
	private PrefabPool bulletPool;
	[SerializeField]
	private float fireSpeed;
	[SerializeField]
	public int maxBullets = 6;
	private int layer;
	/// <summary>
	/// Starting at -10 with bullets at 0, the first Update near time 0 sees 10 seconds since a
	/// shot. If reloadDelay is 10 or less, it refills at once.
	/// </summary>
	private float lastShotTime = -10;
	[SerializeField]
	private float reloadDelay;
	[SerializeField]
	private AudioClip[] sounds;
	[SerializeField]
	private AudioClip reloadSound;
	[SerializeField]
	private AudioClip emptySound;
	private int bullets;
	[SerializeField]
	private float cooldown;
	[SerializeField]
	private Vector3 bulletOrigin;
	[SerializeField]
	private GameObject muzzleFlare;
	public int Layer{get{return layer;}set{layer = value;}}

	public delegate void BulletsChanged(int bullets);
	public event BulletsChanged BulletEvent = delegate{};

	private void Start()
	{
		bulletPool = new PrefabPool(bulletPrefab, maxBullets, false);
	}

	private IEnumerator ShowFlare()
	{
		muzzleFlare.gameObject.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		muzzleFlare.gameObject.SetActive(false);
	}
	private void Update()
	{
		if(Time.timeSinceLevelLoad - lastShotTime < reloadDelay)
			return;
		if(bullets != maxBullets)
		{
			GetComponent<AudioSource>().pitch = Random.Range(0.9f, 1.1f);
			GetComponent<AudioSource>().PlayOneShot(reloadSound);
			bullets = maxBullets;
			BulletEvent(bullets);
		}
	}

	public bool Shoot(Vector3 direction, Vector3 speed, int playerIndex, bool forced = false)
	{
		return Shoot(direction, transform.position, speed, playerIndex, forced);
	}
	public bool Shoot(Vector3 direction, Vector3 position, Vector3 speed, int playerIndex, bool forced = false)
	{
		// A forced shot skips the cooldown and empty checks but still decrements, so the count can
		// drop below zero. Update's inequality test still refills it.
		if(!forced && Time.timeSinceLevelLoad - lastShotTime < cooldown)
			return false;

		if(!forced && bullets == 0)
		{
			GetComponent<AudioSource>().pitch = Random.Range(0.9f, 1.1f);
			GetComponent<AudioSource>().PlayOneShot(emptySound);
			return false;
		}

		GameObject bullet = bulletPool.GetNext();
		bullet.GetComponent<Bullet>().Fire(direction, speed + direction * fireSpeed, playerIndex);
		// Adds bulletOrigin, as rotated and scaled by this transform, to the given position. With
		// no rotation, unit scale and bulletOrigin (0,0,1), the bullet starts one unit ahead of
		// position on z.
		bullet.transform.position = position + transform.TransformPoint(bulletOrigin) - transform.position;
		bullet.gameObject.layer = layer;
		bullets--;
		BulletEvent(bullets);
		StartCoroutine(ShowFlare());
		GetComponent<AudioSource>().pitch = Random.Range(0.9f, 1.1f);
		GetComponent<AudioSource>().PlayOneShot(sounds[Random.Range(0, sounds.Length)]);
		lastShotTime = Time.timeSinceLevelLoad;
		return true;
	}
}

/*
 * Handles one player's movement, aiming, shooting, dashing and respawn. Movement, dash and recoil
 * all add to the GameplayBody's Speed vector. Shooting goes through BulletFirer. When a shot
 * fires, message 9 with the player's index, direction and position goes to every client, and
 * OnShoot replays a shot received that way. Each player gets its own physics layer, which the
 * firer also receives. When a bullet hits the player, the bullet is disabled, and only the host
 * raises PlayerDiedEvent with the shooter's index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class Player : MonoBehaviour
{
    public delegate void PlayerEvent(Player player, int otherIndex);
    /// <summary>
    /// The empty default handler lets the event be raised without a null check.
    /// </summary>
    public event PlayerEvent PlayerDiedEvent = (Player m, int x) => { };

    [SerializeField] private float speed;
    [SerializeField] private float dashSpeed = 15;
    [SerializeField] private GameplayBody body;
    [SerializeField] private BulletFirer firer;
    
    private bool isHost = false;
    private Vector3 lookAtPosition;
    /// <summary>
    /// Index 0 marks the host's player in Start; the index also picks the physics layer.
    /// </summary>
    [SerializeField] private int playerIndex = 0;
    
    /// <summary>
    /// Holds the Time.timeSinceLevelLoad of the last dash, which Dash compares against dashDelay.
    /// </summary>
    [SerializeField] private float lastDashTime;
    [SerializeField] private float dashDelay;

    [SerializeField] private Animator anim;
    [SerializeField] private GameObject visuals;
    [SerializeField] private GameObject deathParticles;

    public GameplayBody Body
    {
        get { return body; }
    }

    public int PlayerIndex
    {
        get { return playerIndex; }
        set { playerIndex = value; }
    }

	// Use this for initialization
	void Start ()
    {
		if(playerIndex == 0)
        {
            isHost = true;
        }

        // Layers start at 7: player 0 gets layer 7 and player 3 gets layer 10.
        gameObject.layer = playerIndex + 7;

        firer.Layer = gameObject.layer;
        // Collisions inside this player's layer are ignored, so the player and anything else on
        // that layer pass through each other.
        Physics.IgnoreLayerCollision(gameObject.layer, gameObject.layer);
    }

    /// <summary>
    /// The payload after the message id and player index is six floats: a direction, then a
    /// position.
    /// </summary>
    public void OnShoot(BinaryReader reader)
    {
        Vector3 bulletDirection = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        Vector3 bulletPosition = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        // A received shot replays with the sender's direction and position; recoil applies only if
        // the firer accepts the shot.
        if (firer.Shoot(bulletDirection, bulletPosition, body.Speed, playerIndex))
        {
            body.Speed += transform.forward * -speed * 0.1f;
        }
    }

    public IEnumerator RespawnSequence(Vector3 position)
    {
        // Collider, physics and local input stay off for the whole trip.
        // RemoteControlledPlayer.SetPosition also skips kinematic bodies, so network corrections
        // don't fight the respawn.
        GetComponent<Collider>().enabled = false;
        GetComponent<Rigidbody>().isKinematic = true;
        if (GetComponent<LocalPlayerControls>() != null)
        {
            GetComponent<LocalPlayerControls>().enabled = false;
        }

        visuals.SetActive(false);

        GameObject particles = Instantiate(deathParticles);
        particles.transform.position = transform.position;
        particles.SetActive(true);
        Destroy(particles, 2);

        yield return new WaitForSeconds(.3f);

        // Launches toward the spawn point at 18 units, then each frame adds 40 units/s toward it
        // plus a slight lift, until within 1 unit.
        body.Speed = (position - transform.position).normalized * 18;

        while(Vector3.Distance(transform.position, position) > 1)
        {
            body.Speed += (position - transform.position).normalized * 40 * Time.deltaTime;
            body.Speed += Vector3.up * .1f * Time.deltaTime;
            yield return null;
        }

        // Keeps 30% of the arrival speed; for example, 20 becomes 6.
        body.Speed *= .3f;
        visuals.SetActive(true);

        GetComponent<Collider>().enabled = true;
        GetComponent<Rigidbody>().isKinematic = false;
        if (GetComponent<LocalPlayerControls>() != null)
        {
            GetComponent<LocalPlayerControls>().enabled = true;
        }
    }

    private void Update()
    {
        anim.SetFloat("WalkDirection", body.Speed.magnitude);
    }

    public Vector3 GetMiddleTarget(float weight)
    {
        // A weight of 0 gives the player's position, 1 gives the last look-at point, and 0.5 gives
        // the midpoint.
        return transform.position + (lookAtPosition - transform.position) * weight; 
    }

    public void Move(float x, float y)
    {
        Move(new Vector2(x, y));
    }

    public void Move(Vector2 movementVector)
    {
        Vector3 direction = new Vector3(movementVector.x, 0, movementVector.y);
        // Input is scaled by speed and frame time, so it acts as an acceleration added to the
        // body's velocity.
        body.Speed += direction * speed * Time.deltaTime;
    }

    public void LookAt(Vector3 position)
    {
        lookAtPosition = position;
        Vector3 direction  = position - transform.position;
        // Flattened to the horizontal plane so the player only turns about the vertical axis;
        // turning is capped at 350 degrees per second.
        direction.y = 0;
        Quaternion newTargetRotation = Quaternion.LookRotation(direction, Vector3.up);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, newTargetRotation, 350 * Time.deltaTime);
    }

    public bool Shoot(bool forced = false)
    {
        if(firer.Shoot(transform.forward, body.Speed, playerIndex, forced))
        {
            // Recoil pushes backward at a tenth of the move speed; for example, a speed of 10
            // gives 1 unit.
            body.Speed += transform.forward * -speed * 0.1f;

            // Layout: short 9, int player index, then direction and position as six floats. That
            // fills 30 bytes of the 1024 sent.
            byte[] buffer = new byte[1024];
            Stream bufferStream = new MemoryStream(buffer);
            BinaryWriter writer = new BinaryWriter(bufferStream);

            writer.Write((short)9);
            writer.Write(playerIndex);
            Vector3 direction = transform.forward;
            Vector3 position = transform.position;
            writer.Write(direction.x);
            writer.Write(direction.y);
            writer.Write(direction.z);
            writer.Write(position.x);
            writer.Write(position.y);
            writer.Write(position.z);

            NetworkManager.instance.SendToEveryone(buffer, NetworkManager.instance.reliableChannel);

            return true;
        }

        return false;
    }
    
    public bool Dash(bool forced = false)
    {
        // forced skips the cooldown; RemoteControlledPlayer passes true.
        if (!forced && Time.timeSinceLevelLoad - lastDashTime < dashDelay)
            return false;

        // Adds speed along the current velocity. A stationary body normalizes to zero and gains
        // nothing.
        body.Speed += body.Speed.normalized * dashSpeed;

        lastDashTime = Time.timeSinceLevelLoad;

        return true;
    }

    void OnCollisionEnter(Collision collision)
    {
        if(collision.rigidbody == null) 
        {
            return;
        }
        
        Bullet bullet = collision.rigidbody.GetComponent<Bullet>();
        if (bullet != null)
        {
            bullet.gameObject.SetActive(false);
            // Only the host reports deaths; clients just hide the bullet.
            if (NetworkManager.instance.IsHost)
            {
                PlayerDiedEvent(this, bullet.PlayerIndex);
            }

            Debug.LogFormat("Player {0} has been hit!", playerIndex);
        }
    }


}

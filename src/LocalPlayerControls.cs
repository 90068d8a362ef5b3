/*
 * Reads local keyboard and mouse input every frame, applies aim, movement, shooting and dashing to
 * the Player directly, and sends the same input to the host. The aim point is where the mouse ray
 * meets a horizontal plane through the player's starting position.
 */
using UnityEngine;
using System.IO;

public class LocalPlayerControls : MonoBehaviour 
{
	[SerializeField]
	private Player player;
	[SerializeField]
	private Plane playerPlane;
	[SerializeField]
	private int sendInputMessage = 6;
	public Player Player{set{player = value;}}

	// Use this for initialization
	void Start () 
	{
		playerPlane = new Plane(Vector3.up, player.transform.position);
	}
	
	void Update () 
	{
		// The 24 bytes hold exactly a 2-byte message id, five 4-byte floats and two 1-byte bools.
		byte[] buffer = new byte[24];
		Stream stream = new MemoryStream(buffer);
		BinaryWriter writer = new BinaryWriter(stream);
		
		writer.Write((short)(sendInputMessage));
		Vector3 mousePos = Vector3.zero;
		Vector2 movementInput = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
		bool fire = Input.GetButtonDown("Fire1");
		bool dash = Input.GetButtonDown("Fire2");
		Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		float enter = 0.0f;
		
		if (playerPlane.Raycast(mouseRay, out enter)) 
		{
			mousePos = mouseRay.GetPoint(enter);
			Debug.DrawRay(mouseRay.origin, mouseRay.direction * enter, Color.red, 0.5f);
			player.LookAt(mousePos);
		}
		if(movementInput.x != 0 || movementInput.y != 0)
		{
			player.Move(movementInput.normalized);
		}
		
		// fire and dash are overwritten with whether each action succeeded, so the host receives
		// only the actions that happened locally.
		if(fire)
			fire = player.Shoot(false);
		if(dash)
			dash = player.Dash(false);

		writer.Write(mousePos.x);
		writer.Write(mousePos.y);
		writer.Write(mousePos.z);
		writer.Write(movementInput.x);
		writer.Write(movementInput.y);
		writer.Write(fire);
		writer.Write(dash);
		NetworkManager.instance.SendToHost(buffer, NetworkManager.instance.reliableChannel);
	}
}

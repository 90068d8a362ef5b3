/*
 * Network glue for one Player. On the host it applies remote players' input messages (id 6 by
 * default), and every physics step it broadcasts the player's rotation, position and velocity (id
 * 7 by default). SetPosition applies such a state message to nudge the local copy. Input from
 * messages is buffered into fields and used in Update, where the move is applied and fire and dash
 * are forced past their local checks; the fields are then cleared.
 */
using UnityEngine;
using System.IO;

public class RemoteControlledPlayer : MonoBehaviour
{
    private bool isHost = false;
    private Player player;
    private Vector3 lookatPosition;
    private Vector2 inputAxes;

    private bool fire;
    private bool dash;

    [SerializeField] private int sendInputMessageId = 6;
    [SerializeField] private int sendPositionId = 7;

    private Rigidbody rigidBody;
    private bool isPlayer = false;

    // Use this for initialization
    void Start ()
    {
        player = GetComponent<Player>();
        isHost = NetworkManager.instance.IsHost;
        // True for the local player: the host's connection id 0 matches player index 0.
        isPlayer = player.PlayerIndex == NetworkManager.instance.ConnectionId;
        rigidBody = GetComponent<Rigidbody>();

        //add our input callback
        if (isHost && player.PlayerIndex != 0 && !isPlayer)
        {
            // The host listens for input only for remote players, not for index 0, which is its
            // own.
            NetworkManager.instance.AddMessageListener(sendInputMessageId, OnInputMessage);
        }
    }

    public void SetPosition(BinaryReader reader)
    {
        // Ignored while Player.RespawnSequence keeps the body kinematic.
        if (rigidBody.isKinematic)
            return;

        // Nine floats in the order SendPositionMessage writes them: rotation, position, velocity.
        Vector3 rot = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        Vector3 newPos = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        Vector3 speed = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        //only correct the position if it's off significantly, lerp it back for a slow correction
        if ((player.transform.position - newPos).sqrMagnitude > 3)
        {
            // Beyond about 1.73 units (squared distance 3) the position moves a 3×deltaTime
            // fraction toward the sent one; at 60 fps that is 5% per frame.
            player.transform.position = Vector3.Lerp(player.transform.position, newPos, Time.deltaTime * 3);
        }
        //change direction if it's significantly off
        if (Vector3.Dot(speed.normalized, player.Body.Speed.normalized) < .5f)
        {
            // Velocity is replaced only when the two directions differ by more than 60 degrees
            // (dot below 0.5); smaller differences keep the local velocity.
            player.Body.Speed = speed;
        }
    }

    private void OnInputMessage(int playerID, BinaryReader reader)
    {
        // Every instance shares this message id, so each one keeps only messages from its own
        // player's connection.
        if (playerID != player.PlayerIndex)
            return;

        lookatPosition = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        inputAxes = new Vector2(reader.ReadSingle(), reader.ReadSingle());
        // OR-ing keeps a press from any message since the last Update, so several messages in one
        // frame can't drop it.
        fire = fire || reader.ReadBoolean();
        dash = dash || reader.ReadBoolean();

        player.LookAt(lookatPosition);
    }

    private void Update()
    {
        // Normalized so diagonals aren't faster. The axes are cleared afterwards, so movement
        // stops unless new input arrives.
        if(inputAxes.x != 0 || inputAxes.y != 0)
            player.Move(inputAxes.normalized);

        if (fire)
            player.Shoot(true);

        if (dash)
            player.Dash(true);

        inputAxes = Vector2.zero;
        fire = false;
        dash = false;
    }

    private void FixedUpdate()
    {
        if (isHost)
        {
            SendPositionMessage();
        }
    }

    private void SendPositionMessage()
    {
        // 42 bytes: a 2-byte id, a 4-byte index and nine 4-byte floats.
        byte[] buffer = new byte[42];
        Stream bufferStream = new MemoryStream(buffer);
        BinaryWriter writer = new BinaryWriter(bufferStream);
        writer.Write((short)sendPositionId);
        writer.Write(player.PlayerIndex);

        Vector3 rot = player.transform.eulerAngles;
        Vector3 pos = player.transform.position;
        Vector3 speed = player.Body.Speed;

        writer.Write(rot.x);
        writer.Write(rot.y);
        writer.Write(rot.z);

        writer.Write(pos.x);
        writer.Write(pos.y);
        writer.Write(pos.z);

        writer.Write(speed.x);
        writer.Write(speed.y);
        writer.Write(speed.z);

        NetworkManager.instance.SendToEveryone(buffer, NetworkManager.instance.unreliableChannel);
    }
}

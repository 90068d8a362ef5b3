/*
 * Runs the networked match. It subscribes handlers to NetworkManager for joins, for connection and
 * for each message id, spawns one Player per id at the matching named spawn point, and keeps names
 * and kill lists keyed by id. The host relays joins, broadcasts deaths raised by Player objects
 * and declares a win once a kill list reaches ten; clients apply the same deaths and wins from
 * messages. Only the local player gets LocalPlayerControls, while every spawn path adds
 * RemoteControlledPlayer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.IO;
using UnityEngine.UI;

public class GameplayManager : MonoBehaviour 
{
	public delegate void PlayerEvent(int player);
	[SerializeField]
	private GameObject playerPrefab;
	[SerializeField]
	private GameplayCamera gameplayCamera;
	[SerializeField]
	private string[] spawnNames;
	[SerializeField]
	private int externalPlayerMessage = 3;
	[SerializeField]
	private int positionMessage = 7;
	[SerializeField]
	private int deathMessage = 8;
	private int shootMessage = 9;
	private int nameMessage = 2;
	private int winMessage = 5;
	private int scoreMessage = 4;
	private Transform[] spawnPoints;
	public string myName;
	/// <summary>
	/// These dictionaries and scoreEvents are keyed by player id, which is also the index into
	/// spawnPoints.
	/// </summary>
	private Dictionary<int, Player> players = new Dictionary<int, Player>();
	private Dictionary<int, string> playerNames = new Dictionary<int, string>();
	/// <summary>
	/// Each killer's list holds the ids of the players it has killed, and the list's Count is that
	/// killer's score.
	/// </summary>
	private Dictionary<int, List<int>> playerScores = new Dictionary<int, List<int>>();
	[SerializeField]
	private BulletUI bulletUI;
	public PlayerEvent PlayerAddedEvent = delegate{};
	public Dictionary<int, PlayerEvent> scoreEvents = new Dictionary<int, PlayerEvent>();
	[SerializeField]
	private GameObject gameplayUIRoot;
	[SerializeField]
	private Text playerWin;
	private bool isWon;

	// Use this for initialization
	void Start () 
	{
		NetworkManager.instance.onPlayerJoined += OnPlayerJoined;
		NetworkManager.instance.AddMessageListener(externalPlayerMessage, OnExternalPlayer);
		NetworkManager.instance.AddMessageListener(positionMessage, OnPositionMessage);
		NetworkManager.instance.AddMessageListener(shootMessage, OnShoot);
		NetworkManager.instance.AddMessageListener(nameMessage, OnName);
		NetworkManager.instance.AddMessageListener(deathMessage, OnPlayerDeath);
		NetworkManager.instance.AddMessageListener(winMessage, OnWin);
		NetworkManager.instance.onConnected += OnConnected;
		DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
		spawnPoints = new Transform[spawnNames.Length];
		for(int i = 0; i < spawnNames.Length; i++)
		{
			// The order of spawnNames fixes where each id spawns: id 2 uses the object named by
			// spawnNames[2].
			spawnPoints[i] = GameObject.Find(spawnNames[i]).transform;
		}
	}
	private void OnShoot(int playerID, BinaryReader reader)
	{
		// Shoot and position payloads begin with the affected player's id. Messages for unknown
		// ids are dropped, and the rest of the reader is left for that player to read.
		int pID = reader.ReadInt32();
		if(players.ContainsKey(pID))
			players[pID].OnShoot(reader);
	}

	private void OnPositionMessage(int playerID, BinaryReader reader)
	{
		int pID = reader.ReadInt32();
		if(players.ContainsKey(pID))
		{
			players[pID].GetComponent<RemoteControlledPlayer>().SetPosition(reader);
		}
	}

	private void OnConnected(int id)
	{
		gameplayUIRoot.SetActive(true);

		Player player = AddPlayer(id);
		playerNames.Add(id, myName);
		player.gameObject.AddComponent<LocalPlayerControls>().Player = player;
		player.gameObject.AddComponent<RemoteControlledPlayer>();
		bulletUI.BulletFirer = player.GetComponent<BulletFirer>();
		gameplayCamera.Target = player;

		// The name message is a short message id followed by the length-prefixed string, and the
		// rest of the 1024-byte buffer stays zero.
		byte[] buffer = new byte[1024];
		Stream stream = new MemoryStream(buffer);
		BinaryWriter writer = new BinaryWriter(stream);
		writer.Write((short)(nameMessage));
		writer.Write(myName);
		NetworkManager.instance.SendToHost(buffer, NetworkManager.instance.reliableChannel);
	}

	private void OnPlayerJoined(int id)
	{
		Player player = AddPlayer(id);
		if(player != null)
			player.gameObject.AddComponent<RemoteControlledPlayer>();

		// Tell everyone that a new player has joined
		NetworkManager.instance.SendToEveryone(WritePlayerBuffer(externalPlayerMessage, id), NetworkManager.instance.reliableChannel);
		
		// Tell the newly joined about everything else
		foreach(KeyValuePair<int, Player> entry in players)
		{
			// The loop includes the joiner itself. A receiver that already holds an id gets null
			// from AddPlayer, so no duplicate is created.
			NetworkManager.instance.SendSocketMessage(WritePlayerBuffer(externalPlayerMessage, entry.Key), id, NetworkManager.instance.reliableChannel);
		}
	}

	private void OnName(int id, BinaryReader reader)
	{
		// Names from this message are stored under the sender's id, not under an id from the
		// payload.
		if(playerNames.ContainsKey(id))
			playerNames[id] = reader.ReadString();
		else
			playerNames.Add(id, reader.ReadString());
		Debug.Log(playerNames[id] + " joined");
	}

	private void OnExternalPlayer(int id, BinaryReader reader)
	{
		int playerId = ReadPlayerBuffer(reader);
		Player player = AddPlayer(playerId);

		if(player != null)
			player.gameObject.AddComponent<RemoteControlledPlayer>();
	}

	private Player AddPlayer(int id)
	{
		// Returns null for a duplicate id or for one outside 0 to spawnPoints.Length - 1; with
		// four spawn names, ids 0 to 3 can spawn.
		if(players.ContainsKey(id))
		{
			Debug.Log("Player with id: " + id + " already present, this should happen once!");
			return null;
		}
		if(id < 0 || id >= spawnPoints.Length)
		{
			Debug.Log("Player with id: " + id + " has no spawn point");
			return null;
		}

		GameObject go = Instantiate(playerPrefab);
		Player player = go.GetComponent<Player>();
		go.SetActive(true);
		go.transform.position = spawnPoints[id].position;
		// Only the host listens to deaths reported by Player objects; clients learn of deaths
		// through death messages.
		if(NetworkManager.instance.IsHost)
			player.PlayerDiedEvent += OnPlayerDeath;
		// scoreEvents gets its entry before PlayerAddedEvent fires, so handlers of that event can
		// subscribe to scoreEvents[id].
		scoreEvents.Add(id, delegate{});
		PlayerAddedEvent(id);
		player.PlayerIndex = id;
		players.Add(id, player);
		playerScores.Add (id, new List<int>());
		return player;
	}

	private void OnPlayerDeath(int playerID, BinaryReader reader)
	{
		HandlePlayerDeath(reader.ReadInt32(), reader.ReadInt32());
	}
	private void OnPlayerDeath(Player player, int otherId)
	{
		// Ten bytes fit exactly: a 2-byte short message id, then the victim and killer ids as
		// 4-byte ints.
		byte[] buffer = new byte[10];
		Stream stream = new MemoryStream(buffer);
		BinaryWriter writer = new BinaryWriter(stream);
		writer.Write((short)(deathMessage));
		writer.Write(player.PlayerIndex);
		writer.Write(otherId);
		NetworkManager.instance.SendToEveryone(buffer, NetworkManager.instance.reliableChannel);
		HandlePlayerDeath(player.PlayerIndex, otherId);
	}

	private void HandlePlayerDeath(int player, int otherPlayer)
	{
		if(!players.ContainsKey(player) || !playerScores.ContainsKey(otherPlayer) || !scoreEvents.ContainsKey(otherPlayer))
			return;
		// The victim's id goes into the killer's list and the victim respawns at its own spawn
		// point. Then the killer's score event fires with the victim's id.
		playerScores[otherPlayer].Add(player);
		players[player].StartCoroutine(players[player].RespawnSequence(spawnPoints[player].position));
		scoreEvents[otherPlayer](player);
	}

	/// <summary>
	/// Reads the player id and name in the order WritePlayerBuffer writes them, replacing any
	/// stored name for that id.
	/// </summary>
	private int ReadPlayerBuffer(BinaryReader reader)
	{
		// Read and store the new player's id
		int playerId = reader.ReadInt32();
		
		// Read his name 
		if(playerNames.ContainsKey(playerId))
		{
			playerNames[playerId] = reader.ReadString();
		}
		else
		{
			playerNames.Add(playerId, reader.ReadString());
		}
		return playerId;
	}

	private byte[] WritePlayerBuffer(int messageId, int playerId)
	{
		byte[] buffer = new byte[1024];
		Stream stream = new MemoryStream(buffer);
		BinaryWriter writer = new BinaryWriter(stream);

		// Write the message id
		writer.Write((short)(messageId));
		
		// Write the new player's id
		writer.Write(playerId);
		
		// Write his name
		if(playerNames.ContainsKey(playerId))
			writer.Write(playerNames[playerId]);
		else
			writer.Write("Unknown");		
		return buffer;
	}

	private void OnWin(int id, BinaryReader reader)
	{
		int winner = reader.ReadInt32();
		if(!players.ContainsKey(winner))
			return;
		OnWin(winner);
	}

	private void OnWin(int winner)
	{
		isWon = true;
		gameplayCamera.Target = players[winner];
		playerWin.gameObject.SetActive(true);

		// playerWin.text serves as the format string, so winner id 0 is shown as 1 in its {0}
		// slot.
		playerWin.text = string.Format(playerWin.text, winner + 1);
		StartCoroutine(WinLoop());
	}

	private IEnumerator WinLoop()
	{
		yield return new WaitForSeconds(5);
		NetworkManager.instance.Disconnect();
	}
	private void Update()
	{
		// Only the host checks scores. A kill list of ten or more sends the winner's id to
		// everyone and applies the win locally, and isWon stops later frames from repeating it.
		if(NetworkManager.instance.IsHost && !isWon)
		{
			foreach(var score in playerScores)
			{
				if(score.Value.Count >= 10)
				{
					byte[] buffer = new byte[1024];
					Stream stream = new MemoryStream(buffer);
					BinaryWriter writer = new BinaryWriter(stream);
					writer.Write((short)(winMessage));
				
					// Write the winning player's id
					writer.Write(score.Key);
					NetworkManager.instance.SendToEveryone(buffer, NetworkManager.instance.reliableChannel);
					OnWin(score.Key);
				}
			}
		}
	}
}

/*
 * Creates one score row per player whenever GameplayManager raises PlayerAddedEvent. Each row is
 * labelled P1, P2 and so on in that player's colour, and the row's AddScore is subscribed to that
 * player's score event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScoreUI : MonoBehaviour
{
    [SerializeField]
    private PlayerScoreUI preview;
    [SerializeField]
    private Color[] playerColors;

    [SerializeField]
    private GameplayManager manager;

    [SerializeField]
    private Dictionary<int, PlayerScoreUI> playerScores = new Dictionary<int, PlayerScoreUI>();

    private void Awake()
    {
        manager.PlayerAddedEvent += AddPlayer;
    }

    void AddPlayer(int playerID)
    {
        PlayerScoreUI player = Instantiate(preview);
        player.gameObject.SetActive(true);
        player.transform.SetParent(preview.transform.parent, false);

        // Ids start at 0, so id 0 shows as P1.
        player.playerText.text = "P" + (playerID + 1);
        player.playerText.color = playerColors[playerID];
        manager.scoreEvents[playerID] += player.AddScore;
    }
}

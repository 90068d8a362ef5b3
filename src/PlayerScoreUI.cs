/*
 * Each AddScore call adds one icon, using the scoring player's sprite, beside the score row's
 * template image.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerScoreUI : MonoBehaviour
{
    [SerializeField]
    private Sprite[] playerSprites;
    [SerializeField]
    private Image image;

    public Text playerText;

	public void AddScore(int player)
    {
        Image icon = Instantiate(image);
        icon.gameObject.SetActive(true);
        icon.transform.SetParent(image.transform.parent, false);
        icon.sprite = playerSprites[player];
    }
}

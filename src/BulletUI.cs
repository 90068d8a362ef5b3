/*
 * Shows one icon per magazine slot by cloning bulletImage under its parent, and rescales the icons
 * on each BulletEvent. BulletFirer must be assigned before Start, because Start subscribes to it
 * and reads maxBullets.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BulletUI : MonoBehaviour 
{
	private BulletFirer bulletFirer;
	[SerializeField]
	private Image bulletImage;
	private System.Collections.Generic.List<Image> images = new System.Collections.Generic.List<Image>();

	public BulletFirer BulletFirer{set {bulletFirer = value;}}

	private void Start()
	{
		bulletFirer.BulletEvent += OnBulletsChanged;
		for(int i = 0; i < bulletFirer.maxBullets; i++)
		{
			var image = Instantiate(bulletImage);
			image.gameObject.SetActive(true);
			image.transform.SetParent(bulletImage.transform.parent, false);
			images.Add(image);
		}
	}

	private void OnBulletsChanged(int bullets)
	{
		for(int i = 0; i < bulletFirer.maxBullets; i++)
		{
			var image = images[i];
			// Filled slots grow with a stagger of 0.1 s per index, so three bullets start growing
			// at 0, 0.1 and 0.2 s.
			if(i < bullets)
				image.transform.DOScale(1.0f, 0.5f).SetEase(Ease.OutBack).SetDelay(i * 0.1f);
			else
				image.transform.DOScale(0.0f, 0.5f).SetEase(Ease.OutBounce);
		}
	}
}

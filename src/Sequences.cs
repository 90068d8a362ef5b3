using UnityEngine;
using DG.Tweening;

public class Sequences: MonoBehaviour
{
	public Transform target;

	void Start()
	{
		// Create a Sequence and store it to pause/change it later
		Sequence mySequence = DOTween.Sequence();

		mySequence
			.Append(target.DOMoveY(2, 1)) // You can use tweens as parameters directly
			.Join(target.DORotate(new Vector3(0, 135, 0), 1)) // Join to have a tween play at the same time as the previous one
			.Append(target.DOScaleY(0.2f, 1))
			.Insert(0, target.DOMoveX(4, mySequence.Duration()).SetRelative()) // Just as an example, here we insert a tween 
			.SetLoops(4, LoopType.Yoyo);
	}
}

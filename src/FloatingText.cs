/*
 * Shows a floating message, either plain text or a reputation line with a before and after value.
 * It animates the message with a reusable DOTween sequence that fades in, drifts upward, fades out
 * and then forces alpha to zero.
 */
using UnityEngine;

using DG.Tweening;
using UnityEngine.UI;

public class FloatingText : MonoBehaviour {

	private Text repTextBefore;
	private Text repTextAfter;
	private Text defaultText;

	private GameObject reputation;
	private GameObject defaultObj;

	private CanvasGroup canvasGroup;
	private Sequence sequence;

	void Awake()
	{
		this.reputation = transform.Find ("Reputation").gameObject;
		this.repTextBefore = transform.Find ("Reputation/Before").GetComponent<Text> ();
		this.repTextAfter = transform.Find ("Reputation/After").GetComponent<Text> ();

		this.defaultObj = transform.Find ("Default").gameObject;
		this.defaultText = this.defaultObj.transform.Find ("Text").GetComponent<Text> ();

		this.canvasGroup = GetComponent<CanvasGroup>();
	}

	public void SetText(string msg)
	{
		this.defaultObj.SetActive (true);
		this.reputation.SetActive (false);

		this.defaultText.text = msg;
		Animate();		
	}

	public void SetReputationText(string msg, string count)
	{
		this.defaultObj.SetActive (false);
		this.reputation.SetActive (true);

		this.repTextBefore.text = msg;
		this.repTextAfter.text = count;
		Animate();
	}

	private void CreateAnimation()
	{
		sequence = DOTween.Sequence ();

		// Timeline: fade in over 0.3 s while rising to local y 65 over 2.4 s; the fade out starts
		// at 2 s and ends at 2.4 s.
		sequence.Append (this.canvasGroup.DOFade (1, 0.3f))
			.Join(this.transform.DOLocalMoveY (65, 2.4f).SetEase(Ease.InQuad))
			.Insert (2, this.canvasGroup.DOFade (0f, 0.4f))
			.OnComplete (Disable)
			.SetAutoKill (false);
	}

	private void Animate()
	{
		// The first call builds the sequence, which then plays; later calls restart the kept
		// sequence.
		if (sequence == null) 
		{
			this.CreateAnimation ();
		}
		else 
		{
			sequence.Restart ();		
		}
	}

	private void Disable()
	{
		this.canvasGroup.alpha = 0;
	}
}

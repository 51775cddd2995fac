/*
 * Floats a health bar, and for non-crown owners a level badge, above a map object and keeps it
 * following that object. Init must run first: it finds the child images by name, colours them by
 * team, and turns the offsets into camera-relative vectors. Until Init runs, Update does nothing
 * because owner is null. Bars start hidden except on buildings; the first UpdateAnimation(true)
 * reveals them, and later calls flash the bar.
 */
using DG.Tweening;
using Lockstep;
using UnityEngine;
using UnityEngine.UI;

public class UnitInformation : MonoBehaviour
{
	public Vector3 offset = new Vector3(0f, 2f, 0f);

	protected Image healthBar;

	protected Image healthBarMask;

	protected Image healthBarBG;

	protected Image healthBarFlash;

	protected Image levelBG;

	protected Text levelText;

	protected MapObject owner;

	protected bool isLocalPlayer;

	protected Vector3 additionalOffset;

	protected bool isShowingBars;

	protected bool isCrown;

	private Tween tween;

	private Color invisible = new Color(1f, 1f, 1f, 0f);

	/// <summary>
	/// The flash flag doubles as the reveal trigger: on hidden bars it shows them instead of
	/// flashing.
	/// </summary>
	public virtual void UpdateHealth(float healthPercentage, int health, bool flash = true, bool showNumbers = false)
	{
		UpdateAnimation(flash);
		healthBarMask.fillAmount = healthPercentage;
	}

	public virtual void Init(MapObject o)
	{
		owner = o;
		healthBarMask = transform.FindDeepChild("HealthBarMask").GetComponent<Image>();
		healthBar = healthBarMask.transform.Find("HealthBar").GetComponent<Image>();
		healthBarBG = transform.FindDeepChild("HealthBarBG").GetComponent<Image>();
		healthBarFlash = healthBarMask.transform.FindDeepChild("Flash").GetComponent<Image>();
		GameUtil gameUtil = GameUtil.Instance;
		int teamIndex = GameUtil.Instance.GetTeamIndex(o.team);
		isLocalPlayer = o.team == Singleton<GameContext>.Instance.mc.myPlayer;
		healthBar.sprite = gameUtil.informationHealtbarSprites[teamIndex];
		healthBarBG.color = gameUtil.healthbarbgColors[teamIndex];
		// Crown objects skip the level badge, so levelBG stays null for them and each later use is
		// guarded by isCrown.
		if (!isCrown)
		{
			levelBG = transform.FindDeepChild("LevelBG").GetComponent<Image>();
			levelBG.sprite = GameUtil.Instance.informationLevelSprites[GameUtil.Instance.GetTeamIndex(owner.team)];
			levelText = transform.FindDeepChild("LevelBG/LevelText").GetComponentInChildren<Text>();
			levelText.text = owner.level.ToString();
			if (!isLocalPlayer)
			{
				levelBG.gameObject.SetActive(true);
			}
		}
		// Rotating by the camera makes the offsets point up in the camera's view; offset is
		// rotated in place, so a second Init would rotate it again.
		offset = Camera.main.transform.rotation * offset;
		additionalOffset = Camera.main.transform.rotation * new Vector3(0f, owner.ghostInfoOffset, 0f);
		// Exact type check: only objects whose type is exactly Building start with their bars
		// visible.
		UpdateAnimation(o.GetType() == typeof(Building));
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public virtual void UpdateAnimation(bool showBars)
	{
		if (isShowingBars)
		{
			if (showBars)
			{
				// A running flash restarts instead of stacking a second fade tween.
				if (tween != null && tween.IsPlaying())
				{
					tween.Restart();
				}
				else
				{
					// Fades the flash image to full alpha over 0.1 seconds, then ResetFlash makes
					// it transparent again at once.
					tween = healthBarFlash.DOFade(1f, 0.1f).OnComplete(ResetFlash);
				}
			}
		}
		else if (showBars)
		{
			healthBarMask.gameObject.SetActive(true);
			healthBarBG.gameObject.SetActive(true);
			if (!isCrown)
			{
				levelBG.gameObject.SetActive(true);
				levelBG.GetComponent<RectTransform>().anchoredPosition = new Vector3(-21.7f, 0.9f);
			}
			isShowingBars = true;
		}
	}

	private void ResetFlash()
	{
		healthBarFlash.color = invisible;
	}

	private void Update()
	{
		if (owner != null)
		{
			Vector3 position = owner.transform.position + offset + additionalOffset;
			// Only x and y are compared, so a change in z alone does not move the bar.
			if (!Mathf.Approximately(position.x, transform.position.x) || !Mathf.Approximately(position.y, transform.position.y))
			{
				transform.position = position;
			}
		}
	}
}

/*
 * Drives a card's stat panel: it builds one icon-and-text row per stat from the card's prefab, and
 * shows, scales and hides the panel during a long press. Init stores the panel and fills it
 * through UpdateStats. UpdateStats picks rows by card type and, for spells, by the first matching
 * spell class; building and unit rows share AddAttackStats and AddSummonStats. The long-press
 * calls expect Start, then any number of Update calls, then End. Start shows the panel and clears
 * the lock, Update grows it with pressure until it locks at full size, and End hides it.
 */
using DG.Tweening;
using Lockstep;
using UnityEngine;
using UnityEngine.UI;

public class CardStats : MonoBehaviour
{
	/// <summary>
	/// Panel whose active state the long-press handlers toggle; it may be null, and each use
	/// outside Init checks it first.
	/// </summary>
	private GameObject stats;

	/// <summary>
	/// Set once the panel reaches full size during a press; it blocks further scaling until the
	/// next OnLongPressStart clears it.
	/// </summary>
	private bool isLocked;

	/// <summary>
	/// Stores the panel before filling it, so the long-press handlers act on the same object that
	/// received the rows.
	/// </summary>
	public void Init(GameObject stats, Card card)
	{
		this.stats = stats;
		UpdateStats(stats, card);
	}

	public void SetStats(GameObject stats)
	{
		// Carries visibility over from the old panel to the new one: the old panel is hidden and
		// the new one takes the old panel's active state, or inactive when there was no old panel.
		// Passing null just hides the current panel.
		bool wasActive = false;
		if (this.stats)
		{
			wasActive = this.stats.activeSelf;
			this.stats.SetActive(false);
		}
		this.stats = stats;
		if (this.stats)
		{
			this.stats.SetActive(wasActive);
		}
	}

	public void OnLongPressStart()
	{
		if (stats)
		{
			stats.SetActive(true);
		}
		isLocked = false;
	}

	public void OnLongPressEnd()
	{
		if (stats)
		{
			stats.SetActive(false);
		}
	}

	/// <summary>
	/// Maps pressure from 0.1 to 0.6 linearly onto a scale of 0 to 1. For example, pressure 0.35
	/// gives (0.35 - 0.1) / 0.5 = 0.5, and anything below 0.1 collapses the panel to zero scale.
	/// </summary>
	public void OnLongPressUpdate(float pressure)
	{
		if (stats && !isLocked)
		{
			float scale = 0f;
			float minPressure = 0.1f;
			float maxPressure = 0.6f;
			if (pressure >= minPressure)
			{
				scale = Mathf.Min((pressure - minPressure) / (maxPressure - minPressure), 1f);
			}
			stats.transform.localScale = new Vector3(scale, scale, 1f);
			// At 0.99 or more the scale snaps to exactly one, plays a short punch and locks. Later
			// pressure changes, even falling ones, then leave the panel at full size until the
			// next press starts.
			if (!(scale < 0.99f))
			{
				stats.transform.localScale = Vector3.one;
				stats.transform.DOPunchScale(new Vector3(0.25f, 0.25f), 0.2f, 10, 0.25f);
				isLocked = true;
			}
		}
	}

	/// <summary>
	/// Each call instantiates new rows under the given panel from the CardStat prefab. Each row
	/// gets its icon from the UI spritesheet via CardStatsHandler.icons and its text from the card
	/// prefab's values, with most damage and health figures first passed through
	/// MapObject.BoostByLevel with the card's level. A null panel returns before anything is
	/// loaded, and a card type or spell class that matches no branch adds no rows.
	/// </summary>
	public void UpdateStats(GameObject stats, Card card)
	{
		if (!stats)
		{
			return;
		}
		GameObject statPrefab = GSResources.Load<GameObject>("Prefabs/UI/CardStat");
		Spritesheet spritesheet = new Spritesheet(Spritesheet.Name.UI);
		// Spell classes are tested in order and only the first match adds rows, so a spell
		// matching more than one of these classes shows only the earlier branch's stats.
		if (card.type == CardType.Spell)
		{
			Spell spell = card.GetPrefab().GetComponent<Spell>();
			if (spell is DamageSpell)
			{
				DamageSpell damageSpell = spell as DamageSpell;
				GameObject damageRow = Object.Instantiate(statPrefab, stats.transform, false);
				damageRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Damage]);
				damageRow.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(damageSpell.damage, card.level));
				GameObject radiusRow = Object.Instantiate(statPrefab, stats.transform, false);
				radiusRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Radius]);
				// This radius is shown without the level boost that the damage row above gets.
				radiusRow.GetComponentInChildren<Text>().text = FixedMath.GetString(damageSpell.radius, 0);
			}
			else if (spell is ElectrocuteSpell)
			{
				ElectrocuteSpell electrocuteSpell = spell as ElectrocuteSpell;
				GameObject damageRow = Object.Instantiate(statPrefab, stats.transform, false);
				damageRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Damage]);
				damageRow.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(electrocuteSpell.damage, card.level));
				GameObject hqDamageRow = Object.Instantiate(statPrefab, stats.transform, false);
				hqDamageRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.HQDamage]);
				// The second row shows the same level-boosted damage multiplied by
				// CrownBuilding.SPELL_DAMAGE_REDUCTION.
				hqDamageRow.GetComponentInChildren<Text>().text = FixedMath.GetString(FixedMath.Mul(MapObject.BoostByLevel(electrocuteSpell.damage, card.level), CrownBuilding.SPELL_DAMAGE_REDUCTION), 0);
			}
			else if (spell is SpeedSpell)
			{
				SpeedSpell speedSpell = spell as SpeedSpell;
				GameObject radiusRow = Object.Instantiate(statPrefab, stats.transform, false);
				radiusRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Radius]);
				// Radius here goes through FixedMath.ToInt and prints as a whole number, while
				// most other rows use FixedMath.GetString.
				radiusRow.GetComponentInChildren<Text>().text = FixedMath.ToInt(speedSpell.radius).ToString();
				// The buff flag only picks the icon; the sign of the percentage text comes from
				// the multiplier itself.
				CardStatsHandler.Stats speedStat = (speedSpell.buff ? CardStatsHandler.Stats.Buff : CardStatsHandler.Stats.Debuff);
				// The radius row is added regardless; the speed row is added only when
				// displayStats is set.
				if (speedSpell.displayStats)
				{
					GameObject speedRow = Object.Instantiate(statPrefab, stats.transform, false);
					speedRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[speedStat]);
					// Shows the multiplier as a percentage change: 1.25 becomes (1.25 - 1) * 100 =
					// 25%, and 0.5 becomes -50%.
					speedRow.GetComponentInChildren<Text>().text = ((FixedMath.ToFormattedDouble(speedSpell.speedMultiplier) - 1.0) * 100.0).ToString() + "%";
				}
			}
			else if (spell is SacrificeSpell)
			{
				SacrificeSpell sacrificeSpell = spell as SacrificeSpell;
				GameObject radiusRow = Object.Instantiate(statPrefab, stats.transform, false);
				radiusRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Radius]);
				// Unlike the other spell radii, this one is boosted by the card level.
				radiusRow.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(sacrificeSpell.radius, card.level));
			}
			else if (spell is DirtyBombSpell)
			{
				DirtyBombSpell dirtyBombSpell = spell as DirtyBombSpell;
				GameObject damageRow = Object.Instantiate(statPrefab, stats.transform, false);
				damageRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Damage]);
				damageRow.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(dirtyBombSpell.damageOnImpact, card.level));
				GameObject dpsRow = Object.Instantiate(statPrefab, stats.transform, false);
				dpsRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Dps]);
				dpsRow.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(dirtyBombSpell.damagePerSecond, card.level));
				GameObject radiusRow = Object.Instantiate(statPrefab, stats.transform, false);
				radiusRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Radius]);
				radiusRow.GetComponentInChildren<Text>().text = FixedMath.ToInt(dirtyBombSpell.radius).ToString();
			}
			else if (spell is AreaLastingSpell)
			{
				AreaLastingSpell areaLastingSpell = spell as AreaLastingSpell;
				GameObject radiusRow = Object.Instantiate(statPrefab, stats.transform, false);
				radiusRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Radius]);
				radiusRow.GetComponentInChildren<Text>().text = FixedMath.ToInt(areaLastingSpell.radius).ToString();
			}
		}
		else if (card.type == CardType.Building)
		{
			Building building = card.GetPrefab().GetComponent<Building>();
			GameObject healthRow = Object.Instantiate(statPrefab, stats.transform, false);
			healthRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Health]);
			healthRow.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(building.GetMaxHealth(), card.level), 0);
			EnergyModule energyModule = building.GetEnergyModule();
			// Adds a token generation row only for buildings with an energy module; the interval
			// is shown without the level boost.
			if (energyModule)
			{
				GameObject tokenGenRow = Object.Instantiate(statPrefab, stats.transform, false);
				tokenGenRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.TokenGen]);
				tokenGenRow.GetComponentInChildren<Text>().text = FixedMath.GetString(energyModule.interval);
			}
			AddAttackStats(stats, card, statPrefab, spritesheet, building.GetAttackModule());
			AddSummonStats(stats, card, statPrefab, spritesheet, building.GetSummonModule());
			SpeedModule speedModule = building.GetSpeedModule();
			// The speed and radius rows come last, so returning here when there is no speed module
			// skips only those two rows.
			if (!speedModule)
			{
				return;
			}
			CardStatsHandler.Stats speedStat = (speedModule.buff ? CardStatsHandler.Stats.Buff : CardStatsHandler.Stats.Debuff);
			GameObject speedRow = Object.Instantiate(statPrefab, stats.transform, false);
			speedRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[speedStat]);
			// Uses the module's level-boosted modifier with the same percentage formula as the
			// spell branch, so 1.5 shows as 50%.
			speedRow.GetComponentInChildren<Text>().text = ((FixedMath.ToFormattedDouble(speedModule.GetBoostedModifier(card.level)) - 1.0) * 100.0).ToString() + "%";
			GameObject radiusRow = Object.Instantiate(statPrefab, stats.transform, false);
			radiusRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Radius]);
			radiusRow.GetComponentInChildren<Text>().text = FixedMath.ToInt(speedModule.range).ToString();
		}
		else if (card.type == CardType.Unit)
		{
			// Units get health, then damage and summon rows when those modules exist; units get no
			// speed row.
			Unit unit = card.GetPrefab().GetComponent<Unit>();
			GameObject healthRow = Object.Instantiate(statPrefab, stats.transform, false);
			healthRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Health]);
			healthRow.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(unit.GetMaxHealth(), card.level), 0);
			AddAttackStats(stats, card, statPrefab, spritesheet, unit.GetAttackModule());
			AddSummonStats(stats, card, statPrefab, spritesheet, unit.GetSummonModule());
		}
	}

	/// <summary>
	/// Adds a damage row only when the module exists; buildings and units both call this after
	/// their health row.
	/// </summary>
	private void AddAttackStats(GameObject stats, Card card, GameObject statPrefab, Spritesheet spritesheet, AttackModule attackModule)
	{
		if (attackModule)
		{
			GameObject damageRow = Object.Instantiate(statPrefab, stats.transform, false);
			damageRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Damage]);
			damageRow.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(attackModule.damage, card.level));
		}
	}

	/// <summary>
	/// Adds a row with the summon interval, not boosted by level, only when the module exists.
	/// </summary>
	private void AddSummonStats(GameObject stats, Card card, GameObject statPrefab, Spritesheet spritesheet, SummonModule summonModule)
	{
		if (summonModule)
		{
			GameObject summonSpeedRow = Object.Instantiate(statPrefab, stats.transform, false);
			summonSpeedRow.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.SummonSpeed]);
			summonSpeedRow.GetComponentInChildren<Text>().text = FixedMath.GetString(summonModule.summonInterval);
		}
	}
}

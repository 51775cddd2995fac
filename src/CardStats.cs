using DG.Tweening;
using Lockstep;
using UnityEngine;
using UnityEngine.UI;

public class CardStats : MonoBehaviour
{
	private GameObject stats;

	private bool isLocked;

	public void Init(GameObject stats, Card card)
	{
		this.stats = stats;
		UpdateStats(stats, card);
	}

	/// <summary>
	/// Swapping panels carries over the visible state, so a panel open during a long press stays
	/// open after the swap.
	/// </summary>
	public void SetStats(GameObject stats)
	{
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
	/// Pressure below 0.1 keeps the panel at scale 0; it grows linearly to full size at 0.6.
	/// Example: pressure 0.35 gives (0.35 - 0.1) / 0.5 = 0.5.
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
			// Once at least 0.99 the scale snaps to one, plays a punch and locks, so later
			// pressure changes cannot shrink it until the next long press resets the lock.
			if (!(scale < 0.99f))
			{
				stats.transform.localScale = Vector3.one;
				stats.transform.DOPunchScale(new Vector3(0.25f, 0.25f), 0.2f, 10, 0.25f);
				isLocked = true;
			}
		}
	}

	/// <summary>
	/// Adds one row per stat to the panel without clearing it, so calling this twice on the same
	/// panel duplicates every row. A null or destroyed panel is ignored.
	/// </summary>
	public void UpdateStats(GameObject stats, Card card)
	{
		if (!stats)
		{
			return;
		}
		GameObject original = GSResources.Load<GameObject>("Prefabs/UI/CardStat");
		Spritesheet spritesheet = new Spritesheet(Spritesheet.Name.UI);
		// Spell subclasses are tested in order and only the first match adds rows; a subclass of
		// an earlier type would take that earlier branch.
		if (card.type == CardType.Spell)
		{
			Spell component = card.GetPrefab().GetComponent<Spell>();
			if (component is DamageSpell)
			{
				DamageSpell damageSpell = component as DamageSpell;
				GameObject obj = Object.Instantiate(original, stats.transform, false);
				obj.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Damage]);
				obj.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(damageSpell.damage, card.level));
				GameObject obj2 = Object.Instantiate(original, stats.transform, false);
				obj2.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Radius]);
				obj2.GetComponentInChildren<Text>().text = FixedMath.GetString(damageSpell.radius, 0);
			}
			else if (component is ElectrocuteSpell)
			{
				ElectrocuteSpell electrocuteSpell = component as ElectrocuteSpell;
				GameObject obj3 = Object.Instantiate(original, stats.transform, false);
				obj3.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Damage]);
				obj3.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(electrocuteSpell.damage, card.level));
				GameObject obj4 = Object.Instantiate(original, stats.transform, false);
				obj4.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.HQDamage]);
				// Headquarters damage is the level-boosted damage multiplied by the crown
				// building's spell reduction factor.
				obj4.GetComponentInChildren<Text>().text = FixedMath.GetString(FixedMath.Mul(MapObject.BoostByLevel(electrocuteSpell.damage, card.level), CrownBuilding.SPELL_DAMAGE_REDUCTION), 0);
			}
			else if (component is SpeedSpell)
			{
				SpeedSpell speedSpell = component as SpeedSpell;
				GameObject obj5 = Object.Instantiate(original, stats.transform, false);
				obj5.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Radius]);
				obj5.GetComponentInChildren<Text>().text = FixedMath.ToInt(speedSpell.radius).ToString();
				CardStatsHandler.Stats key = (speedSpell.buff ? CardStatsHandler.Stats.Buff : CardStatsHandler.Stats.Debuff);
				// The radius row is always added; the speed row only when the spell opts in.
				if (speedSpell.displayStats)
				{
					GameObject obj6 = Object.Instantiate(original, stats.transform, false);
					obj6.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[key]);
					// A multiplier shows as a percent change: 1.3 displays as 30%, 0.7 as -30%.
					// The double is printed unrounded, so inexact products can show long decimals.
					obj6.GetComponentInChildren<Text>().text = ((FixedMath.ToFormattedDouble(speedSpell.speedMultiplier) - 1.0) * 100.0).ToString() + "%";
				}
			}
			else if (component is SacrificeSpell)
			{
				SacrificeSpell sacrificeSpell = component as SacrificeSpell;
				GameObject obj7 = Object.Instantiate(original, stats.transform, false);
				obj7.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Radius]);
				obj7.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(sacrificeSpell.radius, card.level));
			}
			else if (component is DirtyBombSpell)
			{
				DirtyBombSpell dirtyBombSpell = component as DirtyBombSpell;
				GameObject obj8 = Object.Instantiate(original, stats.transform, false);
				obj8.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Damage]);
				obj8.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(dirtyBombSpell.damageOnImpact, card.level));
				GameObject obj9 = Object.Instantiate(original, stats.transform, false);
				obj9.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Dps]);
				obj9.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(dirtyBombSpell.damagePerSecond, card.level));
				GameObject obj10 = Object.Instantiate(original, stats.transform, false);
				obj10.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Radius]);
				obj10.GetComponentInChildren<Text>().text = FixedMath.ToInt(dirtyBombSpell.radius).ToString();
			}
			else if (component is AreaLastingSpell)
			{
				AreaLastingSpell areaLastingSpell = component as AreaLastingSpell;
				GameObject obj11 = Object.Instantiate(original, stats.transform, false);
				obj11.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Radius]);
				obj11.GetComponentInChildren<Text>().text = FixedMath.ToInt(areaLastingSpell.radius).ToString();
			}
		}
		else if (card.type == CardType.Building)
		{
			Building component2 = card.GetPrefab().GetComponent<Building>();
			GameObject obj12 = Object.Instantiate(original, stats.transform, false);
			obj12.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Health]);
			obj12.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(component2.GetMaxHealth(), card.level), 0);
			EnergyModule energyModule = component2.GetEnergyModule();
			if (energyModule)
			{
				GameObject obj13 = Object.Instantiate(original, stats.transform, false);
				obj13.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.TokenGen]);
				obj13.GetComponentInChildren<Text>().text = FixedMath.GetString(energyModule.interval);
			}
			AddAttackStats(stats, card, original, spritesheet, component2.GetAttackModule());
			AddSummonStats(stats, card, original, spritesheet, component2.GetSummonModule());
			SpeedModule speedModule = component2.GetSpeedModule();
			// Without a speed module the building's stats end here; the buff and radius rows
			// follow only when one is present.
			if (!speedModule)
			{
				return;
			}
			CardStatsHandler.Stats key2 = (speedModule.buff ? CardStatsHandler.Stats.Buff : CardStatsHandler.Stats.Debuff);
			GameObject obj14 = Object.Instantiate(original, stats.transform, false);
			obj14.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[key2]);
			obj14.GetComponentInChildren<Text>().text = ((FixedMath.ToFormattedDouble(speedModule.GetBoostedModifier(card.level)) - 1.0) * 100.0).ToString() + "%";
			GameObject obj15 = Object.Instantiate(original, stats.transform, false);
			obj15.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Radius]);
			obj15.GetComponentInChildren<Text>().text = FixedMath.ToInt(speedModule.range).ToString();
		}
		else if (card.type == CardType.Unit)
		{
			Unit component3 = card.GetPrefab().GetComponent<Unit>();
			GameObject obj16 = Object.Instantiate(original, stats.transform, false);
			obj16.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Health]);
			obj16.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(component3.GetMaxHealth(), card.level), 0);
			AddAttackStats(stats, card, original, spritesheet, component3.GetAttackModule());
			AddSummonStats(stats, card, original, spritesheet, component3.GetSummonModule());
		}
	}

	private void AddAttackStats(GameObject stats, Card card, GameObject statPrefab, Spritesheet spritesheet, AttackModule attackModule)
	{
		if (attackModule)
		{
			GameObject obj = Object.Instantiate(statPrefab, stats.transform, false);
			obj.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.Damage]);
			obj.GetComponentInChildren<Text>().text = FixedMath.GetString(MapObject.BoostByLevel(attackModule.damage, card.level));
		}
	}

	private void AddSummonStats(GameObject stats, Card card, GameObject statPrefab, Spritesheet spritesheet, SummonModule summonModule)
	{
		if (summonModule)
		{
			GameObject obj = Object.Instantiate(statPrefab, stats.transform, false);
			obj.GetComponentInChildren<Image>().sprite = spritesheet.GetSprite(CardStatsHandler.icons[CardStatsHandler.Stats.SummonSpeed]);
			obj.GetComponentInChildren<Text>().text = FixedMath.GetString(summonModule.summonInterval);
		}
	}
}

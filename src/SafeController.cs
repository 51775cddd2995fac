/*
 * Keeps the player's list of held safes, capped at four, plus a separate skull safe, and decides
 * which safes may start unlocking or be opened. New safes enter through ReceiveRandomSafe,
 * ReceiveTutorialSafe or AddSafe; each checks the free-slot limit before appending and notifies
 * the game UI when one is present. While any listed safe is Unlocking, only a Skull-type safe may
 * start unlocking. Serialize and Deserialize round-trip the list as a JSON array and tell tutorial
 * safes apart by a tutorialBattle field. Opening a safe removes it from the list, shows the loot
 * popup and refreshes the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SafeController
{
    /// <summary>
    /// Held safes in the order received; its count is what HaveFreeSafeSlot compares against the
    /// cap of four.
    /// </summary>
    public List<Safe> safes = new List<Safe>();
    /// <summary>
    /// Kept outside the list, so it never takes one of the four slots; DeserializeSkullSafe creates
    /// it on first use.
    /// </summary>
    public Safe skullSafe;
    public float secondsToChipsRate = 360f;
    /// <summary>
    /// Cache of particle transforms under SafePanel; SwitchAllSafeParticles refills it when it is
    /// empty or holds a destroyed entry.
    /// </summary>
    List<Transform> safeParticles = new List<Transform>();
    
    public SafeController() {}

    public Safe CreateSafe(Safe.Type type, int city, Safe.Status status)
    {
        return new Safe(type, city, status);
    }
    
    /// <summary>
    /// A city of -1 means the player's current city. When all four slots are taken it returns null
    /// and creates nothing.
    /// </summary>
    public Safe ReceiveRandomSafe(int city = -1)
    {
        if(!HaveFreeSafeSlot())
            return null;

        Safe.Type type = SafeUtils.GetRandomSafeType();
        Safe safe = new Safe(type, city != -1 ? city : Singleton<GameContext>.Instance.Player.GetCurrentCity(), Safe.Status.Locked);
        safes.Add(safe);
        
        if (Singleton<GameContext>.Instance.ui != null)
            Singleton<GameContext>.Instance.ui.GotNewSafe(safe);

        return safe;
    }
    
    /// <summary>
    /// Same flow as ReceiveRandomSafe, but stores a TutorialSafe tied to the given battle, which
    /// Deserialize later recognises by its tutorialBattle field.
    /// </summary>
    public Safe ReceiveTutorialSafe(int tutorialBattle)
    {
        if(!HaveFreeSafeSlot())
            return null;

        TutorialSafe safe = new TutorialSafe(Safe.Status.Locked, tutorialBattle);
        safes.Add(safe);
        
        if (Singleton<GameContext>.Instance.ui != null)
            Singleton<GameContext>.Instance.ui.GotNewSafe(safe);

        return safe;
    }
    

    /// <summary>
    /// Returns false and leaves the list untouched when the cap of four is reached; the UI is
    /// notified only on success.
    /// </summary>
    public bool AddSafe(Safe safe)
    {
        bool result = false;
        if(HaveFreeSafeSlot())
        {
            safes.Add(safe);
            
            if (Singleton<GameContext>.Instance.ui != null)
                Singleton<GameContext>.Instance.ui.GotNewSafe(safe);
            
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Refuses only when another safe is already unlocking and this one is not Skull type; unlike
    /// CanStartUnlocking it does not look at this safe's own status.
    /// </summary>
    public bool StartUnlockSafe(Safe safe)
    {
        if (IsUnlockingASafe() && safe.type != Safe.Type.Skull)
            return false;

        safe.StartUnlock();
        return true;
    }
    
    public bool CanStartUnlocking(Safe safe)
    {
        if (IsUnlockingASafe() && safe.type != Safe.Type.Skull)
            return false;

        return (safe.status == Safe.Status.Locked);
    }

    public int NumOfSafeToStartUnlocking()
    {
        // Counts Locked safes that could begin unlocking now; while any safe is unlocking, only
        // Skull-type safes in the list can be counted.
        return safes.FindAll(s => CanStartUnlocking(s)).Count;
    }

    public void SwitchAllSafeParticles(bool active)
    {
        if (safeParticles != null)
        {
            // Unity's null comparison is also true for destroyed objects, so a cache holding a
            // destroyed particle triggers a fresh scene search.
            if (safeParticles.Count <= 0 || safeParticles.Any(p => p == null))
            {
                Transform safePanel = GameObject.Find("Canvas").transform.FindDeepChild("SafePanel");

                if(safePanel != null)
                    safeParticles = safePanel.FindAllDeepChild("ParticlesSafe").ToList();
            }
            foreach (Transform particle in safeParticles)
            {
                particle.gameObject.SetActive(active);
            }
        }
    }

    public bool CanOpenSafe(Safe safe)
    {
        return (safe.status == Safe.Status.Unlocked);
    }
	
    public void OpenSafe(Safe safe)
    {
        // The safe leaves the list before Open runs, so its slot is already free when the UI
        // refreshes.
        safes.Remove(safe);
        var loot = safe.Open(1);
        SafeLootPopup lootPopup = GameObject.Find("Canvas").transform.FindDeepChild("SafeOpeningWindow").GetComponent<SafeLootPopup>();
        lootPopup.Show(loot, safe.type);
        HapticFeedback.instance.Execute(HapticFeedbackMode.STRONG_BUMP);
        Singleton<GameContext>.Instance.ui.Refresh();
    }

    public JSONObject Serialize()
    {
        JSONObject s = new JSONObject(JSONObject.Type.ARRAY);
        foreach(Safe safe in safes)
        {
            s.list.Add(safe.Serialize());
        }
        
        return s;
    }
    
    public void Deserialize(JSONObject data)
    {
        safes.Clear();
        foreach(JSONObject serializedSafe in data.list)
        {
            // Only entries carrying tutorialBattle are rebuilt as TutorialSafe; every other entry
            // becomes a plain Safe.
            if (serializedSafe.HasField("tutorialBattle"))
            {
                safes.Add(new TutorialSafe(serializedSafe));
            }
            else
            {
                safes.Add(new Safe(serializedSafe));
            }
        }
    }
    
    public void DeserializeSkullSafe(JSONObject data)
    {
        // Skull type, Locked status and the current city only give a starting object; Deserialize
        // then loads its state from data.
        if(skullSafe == null)
            skullSafe = new Safe(Safe.Type.Skull, Singleton<GameContext>.Instance.Player.currentCity, Safe.Status.Locked);
        
        skullSafe.Deserialize(data);
    }

    /// <summary>
    /// True as soon as any listed safe is Unlocking; the skull safe field is not checked.
    /// </summary>
    public bool IsUnlockingASafe()
    {
        foreach(Safe s in safes)
        {
            if (s.status == Safe.Status.Unlocking)
                return true;
        }

        return false;
    }
    
    /// <summary>
    /// Returns the first Unlocking safe in list order, or null when there is none.
    /// </summary>
    public Safe GetSafeBeingUnlocked()
    {
        foreach(Safe s in safes)
        {
            if (s.status == Safe.Status.Unlocking)
                return s;
        }

        return null;
    }

    bool HaveFreeSafeSlot()
    {
        return (safes.Count < 4);
    }
}

using System.Collections;
using UnityEngine;

// Bursts the particles of a won reward type (child "WinParticles/<type>") for a moment.
public class SlotsWinParticles : MonoBehaviour
{
    public float duration = 1f;

    public void Play(SlotsRewardProvider.RewardType type)
    {
        ParticleSystem particles = transform.FindDeepChild("WinParticles/" + type).GetComponent<ParticleSystem>();
        particles.gameObject.SetActive(true);
        particles.Play();
        StartCoroutine(StopLater(particles));
    }

    IEnumerator StopLater(ParticleSystem particles)
    {
        yield return new WaitForSeconds(duration);
        if (particles) particles.Stop();
    }
}

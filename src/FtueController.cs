/*
 * Base class for tutorial scenes: it gathers the FtuePopup objects under FtueCanvas, waits for a
 * delay measured only while no cutscene is showing, then calls StartFtue once and FtueUpdate on
 * every later frame. Subclasses move between steps with ShowPopup and HidePopup by id.
 */
using UnityEngine;

public abstract class FtueController : MonoBehaviour
{
  [Tooltip("How much time will pass before the FTUEs start after the scene starts.")]
  public float delay = 3.5f;
  protected FtuePopup[] popups;
  protected int activePopup = -1;

  private float launchTime;
  private bool hasLaunched;

  private GameObject cutsceneScreen;

  protected virtual void Awake()
  {
    GameObject canvasGO = GameObject.Find("FtueCanvas");
    if (canvasGO != null)
    {
      // Inactive popups are included, since hidden steps must still be found by id; if FtueCanvas
      // is missing, popups stays null.
      popups = canvasGO.GetComponentsInChildren<FtuePopup>(true);
    }

    GameObject windowsGO = GameObject.Find("Windows");
    if (windowsGO != null)
    {
      cutsceneScreen = windowsGO.transform.Find("Cutscenes").gameObject;
    }
  }

  protected virtual void Start()
  {
    launchTime = 0f;
    hasLaunched = false;
  }

  protected virtual void Update()
  {
    // While the cutscene is active, neither the delay timer nor FtueUpdate advances. With delay
    // 3.5 at 60 fps, the start comes about 210 cutscene-free frames after the scene starts.
    if (cutsceneScreen != null && cutsceneScreen.activeSelf == true)
    {
      return;
    }

    if (launchTime < delay)
    {
      launchTime += Time.deltaTime;
    }
    else
    {
      if (!hasLaunched)
      {
        StartFtue();
        hasLaunched = true;
      }

      FtueUpdate();
    }
  }

  protected FtuePopup GetPopupById(int popupId)
  {
    // Linear scan returning the first popup whose popupId matches, or null when none matches.
    for (int i = 0; i < popups.Length; i++)
    {
      if (popups[i].popupId == popupId)
      {
        return popups[i];
      }
    }

    return null;
  }

  protected void ShowPopup(int popupId)
  {
    // activePopup records the last id shown, not hidden. The id must match a popup, since a null
    // result here is dereferenced.
    activePopup = popupId;
    GetPopupById(popupId).gameObject.SetActive(true);
  }

  protected void HidePopup(int popupId)
  {
    GetPopupById(popupId).gameObject.SetActive(false);
  }

  protected abstract void StartFtue();

  protected abstract void FtueUpdate();
}

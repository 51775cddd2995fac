/*
 * Forwards an integer haptic mode to the shared HapticFeedback instance and logs the call.
 */
using UnityEngine;

public class HapticFeedbackTrigger : MonoBehaviour
{
    public void ExecuteHapticFeedback(int mode)
    {
        HapticFeedback.instance.Execute(mode);
        Debug.Log("ExecuteHapticFeedback");
    }
}

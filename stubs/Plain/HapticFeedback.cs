// Stand-in for the HapticFeedback plugin: the phone's vibration; does nothing.
public enum HapticFeedbackMode { STRONG_BUMP, WEAK_BUMP }

public class HapticFeedback
{
    public static readonly HapticFeedback instance = new HapticFeedback();

    public void Execute(HapticFeedbackMode mode) { }
    public void Execute(int mode) { }
}

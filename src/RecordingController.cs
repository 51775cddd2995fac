using UnityEngine;

// Records matches for sharing. The device's screen recorder is a service this build has none of,
// so the recording's state is kept and each step written to the log.
public class RecordingController : MonoBehaviour
{
    private bool recording;
    private bool hasRecording;

    public void StartRecording()
    {
        if (recording)
        {
            return;
        }
        recording = true;
        hasRecording = false;
        Debug.Log("Recording: started");
    }

    public void StopRecording()
    {
        if (!recording)
        {
            return;
        }
        recording = false;
        hasRecording = true;
        Debug.Log("Recording: stopped");
    }

    public void Preview()
    {
        Debug.Log(hasRecording ? "Recording: preview" : "Recording: nothing to preview");
    }

    public void Discard()
    {
        hasRecording = false;
        Debug.Log("Recording: discarded");
    }
}

// Stand-in for the NativeShare plugin: the phone's share sheet; it logs what would be shared.
using UnityEngine;

public static class NativeShare
{
    public static void Share(string body, string filePath = null, string url = null, string subject = "")
    {
        Debug.Log("NativeShare: " + subject + " | " + body + " | " + url + " | " + filePath);
    }
}

// Stand-in for UnityEngine.WWW: there is no network; every request is done at once with an error and blank results.
using System;
using System.Collections;

namespace UnityEngine
{
    public class WWW : IEnumerator, IDisposable
    {
        public WWW(string url) { this.url = url; }
        public string url { get; private set; }
        public string error { get { return "no network in the stand-in"; } }
        public Texture2D texture { get { return new Texture2D(); } }
        public AudioClip GetAudioClip(bool threeD, bool stream) { return new AudioClip(); }
        public void Dispose() { }
        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return false; }
        void IEnumerator.Reset() { }
    }
}

// Stand-in for the Unity engine's asynchronous operations and web requests. There is no network here: a file://
// address is read from disk, and any other address fails at once as a network error.
using System;
using System.IO;

namespace UnityEngine
{
    public class AsyncOperation
    {
        private Action<AsyncOperation> handlers;
        private bool isDone;

        /// <summary>A handler added after the operation is done runs at once, as the engine does.</summary>
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else handlers += value; }
            remove => handlers -= value;
        }

        internal void Finish()
        {
            isDone = true;
            handlers?.Invoke(this);
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public string url;
        public bool isHttpError;
        public bool isNetworkError;
        public string error;
        internal byte[] data;

        public AsyncOperation SendWebRequest()
        {
            try
            {
                if (url == null || !url.StartsWith("file://")) throw new IOException("Cannot connect to destination host");
                data = File.ReadAllBytes(new Uri(url).LocalPath);
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e.Message;
            }
            AsyncOperation operation = new();
            operation.Finish();
            return operation;
        }

        public void Dispose() => data = null;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new() { url = uri };
    }

    public static class DownloadHandlerTexture
    {
        public static Texture2D GetContent(UnityWebRequest www)
        {
            Texture2D texture = new(1, 1);
            texture.LoadImage(www.data);
            return texture;
        }
    }
}

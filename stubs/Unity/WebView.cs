// Stand-in for the embedded web view package: pages are fetched over HTTP for their address and title, nothing is rendered.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Vuplex.WebView
{
    public enum ProgressChangeType { Started, Updated, Finished, Failed }

    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value) => Value = value;
        public T Value { get; }
    }

    public class UrlChangedEventArgs : EventArgs
    {
        public UrlChangedEventArgs(string url) => Url = url;
        public string Url { get; }
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(ProgressChangeType type, float progress)
        {
            Type = type;
            Progress = progress;
        }

        public ProgressChangeType Type { get; }
        public float Progress { get; }
    }

    public interface IWebView
    {
        string Url { get; }
        string Title { get; }
        Vector2 Size { get; }
        Texture2D Texture { get; }
        /// <summary>
        /// Nothing ever runs these scripts here, while Vuplex runs them on each page load.
        /// </summary>
        List<string> PageLoadScripts { get; }
        event EventHandler<UrlChangedEventArgs> UrlChanged;
        event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        event EventHandler<EventArgs<string>> MessageEmitted;
        void LoadUrl(string url);
        void Reload();
        void GoBack();
        void GoForward();
        void Resize(int width, int height);
        Task<string> ExecuteJavaScript(string javaScript);
        Task WaitForNextPageLoadToFinish();
    }

    /// <summary>
    /// Loads finish no earlier than the next frame, on the caller's synchronisation context, so the events
    /// fire on the main thread; a failed load is printed. Only the latest load reports; the back/forward
    /// history is its own.
    /// </summary>
    public class StandInWebView : IWebView
    {
        private readonly List<string> history = new List<string>();
        private int index = -1;
        private int loads;
        private TaskCompletionSource<bool> pending;

        public string Url { get; private set; } = "";
        public string Title { get; private set; } = "";
        public Vector2 Size { get; private set; } = new Vector2(1920, 1080);
        public Texture2D Texture { get; } = new Texture2D(1920, 1080);
        public List<string> PageLoadScripts { get; } = new List<string>();
        public event EventHandler<UrlChangedEventArgs> UrlChanged;
        public event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        public event EventHandler<EventArgs<string>> MessageEmitted;

        public void LoadUrl(string url)
        {
            history.RemoveRange(index + 1, history.Count - index - 1);
            history.Add(url);
            index = history.Count - 1;
            Load(url);
        }

        public void Reload() => Load(Url);

        public void GoBack()
        {
            if (index > 0)
                Load(history[--index]);
        }

        public void GoForward()
        {
            if (index < history.Count - 1)
                Load(history[++index]);
        }

        public void Resize(int width, int height) => Size = new Vector2(width, height);

        /// <summary>
        /// Always gives an empty string and runs nothing, while Vuplex returns the script's result
        /// from the page.
        /// </summary>
        public Task<string> ExecuteJavaScript(string javaScript) => Task.FromResult("");

        public Task WaitForNextPageLoadToFinish() => (pending ??= new TaskCompletionSource<bool>()).Task;

        /// <summary>The page posts a message (the Player's hook).</summary>
        public void PostMessage(string message) => MessageEmitted?.Invoke(this, new EventArgs<string>(message));

        private async void Load(string url)
        {
            var load = ++loads;
            pending ??= new TaskCompletionSource<bool>();
            string title = null;
            Exception failure = null;
            try
            {
                await Task.Yield();
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                    throw new ArgumentException("Not an absolute http(s) URL: " + url);
                using var response = await UnityWebRequest.client.GetAsync(uri);
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException($"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}");
                var html = await response.Content.ReadAsStringAsync();
                title = WebUtility.HtmlDecode(Regex.Match(html, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value).Trim();
            }
            catch (Exception e)
            {
                failure = e;
            }
            if (load != loads)
                return;
            var finished = pending;
            pending = null;
            if (failure != null)
            {
                Debug.Log("Web view could not load " + url + ": " + failure.Message);
                // This stub raises only Failed or Finished, never Started or Updated, which Vuplex
                // reports while a page loads.
                LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Failed, 0));
                finished?.SetException(failure);
                return;
            }
            Url = url;
            Title = title;
            UrlChanged?.Invoke(this, new UrlChangedEventArgs(url));
            LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Finished, 1));
            finished?.SetResult(true);
        }
    }

    public class WebViewPrefab : MonoBehaviour
    {
        [SerializeField] private bool clickingEnabled = true;
        [SerializeField] private bool hoveringEnabled = true;
        [SerializeField] private bool scrollingEnabled = true;
        public bool isActive;
        private readonly TaskCompletionSource<bool> initialized = new TaskCompletionSource<bool>();

        public IWebView WebView { get; private set; }
        public Material Material { get; private set; }
        public bool ClickingEnabled { get => clickingEnabled; set => clickingEnabled = value; }
        public bool HoveringEnabled { get => hoveringEnabled; set => hoveringEnabled = value; }
        public bool ScrollingEnabled { get => scrollingEnabled; set => scrollingEnabled = value; }

        public Task WaitUntilInitialized() => initialized.Task;

        private void Start()
        {
            WebView = new StandInWebView();
            Material = new Material();
            initialized.TrySetResult(true);
        }
    }
}

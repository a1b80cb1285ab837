/*
 * Drives one window's embedded web view. Once the prefab has initialized, it copies URL changes
 * into the window header and saved settings, and hides a spinning loader when a page finishes
 * loading. For browser windows it also adds a script that reports the page icon URL back, and a
 * coroutine downloads that icon into the header. SetWebviewActive turns pointer input on the view
 * on or off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Vuplex.WebView;
using TMPro;
using System;

public class WebviewController : MonoBehaviour
{
    public int[] contentResolution;
    public WindowEntity windowEntity;
    public WebViewPrefab webViewPrefab;
    [SerializeField] float rotationSpeed = 5f;
    // A new view starts with clicking, hovering and scrolling enabled.
    bool isWebviewActive = true;
    public GameObject panelLoader;
    public MeshRenderer webviewPrefabView;
    public GameObject blurOverlay;
    private bool _isUpdatingIcon = false;
    private Sprite downloadedIcon;

    

    /// <summary>
    /// Runs inside each page. It posts the icon URL through window.vuplex.postMessage, preferring a
    /// PNG link, then an apple-touch-icon, then any icon, then the origin's /favicon.ico, and posts
    /// again whenever the document head changes.
    /// </summary>
    private const string jsCode = @"
    (function() {
        function sendIcon() {
            // 1. Try to find a PNG icon first (Unity can read these)
            var link = document.querySelector('link[rel~=""icon""][href*="".png""]') || 
                    document.querySelector('link[rel=""apple-touch-icon""]') ||
                    document.querySelector('link[rel~=""icon""]');

            var url = link ? link.href : window.location.origin + '/favicon.ico';

            // 2. If it's a protocol-relative URL (like //s.ytimg.com), fix it
            if (url.indexOf('//') === 0) {
                url = window.location.protocol + url;
            }

            if (window.vuplex) { 
                window.vuplex.postMessage(url); 
            }
        }

        // 3. Observe changes for SPAs like YouTube
        var observer = new MutationObserver(sendIcon);
        observer.observe(document.head, { subtree: true, childList: true, attributes: true });

        if (window.vuplex) { sendIcon(); } 
        else { window.addEventListener('vuplexready', sendIcon); }
    })()";

    private void Awake()
    {
        webViewPrefab = gameObject.GetComponent<WebViewPrefab>();
        // The WindowEntity sits on this object's grandparent in the hierarchy.
        windowEntity = transform.parent.parent.GetComponent<WindowEntity>();
    }
    private async void Start()
    {
        // Windows not tagged "Window" get no handlers and no loader animation.
        if (!windowEntity.CompareTag("Window"))
            return;

        await webViewPrefab.WaitUntilInitialized();

        // Fires on every navigation. It saves only when the new URL differs from the stored one
        // and workspaces are loaded, so reloading the saved URL queues no save.
        webViewPrefab.WebView.UrlChanged += async (sender, eventArgs) =>
        {
            if (eventArgs.Url != windowEntity.windowSettings.url && windowEntity.gameManager.initHttp.workspaces != null)
            {
                if (windowEntity.windowType == WindowType.Browser)
                {
                    windowEntity.headerEntity.title.text = eventArgs.Url;
                    windowEntity.headerEntity.browserTitle.text = webViewPrefab.WebView.Title;
                }
                // Only the URL changes; the workspace and property ids are passed back from the
                // current settings.
                windowEntity.SetWindowSettings(windowEntity, "", windowEntity.windowSettings.workspaceId, "", "",
                    windowEntity.windowSettings.propertyId, null, eventArgs.Url, false);
                await windowEntity.gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity, true);
            }
        };

        AnimateLoader();

        await webViewPrefab.WaitUntilInitialized();
        // Progress reaches 1 when a load completes, and only then is the loader hidden and the
        // view's renderer enabled.
        webViewPrefab.WebView.LoadProgressChanged += (sender, eventArgs) =>
        {
            if (eventArgs.Progress == 1)
            {
                panelLoader.SetActive(false);
                webviewPrefabView.enabled = true;
            }
        };

        if (windowEntity.windowType == WindowType.Browser)
        {
            var webView = this.webViewPrefab.WebView;

            webView.MessageEmitted += async (sender, eventArgs) =>
            {
                string newUrl = eventArgs.Value;
                // Only strings starting with "http" start an icon download, but the header text is
                // refreshed for every message.
                if (!string.IsNullOrEmpty(newUrl) && newUrl.StartsWith("http"))
                {
                    StartCoroutine(DownloadSetBrowserIcon(newUrl));
                }
                windowEntity.headerEntity.title.text = webViewPrefab.WebView.Url;
                windowEntity.headerEntity.browserTitle.text = webViewPrefab.WebView.Title;
            };
            // Registered as a page-load script, so pages loaded from now on run the icon reporter.
            webView.PageLoadScripts.Add(jsCode);
        }
    }

    public void SetWebviewActive(bool isActive)
    {
        // A call with the current state returns without touching the prefab.
        if(isWebviewActive == isActive)
            return;

        webViewPrefab.ClickingEnabled = isActive;
        webViewPrefab.HoveringEnabled = isActive;
        webViewPrefab.ScrollingEnabled = isActive;

        isWebviewActive = isActive;
    }

    void AnimateLoader()
    {
        // Turns the loader's grandchild a full turn around -Z every rotationSpeed seconds,
        // repeating forever from 0 degrees.
        LeanTween.rotateAroundLocal(panelLoader.transform.GetChild(0).GetChild(0).gameObject, -Vector3.forward, 360f, rotationSpeed)
            .setRepeat(-1).setFrom(0f);
    }

    IEnumerator DownloadSetBrowserIcon(string url)
    {
        using (UnityWebRequest loader = UnityWebRequestTexture.GetTexture(url))
        {
            yield return loader.SendWebRequest();
            // On failure the previous icon stays shown.
            if (loader.result == UnityWebRequest.Result.Success)
            {
                Texture2D imageTexture = DownloadHandlerTexture.GetContent(loader);
                // The icon downloaded before is replaced, so its sprite and texture go.
                if (downloadedIcon != null)
                {
                    Destroy(downloadedIcon.texture);
                    Destroy(downloadedIcon);
                }
                // The sprite spans the whole downloaded texture, with its pivot at the centre.
                downloadedIcon = Sprite.Create(imageTexture, new Rect(0, 0,
                        imageTexture.width, imageTexture.height), new Vector2(0.5f, 0.5f));
                windowEntity.headerEntity.browserIcon.sprite = downloadedIcon;
                webViewPrefab.Material.mainTexture = webViewPrefab.WebView.Texture;
            }
        }
    }

}

using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The start-up screen: what is loading, the app version and a progress bar from 0 to 100.
/// </summary>
public class SplashScreenController : MonoBehaviour
{
    public AppInstallationStates appInstallationStates;
    public TMP_Text loadingText;
    public TMP_Text versionText;
    public ProgressBar progressBar;

    public void UpdateLoadingText(string text)
    {
        loadingText.text = text;
    }

    public void UpdateVersionText(string text)
    {
        versionText.text = text;
    }

    public void UpdateProgress(float progress)
    {
        progressBar.SetProgress(progress);
    }

    public void ResetSplashScreen()
    {
        UpdateLoadingText("");
        UpdateVersionText("");
        UpdateProgress(0);
    }

    public void HandleOnAppInstallationStatesChanged(AppInstallationStates states)
    {
        appInstallationStates = states;
    }

    /// <summary>
    /// Reports the share of the time elapsed (0 to 1) with the title being initialised, secondsPerTitle each.
    /// </summary>
    public IEnumerator TrackLoadingProgress(List<string> titles, float secondsPerTitle, Action<float, string> onProgress)
    {
        var totalSeconds = titles.Count * secondsPerTitle;
        for (var elapsed = 0f; elapsed < totalSeconds; elapsed += Time.deltaTime)
        {
            onProgress(elapsed / totalSeconds, titles[Mathf.Min((int)(elapsed / secondsPerTitle), titles.Count - 1)]);
            yield return null;
        }

        onProgress(1f, titles[titles.Count - 1]);
    }
}

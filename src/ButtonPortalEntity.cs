/*
 * On click, logs the click as 'portal' and then opens a new untitled portal window with a fresh
 * GUID.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The home bar button that opens a new portal.
/// </summary>
public class ButtonPortalEntity : MonoBehaviour
{
    private GameManager gameManager;

    private void Awake()
    {
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        GetComponent<Button>().onClick.AddListener(OpenPortal);
    }

    public async void OpenPortal()
    {
        // Tracked before the await, so the click is logged even if opening the window fails.
        gameManager.analyticsManager.TrackButtonClick("portal");
        await gameManager.instantiateWindowController.InstantiatePortalWindow(Guid.NewGuid().ToString(), "", "Untitled Portal");
    }
}

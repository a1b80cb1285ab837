/*
 * Finds the GameManager and every child app button on wake, then sets the id, name and URL on each
 * button whose object name appears inside the given app name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ContainerAppsController : MonoBehaviour
{
    public GameManager gameManager;
    public List<ButtonAppsEntity> buttons;
    private void Awake() {
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        buttons = GetComponentsInChildren<ButtonAppsEntity>().ToList();
    }

    public void SetButtons(string appId, string appName, string appUrl) {
        Debug.Log("Setting button for App Name: " + appName + " with App ID: " + appId);
        foreach (var button in buttons)
        {
            if(appName.Contains(button.name)) {
                button.appId = appId;
                button.appName = appName;
                // Matching is by substring, so one app name can fill several buttons; Browser apps
                // get a fixed search page instead of the supplied URL.
                button.url = appName.Contains("Browser") ? "https://search.brave.com/" : appUrl;
            }
        }
    }
}

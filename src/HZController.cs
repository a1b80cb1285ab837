/*
 * Loads a list of managers from a local HTTP service into buttons on the portfolio panel. Choosing
 * a manager closes that panel, fetches the manager's properties and rebuilds the property panel
 * with one button per property. Both fetches poll a UnityWebRequest by yielding until it finishes,
 * parse the JSON with JsonUtility into the serializable root classes below, and return an
 * id-to-name dictionary, or null on failure. A left click that lands on no UI element hides both
 * panels.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HZController : MonoBehaviour
{
    public Button propertySelect;
    public Button portfolioSelect;
    public Image portfolioManagerPanel;
    public Image propertyManagerPanel;
    public Button propertyManagerButtonPrefab;
    public string selectedManagerId;

    private void Update()
    {
        var mouse = Mouse.current;
        // IsPointerOverGameObject is true over any UI element, so clicks inside either panel leave
        // it open.
        if (mouse != null && mouse.leftButton.wasPressedThisFrame && !EventSystem.current.IsPointerOverGameObject())
        {
            portfolioManagerPanel.gameObject.SetActive(false);
            propertyManagerPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// This is the entry point; no data is loaded until it is called.
    /// </summary>
    public async void InitHZController() {
        const string managerUrl = "http://localhost:4004/api/properties/managers";
        var managers = await GetManagersDictionary(managerUrl);
        InstantiateButtonManagers(managers);
    }

    public async Task<Dictionary<string, string>> GetManagersDictionary(string url)
    {
        try
        {
            // The using block disposes the request on every path, including the early returns.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                // Send the request and wait for it to finish
                UnityWebRequestAsyncOperation operation = webRequest.SendWebRequest();

                // Wait until the request is completed
                while (!operation.isDone)
                {
                    // Task.Yield resumes on Unity's synchronization context, so polling continues
                    // on the main thread without blocking a frame.
                    await Task.Yield();
                }

                // Check for errors
                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Request failed: " + webRequest.error);
                    // Failure is signalled by null rather than an empty dictionary;
                    // InstantiateButtonManagers checks for it.
                    return null;
                }

                // Retrieve the response as a string
                string jsonResponse = webRequest.downloadHandler.text;
                Debug.LogError("Received response: " + jsonResponse);
                
                // Parse the JSON response using the ManagerListRoot class
                ManagerListRoot root = JsonUtility.FromJson<ManagerListRoot>(jsonResponse);

                // Create a Dictionary from the parsed response
                Dictionary<string, string> managerDictionary = new Dictionary<string, string>();
                if (root != null && root.managers != null)
                {
                    foreach (var manager in root.managers)
                    {
                        // Duplicate ids keep the first name seen; for example, entries (a, North)
                        // and (a, South) give a -> North.
                        if (!managerDictionary.ContainsKey(manager.id))
                        {
                            managerDictionary.Add(manager.id, manager.name);
                        }
                    }
                }

                return managerDictionary;
            }
        }
        catch (System.Exception e)
        {
            // Any exception, including a JSON parse error, is logged and turned into null.
            Debug.LogError("Failed to fetch managers: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Creates one button per manager under the portfolio panel, and each click passes its button
    /// and manager id on; null input from a failed fetch adds nothing.
    /// </summary>
    private void InstantiateButtonManagers(Dictionary<string, string> managers) {
        if (managers == null) return;
        foreach (var manager in managers)
        {
            Button propertyManagerButton = Instantiate(propertyManagerButtonPrefab, portfolioManagerPanel.transform);
            propertyManagerButton.GetComponentInChildren<TextMeshProUGUI>().text = manager.Value;
            // The foreach variable is scoped to each iteration, so every listener captures its own
            // manager.
            propertyManagerButton.onClick.AddListener(() => {
                SetSelectedManagerId(propertyManagerButton, manager.Key);
            });
        }
    }

    /// <summary>
    /// Follows the same request, poll, parse and dedupe flow as GetManagersDictionary, but reads
    /// the properties field and maps property id to name; the other PropertyManager fields are
    /// parsed and then dropped.
    /// </summary>
    public async Task<Dictionary<string, string>> GetPropertyDictionary(string url)
    {
        try
        {
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                // Send the request and wait for it to finish
                UnityWebRequestAsyncOperation operation = webRequest.SendWebRequest();

                // Wait until the request is completed
                while (!operation.isDone)
                {
                    await Task.Yield();
                }

                // Check for errors
                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Request failed: " + webRequest.error);
                    return null;
                }

                // Retrieve the response as a string
                string jsonResponse = webRequest.downloadHandler.text;
                Debug.LogError("Received response: " + jsonResponse);

                // Parse the JSON response using the PropertyManagerListRoot class
                PropertyManagerListRoot root = JsonUtility.FromJson<PropertyManagerListRoot>(jsonResponse);

                // Create a Dictionary from the parsed response
                Dictionary<string, string> propertyDictionary = new Dictionary<string, string>();
                if (root != null && root.properties != null)
                {
                    foreach (var manager in root.properties)
                    {
                        if (!propertyDictionary.ContainsKey(manager.id))
                        {
                            propertyDictionary.Add(manager.id, manager.name);
                        }
                    }
                }

                return propertyDictionary;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed to fetch managers: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Old property buttons are cleared before the null check, so a failed fetch leaves the panel
    /// empty rather than showing the previous manager's list.
    /// </summary>
    private void InstantiateButtonProperty(Dictionary<string, string> managers) {
        if(propertyManagerPanel.transform.childCount > 0) {
            for (int i = propertyManagerPanel.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(propertyManagerPanel.transform.GetChild(i).gameObject);
            }
        }

        if (managers == null) return;
        
        Debug.LogError($"Instantiating property buttons for manager count {managers.Count}");
        foreach (var manager in managers)
        {
            Button propertyManagerButton = Instantiate(propertyManagerButtonPrefab, propertyManagerPanel.transform);
            // The true argument lets the label be found even on an inactive child.
            propertyManagerButton.GetComponentInChildren<TextMeshProUGUI>(true).text = manager.Value;
        }
    }

    /// <summary>
    /// Stores the selected id, hides the manager panel, and loads that manager's properties by
    /// appending the id to the filter query.
    /// </summary>
    private async void SetSelectedManagerId (Button button, string id) {
        const string filteredUrl = "http://localhost:4004/api/properties?filter=";
        selectedManagerId = id;
        portfolioManagerPanel.gameObject.SetActive(false);
        var property = await GetPropertyDictionary(filteredUrl + selectedManagerId);
        InstantiateButtonProperty(property);
    }
}

/// <summary>
/// These are serializable shapes for JsonUtility, whose field names must match the JSON keys
/// exactly.
/// </summary>
[System.Serializable]
public class Manager
{
    public string id;
    public string name;
}

[System.Serializable]
public class ManagerListRoot
{
    public List<Manager> managers;
}

[System.Serializable]
public class PropertyManager
{
    public string id;
    public string yardiId;
    public string address;
    public string states;
    public string name;
}

[System.Serializable]
public class PropertyManagerListRoot
{
    public List<PropertyManager> properties;
}

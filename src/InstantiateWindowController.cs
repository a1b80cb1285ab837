using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Threading.Tasks;
using System.Timers;
using Vuplex.WebView;
using System.Text.Json;
using System.Diagnostics;

/// <summary>
/// This class manages the instantiation of windows in the 3D environment, including portals and apps.
/// </summary>

public class InstantiateWindowController : MonoBehaviour
{
	public Camera mainCamera;
	public WorkspaceEntity mainWorkspace;
	public List<GameObject> windows;
	/// <summary>
	/// Spacing between portal workspaces along Z; GetAvailableZPosition only hands out multiples of
	/// this, starting at 2000.
	/// </summary>
	private const int ceilingIncrement = 2000; // Ceiling grid size
	[SerializeField] private float zOffeset;
	private GameManager gameManager;
	public WindowEntity tutorialWindow, loadedTutorialWindow;
	/// <summary>
	/// Starts at Y 2000, which is also the ceiling grid step.
	/// </summary>
	private Vector3 lastInsntiatedPosition = new UnityEngine.Vector3(0, 2000, 0);

	/// <summary>
	/// Retrieves the WorkspaceController component attached to the same GameObject.
	/// </summary>

	private WorkspaceController workspaceController
	{
		get
		{
			// Looked up on every access rather than cached, so it returns null if the component is
			// missing or removed.
			return GetComponent<WorkspaceController>();
		}
	}

	/// <summary>
	/// Called when the script instance is being loaded. Initializes the GameManager component.
	/// </summary>
	
	void Awake()
	{
		// Awake runs before any Instantiate method, so gameManager is set by the time they are
		// called.
		gameManager = GetComponent<GameManager>();
	}

	/// <summary>
	/// Hides the initial tutorial window by deactivating its GameObject.
	/// </summary>

	public void HideInitialTutorialWindow()
	{
		// Throws if tutorialWindow is not assigned in the inspector.
		tutorialWindow.gameObject.SetActive(false);
	}

	/// <summary>
	/// Instantiates a new portal window with the specified parameters.
	/// </summary>

	/// <param name="id">The unique identifier to assign to the new portal window.</param>
	/// <param name="appId">The application identifier to associate with the portal window.</param>
	/// <param name="title">The title to display on the portal window's header.</param>
	/// <param name="portalWorkspaceId">The identifier of the portal workspace associated with the window.</param>
	/// <param name="workspaceId">The identifier of the workspace to which this portal window belongs.</param>
	/// <param name="position">The initial position of the portal window within the scene.</param>
	/// <param name="scale">The initial scale of the portal window.</param>
	/// <param name="contentResolution">The content resolution of the portal window's rendering texture.</param>
	/// <param name="isLoaded">A boolean value indicating whether the portal window is being loaded from a saved state.</param>
	/// <returns>A task that represents the asynchronous operation of instantiating the portal window.</returns>

	public async Task InstantiatePortalWindow(string id, string appId, string title, string portalWorkspaceId = "", string workspaceId = "", Vector3? position = null, Vector3? portalWorkspacePosition = null, Vector3? scale = null, int[] contentResolution = null, bool isLoaded = false)
	{
		// Default position in front of the camera if no position is provided
		Vector3 instantiatePosition = position ?? mainCamera.transform.position + mainCamera.transform.forward * (zOffeset * 3);

		// Instantiate the prefab at the calculated position
		GameObject instantiatedWindow = Instantiate(windows[0], Vector3.zero, Quaternion.identity);

		// Get the PortalEntity component from the instantiated window
		PortalEntity portalEntity = instantiatedWindow.GetComponent<PortalEntity>();

		// Disable window header events initially
		portalEntity.windowEntity.headerEntity.headerUi.DisableControlWindowEvents(portalEntity.windowEntity);

		// Set the workspace ID for the portal window
		portalEntity.workspaceEntity.workspaceId = portalWorkspaceId;

		// Set the parent of the instantiated window based on the current workspace
		if (mainWorkspace.portalEntities.Count == 0)
		{
			// The first portal in the scene always goes under the main workspace, whatever
			// workspaceId says.
			instantiatedWindow.transform.SetParent(mainWorkspace.transform, true);
		}
		else if (isLoaded)
		{
			// Loaded portals are placed under the workspace named by workspaceId, so the saved
			// nesting is rebuilt.
			instantiatedWindow.transform.SetParent(GetWorkspaceEntity.GetPrevCurWorkspace(workspaceId, mainWorkspace.portalEntities, mainWorkspace).transform, true);
		}
		else
		{
			// SetParent with true keeps the world position, which is still zero here because the
			// window was instantiated at the origin.
			instantiatedWindow.transform.SetParent(gameManager.workspaceController.currentWorkspace.transform, true);
		}

		// The workspace the portal was placed in above: the current one, or a loaded portal's saved one.
		WorkspaceEntity parentWorkspace = instantiatedWindow.transform.parent.GetComponent<WorkspaceEntity>();

		// Set the previous workspace for the portal entity
		portalEntity.previousWorkspace = parentWorkspace;

		// Add the portal entity to its workspace and related entities
		parentWorkspace.portalEntities.Add(portalEntity);
		// The list receives the window part of the portal, not the PortalEntity, so window-level
		// code sees portals too.
		parentWorkspace.windowEntities.Add(portalEntity.windowEntity);
		// The controller keeps its own flat list of every portal, apart from the per-workspace
		// lists.
		gameManager.workspaceController.portalEntities.Add(portalEntity);

		// Ensure that all parent workspaces contain this portal entity
		foreach (WorkspaceEntity parentEntity in portalEntity.GetComponentsInParent<WorkspaceEntity>())
		{
			// Every ancestor workspace takes the portal once, so a nested portal is listed at each
			// level up to the root.
			if (!parentEntity.portalEntities.Contains(portalEntity))
			{
				// A duplicate check stops double entries, since the current workspace may already
				// have been added to above.
				parentEntity.portalEntities.Add(portalEntity);
			}
		}

		// Add the portal entity to the main workspace
		if (!mainWorkspace.portalEntities.Contains(portalEntity))
		{
			// The main workspace may not be among the parents, so it is checked separately.
			mainWorkspace.portalEntities.Add(portalEntity);
		}

		// Set the position and the saved scale of the instantiated window
		portalEntity.windowEntity.transform.position = instantiatePosition;
		portalEntity.windowEntity.transform.localScale = scale ?? portalEntity.windowEntity.transform.localScale;
		// The target and rigidbody position are set together with the transform; otherwise
		// movement code would pull the window back toward the origin.
		portalEntity.windowEntity.targetPosition = instantiatePosition;
		// The rigidbody is set as well because physics would otherwise move the window back at the
		// next step.
		portalEntity.windowEntity.rb.position = instantiatePosition;

		// Set the position of the portal workspace
		Vector3 workspacePosition = portalWorkspacePosition ?? new Vector3(instantiatePosition.x, instantiatePosition.y, GetAvailableZPosition());
		// New portal workspaces keep the window's X and Y but take a free Z slot. For example,
		// with slots at 2000 and 4000 taken, the Z is 6000.
		portalEntity.workspaceEntity.transform.position = workspacePosition;

		// Default title for newly created portals
		if (!isLoaded)
			title = "Untitled Portal";

		// Set the title of the portal window
		portalEntity.windowEntity.windowSettings.title = title;
		// The header text is set on its own because windowSettings.title is not shown driving the
		// header label.
		portalEntity.windowEntity.headerEntity.title.text = title;
		portalEntity.name = title;

		// Determine the final workspace ID
		var finalWorkspaceId = isLoaded ? workspaceId : gameManager.workspaceController.currentWorkspace.workspaceId;

		// Queue the creation of a new workspace if not loaded
		if (!isLoaded)
			await gameManager.persistencyManager.queueHttpController.QueueCreateWorkspace(portalEntity.windowEntity);

		// Set the window settings
		portalEntity.windowEntity.SetWindowSettings(
			portalEntity.windowEntity,
			portalEntity.windowEntity.portalEntity.workspaceEntity.workspaceId,
			finalWorkspaceId,
			appId,
			id, "",
			null,
			"",
			false);

		// Queue the save request if not loaded
		if (!isLoaded)
			await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(portalEntity.windowEntity, true, false, "", -1);

		// Track the analytics for the opened window
		gameManager.analyticsManager.TrackWindowOpened(portalEntity.windowEntity);

		// The parallax is applied only after this delay, giving the new workspace and remote calls
		// time to settle.
		await Task.Delay(1000);

		// Finalize the portal camera parallax
		portalEntity.portalCamera.SetPortalParallax();
	}

	/// <summary>
	/// Instantiates an application window in the workspace.
	/// </summary>

	/// <param name="id">The unique DOM elementId for the application window to be instantiated.</param>
	/// <param name="appId">The application's Id the window is associated with, used to fetch app data such as app name, icon and configuration.</param>
	/// <param name="propertyId">The property identifier associated with the window.</param>
	/// <param name="title">The title to be displayed on the window's header.</param>
	/// <param name="url">The URL to load within the window.</param>
	/// <param name="position">The position to instantiate the window. Defaults to near the camera if not specified.</param>
	/// <param name="scale">The scale to apply to the instantiated window.</param>
	/// <param name="contentResolution">The content resolution for the window.</param>
	/// <param name="isLoaded">Indicates whether the window is pre-loaded into the app interface as saved by the user.</param>
	/// <param name="isActionWindow">Indicates whether the window is an overlaid action window of a control window (i.e. code editor window for portfolio).</param>
	/// <param name="isTutorialWindow">Indicates whether the window is a tutorial window.</param>
	public async void InstantiateApp(
		string workspaceId,
		string id,
		string appId,
		string propertyId,
		string title,
		string url,
		Vector3? position = null,
		Vector3? scale = null,
		int[] contentResolution = null,
		bool isLoaded = false,
		bool isActionWindow = false,
		bool isTutorialWindow = false)
	{
		// Prefab slots in windows: 0 portal, 1 app, 2 tutorial, 3 browser. Changing the order of
		// the inspector list breaks these indexes.
		int index = isTutorialWindow ? 2 : 1;
		// Determine the position to instantiate the window
		Vector3 instantiatePosition = position ?? mainCamera.transform.position + mainCamera.transform.forward * (zOffeset * 3);

		// Instantiate the window at the determined position
		GameObject newWindow = Instantiate(windows[index], instantiatePosition, Quaternion.identity);
		// For a loaded window, the following steps write the position twice: first in world space,
		// then as local position before reparenting.
		WindowEntity windowEntity = newWindow.GetComponent<WindowEntity>();

		// When not loaded, the position comes only from Instantiate.
		if (isLoaded)
		{
			// Set window entity and target position as the instantiate position
			newWindow.transform.position = instantiatePosition;
			windowEntity.targetPosition = instantiatePosition;
			windowEntity.rb.position = instantiatePosition;
		}

		// This is set before SetParent, so the local value here is the world value; reparenting
		// with true keeps it.
		if (isLoaded)
		{
			// Set local position as instantiate position
			newWindow.transform.localPosition = instantiatePosition;
		}

		// Set the parent of the new window to the main workspace
		if (mainWorkspace.portalEntities.Count != 0)
		{
			// When portals exist, the window goes under the workspace that workspaceId resolves
			// to, which may be the main workspace.
			WorkspaceEntity parentWorkspace = GetWorkspaceEntity.GetPrevCurWorkspace(workspaceId, mainWorkspace.portalEntities, mainWorkspace);
			newWindow.transform.SetParent(parentWorkspace.transform, true);
		}
		else
		{
			newWindow.transform.SetParent(mainWorkspace.transform, true);
		}

		// Set the window entity as the tutorial window if it's a tutorial window
		if (isTutorialWindow)
		{
			loadedTutorialWindow = windowEntity;
		}

		// Determine if the window is a portfolio window
		if (title.Contains("Portfolio"))
		{
			// The substring match is case-sensitive, so any title containing "Portfolio" marks the
			// window.
			windowEntity.isPortfolio = true;
		}

		// Set the active window if it's a portfolio window
		if (title.Contains("Portfolio"))
		{
			// Action windows opened later attach to this window as their parentPortfolio.
			gameManager.activeWindow = windowEntity;
		}

		// Set window properties
		SetWindowProperties(windowEntity, title, propertyId != "" ? propertyId : windowEntity.windowSettings.propertyId, isActionWindow, scale);

		// Settings and webview loading are skipped entirely until the workspace list has been
		// fetched.
		if (gameManager.initHttp.workspaces != null)
		{
			var finalWorkspaceId = isLoaded ? workspaceId : gameManager.workspaceController.currentWorkspace.workspaceId;

			// Set window settings and webview properties
			windowEntity.SetWindowSettings(
				windowEntity,
				"",
				finalWorkspaceId,
				appId,
				id,
				propertyId != "" ? propertyId : windowEntity.windowSettings.propertyId,
				null,
				url,
				false);
			// This wait takes at least 5 seconds because of the delays in SetWebviewProperties.
			await SetWebviewProperties(windowEntity, url, contentResolution, isLoaded);
		}
		// The window is added to the workspace lists only after this delay, so cleanup running
		// earlier will not see it.
		await Task.Delay(1000);

		// Add window to respective lists if not already present
		if (!windowEntity.workspaceEntity.windowEntities.Contains(windowEntity))
		{
			// windowEntity.workspaceEntity is expected to resolve to the parent set above.
			windowEntity.workspaceEntity.windowEntities.Add(windowEntity);
		}
		if (!mainWorkspace.windowEntities.Contains(windowEntity))
		{
			mainWorkspace.windowEntities.Add(windowEntity);
		}

		// Debug log for instantiated window
		UnityEngine.Debug.Log($"Instantiated {windowEntity.windowSettings.title} id: {id} appId: {appId} url: {url}");

		// This is async void, so callers cannot await it and exceptions are not returned to them.
		gameManager.analyticsManager.TrackWindowOpened(windowEntity);
	}

	/// <summary>
	/// Instantiates an action window in the workspace.
	/// </summary>
	/// <param name="title">The title of the action window.</param>
	/// <param name="position">The position where the action window will be instantiated.</param>
	/// <param name="url">The URL to load into the action window's web content.</param>
	/// <param name="isActionWindow">Indicates if the instantiated window is an action window. Defaults to false.</param>
	/// <param name="scale">The scale to apply to the instantiated window. If null, the default scale (1, 1, 1) will be used.</param>
	/// <param name="contentResolution">The content resolution to set for the web content within the action window. If null, a default resolution will be applied.</param>
	/// <param name="propertyId">The property identifier associated with the window.</param>
	/// <param name="id">The unique identifier for the window.</param>
	/// <param name="appId">The application identifier associated with the window.</param>
	/// <returns>A task that represents the asynchronous operation.</returns>
	public async Task InstantiateActionWindow(
		string title,
		Vector3 position,
		string url,
		bool isActionWindow = false,
		Vector3? scale = null,
		int[] contentResolution = null,
		string propertyId = "",
		string id = "",
		string appId = "")
	{
		// Instantiate the window prefab at the specified position
		GameObject newWindow = Instantiate(windows[1], position, Quaternion.identity);
		// Action windows always go under the main workspace, yet are listed in the current
		// workspace.
		newWindow.transform.SetParent(mainWorkspace.transform, true);
		WindowEntity windowEntity = newWindow.GetComponent<WindowEntity>();

		// Ensure the window is added to the current workspace's window entities list
		if (!gameManager.workspaceController.currentWorkspace.windowEntities.Contains(windowEntity))
		{
			// The duplicate check is needed because SetWindowProperties can also add the window to
			// the main workspace.
			gameManager.workspaceController.currentWorkspace.windowEntities.Add(windowEntity);
		}

		// Set window properties (title, ID, action status)
		SetWindowProperties(windowEntity, title, propertyId, isActionWindow, scale);
		windowEntity.SetWindowSettings(
		 	windowEntity,
		 	"",
		 	gameManager.workspaceController.currentWorkspace.workspaceId,
		 	appId,
		 	id,
		 	propertyId,
		 	null,
			url,
		 	false);
		// Set web content properties (URL, resolution)
		await SetWebviewProperties(windowEntity, url, contentResolution);

		// Update the active window if this is not an action window
		if (!isActionWindow)
		{
			// A non-action window opened here becomes the target for later action windows.
			gameManager.activeWindow = windowEntity;
		}

		// Log the instantiation of the window
		UnityEngine.Debug.Log($"Instantiated window at {position} with URL: {url}");

		gameManager.analyticsManager.TrackWindowOpened(windowEntity);
	}

	/// <summary>
	/// Sets the properties of a WindowEntity, including its title, websocket ID, action status, and scaling.
	/// Also manages the parent-child relationship with action windows.
	/// </summary>
	/// <param name="windowEntity">The WindowEntity instance that will receive the set properties.</param>
	/// <param name="title">The title to be assigned to the WindowEntity.</param>
	/// <param name="propertyId">The websocket ID for the window entity. Defaults to an empty string if not provided.</param>
	/// <param name="isActionWindow">Indicates whether the window entity is an action window. Defaults to false.</param>
	/// <param name="scale">The scale of the window entity's transform. Defaults to (1, 1, 1) if not provided.</param>
	public void SetWindowProperties(
		WindowEntity windowEntity,
		string title,
		string propertyId = "",
		bool isActionWindow = false,
		Vector3? scale = null)
	{
		// Set parent portfolio and add to active window's action windows if it is an action window.
		if (isActionWindow)
		{
			// gameManager.activeWindow must be set before this runs, or the next line throws.
			windowEntity.parentPortfolio = gameManager.activeWindow;
			// The parent portfolio's list can hold destroyed windows later; CleanUpActionWindows
			// removes them.
			windowEntity.parentPortfolio.actionWindows.Add(windowEntity);

			// Add window to the main workspace if not already present
			if (!mainWorkspace.windowEntities.Contains(windowEntity))
			{
				mainWorkspace.windowEntities.Add(windowEntity);
			}
		}
		// Set scale of window entity's transform, defaulting to (1, 1, 1) if no scale is provided.
		windowEntity.transform.localScale = scale ?? new Vector3(1, 1, 1);

		// Set title, ID, and action status of window entity.
		windowEntity.name = title;
		// propertyId is stored as the websocket id.
		windowEntity.websocketId = propertyId;
		windowEntity.isActionWindow = isActionWindow;

		// Set title in window header UI if it's not a browser window type.
		if (windowEntity.windowType != WindowType.Browser) windowEntity.headerEntity.title.text = title;

		// Set window entity and adjust its header and border positions.
		gameManager.windowResizing.windowEntity = windowEntity;
		gameManager.windowResizing.SetHeaderChildSize(windowEntity);
		gameManager.windowResizing.SetBorderTopPosition(windowEntity);
		// Header control events start disabled for every window set up here.
		windowEntity.headerEntity.headerUi.DisableControlWindowEvents(windowEntity);
	}

	/// <summary>
	/// Instantiates a browser window at the specified position with the given parameters.
	/// </summary>
	/// <param name="id">The unique identifier for the window.</param>
	/// <param name="appId">The identifier for the app associated with the window.</param>
	/// <param name="propertyId">The identifier for the property associated with the window.</param>
	/// <param name="title">The title of the window.</param>
	/// <param name="url">The URL to be loaded in the window.</param>
	/// <param name="position">The position in world space where the window will be instantiated.</param>
	/// <param name="scale">The scale of the window.</param>
	/// <param name="contentResolution">The content resolution for the window.</param>
	/// <param name="isLoaded">Indicates whether the window is pre-loaded in the app.</param>
	/// <param name="isActionWindow">Indicates whether the window is an overlaid action window of a control window.</param>
	/// <param name="isTutorialWindow">Indicates whether the window is a tutorial window.</param>
	public async void InstantiateBrowser(
		string workspaceId,
		string id,
		string appId,
		string propertyId,
		string title,
		string url,
		Vector3? position = null,
		Vector3? scale = null,
		int[] contentResolution = null,
		bool isLoaded = false,
		bool isActionWindow = false,
		bool isTutorialWindow = false)
	{
		// Determine the position to instantiate the window
		Vector3 instantiatePosition = position ?? mainCamera.transform.position + mainCamera.transform.forward * zOffeset;

		// Instantiate the window at the determined position
		GameObject newWindow = Instantiate(windows[3], instantiatePosition, Quaternion.identity);
		WindowEntity windowEntity = newWindow.GetComponent<WindowEntity>();

		if (isLoaded)
		{
			// Set window entity and target position as the instantiate position
			newWindow.transform.position = instantiatePosition;
			windowEntity.targetPosition = instantiatePosition;
			windowEntity.rb.position = instantiatePosition;
		}

		if (isLoaded)
		{
			// Set local position as instantiate position
			newWindow.transform.localPosition = instantiatePosition;
		}

		// Set the parent of the new window to the main workspace
		if (mainWorkspace.portalEntities.Count != 0)
		{
			WorkspaceEntity parentWorkspace = GetWorkspaceEntity.GetPrevCurWorkspace(workspaceId, mainWorkspace.portalEntities, mainWorkspace);
			newWindow.transform.SetParent(parentWorkspace.transform, true);
		}
		else
		{
			newWindow.transform.SetParent(mainWorkspace.transform, true);
		}

		// Set window properties and instantiate web view with URL
		SetWindowProperties(windowEntity, title, propertyId != "" ? propertyId : windowEntity.windowSettings.propertyId, isActionWindow, scale);

		if (gameManager.initHttp.workspaces != null)
		{
			var finalWorkspaceId = isLoaded ? workspaceId : gameManager.workspaceController.currentWorkspace.workspaceId;

			windowEntity.SetWindowSettings(
				windowEntity,
				"",
				finalWorkspaceId,
				appId,
				id,
				propertyId != "" ? propertyId : windowEntity.windowSettings.propertyId,
				null,
				url,
				false);
			await SetWebviewProperties(windowEntity, url, contentResolution, isLoaded);
		}
		await Task.Delay(1000);

		// Add window to respective lists if not already present
		if (!windowEntity.workspaceEntity.windowEntities.Contains(windowEntity))
		{
			windowEntity.workspaceEntity.windowEntities.Add(windowEntity);
		}
		if (!mainWorkspace.windowEntities.Contains(windowEntity))
		{
			mainWorkspace.windowEntities.Add(windowEntity);
		}

		// Track the instantiation of the window
		gameManager.analyticsManager.TrackWindowOpened(windowEntity);

		// Debug log for instantiated window
		UnityEngine.Debug.Log($"Instantiated Browser {windowEntity.windowSettings.title} id: {id} appId: {appId} url: {url}");
	}

	///<summary>
	/// Sets the properties of a webview in a WindowEntity asynchronously.
	///</summary>
	///<param name="windowEntity">The WindowEntity instance.</param>
	///<param name="url">The URL to load in the webview.</param>
	///<param name="contentResolution">The content resolution of the webview. Defaults to (1920, 1080) if not provided.</param>
	///<param name="isLoaded">Indicates whether the webview is pre-loaded into the app.</param>
	public async Task SetWebviewProperties(WindowEntity windowEntity, string url, int[] contentResolution = null, bool isLoaded = false)
	{
		// The delays around initialization give the prefab time to settle; only
		// WaitUntilInitialized guarantees that WebView is non-null.
		await Task.Delay(1000);
		await windowEntity.webviewController.webViewPrefab.WaitUntilInitialized();
		await Task.Delay(1000);

		// Load the URL into the webview prefab
		if (url != string.Empty)
			windowEntity.webviewController.webViewPrefab.WebView.LoadUrl(url);


		// Set content resolution, defaulting to (1920, 1080) if not provided
		contentResolution ??= new int[] { 1920, 1080 };
		// The stored value is the requested resolution, unclamped; only the actual resize is
		// clamped.
		windowEntity.webviewController.contentResolution = contentResolution;

		// Clamp the content resolution to within specified limits
		Vector2Int clampedResolution = new(Mathf.Clamp(contentResolution[0], 1280, 3840), Mathf.Clamp(contentResolution[1], 720, 3240));

		// Resize the webview using the clamped resolution
		windowEntity.webviewController.webViewPrefab.WebView.Resize(clampedResolution.x, clampedResolution.y);

		// Assign resolution if loaded app
		if (isLoaded)
			gameManager.windowResizing.ResizeContentResolution(windowEntity);

		// Save the new window state if not an action window
		if (!windowEntity.isActionWindow && !isLoaded)
		{
			// Only new, non-action windows are saved; loaded windows already exist on the backend.
			await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(windowEntity, true);
		}

		// Delay to finalized initialization with actions
		await Task.Delay(3000);

		// Webview is initialized
		windowEntity.isWebviewInitialized = true;
	}

	/// <summary>
	/// Cleans up the action windows in the main workspace by removing null or destroyed references.
	/// </summary>
	public void CleanUpActionWindows()
	{
		// Check if there is an active window and it is a portfolio
		if (gameManager.activeWindow != null && gameManager.activeWindow.isPortfolio)
		{
			// Remove null or destroyed action windows
			gameManager.activeWindow.actionWindows = gameManager.activeWindow.actionWindows
				.Where(window => window != null && !window.Equals(null) && window.gameObject != null)
				.ToList();

			// Remove null or destroyed windows from the main workspace
			mainWorkspace.windowEntities = mainWorkspace.windowEntities
				.Where(window => window != null && !window.Equals(null) && window.gameObject != null)
				.ToList();
		}
	}

	/// <summary>
	/// This is async void and runs after a delay, so entries destroyed in the same frame are
	/// already gone by the time it filters.
	/// </summary>
	public async void CleanUpPortalMapping()
	{
		await Task.Delay(1000);

		// Remove null or destroyed entities from each portal workspace
		foreach (PortalEntity portalEntity in mainWorkspace.portalEntities)
		{
			// Remove null or destroyed portals from the workspace
			portalEntity.workspaceEntity.portalEntities = portalEntity.workspaceEntity.portalEntities
				.Where(window => window != null && !window.Equals(null) && window.gameObject != null)
				.ToList();

			// Remove null or destroyed windows from the workspace
			portalEntity.workspaceEntity.windowEntities = portalEntity.workspaceEntity.windowEntities
				.Where(window => window != null && !window.Equals(null) && window.gameObject != null)
				.ToList();
		}

		// Remove null or destroyed portals from the main workspace
		mainWorkspace.portalEntities = mainWorkspace.portalEntities
			.Where(window => window != null && !window.Equals(null) && window.gameObject != null)
			.ToList();

		// Remove null or destroyed windows from the main workspace
		mainWorkspace.windowEntities = mainWorkspace.windowEntities
			.Where(window => window != null && !window.Equals(null) && window.gameObject != null)
			.ToList();
	}

	/// <summary>
	/// Determines the next available Z position in the ceiling grid based on existing portal positions.
	/// </summary>
	/// <returns>The next available Z position in the grid.</returns>
	private float GetAvailableZPosition()
	{
		// Get the list of Z positions from the portal workspaces
		List<int> existingPortalZPositions = mainWorkspace.portalEntities
			.Select(p => (int)p.workspaceEntity.transform.position.z)
			.OrderBy(v => v)
			.ToList();

		// Initialize the next potential Z position
		int nextPotentialZ = ceilingIncrement;

		// Iterate through the existing Z positions and adjust the next potential Z position
		for (int i = 0; i < existingPortalZPositions.Count; i++)
		{
			// This finds the first gap: sorted positions equal to the candidate push it forward by
			// one slot.
			if (existingPortalZPositions[i] == nextPotentialZ)
			{
				nextPotentialZ += ceilingIncrement;
			}
			else if (existingPortalZPositions[i] > nextPotentialZ)
			{
				// A larger value means the current candidate slot is free.
				break;
			}
		}

		// With no portals, this returns 2000.
		return nextPotentialZ;
	}
}

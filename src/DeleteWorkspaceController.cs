using UnityEngine;
using System;
using System.Threading.Tasks;

public class DeleteWorkspaceController : MonoBehaviour
{
	private PersistencyManager persistencyManager;
	public void Awake()
	{
		persistencyManager = GetComponent<PersistencyManager>();
	}
	public async Task DeleteWorkspace(WindowEntity windowEntity)
	{
		try
		{
			// Define the JsonRpcRequest payload
			UpdateWorkspacePayload payload = new()
			{
				Workspace = new UpdateWorkspace
				{
					Id = windowEntity.windowSettings.portalWorkspaceId
				}
			};

			// Send the request
			await persistencyManager.gameManager.initHttp.httpRequestNode.SendJsonRpcRequestAsync("app_delete_workspace", payload);
		}
		catch (Exception ex)
		{
			// Rethrown, so the caller keeps the local portal when the remote delete failed.
			Debug.LogError("DeleteWorkspace: " + ex.Message);
			throw;
		}
	}
}

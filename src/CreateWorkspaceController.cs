using UnityEngine;
using System;
using System.Threading.Tasks;
using System.Text.Json;

public class CreateWorkspaceController : MonoBehaviour
{
	private PersistencyManager persistencyManager;
	public void Awake()
	{
		persistencyManager = GetComponent<PersistencyManager>();
	}
	public async Task CreateWorkspace(WindowEntity windowEntity)
	{
		try
		{
			// Define the JsonRpcRequest payload
			CreateWorkspacePayload payload = new CreateWorkspacePayload
			{
				Workspace = new CreateWorkspace
				{
					Name = $"{windowEntity.transform.parent.gameObject.name} - {Guid.NewGuid()}",
					Settings = new WorkspaceSettings()
				}
			};

			// Send the request
			JsonRpcResponse response = await persistencyManager.gameManager.initHttp.httpRequestNode.SendJsonRpcRequestAsync("app_create_workspace", payload);

			// Log the serialized response
			Debug.Log("### create workspace response: " + JsonSerializer.Serialize(response));

			// Read the new workspace id from the result
			string workspaceId;
			// This throws if the result lacks an "id" string; the catch below logs the error and
			// rethrows it.
			workspaceId = response.Result.Data.GetProperty("id").GetString();
			// The id must be stored before the save that follows creation, which reads it from
			// settings.
			windowEntity.portalEntity.workspaceEntity.workspaceId = workspaceId;

			await persistencyManager.queueHttpController.QueueGetWorkspaceRequest();

			// After creation, the full workspace list is refreshed so local state includes the new
			// one.
			await TelemetryHelper.GetAllWorkspace(persistencyManager.gameManager.initHttp.ExecuteGetAllWorkspaceAsync, true);
		}
		catch (Exception ex)
		{
			// Rethrown, so the caller does not go on as if the workspace had been created.
			Debug.LogError("CreateWorkspace: " + ex.Message);
			throw;
		}
	}
}

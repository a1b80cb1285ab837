/*
 * Gathers the persistence controllers on the same GameObject and the scene's GameManager into one
 * component, through which they reach each other.
 */
using UnityEngine;

public class PersistencyManager : MonoBehaviour
{
    public GameManager gameManager;
    public QueueHttpController queueHttpController;
    public SaveWindowController saveWindowController;
    public LoadWindowController loadWindowController;
    public LoadWorkspaceController loadWorkspaceController;
    public CreateWorkspaceController createWorkspaceController;
    public DeleteWorkspaceController deleteWorkspaceController;

    /// <summary>
    /// Awake runs before the controllers' Start methods, which read gameManager and the other
    /// controllers through this component; the scene needs an object tagged GameManager.
    /// </summary>
    void Awake()
    {
        // initialize all the scripts that are needed for the PersistencyManager class
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        queueHttpController = GetComponent<QueueHttpController>();
        saveWindowController = GetComponent<SaveWindowController>();
        loadWindowController = GetComponent<LoadWindowController>();
        loadWorkspaceController = GetComponent<LoadWorkspaceController>();
        createWorkspaceController = GetComponent<CreateWorkspaceController>();
        deleteWorkspaceController = GetComponent<DeleteWorkspaceController>();
    }
}

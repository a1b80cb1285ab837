/*
 * Drives a progress bar and its caption. UpdateProgress sets both, turning a null caption into an
 * empty string.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PopupProgressbar : MonoBehaviour
{
    public TextMeshProUGUI popupProgressText;
    public ProgressBar progressBar;
    
    // 메인 스레드 작업을 위한 큐
    private Queue<Action> mainThreadActions = new Queue<Action>();

    void Update()
    {
    }

    public void UpdateProgress(float progress, string progressText)
    {
        progressBar.SetProgress(progress);
        popupProgressText.text = progressText ?? "";
        
        // Exactly zero progress blanks the caption even when text was passed, so a reset leaves
        // the popup empty.
        if (progress == 0)
        {
            popupProgressText.text = "";
        }
    }

    // 스레드에서 메인 스레드 작업을 큐에 추가하기 위한 메서드
    private void QueueMainThreadAction(Action action)
    {
        // Locking the queue itself keeps enqueues from several threads from interleaving.
        lock (mainThreadActions)
        {
            mainThreadActions.Enqueue(action);
        }
    }
}

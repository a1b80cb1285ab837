/*
 * Rewrites the clock text every frame with the local time above a month/day/year date.
 */
using System;
using TMPro;
using UnityEngine;

public class DateTimeUpdater : MonoBehaviour
{
    [SerializeField] private TMP_Text timeDateText;

    private void Update()
    {
        timeDateText.text = DateTime.Now.ToString("h:mmtt\nMM/dd/yyyy");
    }
}

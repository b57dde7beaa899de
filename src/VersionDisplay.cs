/*
 * Shows Application.version in the required TextMeshProUGUI and also stores it in PlayerPrefs
 * under "Version Number".
 */
using System;
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class VersionDisplay : MonoBehaviour
{
    private TextMeshProUGUI _versionText;

    private void Awake()
    {
        // Cached in Awake so Start can write to it.
        _versionText = GetComponent<TextMeshProUGUI>();
    }

    private void Start()
    {
        var version = Application.version;
        _versionText.text = version;
        // Make sure the version is recorded for reviews.
        PlayerPrefs.SetString("Version Number", version);
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cycles through a list of text options and reports the chosen index through a callback.
/// </summary>
public class HSetting : MonoBehaviour 
{
    private HLabel label;

    private int index;
    private List<string> settings;

    private Action<int> callback;

	
    public static void Create (Transform parent, int index, List<string> settings)
    {
        
    }


    private void Init(int index, List<string> settings)
    {
        this.settings = settings;

        label = HLabel.CreateLabel(transform, string.Empty, HLabel.Alignments.Center);
        Set(index);
    }


    /// <summary>
    /// No bounds check and no wrap: the index must be inside settings. The callback, when set,
    /// hears the new index.
    /// </summary>
    public void Set(int index)
    {
        this.index = index;

        label.SetValue(settings[index]);

        callback?.Invoke(index);
    }

    private void OnRightClicked()
    {
        Set((index + 1) % settings.Count);
    }

    private void OnLeftClicked()
    {
        Set((index - 1 + settings.Count) % settings.Count);
    }
}

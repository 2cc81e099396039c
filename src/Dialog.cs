using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the popup dialogs: the "Background" and "ButtonClose" children, when present, dismiss
/// it if RequestClose agrees; Close destroys it and runs the close actions once, in order.
/// </summary>
public class Dialog : MonoBehaviour
{
    // Made on first use, so a copy made by Instantiate never shares the prefab's list.
    private List<Action> closeActions;
    private bool closed;

    private void Awake()
    {
        foreach (var childName in new[] { "Background", "ButtonClose" })
        {
            var child = transform.Find(childName);
            var button = child != null ? child.GetComponent<Button>() : null;
            if (button != null)
                button.onClick.AddListener(Dismiss);
        }
    }

    /// <summary>
    /// What the background and close buttons do.
    /// </summary>
    protected void Dismiss()
    {
        if (!closed && RequestClose())
            Close();
    }

    protected virtual bool RequestClose()
    {
        return true;
    }

    public void Close()
    {
        if (closed)
            return;
        closed = true;
        Destroy(gameObject);
        if (closeActions != null)
            for (int i = 0; i < closeActions.Count; i++)
                closeActions[i]();
    }

    public Dialog AddCloseAction(Action action)
    {
        if (closeActions == null)
            closeActions = new List<Action>();
        closeActions.Add(action);
        return this;
    }
}

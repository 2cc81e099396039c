using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A question with confirm and cancel buttons. The confirm action decides whether the dialog
/// closes; cancelling, by button or background, runs the cancel action and then closes.
/// </summary>
public class ConfirmDialog : Dialog
{
    private Text titleText, contentText;
    private Button buttonConfirm, buttonCancel;

    private Func<bool> confirmAction;
    private Action cancelAction;

    public static ConfirmDialog Create()
    {
        var dialog = Instantiate(Resources.Load<GameObject>("Prefabs/ConfirmDialog"), FindObjectOfType<Canvas>().transform).GetComponent<ConfirmDialog>();
        var t = dialog.transform;
        dialog.titleText = t.Find("Title").GetComponent<Text>();
        dialog.contentText = t.Find("Content").GetComponent<Text>();
        dialog.buttonConfirm = t.Find("ButtonConfirm").GetComponent<Button>();
        dialog.buttonCancel = t.Find("ButtonCancel").GetComponent<Button>();
        // Hidden until a title is set.
        dialog.titleText.gameObject.SetActive(false);
        dialog.buttonConfirm.onClick.AddListener(dialog.Confirm);
        dialog.buttonCancel.onClick.AddListener(dialog.Dismiss);
        return dialog;
    }

    private void Confirm()
    {
        // No action, or one that returns true, closes the dialog; false keeps it open.
        if (confirmAction == null || confirmAction())
            Close();
    }

    /// <summary>
    /// Any dismissal counts as cancel, so the cancel action runs before the close actions.
    /// </summary>
    protected override bool RequestClose()
    {
        cancelAction?.Invoke();
        return true;
    }

    public ConfirmDialog SetTitle(string title)
    {
        titleText.gameObject.SetActive(true);
        titleText.text = title;
        return this;
    }

    public ConfirmDialog SetContent(string content)
    {
        contentText.text = content;
        return this;
    }

    public ConfirmDialog SetConfirmText(string text)
    {
        buttonConfirm.transform.Find("Text").GetComponent<Text>().text = text;
        return this;
    }

    public ConfirmDialog SetCancelText(string text)
    {
        buttonCancel.transform.Find("Text").GetComponent<Text>().text = text;
        return this;
    }

    public ConfirmDialog SetConfirmAction(Func<bool> action)
    {
        confirmAction = action;
        return this;
    }

    public ConfirmDialog SetCancelAction(Action action)
    {
        cancelAction = action;
        return this;
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message with an OK button. A modal alert can only be closed with OK, not by its background.
/// </summary>
public class AlertDialog : Dialog
{
    private Text titleText, contentText;

    private bool modal;

    public static AlertDialog Create(bool modal = false)
    {
        var dialog = Instantiate(Resources.Load<GameObject>("Prefabs/AlertDialog"), FindObjectOfType<Canvas>().transform).GetComponent<AlertDialog>();
        dialog.modal = modal;
        var t = dialog.transform;
        dialog.titleText = t.Find("Title").GetComponent<Text>();
        dialog.contentText = t.Find("Content").GetComponent<Text>();
        t.Find("ButtonOK").GetComponent<Button>().onClick.AddListener(dialog.Close);
        return dialog;
    }

    protected override bool RequestClose()
    {
        return !modal;
    }

    /// <summary>
    /// Without a title the Title text is hidden.
    /// </summary>
    public AlertDialog Show(string content)
    {
        titleText.gameObject.SetActive(false);
        contentText.text = content;
        return this;
    }

    public AlertDialog Show(string title, string content)
    {
        titleText.gameObject.SetActive(true);
        titleText.text = title;
        contentText.text = content;
        return this;
    }
}

/*
 * A dialog with a title and a list of buttons. Each button is cloned from the list's first child,
 * closes the dialog and then runs its action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class OptionsDialog : Dialog
{
    public Text Title;
    public Transform OptionList;



    public void SetTitle(string title)
    {
        this.Title.text = title;
    }
    
    public void AddOption(string option,Action action)
    {
        // The first child serves as the template, and each clone is switched on.
        Transform o = Object.Instantiate(OptionList.GetChild(0), OptionList);
        o.gameObject.SetActive(true);
        o.GetComponentInChildren<Text>().text = option;
        o.GetComponent<Button>().onClick.AddListener(() =>
        {
            // The dialog closes before the action runs.
            this.Close();
            action();
        });

    }


    private void Start()
    {
        // 注册按钮音效
        foreach (var b in OptionList.GetComponentsInChildren<Button>())
        {
            b.onClick.RemoveListener(Audio.PlayButtonClickSound);
            b.onClick.AddListener(Audio.PlayButtonClickSound);

        }

    }

}

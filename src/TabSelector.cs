/*
 * Switches tabs, where each entry pairs a button with a panel. Selecting hides the previous panel
 * and button image, shows the new ones, and plays the click sound unless told not to. On start,
 * the first tab opens silently.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TabSelector : MonoBehaviour
{
    [System.Serializable]
    public class TabData
    {
        public Button Button;
        public GameObject Tab;
    }

    public List<TabData> TabDatas;

    /// <summary>
    /// -1 means nothing is selected yet, so the first SelectTab has nothing to hide.
    /// </summary>
    int selectedIndex = -1;

    void Start()
    {
        for (int i = 0; i < TabDatas.Count; i++)
        {
            // Copying i gives each listener its own index instead of the loop variable's final
            // value.
            int temp = i;
            TabDatas[i].Button.onClick.AddListener(() =>
            {
                SelectTab(temp, true);
            });
        }

        SelectTab(0, false);
    }

    public void SelectTab(int index, bool playSound = true)
    {
        if (selectedIndex >= 0)
        {
            TabDatas[selectedIndex].Button.GetComponent<Image>().enabled = false;
            TabDatas[selectedIndex].Tab.SetActive(false);
        }

        TabDatas[index].Button.GetComponent<Image>().enabled = true;
        TabDatas[index].Tab.SetActive(true);

        selectedIndex = index;

        if (playSound)
        {
            Audio.PlayButtonClickSound();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}

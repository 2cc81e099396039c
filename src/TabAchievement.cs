/*
 * Rebuilds the achievement list from Achievements.Instance, cloning the first ContentPanel child
 * as a template for each entry; achieved entries get a marker line and hide their Disabled child.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabAchievement : Tab
{
    public Transform ContentPanel;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public override void UpdateView()
    {
        var prefab = ContentPanel.GetChild(0);
        // Destroy takes effect at frame end, so childCount stays stable while old clones are
        // removed; index 0, the template, is kept.
        for (int i = 1; i < ContentPanel.childCount; i++)
            Destroy(ContentPanel.GetChild(i).gameObject);
        foreach (var item in Achievements.Instance.AchievementStatus)
        {
            var achiv = Instantiate(prefab, ContentPanel);
            achiv.gameObject.SetActive(true);
            achiv.Find("Title").GetComponent<Text>().text = item.Value ? item.Key + "\n(已达成)" : item.Key;
            achiv.Find("Brief").GetComponent<Text>().text = Achievements.Instance.GetBrief(item.Key);
            achiv.Find("Disabled").gameObject.SetActive(!item.Value);
        }
    }
}

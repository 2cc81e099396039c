/*
 * Shows a bag's current weight against its capacity, then clones a template row for each bag
 * entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class BagDetailsDialog : Dialog
{
    public Text WeightCapacity;
    public Transform ItemList;

    public void Show(Bag bag)
    {
        this.WeightCapacity.text = string.Format("({0}kg/{1}kg)", bag.Weight, bag.WeightCapacity);

        var template = ItemList.GetChild(0);

        foreach (var item in bag.BagItems)
        {
            var g = Instantiate(template, ItemList);
            g.gameObject.SetActive(true);
            // Entries whose key ends in 元 show the key alone. Others show count, name and total
            // weight: 3 of an item weighing 2kg reads "3name(6kg)".
            g.GetComponentInChildren<Text>().text = item.Key.EndsWith("元") ? item.Key : string.Format("{0}{1}({2}kg)", item.Value, item.Key, Items.GetItemByName(item.Key).Weight * item.Value);
        }
    }
}

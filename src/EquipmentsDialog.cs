/*
 * On start, counts the player's equipment by name and shows the total number of pieces. It then
 * clones one template row per distinct name, and each row's details button opens an alert with
 * that item's function, marked when it is consumable. Finally, each active button under the dialog
 * gets the click sound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EquipmentsDialog : Dialog
{
    public Transform ItemList;
    public Text EquipmentCount;

    // Start is called before the first frame update
    void Start()
    {
        var equipments = GameData.Instance.Equipments;
        // Duplicate names collapse into counts, so [A, A, B] gives A→2 and B→1 and makes two rows.
        var dic = new Dictionary<string, int>();

        foreach (var n in equipments)
        {
            if (!dic.ContainsKey(n))
            {
                dic[n] = 0;
            }

            dic[n]++;
        }

        EquipmentCount.text = string.Format("({0})", equipments.Count);

        var template = ItemList.GetChild(0);
        foreach (var item in dic)
        {
            // Looked up once per row outside the delegate, so each details button shows its own
            // row's item.
            var buyItem = BuyItems.GetItemByName(item.Key);
            var g = Instantiate(template, ItemList);
            g.gameObject.SetActive(true);
            g.Find("Name").GetComponent<Text>().text = item.Key + " ×" + item.Value;
            g.Find("ButtonDetails").GetComponent<Button>().onClick.AddListener(delegate
            {
                AlertDialog.Create(false).Show(buyItem.Name, buyItem.Function + (buyItem.IsConsumable ? "[一次性消耗]" : ""));
            });
        }

        foreach (var button in transform.GetComponentsInChildren<Button>())
        {
            // Removing before adding means a button that already carries the sound listener still
            // ends up with it once.
            button.onClick.RemoveListener(Audio.PlayButtonClickSound);
            button.onClick.AddListener(Audio.PlayButtonClickSound);
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

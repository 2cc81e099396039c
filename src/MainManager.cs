/*
 * Drives the main game screen: each frame it copies money, strength, health and age from the
 * shared GameData singleton into text fields, and its buttons run medical treatment, odd jobs,
 * business and retirement. Advancing a year calls GameData.NextYear and then plays a fixed queue
 * of year-end steps one after another: police tracing stolen goods, births, partner living costs,
 * child living costs, children stealing, and caught children. Each step has to end by calling
 * NextDialog once, either straight away or from its dialog's close action, so the next step starts
 * only after the player dismisses the current dialog. CaughtChildren and CaughtItemsValue carry
 * results from the stealing step to the caught-children step.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MainManager : MonoBehaviour
{
    /// <summary>
    /// Refreshed every frame by Update, so they always reflect GameData without explicit
    /// notifications.
    /// </summary>
    public Text Money, Strength, Health, Age;
    public GameObject Prefab_DoOddJobs;

    /// <summary>
    /// Full-screen image that NextYear shows opaque white and then fades out.
    /// </summary>
    public Image NextYearTransition;
    public Button MedicalButton;

    /// <summary>
    /// Queue of year-end steps built by NextYear; DialogActionIndex is the position of the next
    /// step to run, which also equals the number of steps already started.
    /// </summary>
    List<Action> DialogActions;
    int DialogActionIndex;

    private void Awake()
    {
        // Called in Awake so it has run before this object's Start.
        Game.Create();
    }

    private void Start()
    {
        var data = GameData.Instance;
        // 一次性道具
        if (data.Stealbag != null && data.Stealbag.ItemCount > 0)
        {
            data.AddItemsIntoInventory(data.Stealbag);
            data.Stealbag = null;
        }

        MedicalButton.onClick.AddListener(DoMedical);
    }

    /// <summary>
    /// The index is raised before the step is invoked, so a step that calls NextDialog from inside
    /// its own body moves on to the following step instead of rerunning itself. Once every step has
    /// run, each Tab under this object redraws to show the final state.
    /// </summary>
    private void NextDialog()
    {
        if(DialogActionIndex < DialogActions.Count)
        {
            DialogActionIndex++;
            DialogActions[DialogActionIndex - 1].Invoke();
        }
        else
        {
            // 更新其他所有面板
            foreach (var tab in GetComponentsInChildren<Tab>())
                tab.UpdateView();
        }
    }

    /// <summary>
    /// Confiscates items flagged as stolen. A total price under 1000 costs a 500 fine, with money
    /// floored at 0; otherwise the player gets one month of prison per full 1000 of value.
    /// </summary>
    private void ShowTracedItemsDialog()
    {
        var data = GameData.Instance;
        var tracedItems = GameData.Instance.GetTracedItems();
        if (tracedItems.Count > 0)
        {
            long total = tracedItems.Sum((i) => Items.GetItemByName(i).Price);
            string str = string.Format("在你捡到的物品当中，总共有{0}个(总价值为{1}元)被警察认为是偷窃得来的赃物，这些物品被追回", tracedItems.Count, Utilty.MoneyText(total));

            if (total < 1000)
            {
                str += "，同时你被处500元罚款。";

                AlertDialog.Create(true).Show(str).AddCloseAction(() =>
                {
                    GameData.Instance.Money = Math.Max(GameData.Instance.Money - 500, 0);
                    GameData.Instance.RemoveTracedItems();

                    NextDialog();
                });
            }
            else
            {
                // Splits months into years and months for the message, e.g. total 25,000 gives 25
                // months, shown as 2 years 1 month; 12,000 gives exactly 12, shown as the year
                // form only.
                long months = total / 1000;
                long years = months / 12;
                months -= years * 12;
                string jailYears = "";
                if (years == 0)
                    jailYears = $"{months}个月";
                else if (months == 0)
                    jailYears = $"{years}年";
                else
                    jailYears = $"{years}年{months}个月";

                str += "，同时你被判盗窃罪，处有期徒刑" + jailYears;

                AlertDialog.Create(true).Show(str).AddCloseAction(() =>
                {
                    // Adds the new sentence to months already owed in PrisonMonths. If serving it
                    // would take the player to age 70 or beyond, a choice is offered, e.g. age 60
                    // with total 120,000 and no prior months gives 10 years, reaching 70.
                    long yearsFromMonths = (total / 1000 + data.PrisonMonths) / 12;
                    if (data.Age + yearsFromMonths >= 70)
                    {
                        // 年龄超了
                        var game = FindObjectOfType<Game>();
                        // Confirming plays an ad and then continues the queue; along that path
                        // this method neither sentences the player nor removes the traced items.
                        // Cancelling accepts the full sentence.
                        ConfirmDialog.Create().SetTitle("坐牢时间过长").SetContent("是否确定接受惩罚？一旦接受，你将会在监狱里度过余生！同时游戏结束").SetConfirmText("看广告").SetConfirmAction(() =>
                        {
                            // 看广告
                            game.ShowAd(NextDialog);
                            return true;
                        }).SetCancelText("接受惩罚").SetCancelAction(() =>
                        {
                            // GotoPrison receives months; integer division drops the remainder, so
                            // a total of 2,999 gives 2.
                            GameData.Instance.GotoPrison(total / 1000);
                            GameData.Instance.RemoveTracedItems();

                            NextDialog();
                        });
                    }
                    else
                    {
                        GameData.Instance.GotoPrison(total / 1000);
                        GameData.Instance.RemoveTracedItems();

                        NextDialog();
                    }
                });
            }
        }
        else
        {
            NextDialog();
        }
    }

    /// <summary>
    /// Each partner whose status is MakeBabySucceed yields one child and raises ChildrenHighCount.
    /// Every partner, successful or not, is reset to Idle, so a success is counted only once.
    /// </summary>
    private void ShowNewChildrenDialog()
    {
        GameData data = GameData.Instance;
        int count = 0;
        foreach (var girl in data.MyGirls)
        {
            var g = Girls.GetGirlByName(girl);
            if (data.GetGirlStatus(girl) == GirlStatus.MakeBabySucceed)
            {
                data.AddNewChild(g);
                count++;
                data.ChildrenHighCount++;
            }
            data.SetGirlStatus(girl, GirlStatus.Idle);
        }

        if (count > 0)
        {
            AlertDialog.Create(false).
                Show(string.Format("你有{0}个孩子出生了", count)).AddCloseAction(NextDialog);
        }
        else
        {
            NextDialog();
        }
    }

    /// <summary>
    /// Charges each partner's YearExpense in list order from the running balance; a partner who
    /// cannot be paid leaves both MyGirls and DatingGirls. Because earlier partners are paid first,
    /// a later one may leave even when she alone would have been affordable.
    /// </summary>
    private void ShowRunAwayGirlCountDialog()
    {
        GameData data = GameData.Instance;
        int count = 0;
        for (int i = 0; i < data.MyGirls.Count; i++)
        {
            var girl = data.MyGirls[i];
            var g = Girls.GetGirlByName(girl);
            if (data.Money < g.YearExpense)
            {
                count++;
                // RemoveAt followed by i-- keeps the loop on the element that shifted into this
                // slot.
                data.MyGirls.RemoveAt(i);
                data.DatingGirls.Remove(girl);
                data.GirlRunawayCount++;
                i--;
            }
            else
            {
                data.Money -= g.YearExpense;
            }
        }
        if (count > 0)
        {
            AlertDialog.Create(false).
                Show(string.Format("由于你付不起生活费，你的{0}个女仔跑了", count)).AddCloseAction(NextDialog);
        }
        else
        {
            NextDialog();
        }
    }

    /// <summary>
    /// Ages every child by one year, including those then removed, and charges YearExpense the same
    /// way as for partners; an unpaid child is removed and counted as died. It runs after partner
    /// payments, so partners are paid first.
    /// </summary>
    private void ShowDiedChildrenCountDialog()
    {
        GameData data = GameData.Instance;
        int count = 0;
        for (int i = 0; i < data.MyChildren.Count; i++)
        {
            var child = data.MyChildren[i];
            child.Age++;
            if (data.Money < child.YearExpense)
            {
                count++;
                data.MyChildren.RemoveAt(i);
                data.ChildrenDiedCount++;
                i--;
            }
            else
            {
                data.Money -= child.YearExpense;
            }
        }
        if (count > 0)
        {
            AlertDialog.Create(false).
                Show(string.Format("由于你付不起生活费，你的{0}个孩子饿死了", count)).AddCloseAction(NextDialog);
        }
        else
        {
            NextDialog();
        }
    }

    /// <summary>
    /// Parallel lists filled by ShowChildrenStealDialog and read by ShowCaughtChildDialog: entry i
    /// of CaughtItemsValue is the total price taken by CaughtChildren[i].
    /// </summary>
    List<Child> CaughtChildren = new List<Child>();
    List<long> CaughtItemsValue = new List<long>();
    /// <summary>
    /// Each child who is old enough, willing and not serving time rolls for loot. A child who gets
    /// anything is caught with 10% chance; a caught child's loot is not kept, only its value is
    /// recorded for the next step.
    /// </summary>
    private void ShowChildrenStealDialog()
    {
        GameData data = GameData.Instance;
        List<Item> stealItems = new List<Item>();
        int stealChildrenCount = 0;
        CaughtChildren.Clear();
        CaughtItemsValue.Clear();
        // The JailYears decrement comes after this selection, so a child with JailYears 1 sits out
        // this year and may steal next year.
        foreach (var child in data.MyChildren.Where((c) => c.EnoughYearForSteal && c.WillSteal && c.JailYears <= 0))
        {
            int x = child.Level;

            // Category pool by level; a category listed several times puts its items into the pool
            // several times, raising their chance. A level outside 1 to 9 leaves the pool empty
            // and the child takes nothing.
            List<ItemCategory> cs = new List<ItemCategory>();
            if (x == 1)
                cs.AddRange(new[] { ItemCategory.日用品, ItemCategory.食品, ItemCategory.图书, ItemCategory.蔬菜 });
            else if (x == 2)
                cs.AddRange(new[] { ItemCategory.食品, ItemCategory.图书, ItemCategory.服装, ItemCategory.家具 });
            else if (x == 3)
                cs.AddRange(new[] { ItemCategory.家具, ItemCategory.家电, ItemCategory.家电, ItemCategory.家电, ItemCategory.家电, ItemCategory.家电, ItemCategory.非机动车 });
            else if (x == 4)
                cs.AddRange(new[] { ItemCategory.日用品, ItemCategory.日用品, ItemCategory.食品, ItemCategory.图书, ItemCategory.家电, ItemCategory.非机动车, ItemCategory.工业品 });
            else if (x == 5)
                cs.AddRange(new[] { ItemCategory.图书, ItemCategory.家电, ItemCategory.数码, ItemCategory.办公, ItemCategory.非机动车, ItemCategory.汽车 });
            else if (x == 6)
                cs.AddRange(new[] { ItemCategory.工业品, ItemCategory.奢侈品, ItemCategory.汽车, ItemCategory.黄金 });
            else if (x == 7)
                cs.AddRange(new[] { ItemCategory.日用品, ItemCategory.食品, ItemCategory.图书,
                ItemCategory.日用品, ItemCategory.日用品, ItemCategory.食品, ItemCategory.图书,
                ItemCategory.日用品, ItemCategory.食品, ItemCategory.图书, ItemCategory.日用品, ItemCategory.食品, ItemCategory.图书, ItemCategory.蔬菜, ItemCategory.家具,
                ItemCategory.日用品,ItemCategory.食品, ItemCategory.图书,  ItemCategory.蔬菜,  ItemCategory.家具, ItemCategory.家电, ItemCategory.家具, ItemCategory.家电, ItemCategory.非机动车, ItemCategory.数码, ItemCategory.办公,
                ItemCategory.家电, ItemCategory.非机动车, ItemCategory.办公 , ItemCategory.家电, ItemCategory.非机动车, ItemCategory.办公 , ItemCategory.家电, ItemCategory.非机动车, ItemCategory.数码, ItemCategory.办公,
                ItemCategory.非机动车, ItemCategory.数码, ItemCategory.办公,
                ItemCategory.工业品, ItemCategory.奢侈品, ItemCategory.汽车, ItemCategory.黄金, ItemCategory.飞机});
            else if (x == 8)
                cs.AddRange(new[] { ItemCategory.家电, ItemCategory.数码, ItemCategory.办公, ItemCategory.工业品, ItemCategory.工业品, ItemCategory.黄金, ItemCategory.医疗, ItemCategory.艺术品, ItemCategory.飞机 });
            else if (x == 9)
                cs.AddRange(new[] { ItemCategory.家电, ItemCategory.数码, ItemCategory.汽车, ItemCategory.工业品, ItemCategory.黄金, ItemCategory.医疗, ItemCategory.奢侈品, ItemCategory.飞机, ItemCategory.军工, ItemCategory.艺术品 });

            List<Item> items =
                cs.SelectMany((c) => Items.AllItems.Where((i) => i.Category == c)).ToList();

            // Each pool entry is picked independently with this chance, so while it stays below 1
            // the expected number of items is (30 - 3x) / 12 whatever the pool size: level 1
            // expects 2.25 items, level 9 expects 0.25.
            float proba = (-3 * x + 30) / 12f / items.Count;
            List<Item> childStealItems = new List<Item>();
            foreach (var item in items)
            {
                if (UnityEngine.Random.value < proba)
                    childStealItems.Add(item);
            }
            if (childStealItems.Count > 0)
            {
                if (UnityEngine.Random.value < 0.1f)
                {
                    CaughtChildren.Add(child);
                    CaughtItemsValue.Add(childStealItems.Sum((i) => i.Price));
                }
                else
                {
                    stealChildrenCount++;
                    stealItems.AddRange(childStealItems);
                }
            }
        }

        // Children who are serving time lose one year of their sentence, after this year's
        // selection.
        foreach (var child in data.MyChildren.Where((c) => c.JailYears > 0))
            child.JailYears--;

        // Keeps only as many items as there are free inventory slots, in the order they were
        // gathered, e.g. capacity 20 with 18 held keeps the first 2. stealChildrenCount was
        // counted before this trim.
        stealItems = stealItems.GetRange(0,
            Math.Min(data.InventoryCapacity - data.Inventory.Count, stealItems.Count));

        if (stealItems.Count > 0)
        {
            AlertDialog.Create(false).Show(string.Format("你的{0}个孩子捡到了{1}个物品", stealChildrenCount, stealItems.Count)).AddCloseAction(() =>
            {
                foreach (var item in stealItems)
                    data.Inventory.Add((item.Name, item.CaughtProba / 2));
                NextDialog();
            });
        }
        else
        {
            NextDialog();
        }
    }

    /// <summary>
    /// Walks the caught children one dialog at a time, starting at index 0.
    /// </summary>
    private void ShowCaughtChildrenDialog()
    {
        if (CaughtChildren.Count == 0)
        {
            NextDialog();
        }
        else
        {
            ShowCaughtChildDialog(0);
        }
    }

    /// <summary>
    /// Bail is the stolen value but at least 500; the sentence is one month per full 1000, but at
    /// least one month. Example: a value of 30,000 gives bail of 30,000 and 30 months; a value of
    /// 300 gives bail of 500 and 1 month.
    /// </summary>
    private void ShowCaughtChildDialog(int childIndex)
    {
        GameData data = GameData.Instance;
        var caughtChild = CaughtChildren[childIndex];
        long totalValue = CaughtItemsValue[childIndex];
        long bailMoney = Math.Max(500, totalValue);
        long jailMonths = Math.Max(1, totalValue / 1000);
        ConfirmDialog.Create().SetContent(caughtChild.Name + "在捡东西的时候被抓住了,警察认为他所偷了总价值为" + Utilty.MoneyText(totalValue) + "元,保释他需要花费" + Utilty.MoneyText(bailMoney) + "元，否则被判有期徒刑" + Utilty.TimeText(jailMonths)).SetConfirmText("保释").SetConfirmAction(() =>
        {
            // Returns false when the balance is short, and true once the bail has been paid.
            if (data.Money < bailMoney)
            {
                AlertDialog.Create(false).Show("钱不够");
                return false;
            }
            else
            {
                data.Money -= bailMoney;
                return true;
            }
        }).SetCancelAction(() =>
        {
            // The sentence is stored in whole years, with at least 1: 30 months adds 2 years, and
            // 1 month still adds 1.
            caughtChild.JailYears += (int)Math.Max(1, jailMonths / 12);
        }).AddCloseAction(() =>
        {
            // Whichever button closes the dialog, the next caught child's dialog follows; after
            // the last one the queue continues.
            if (childIndex + 1 < CaughtChildren.Count)
                ShowCaughtChildDialog(childIndex + 1);
            else
                NextDialog();
        });
    }

    /// <summary>
    /// Invoked by NextYearButton. GameData advances first, so every queued step works on the new
    /// year's state.
    /// </summary>
    public void NextYear()
    {
        GameData.Instance.NextYear();
        DialogActions = new List<Action>()
        {
            ShowTracedItemsDialog,
            ShowNewChildrenDialog,
            ShowRunAwayGirlCountDialog,
            ShowDiedChildrenCountDialog,
            ShowChildrenStealDialog,
            ShowCaughtChildrenDialog
        };
        DialogActionIndex = 0;
        NextDialog();

        // Tabs redraw right away and again from NextDialog once the queue has finished.
        foreach (var tab in GetComponentsInChildren<Tab>())
            tab.UpdateView();

        // The image starts opaque white, fades to transparent over 0.5 s and is then hidden.
        NextYearTransition.gameObject.SetActive(true);
        NextYearTransition.color = Color.white;
        NextYearTransition.DOFade(0, 0.5f).SetEase(Ease.Flash).OnComplete(() =>
        {
            NextYearTransition.gameObject.SetActive(false);
        });
    }

    private void Update()
    {
        GameData data = GameData.Instance;

        Money.text = Utilty.MoneyText(data.Money);
        Strength.text = string.Format("{0}/{1}", data.Strength, data.StrengthCapacity);
        Health.text = string.Format("{0}/100", data.Health);
        // Age is displayed against 70, the same limit the prison check in ShowTracedItemsDialog
        // uses.
        Age.text = string.Format("{0} / 70", data.Age);
    }

    public void DoOddJobs()
    {
        var go = Instantiate(Prefab_DoOddJobs, transform);
    }

    public void DoBusiness()
    {
        AlertDialog.Create(false).Show("做生意你又不会做！");
    }

    public void Retire()
    {
        // LifeSummary.Create runs only when the player confirms.
        ConfirmDialog.Create().SetContent("确定提前退休吗？").SetConfirmAction(() =>
        {
            LifeSummary.Create();

            return true;
        });
    }

    /// <summary>
    /// The cost is the larger of 10% of cash and 1000 per year of age over 19, and healing adds up
    /// to 10 without going past 100. Example: age 30 with 50,000 cash gives max(5,000, 11,000) =
    /// 11,000; health 95 heals 5.
    /// </summary>
    public void DoMedical()
    {
        Audio.PlayButtonClickSound();
        GameData data = GameData.Instance;
        if (data.Health >= 100)
        {
            AlertDialog.Create(false).Show("无需治疗");
        }
        else
        {
            long costMoney = Math.Max((long)(data.Money * 0.1f), 1000 * (data.Age - 19L));
            int addHealth = Math.Min(100 - data.Health, 10);
            // Cost and healing amount are fixed when the dialog opens; money is checked again on
            // confirm, and the action returns true in both branches.
            ConfirmDialog.Create().SetContent("确定花费" + Utilty.MoneyText(costMoney) + "元来治疗？").SetConfirmAction(() =>
            {
                if (data.Money >= costMoney)
                {
                    data.Health += addHealth;
                    data.Money -= costMoney;
                }
                else
                {
                    AlertDialog.Create(false).Show("钱不够");
                }
                return true;
            });
        }
    }

    /// <summary>
    /// For each level from 1 to 9, rebuilds the same pool as ShowChildrenStealDialog and prints the
    /// expected yearly loot value, the sum of each entry's price times its pick chance.
    /// </summary>
    private void Test()
    {
        for (int x = 1; x < 10; x++)
        {
            List<ItemCategory> cs = new List<ItemCategory>();
            if (x == 1)
                cs.AddRange(new[] { ItemCategory.日用品, ItemCategory.食品, ItemCategory.图书, ItemCategory.蔬菜 });
            else if (x == 2)
                cs.AddRange(new[] { ItemCategory.食品, ItemCategory.图书, ItemCategory.服装, ItemCategory.家具 });
            else if (x == 3)
                cs.AddRange(new[] { ItemCategory.家具, ItemCategory.家电, ItemCategory.家电, ItemCategory.家电, ItemCategory.家电, ItemCategory.家电, ItemCategory.非机动车 });
            else if (x == 4)
                cs.AddRange(new[] { ItemCategory.日用品, ItemCategory.日用品, ItemCategory.食品, ItemCategory.图书, ItemCategory.家电, ItemCategory.非机动车, ItemCategory.工业品 });
            else if (x == 5)
                cs.AddRange(new[] { ItemCategory.图书, ItemCategory.家电, ItemCategory.数码, ItemCategory.办公, ItemCategory.非机动车, ItemCategory.汽车 });
            else if (x == 6)
                cs.AddRange(new[] { ItemCategory.工业品, ItemCategory.奢侈品, ItemCategory.汽车, ItemCategory.黄金 });
            else if (x == 7)
                cs.AddRange(new[] { ItemCategory.日用品, ItemCategory.食品, ItemCategory.图书,
                ItemCategory.日用品, ItemCategory.日用品, ItemCategory.食品, ItemCategory.图书,
                ItemCategory.日用品, ItemCategory.食品, ItemCategory.图书, ItemCategory.日用品, ItemCategory.食品, ItemCategory.图书, ItemCategory.蔬菜, ItemCategory.家具,
                ItemCategory.日用品,ItemCategory.食品, ItemCategory.图书,  ItemCategory.蔬菜,  ItemCategory.家具, ItemCategory.家电, ItemCategory.家具, ItemCategory.家电, ItemCategory.非机动车, ItemCategory.数码, ItemCategory.办公,
                ItemCategory.家电, ItemCategory.非机动车, ItemCategory.办公 , ItemCategory.家电, ItemCategory.非机动车, ItemCategory.办公 , ItemCategory.家电, ItemCategory.非机动车, ItemCategory.数码, ItemCategory.办公,
                ItemCategory.非机动车, ItemCategory.数码, ItemCategory.办公,
                ItemCategory.工业品, ItemCategory.奢侈品, ItemCategory.汽车, ItemCategory.黄金, ItemCategory.飞机});
            else if (x == 8)
                cs.AddRange(new[] { ItemCategory.家电, ItemCategory.数码, ItemCategory.办公, ItemCategory.工业品, ItemCategory.工业品, ItemCategory.黄金, ItemCategory.医疗, ItemCategory.艺术品, ItemCategory.飞机 });
            else if (x == 9)
                cs.AddRange(new[] { ItemCategory.家电, ItemCategory.数码, ItemCategory.汽车, ItemCategory.工业品, ItemCategory.黄金, ItemCategory.医疗, ItemCategory.奢侈品, ItemCategory.飞机, ItemCategory.军工, ItemCategory.艺术品 });

            var items = cs.SelectMany((c) => Items.AllItems.Where((i) => i.Category == c)).ToList();

            var proba =( - 3 * x + 30) / 12f / items.Count;
            int itemPrice = (int)items.Sum((item) => item.Price * proba);
            print(string.Format("Level {0} : {1:N0}", x, itemPrice));
        }
    }
}

/*
 * Runs the map scene of a stealing round. Start picks one of three JSON maps using the static
 * SelectMapIndex, deserializes it into MapData, randomizes people and items, builds the node
 * buttons and link lines, and selects the start node. Each click on a linked node spends strength,
 * recentres the map container on that node, lets Step move people between neighbouring nodes, and
 * then has UpdateView rebuild the steal buttons for the selected node. A steal rolls against a
 * probability built from the item's catch chance, the people count and GameData multipliers.
 * Success fills the shared Bag; failure opens a minigame, and clicks stay blocked until
 * EndPlayFailGame is called.
 */
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StealManager : MonoBehaviour
{
    public GameObject ButtonNode;
    public GameObject VLine;
    public GameObject HLine;

    public RectTransform MapContainer;

    public TextAsset Map1, Map2, Map3;

    public Transform NotReachable;
    public Text PeopleVolume;

    public Transform StealItems;

    public Button BagButton;

    public Transform StealSuccess;

    public GameObject StealFailPrefab;
    public GameObject GotoJailPrefab;
    public GameObject BagDetailsDialogPrefab;
    public GameObject EquipmentsDialogPrefab;
    public GameObject OptionsDialogPrefab;

    public Button ShowEquipmentsDialogButton;

    public Button ButtonBack;

    public Text Strength, Skill, Health, InventoryLeftCapacity;

    /// <summary>
    /// (-1,-1) means nothing is selected yet; OnClickMapNode checks for non-negative coordinates so
    /// the first selection skips the link check and the strength cost.
    /// </summary>
    private Vector2Int selectedNodePos = new Vector2Int(-1, -1);

    private MapData mapData;

    /// <summary>
    /// Maps grid coordinates to the spawned node buttons; filled by RemakeMap and used to switch
    /// selection state and read each node's data.
    /// </summary>
    private Dictionary<Vector2Int, MapNode> mapNodes = new Dictionary<Vector2Int, MapNode>();

    /// <summary>
    /// Origin from which every recentring offset is subtracted.
    /// </summary>
    private Vector2 mapContainerStartPos;

    /// <summary>
    /// Kept so a new fade can kill the previous one before restarting the same label.
    /// </summary>
    private Tween notReachableTween, stealSuccessTween;

    private Bag bag;

    /// <summary>
    /// Name of the item whose last roll failed; Jail uses it to work out that item's value.
    /// </summary>
    private string stealFailItemName;

    private const int StepStrength = 3;

    /// <summary>
    /// Static so it can be set before this scene loads; 1 selects Map1, 2 selects Map2, and any
    /// other value selects Map3.
    /// </summary>
    public static int SelectMapIndex;

    void Start()
    {
        // Captured before any selection moves the container.
        mapContainerStartPos = MapContainer.anchoredPosition;
        TextAsset mapAsset = SelectMapIndex == 1 ? Map1 : (SelectMapIndex == 2 ? Map2 : Map3);
        mapData = JsonConvert.DeserializeObject<MapData>(mapAsset.text);
        mapData.RandomPeopleCount();
        mapData.RandomItems();

        // The same Bag is shown by the bag dialog, checked before each steal, and stored on
        // GameData at the end of Start.
        bag = new Bag(GameData.Instance.BagWeightCapacity);
        BagButton.onClick.AddListener(() => Instantiate(BagDetailsDialogPrefab, transform).GetComponent<BagDetailsDialog>().Show(bag));
        ShowEquipmentsDialogButton.onClick.AddListener(() => Instantiate(EquipmentsDialogPrefab, transform));
        RemakeMap();
        // Runs while selectedNodePos is still (-1,-1), so the start node costs no strength and the
        // container snaps into place instead of tweening.
        OnClickMapNode(new Vector2Int(mapData.StartPos.Item1, mapData.StartPos.Item2));
        ButtonBack.onClick.AddListener(() => SceneManager.LoadScene("Main"));

        foreach (Button button in new Button[] { BagButton, ShowEquipmentsDialogButton, ButtonBack })
        {
            button.onClick.AddListener(Audio.PlayButtonClickSound);
        }

        GameData.Instance.Stealbag = bag;
    }

    void OnClickMapNode(Vector2Int nodePos)
    {
        // Clicking the current node does nothing, so no strength is spent and people do not move.
        if (selectedNodePos == nodePos)
        {
            return;
        }
        if (selectedNodePos.x >= 0 && selectedNodePos.y >= 0 && !mapData.IsLinked(selectedNodePos.x, selectedNodePos.y, nodePos.x, nodePos.y))
        {
            notReachableTween?.Kill();
            NotReachable.gameObject.SetActive(true);
            NotReachable.GetComponent<Text>().color = Color.black;
            // Fades the label from opaque black to 30% alpha over one second, then hides it.
            notReachableTween =NotReachable.GetComponent<Text>().DOFade(0.3f, 1).SetAutoKill(true).OnComplete(()=> NotReachable.gameObject.SetActive(false));
            return;
        }
        if (selectedNodePos.x >= 0 && selectedNodePos.y >= 0)//有步数限制
        {
            // A move needs at least StepStrength; with exactly 3 strength the move is allowed and
            // leaves 0.
            if (GameData.Instance.Strength < StepStrength)
            {
                AlertDialog.Create().Show("体力过少，无法移动！");
                return;
            }

            GameData.Instance.Strength -= StepStrength;
            Audio.PlayWalkSound();
        }
        mapNodes[nodePos].State = MapNode.MapNodeState.Selected;
        Vector2 pos = GetMapNodePos(nodePos);
        // Subtracting the node offset puts the clicked node where the map origin sat; for example,
        // a start of (0,0) and a node offset of (300,100) give (-300,-100).
        Vector2 mapNewAnchorPos = new Vector2(mapContainerStartPos.x - pos.x, mapContainerStartPos.y - pos.y);
        if (selectedNodePos.x >= 0 && selectedNodePos.y >= 0)
        {
            mapNodes[selectedNodePos].State = MapNode.MapNodeState.Normal;
            MapContainer.DOAnchorPos(mapNewAnchorPos, 0.3f);
        }
        else
        {
            MapContainer.anchoredPosition = mapNewAnchorPos;
        }
        selectedNodePos = nodePos;
        // People move before the view is rebuilt, so the count shown already reflects this step.
        Step();
        UpdateView();
    }

    public Vector2 GetMapCenterPos()
    {
        // Uses the same subtraction as OnClickMapNode, giving the container position that centres
        // the selected node.
        return mapContainerStartPos - GetMapNodePos(selectedNodePos);
    }

    void UpdateView()
    {
        if (mapNodes.ContainsKey(selectedNodePos))
        {
            //更新面前人数
            PeopleVolume.text = mapNodes[selectedNodePos].nodeData.PeopleCount.ToString();

            // Child 0 is the inactive template; every other child is a button from the previous
            // rebuild and is destroyed here.
            Transform stealButttonTemplate = StealItems.GetChild(0);
            for (int i = 1; i < StealItems.childCount; i++)
            {
                Destroy(StealItems.GetChild(i).gameObject);
            }

            GameData gameData = GameData.Instance;
            MapData.MapNodeData mapNodeData = mapNodes[selectedNodePos].nodeData;
            // Residential nodes entered without the lock tool get a single button that only shows
            // an alert, so their items are not listed.
            if ((mapNodeData.NodeType == MapData.NodeType.住宅 || mapNodeData.NodeType == MapData.NodeType.别墅) && !gameData.Equipments.Contains("门锁工具"))
            {
                Transform stealButton = Instantiate(stealButttonTemplate, StealItems);
                stealButton.gameObject.SetActive(true);
                stealButton.GetComponentInChildren<Text>().text = "[门锁]";
                stealButton.GetComponent<Button>().onClick.AddListener(()=>AlertDialog.Create().Show("需要装备：门锁工具"));
            }
            else
            {
                foreach (Item item in mapNodeData.Items)
                {
                    Transform stealButton = Instantiate(stealButttonTemplate, StealItems);
                    stealButton.gameObject.SetActive(true);
                    // Starts at 1, and each matching fail multiplier from GameData scales it, both
                    // in the exponent and in the crowd penalty.
                    float mulProba = 1f;//成功率乘法
                    if (gameData.FailProbas.ContainsKey(item.Category.ToString()))
                    {
                        mulProba *= gameData.FailProbas[item.Category.ToString()];
                    }
                    if (gameData.FailProbas.ContainsKey("保险柜") && item.Name == "保险柜")
                    {
                        mulProba *= gameData.FailProbas[item.Name];
                    }
                    // Example: a catch chance of 0.2 with 4 people and a multiplier of 1 gives 0.8
                    // × (1 − 0.2) = 0.64, shown as 64%; with a multiplier of 0.5 it gives about
                    // 0.894 × 0.9 ≈ 0.80.
                    float stealSuccessProba = (Mathf.Pow(1f - item.CaughtProba, mulProba) * (1 - mapNodeData.PeopleCount * 0.05f * mulProba));
                    var options = new List<(string text, float proba, string useEquip)>();
                    options.Add(("直接捡起", stealSuccessProba, ""));
                    if (gameData.Equipments.Contains("隐身衣"))
                    {
                        // The cloak option always succeeds, because Random.value is below 1.
                        options.Add(("使用隐身衣[消耗品]", 1, "隐身衣"));
                    }
                    // With only the direct option the percentage goes on the button; with more
                    // options the name gets an asterisk and the percentages appear in the options
                    // dialog.
                    stealButton.GetComponentInChildren<Text>().text = options.Count <= 1 ? $"{item.Name}({(int)(stealSuccessProba * 100)}%)" : $"{item.Name}*";
                    // Items whose lock level is above the player's skill level get the Disabled
                    // overlay, and their clicks only show an alert.
                    bool disabled = item.PickLockLevel > gameData.SkillLevel;
                    stealButton.Find("Disabled").gameObject.SetActive(disabled);
                    // Copy of the loop item captured by both closures below.
                    Item temp = item;
                    System.Action<float> stealAction = (proba) =>
                    {
                        if (Random.value < proba)
                        {
                            // The item is removed before UpdateView so the rebuild no longer lists
                            // it.
                            mapNodeData.Items.Remove(temp);
                            string name = temp.Name;
                            if (temp.Name == "保险柜")
                            {
                                //拆出钱
                                int moneyCount = Random.Range(400, 1000) * 100;
                                name = moneyCount + "元";
                                AlertDialog.Create().Show("撬开保险柜，发现里面有" + name);
                            }
                            bag.Add(name);

                            // Example: a price of 1000 gives log10 = 3 and 1.6³ ≈ 4.1, so 4 exp;
                            // cheap items, such as a price of 5 (≈1.39 → 1), fall to the floor of
                            // 1.
                            gameData.AddSkillExp(System.Math.Max(Mathf.RoundToInt(Mathf.Pow(1.6f, Mathf.Log10(temp.Price))), 1));//每次盗窃，都获得相应的技能经验
                            gameData.Health--;//每次成功盗窃，会消耗健康

                            stealSuccessTween?.Kill();
                            StealSuccess.gameObject.SetActive(true);
                            StealSuccess.GetComponent<Text>().color = Color.black;
                            stealSuccessTween = StealSuccess.GetComponent<Text>().DOFade(0.3f, 1).SetAutoKill(true).OnComplete(() => StealSuccess.gameObject.SetActive(false));
                            UpdateView();
                        }
                        else
                        {
                            stealFailItemName = temp.Name;
                            // The name is stored first so that Jail can price this item if the
                            // minigame leads there.
                            StealFail(proba);
                        }
                    };
                    stealButton.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        // Ignores clicks while the fail minigame is running, until EndPlayFailGame
                        // clears the flag.
                        if (isPlayingFailGame)
                        {
                            return;
                        }
                        Audio.PlayStealSound();
                        if (disabled)
                        {
                            AlertDialog.Create().Show($"捡钱技术要达到Lv{temp.PickLockLevel},才能捡起该物品！");
                            return;
                        }

                        // A success costs 1 health and a steal is refused at 1 or less, so
                        // stealing never takes health below 1.
                        if (gameData.Health <= 1)
                        {
                            AlertDialog.Create().Show("健康值过低！");
                            return;
                        }

                        if (!bag.CanAdd(temp.Name))
                        {
                            AlertDialog.Create().Show("背包容量不够！");
                            return;
                        }

                        // Items in the bag count against the inventory as well, so a steal needs
                        // at least one free slot after both.
                        if (GameData.Instance.InventoryCapacity - GameData.Instance.Inventory.Count - bag.ItemCount <= 0)
                        {
                            AlertDialog.Create().Show("库存已满！");
                            return;
                        }

                        if (options.Count <= 1)
                        {
                            stealAction(options[0].proba);
                        }
                        else
                        {
                            var optionsDialog=Instantiate(OptionsDialogPrefab, transform).GetComponent<OptionsDialog>();
                            optionsDialog.SetTitle("捡起" + temp.Name);

                            foreach (var (text, proba, useEquip) in options)
                            {
                                optionsDialog.AddOption($"{text}({(int)(proba * 100)}%)", () =>
                                {
                                    // Consumes the equipment tied to the chosen option, such as
                                    // the cloak, before rolling.
                                    gameData.Equipments.Remove(useEquip);
                                    stealAction(proba);
                                });
                            }
                        }


                    });
                }
            }
        }

        // The bag labels and stats refresh even when no node is selected.
        BagButton.transform.Find("Label").GetComponent<Text>().text = $"背包({bag.ItemCount})";
        BagButton.transform.Find("Weight").GetComponent<Text>().text = $"({bag.Weight}kg/{bag.WeightCapacity}kg)";

        GameData gd = GameData.Instance;
        Strength.text = $"{gd.Strength}/{gd.StrengthCapacity}";
        Skill.text = $"Lv{gd.SkillLevel}({gd.SkillExp}/{gd.SkillLevelExp})";
        // Free inventory counts the items already in the stealing bag, matching the check before
        // each steal.
        InventoryLeftCapacity.text = (gd.InventoryCapacity - gd.Inventory.Count - bag.ItemCount).ToString();
        Health.text = $"{gd.Health}/100";
    }

    void StealFail(float successProba)
    {
        isPlayingFailGame = true;
        var failGame = Instantiate(StealFailPrefab, transform).GetComponent< StealFailGame>();
        // Passes the success chance of the failed roll to the minigame.
        failGame.SetDifficult(successProba);
    }

    bool isPlayingFailGame;

    public void EndPlayFailGame()
    {
        isPlayingFailGame = false;
    }

    Vector2 GetMapNodePos(Vector2Int nodePos)
    {
        Vector2 buttonSize = ((RectTransform)ButtonNode.transform).rect.size;
        // Must match the spacing in RemakeMap, or the recentring would miss the drawn buttons.
        int disX = 50;//相邻节点间水平间距
        int disY = 40;//相邻节点间垂直间距
        return new Vector2(nodePos.x * (buttonSize.x + disX), nodePos.y * (buttonSize.y + disY));
    }

    /// <summary>
    /// 生成地图
    /// </summary>
    void RemakeMap()
    {
        //先移除所有子物体
        for (int i = 0; i < MapContainer.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount stays stable while this
            // loop runs.
            Destroy(MapContainer.GetChild(i).gameObject);
        }
        mapNodes.Clear();
        Vector2 buttonSize = ((RectTransform)ButtonNode.transform).rect.size;
        int disX = 50;//相邻节点间水平间距
        int disY = 40;//相邻节点间垂直间距

        // Links is indexed [x, y, slot]: slot 0 draws a vertical line and slot 1 a horizontal
        // line, each offset from that cell's node position.
        for (int i = 0; i < mapData.Links.GetLength(0); i++)
        {
            for (int j = 0; j < mapData.Links.GetLength(1); j++)
            {
                if (mapData.Links[i, j, 0])
                {
                    GameObject vLine = Instantiate(VLine, MapContainer);
                    vLine.transform.localPosition = new Vector3(i * (buttonSize.x + disX), j * (buttonSize.y + disY) + buttonSize.y + disY * 0.5f);
                    vLine.gameObject.SetActive(true);
                }
                if (mapData.Links[i, j, 1])
                {
                    GameObject hLine = Instantiate(HLine, MapContainer);
                    hLine.transform.localPosition = new Vector3(i * (buttonSize.x + disX) + buttonSize.x * 0.5f + disX * 0.5f, j * (buttonSize.y + disY) + buttonSize.y * 0.5f);
                    hLine.gameObject.SetActive(true);
                }
            }
        }
        for (int i = 0; i < mapData.Width; i++)
        {
            for (int j = 0; j < mapData.Height; j++)
            {
                if (mapData.Nodes[i, j] != null)
                {
                    GameObject button = Instantiate(ButtonNode, MapContainer);
                    //节点设置为当前大小的整数倍
                    button.transform.localPosition = new Vector3(i * (buttonSize.x + disX), j * (buttonSize.y + disY));
                    button.gameObject.SetActive(true);
                    button.GetComponentInChildren<Text>().text = mapData.Nodes[i, j].NodeType.ToString();

                    Vector2Int nodePos = new Vector2Int(i, j);
                    // nodePos is declared inside the loop, so each listener captures its own
                    // coordinates.
                    button.GetComponent<Button>().onClick.AddListener(() => OnClickMapNode(nodePos));
                    mapNodes[nodePos] = button.GetComponent<MapNode>();
                    mapNodes[nodePos].SetNodeData(mapData.Nodes[i, j]);
                }
            }
        }
    }

    /// <summary>
    /// 按照步进更新人数
    /// </summary>
    void UpdateMap()
    {
        foreach (var node in mapNodes.Values)
        {
            // Lets each node button refresh its own display from its data after people have moved.
            node.UpdateView();
        }
    }

    public void Jail()
    {
        var gotoJail = Instantiate(GotoJailPrefab, transform).GetComponent<GotoJail>();
        // Names ending in the currency character are parsed as an amount without their last
        // character, for example "50000元" gives 50000; other names look up the catalogue price.
        gotoJail.SetData(bag.TotalValue, stealFailItemName.EndsWith("元")?long.Parse(stealFailItemName.Substring(0, stealFailItemName.Length-1)):Items.GetItemByName(stealFailItemName).Price);
    }

    public void ClearBag()
    {
        bag.Clear();
    }

    void Step()
    {
        // Holds at most the four orthogonal neighbours of a node.
        List<MapData.MapNodeData> temp=new List<MapData.MapNodeData>(4);
        for (int i = 0; i < mapData.Width; i++)
        {
            for (int j = 0; j < mapData.Height; j++)
            {
                if (mapData.Nodes[i, j] != null)
                {
                    MapData.MapNodeData nodeData = mapData.Nodes[i, j];
                    // Nodes are scanned column by column and counts change in place, so people
                    // moved into a node that is scanned later can move again in the same step.
                    if (nodeData.PeopleCount > 0)
                    {
                        temp.Clear();
                        if (i > 0 && mapData.Nodes[i - 1, j] != null && mapData.IsLinked(i, j, i - 1, j))
                        {
                            temp.Add(mapData.Nodes[i - 1, j]);
                        }
                        if (i + 1 < mapData.Width && mapData.Nodes[i + 1, j] != null && mapData.IsLinked(i, j, i + 1, j))
                        {
                            temp.Add(mapData.Nodes[i + 1, j]);
                        }
                        if (j > 0 && mapData.Nodes[i, j - 1] != null && mapData.IsLinked(i, j, i, j - 1))
                        {
                            temp.Add(mapData.Nodes[i, j - 1]);
                        }
                        if (j + 1 < mapData.Height && mapData.Nodes[i, j + 1] != null && mapData.IsLinked(i, j, i, j + 1))
                        {
                            temp.Add(mapData.Nodes[i, j + 1]);
                        }
                        if (temp.Count > 0)
                        {
                            // Ascending order, so people head to the linked neighbour with the
                            // fewest people.
                            temp.Sort((n1, n2) => n1.PeopleCount - n2.PeopleCount);
                            MapData.MapNodeData toNode = temp[0];
                            // Example: with 5 people here, the random part gives 1 to 5; if the
                            // neighbour holds 6, the cap of 8 − 6 = 2 limits the move to 2.
                            int step = System.Math.Min(Random.Range(0, nodeData.PeopleCount) + 1, 8 - toNode.PeopleCount);
                            nodeData.PeopleCount -= step;
                            toNode.PeopleCount += step;
                        }
                    }
                }
            }
        }
        UpdateMap();
    }
}

/*
 * A timed three-lane dodging minigame that runs after a failed steal. Start may first offer to
 * skip the penalty, either by spending a stored charge or by watching an ad that grants charges.
 * Otherwise StartGame animates the panel in, builds the board through SetupGame and sets
 * isRunning, which is what lets Update act. Each frame, Update scrolls two columns of divider
 * strips and rows of obstacles downward at a growing speed, recycling them through pools; the
 * thief changes lanes by buttons or swipes. Being pushed into the police ends in jail, while
 * outlasting the countdown ends the penalty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = System.Diagnostics.Debug;
using Random = UnityEngine.Random;

public class StealFailGame : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Pieces that scrolled below the panel are parked here and reused by GetDivision and
    /// GetObstacle; they are not deactivated when added, only re-activated when taken out.
    /// </summary>
    private List<RectTransform> DivisionPool = new List<RectTransform>();
    private List<RectTransform> ObstaclePool = new List<RectTransform>();
    /// <summary>
    /// Divisions1 is the column at one third of the width and Divisions2 the one at two thirds;
    /// each is kept ordered bottom to top, so index 0 is the lowest strip and the last is the
    /// highest, which Update relies on.
    /// </summary>
    private List<RectTransform> Divisions1 = new List<RectTransform>();
    private List<RectTransform> Divisions2 = new List<RectTransform>();
    /// <summary>
    /// One row of obstacles per tuple, with items for lanes 0, 1 and 2; AddThreeObstacles leaves
    /// exactly one item null as the open lane, and rows are appended in increasing y.
    /// </summary>
    private List<(RectTransform, RectTransform, RectTransform)> Obstacles = new List<(RectTransform, RectTransform, RectTransform)>();
    /// <summary>
    /// Scroll speed in units per second; Update raises it by 20 per second up to 800, so after 10
    /// seconds of play it is 300.
    /// </summary>
    private float MoveSpeed = 100;
    /// <summary>
    /// Lane index 0 to 2; the lane's x is width/6 times 1, 3 or 5.
    /// </summary>
    private int thiefPos = 1;
    public RectTransform GamePanel;
    public RectTransform Division;
    public RectTransform Obstacle;
    public RectTransform Thief;
    public RectTransform Police;
    public Transform MapNode;
    public Button ButtonLeft;
    public Button ButtonRight;
    public Text Countdown;
    public RectTransform Panel;

    private RectTransform Police1;
    private RectTransform Police2;
    private RectTransform Police3;

    private float countdownTimer;

    /// <summary>
    /// True while the blocked-move shake plays; during it, a request for the lane the thief already
    /// occupies is ignored.
    /// </summary>
    private bool isBouncing;
    private bool isRunning;

    private float startX;

    /// <summary>
    /// Waits half a second after wiring the buttons, whose listeners clamp the target lane to 0..2.
    /// Because StartGame increments PlayFailGameCount, the ad offer only appears on every other
    /// play and only when no charges remain. Cancelling either dialog starts the game; confirming
    /// destroys this object and hands control back to StealManager.
    /// </summary>
    IEnumerator Start()
    {
        isRunning = false;
        ButtonLeft.onClick.AddListener(() => { SetThiefPos(Math.Max(0, thiefPos - 1)); });
        ButtonRight.onClick.AddListener(() => { SetThiefPos(Math.Min(2, thiefPos + 1)); });
        yield return new WaitForSeconds(0.5f);
        Game game = FindObjectOfType<Game>();
        if (GameData.Instance.AvoidPunishmentTimes > 0)
        {
            ConfirmDialog.Create()
                .SetContent($"是否免除失败惩罚（还有{GameData.Instance.AvoidPunishmentTimes}次机会）?")
                .SetConfirmAction(() =>
                {
                    // The charge is spent before the object is destroyed and the penalty is ended.
                    GameData.Instance.AvoidPunishmentTimes--;
                    Destroy(gameObject);
                    FindObjectOfType<StealManager>().EndPlayFailGame();
                    return true;
                })
                .SetCancelAction(() => { StartCoroutine(StartGame()); });
        }
        else if (GameData.Instance.PlayFailGameCount % 2 == 1 && game.CanShowAd())
        {
            ConfirmDialog.Create()
                .SetContent($"观看广告即可获得10次免除失败惩罚的机会，是否观看？")
                .SetConfirmAction(() =>
                {
                    // The charges are granted and the game closed only inside the ad callback.
                    game.ShowAd(() =>
                    {
                        Destroy(gameObject);
                        GameData.Instance.AvoidPunishmentTimes += 10;
                        FindObjectOfType<StealManager>().EndPlayFailGame();
                        AlertDialog.Create(false).Show($"获得10次免除失败惩罚的机会！");
                    });
                    return true;
                })
                .SetConfirmText("观看")
                .SetCancelAction(() => { StartCoroutine(StartGame()); });
        }
        else
        {
            StartCoroutine(StartGame());
        }
    }

    /// <summary>
    /// Counts the play, tweens Panel's offsets to zero over 0.5 s, fades and hides the intro text,
    /// then builds the board and reveals the child objects in half-second steps. isRunning is set
    /// only at the very end, so Update does nothing during this sequence.
    /// </summary>
    IEnumerator StartGame()
    {
        GameData.Instance.PlayFailGameCount++;
        DOTween.To(() => Panel.offsetMin, (v) => Panel.offsetMin = v, new Vector2(0, 0), 0.5f);
        DOTween.To(() => Panel.offsetMax, (v) => Panel.offsetMax = v, new Vector2(0, 0), 0.5f);
        yield return new WaitForSeconds(1f);
        Transform text = transform.Find("Text");
        yield return text.GetComponent<Text>().DOFade(0.3f, 1f).OnComplete(() => { text.gameObject.SetActive(false); })
            .WaitForCompletion();
        SetupGame();
        transform.Find("Label").gameObject.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        transform.Find("Time").gameObject.SetActive(true);
        // The tip is shown only when a particular equipment item is owned; its text is filled in
        // by SetDifficult.
        if (GameData.Instance.Equipments.Contains("跑鞋"))
        {
            transform.Find("Tip").gameObject.SetActive(true);
        }

        yield return new WaitForSeconds(0.5f);
        transform.Find("Game").gameObject.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        transform.Find("ButtonLeft").gameObject.SetActive(true);
        transform.Find("ButtonRight").gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);
        isRunning = true;
    }

    /// <summary>
    /// The time is -ln(difficulty)*30 clamped to 5..60: 0.5 gives about 20.8 s, 0.1 gives 69 which
    /// clamps to 60, and 1 gives 0 which clamps to 5. Because the equipment factor is applied after
    /// the clamp, with b = 0.8 the 20.8 s becomes about 16.6 s and the tip shows 20%, and the
    /// result can fall below 5.
    /// </summary>
    public void SetDifficult(float diffculty)
    {
        countdownTimer = Mathf.Clamp(-Mathf.Log(diffculty) * 30, 5, 60);
        if (GameData.Instance.FailProbas.ContainsKey("逃跑"))
        {
            var b = GameData.Instance.FailProbas["逃跑"];
            countdownTimer *= b;
            transform.Find("Tip").GetComponent<Text>().text = $"(跑鞋加成：-{Mathf.RoundToInt((1 - b) * 100)}%逃跑时间)";
        }
    }

    private void SetupGame()
    {
        float width = GamePanel.rect.size.x;
        float height = GamePanel.rect.size.y;

        #region 生成区域

        Vector2 divSize = Division.rect.size;

        //生成初始的区域
        Divisions1.Clear();
        Divisions2.Clear();
        for (int i = 0; i < 2; i++)
        {
            // The two divider columns sit at 1/3 and 2/3 of the width, between the three lanes.
            float x = (i + 1) / 3f * width;
            // The first strip starts at a random y below half a strip height, and strips are
            // spaced one height plus a 20-unit gap until the next one's top would pass the panel;
            // with height 1000 and strips of 100, that is one strip every 120 units.
            for (float y = Random.Range(0, divSize.y / 2); y + divSize.y / 2 < height; y += divSize.y + 20)
            {
                var rectTransform = GetDivision();
                rectTransform.anchoredPosition = new Vector2(x, y);
                if (i == 0)
                {
                    Divisions1.Add(rectTransform);
                }
                else if (i == 1)
                {
                    Divisions2.Add(rectTransform);
                }
            }
        }

        #endregion

        #region 生成障碍物

        Obstacles.Clear();
        Vector2 obSize = Obstacle.rect.size;
        // Obstacle rows start 350 units up and are spaced one obstacle height plus 150; Update
        // uses the same spacing for new rows.
        for (float y = 350; y < height; y += obSize.y + 150)
        {
            AddThreeObstacles(y);
        }

        #endregion

        #region 生成警察

        // New police copies are instantiated on each setup, one per lane at the bottom; Update
        // tests the thief against the copy in its current lane.
        Police1 = Instantiate(Police, GamePanel);
        Police2 = Instantiate(Police, GamePanel);
        Police3 = Instantiate(Police, GamePanel);
        Police1.anchoredPosition = new Vector2(width / 6 * 1, 0);
        Police2.anchoredPosition = new Vector2(width / 6 * 3, 0);
        Police3.anchoredPosition = new Vector2(width / 6 * 5, 0);
        Police1.gameObject.SetActive(true);
        Police2.gameObject.SetActive(true);
        Police3.gameObject.SetActive(true);

        #endregion

        #region 生成小偷

        Thief.anchoredPosition = new Vector2(width / 2, Thief.anchoredPosition.y);
        thiefPos = 1;

        #endregion

        Countdown.text = $"{(int)countdownTimer}秒";
    }

    /// <summary>
    /// A move is refused if any obstacle in the target lane overlaps the thief vertically, with a
    /// 20-unit allowance at the obstacle's top. Example: for a thief at y 200 with height 80, an
    /// obstacle at 270 with height 100 blocks (270 &lt; 280 and 350 &gt; 200), while one at 120
    /// does not (200 is not above 200).
    /// </summary>
    private void SetThiefPos(int pos)
    {
        if (thiefPos == pos && isBouncing)
        {
            return;
        }

        if ((from o in Obstacles select (pos == 0 ? o.Item1 : pos == 1 ? o.Item2 : o.Item3)).Any(i =>
            {
                if (i != null)
                {
                    if (i.anchoredPosition.y < Thief.anchoredPosition.y + Thief.rect.size.y)
                    {
                        return i.anchoredPosition.y + i.rect.size.y - 20 > Thief.anchoredPosition.y;
                    }
                }

                return false;
            }))
        {
            isBouncing = true;
            // The shake moves 60 units toward the requested lane and back over 0.1 s; the lane
            // itself is unchanged.
            DOTween.Sequence()
                .Append(Thief.DOAnchorPosX(thiefPos < pos ? 60 : -60, 0.05f).SetRelative())
                .Append(Thief.DOAnchorPosX(thiefPos < pos ? -60 : 60, 0.05f).SetRelative()).OnComplete(() =>
                {
                    isBouncing = false;
                });
        }
        else
        {
            float width = GamePanel.rect.size.x;
            Thief.anchoredPosition = new Vector2(width / 6 * (pos == 0 ? 1 : pos == 1 ? 3 : 5),
                Thief.anchoredPosition.y);
            thiefPos = pos;
            Audio.PlayMoveLeftRightSound();
        }
    }

    /// <summary>
    /// One of the three lanes is left open, each with roughly equal chance, and the tuple slot
    /// matches the lane so Update and SetThiefPos can index obstacles by lane.
    /// </summary>
    private void AddThreeObstacles(float y)
    {
        float width = GamePanel.rect.size.x;
        var ob1 = GetObstacle();
        var ob2 = GetObstacle();
        float rand = Random.value;
        if (rand < 0.333f)
        {
            ob1.anchoredPosition = new Vector2(width / 6 * 3, y);
            ob2.anchoredPosition = new Vector2(width / 6 * 5, y);
            Obstacles.Add((null, ob1, ob2));
        }
        else if (rand < 0.6666f)
        {
            ob1.anchoredPosition = new Vector2(width / 6 * 1, y);
            ob2.anchoredPosition = new Vector2(width / 6 * 5, y);
            Obstacles.Add((ob1, null, ob2));
        }
        else
        {
            ob1.anchoredPosition = new Vector2(width / 6 * 1, y);
            ob2.anchoredPosition = new Vector2(width / 6 * 3, y);
            Obstacles.Add((ob1, ob2, null));
        }
    }

    /// <summary>
    /// Reuses the most recently pooled strip, or instantiates one under MapNode when the pool is
    /// empty; GetObstacle follows the same pattern.
    /// </summary>
    private RectTransform GetDivision()
    {
        if (DivisionPool.Count == 0)
        {
            RectTransform rectTransform = Instantiate(Division, MapNode);
            rectTransform.gameObject.SetActive(true);
            return rectTransform;
        }
        else
        {
            var res = DivisionPool[DivisionPool.Count - 1];
            res.gameObject.SetActive(true);
            DivisionPool.RemoveAt(DivisionPool.Count - 1);
            return res;
        }
    }

    private RectTransform GetObstacle()
    {
        if (ObstaclePool.Count == 0)
        {
            RectTransform rectTransform = Instantiate(Obstacle, MapNode);
            rectTransform.gameObject.SetActive(true);
            return rectTransform;
        }
        else
        {
            var res = ObstaclePool[ObstaclePool.Count - 1];
            res.gameObject.SetActive(true);
            ObstaclePool.RemoveAt(ObstaclePool.Count - 1);
            return res;
        }
    }

    /// <summary>
    /// Nothing moves until StartGame has finished; after that, all movement is scaled by
    /// Time.deltaTime.
    /// </summary>
    void Update()
    {
        if (!isRunning)
        {
            return;
        }

        Vector2 divSize = Division.rect.size;
        float height = GamePanel.rect.size.y;
        float width = GamePanel.rect.size.x;

        #region 生成区域

        //区域移动
        foreach (var division in Divisions1.Concat(Divisions2))
        {
            Vector2 pos = division.anchoredPosition;
            pos = new Vector2(pos.x, pos.y - MoveSpeed * Time.deltaTime);
            division.anchoredPosition = pos;
        }

        //清除旧区域
        if (Divisions1.Count > 0)
        {
            // At most one strip per column is recycled each frame, namely the lowest, once its top
            // edge has gone below 0.
            if (Divisions1[0].anchoredPosition.y + divSize.y / 2 < 0)
            {
                DivisionPool.Add(Divisions1[0]);
                Divisions1.RemoveAt(0);
            }
        }

        if (Divisions2.Count > 0)
        {
            if (Divisions2[0].anchoredPosition.y + divSize.y / 2 < 0)
            {
                DivisionPool.Add(Divisions2[0]);
                Divisions2.RemoveAt(0);
            }
        }

        //生成新区域
        if (Divisions1.Count > 0)
        {
            // When the top strip's top edge drops below the panel height, a new strip is stacked
            // one height plus 20 above it. A column that becomes empty never receives new strips.
            if (Divisions1[Divisions1.Count - 1].anchoredPosition.y + divSize.y / 2 < height)
            {
                var rectTransform = GetDivision();
                rectTransform.anchoredPosition =
                    new Vector2(width / 3, Divisions1[Divisions1.Count - 1].anchoredPosition.y + divSize.y + 20);
                Divisions1.Add(rectTransform);
            }
        }

        if (Divisions2.Count > 0)
        {
            if (Divisions2[Divisions2.Count - 1].anchoredPosition.y + divSize.y / 2 < height)
            {
                var rectTransform = GetDivision();
                rectTransform.anchoredPosition =
                    new Vector2(width / 3 * 2, Divisions2[Divisions2.Count - 1].anchoredPosition.y + divSize.y + 20);
                Divisions2.Add(rectTransform);
            }
        }

        #endregion

        #region 生成障碍物

        foreach (var tuple in Obstacles)
        {
            var rt1 = tuple.Item1;
            var rt2 = tuple.Item2;
            var rt3 = tuple.Item3;
            if (rt1 != null)
            {
                rt1.anchoredPosition = new Vector2(rt1.anchoredPosition.x,
                    rt1.anchoredPosition.y - MoveSpeed * Time.deltaTime);
            }

            if (rt2 != null)
            {
                rt2.anchoredPosition = new Vector2(rt2.anchoredPosition.x,
                    rt2.anchoredPosition.y - MoveSpeed * Time.deltaTime);
            }

            if (rt3 != null)
            {
                rt3.anchoredPosition = new Vector2(rt3.anchoredPosition.x,
                    rt3.anchoredPosition.y - MoveSpeed * Time.deltaTime);
            }
        }

        if (Obstacles.Count > 0)
        {
            var t = Obstacles[0];
            // All items in a row share the same y, so the first non-null one stands for the whole
            // row.
            float y = t.Item1 != null ? t.Item1.anchoredPosition.y :
                t.Item2 != null ? t.Item2.anchoredPosition.y : t.Item3.anchoredPosition.y;
            // At most one row, the lowest, is recycled per frame, once its top edge is below 0.
            if (y + Obstacle.rect.size.y < 0)
            {
                if (t.Item1 != null)
                {
                    ObstaclePool.Add(t.Item1);
                }

                if (t.Item2 != null)
                {
                    ObstaclePool.Add(t.Item2);
                }

                if (t.Item3 != null)
                {
                    ObstaclePool.Add(t.Item3);
                }

                Obstacles.RemoveAt(0);
            }

            t = Obstacles[Obstacles.Count - 1];
            y = t.Item1 != null ? t.Item1.anchoredPosition.y :
                t.Item2 != null ? t.Item2.anchoredPosition.y : t.Item3.anchoredPosition.y;
            // When the highest row drops below the panel top, a new row is added one obstacle
            // height plus 150 above it.
            if (y < height)
            {
                AddThreeObstacles(y + 150 + Obstacle.rect.size.y);
            }

            // Since rows are ordered by y, this finds the lowest obstacle in the thief's lane
            // whose top is above the thief's top. If the thief's top has entered that obstacle's
            // bottom, the thief is pushed down to touch it, so obstacles carry the thief toward
            // the police.
            var obOnlayer = (from o in Obstacles select (thiefPos == 0 ? o.Item1 : thiefPos == 1 ? o.Item2 : o.Item3))
                .FirstOrDefault(i =>
                {
                    return i != null && i.anchoredPosition.y + i.rect.size.y > Thief.anchoredPosition.y + Thief.rect.size.y;
                });
            if (obOnlayer != null)
            {
                if (Thief.anchoredPosition.y + Thief.rect.size.y > obOnlayer.anchoredPosition.y)
                {
                    Thief.anchoredPosition = new Vector2(Thief.anchoredPosition.x,
                        obOnlayer.anchoredPosition.y - Thief.rect.size.y);
                }
            }

            // The game is lost when the thief's bottom sinks more than 10 units below the top of
            // the police in its lane. StartCoroutine runs LoseGame up to its first yield, so
            // isRunning is cleared immediately.
            var obPolice = thiefPos == 0 ? Police1 : thiefPos == 1 ? Police2 : Police3;
            if (Thief.anchoredPosition.y + 10 < obPolice.anchoredPosition.y + obPolice.rect.size.y)
            {
                StartCoroutine(LoseGame());
            }
        }

        #endregion

        countdownTimer -= Time.deltaTime;
        Countdown.text = $"{(int)countdownTimer}秒";

        MoveSpeed = Mathf.Min(MoveSpeed + 20 * Time.deltaTime, 800);
        // The win is triggered below 1 rather than 0, so it fires as soon as the truncated display
        // reads 0.
        if (countdownTimer < 1)
        {
            StartCoroutine(WinGame());
        }
    }

    /// <summary>
    /// Shows the loss label for one second before destroying this object and sending the player to
    /// jail through StealManager.
    /// </summary>
    IEnumerator LoseGame()
    {
        isRunning = false;
        transform.Find("Lose").gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
        FindObjectOfType<StealManager>().Jail();
    }

    IEnumerator WinGame()
    {
        isRunning = false;
        transform.Find("Win").gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);
        Destroy(gameObject);
        FindObjectOfType<StealManager>().EndPlayFailGame();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        startX = eventData.position.x;
    }

    /// <summary>
    /// A horizontal swipe longer than 1 pixel moves the thief one lane in the swipe's direction,
    /// clamped to 0..2.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        float currentX = eventData.position.x;
        if (Mathf.Abs(currentX - startX) > 1)
        {
            SetThiefPos(Math.Max(0, Math.Min(currentX > startX ? thiefPos + 1 : thiefPos - 1, 2)));
        }
    }

    /// <summary>
    /// The body is empty; implementing IDragHandler is what lets Unity's event system deliver the
    /// begin- and end-drag callbacks to this object.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
    }
}

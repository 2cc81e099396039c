/*
 * Fetches a leaderboard from a server and renders it, with subclasses choosing the endpoint and
 * formatting values. UpdateView shows a loading label and starts LoadData. LoadData animates that
 * label with ShowLoading while a GET request runs, then shows either an error panel or the list
 * plus the player's own rank. The JSON carries a "success" flag, a "rankList" array of name/value
 * pairs and an optional "myRank" object with "rank" and "value".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using UnityEngine;

public abstract class TabRank_Base : Tab
{
    public Transform RankList;
    public Transform MyRank;
    public Text Loading;
    public Transform Error;

    public const string UrlRoot = "http://rank.example:8000/";

    /// <summary>
    /// This is the path appended to UrlRoot for each leaderboard type.
    /// </summary>
    protected abstract string UrlSuffix { get; }


    /// <summary>
    /// Newtonsoft maps the JSON keys "name" and "value" onto these fields by name.
    /// </summary>
    public class ResultItem 
    {
        public string name;
        public long value;
    }

    protected abstract void HanleItem(Transform item, ResultItem itemData, int index);

    protected abstract void HandleMyRank(Text text, int rank, long value);

    void Start(){
    }

    public override void UpdateView() 
    {
        // StartCoroutine can't run on an inactive object, so an inactive tab skips the refresh.
        if(!gameObject.activeSelf){
            return;
        }
        RankList.gameObject.SetActive(false);
        MyRank.gameObject.SetActive(false);
        Error.gameObject.SetActive(false);
        Loading.gameObject.SetActive(true);
        StartCoroutine(LoadData());
    }

    IEnumerator LoadData() {
        Loading.gameObject.SetActive(true);
        // The coroutine is started by name so that the string form of StopCoroutine below can stop
        // it.
        StartCoroutine("ShowLoading");
        var url = UrlRoot + UrlSuffix;
        // When a user name is set, it is URL-escaped and sent as a query parameter so the server
        // can return that player's rank.
        if(Achievements.Instance.UserName != null){
            url += "?name="+UnityWebRequest.EscapeURL(Achievements.Instance.UserName);
        }
        // The using declaration disposes the request when the coroutine finishes.
        using var www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();
        StopCoroutine("ShowLoading");
        Loading.gameObject.SetActive(false);
        // Network and HTTP failures both show only the error panel; the list stays hidden.
        if (www.isNetworkError || www.isHttpError) 
        {
            Error.gameObject.SetActive(true);
        }
        else 
        {
            var result = JObject.Parse(www.downloadHandler.text);
            if(result["success"].Value<bool>()){
                RankList.gameObject.SetActive(true);
                MyRank.gameObject.SetActive(true);
                var item = RankList.GetChild(0);
                // Child 0 is the list template. Old rows from index 1 are destroyed at the end of
                // the frame.
                for (int i = 1; i < RankList.childCount; ++i) Destroy(RankList.GetChild(i).gameObject);
                var rankList = result["rankList"].ToObject<List<ResultItem>>();
                for(int i=0;i<rankList.Count;i++){
                    Transform itemData = Instantiate(item, RankList);
                    itemData.gameObject.SetActive(true);
                    HanleItem(itemData, rankList[i], i);
                }
                // Without "myRank" in the response, the player is shown as not ranked.
                if(result.ContainsKey("myRank")){
                    HandleMyRank(MyRank.Find("Number").GetComponent<Text>(), result["myRank"]["rank"].ToObject<int>(), result["myRank"]["value"].ToObject<long>());
                }else{
                    MyRank.Find("Number").GetComponent<Text>().text = "未上榜";
                }
                
            }else{
                Error.gameObject.SetActive(true);
            }
        }
    }

    IEnumerator ShowLoading(){
        WaitForSeconds wait = new WaitForSeconds(0.5f);
        while(true){
            // The label cycles through zero to three dots, changing every half second.
            Loading.text = "加载中";yield return wait;
            Loading.text = "加载中.";yield return wait;
            Loading.text = "加载中..";yield return wait;
            Loading.text = "加载中...";yield return wait;
        }
    }
}

public class TabRank_Jail : TabRank_Base
{
    protected override string UrlSuffix { get => "rank/jail"; }
    protected override void HanleItem(Transform item, ResultItem itemData, int index){
        // The index is zero-based, so the first entry shows as "1.".
        item.Find("No").GetComponent<Text>().text = $"{index+1}.";
        item.Find("Name").GetComponent<Text>().text = itemData.name;
        // Jail values are formatted as durations by Utilty.TimeText.
        item.Find("Value").GetComponent<Text>().text = Utilty.TimeText(itemData.value);
    }
    protected override void HandleMyRank(Text text, int rank, long value) {
        text.text = $"{rank}({Utilty.TimeText(value)})";
    }
}

public class TabRank_Children : TabRank_Base
{
    protected override string UrlSuffix { get => "rank/children"; }
    protected override void HanleItem(Transform item, ResultItem itemData, int index){
        item.Find("No").GetComponent<Text>().text = $"{index+1}.";
        item.Find("Name").GetComponent<Text>().text = itemData.name;
        // The list shows the raw count, while HandleMyRank below formats the player's own count
        // with MoneyText.
        item.Find("Value").GetComponent<Text>().text = itemData.value.ToString();
    }
    protected override void HandleMyRank(Text text, int rank, long value) {
        text.text = $"{rank}({Utilty.MoneyText(value)}个)";
    }
}

public class TabRank_Money : TabRank_Base
{
    protected override string UrlSuffix { get => "rank/money"; }
    protected override void HanleItem(Transform item, ResultItem itemData, int index){
        item.Find("No").GetComponent<Text>().text = $"{index+1}.";
        item.Find("Name").GetComponent<Text>().text = itemData.name;
        // Money values go through Utilty.MoneyText both in the list and for the player's own rank.
        item.Find("Value").GetComponent<Text>().text = Utilty.MoneyText(itemData.value);
    }
    protected override void HandleMyRank(Text text, int rank, long value) {
        text.text = $"{rank}({Utilty.MoneyText(value)}元)";
    }
}

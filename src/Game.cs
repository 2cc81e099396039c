using System;
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Networking;

/// <summary>
/// The one object kept across scenes: loads and saves GameData, shows ads and uploads the
/// records of a finished life.
/// </summary>
public class Game : MonoBehaviour
{
    private const string SaveKey = "GameData";
    private const string AdPlacement = "rewardedVideo";

    /// <summary>
    /// Makes the Game object once and loads the saved game, or starts a new one; does nothing when
    /// a Game already exists.
    /// </summary>
    public static void Create()
    {
        if (FindObjectOfType<Game>() != null)
            return;

        var json = PlayerPrefs.GetString(SaveKey, "");
        if (json != "")
        {
            GameData.Instance = JsonConvert.DeserializeObject<GameData>(json);
        }
        else
        {
            GameData.Instance = new GameData();
            GameData.Instance.Init();
        }

        var go = new GameObject("Game");
        go.AddComponent<Game>();
        DontDestroyOnLoad(go);
    }

    public bool CanShowAd()
    {
        return Advertisement.IsReady(AdPlacement);
    }

    /// <summary>
    /// onFinished runs only when the ad was watched to the end.
    /// </summary>
    public void ShowAd(Action onFinished)
    {
        Advertisement.Show(AdPlacement, new ShowOptions
        {
            resultCallback = result =>
            {
                if (result == ShowResult.Finished)
                    onFinished();
            }
        });
    }

    public void UploadGameRecords()
    {
        StartCoroutine(Upload());
    }

    IEnumerator Upload()
    {
        var data = GameData.Instance;
        using UnityWebRequest www = new UnityWebRequest("http://game-server.example:8000//upload_records", "POST");
        JObject payload = new JObject();
        payload["name"] = Achievements.Instance.UserName;
        // Months in prison, counting the months not yet making a whole year.
        payload["jail"] = data.JailYears * 12 + data.PrisonMonths;
        payload["children"] = data.ChildrenHighCount;
        payload["money"] = data.HighMoney;
        www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(payload.ToString()));
        www.SetRequestHeader("Content-Type", "application/json;charset=utf-8");
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.isHttpError || www.isNetworkError)
            Debug.Log("上传游戏记录失败: " + www.responseCode);
    }

    /// <summary>
    /// Starts a new life and saves it straight away.
    /// </summary>
    public void Replay()
    {
        GameData.Instance = new GameData();
        GameData.Instance.Init();
        Save();
    }

    private void Save()
    {
        PlayerPrefs.SetString(SaveKey, JsonConvert.SerializeObject(GameData.Instance));
        PlayerPrefs.Save();
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
            Save();
    }

    private void OnApplicationQuit()
    {
        Save();
    }
}

using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Progress kept across lives: the achievements reached, the first-play flag and the registered
/// user name. Stored as JSON in PlayerPrefs "Achievements" and saved on every change.
/// </summary>
public class Achievements
{
    private const string Key = "Achievements";

    /// <summary>
    /// Every achievement with its brief, in display order.
    /// </summary>
    private static readonly (string name, string brief)[] all = new[]
    {
        ("第一桶金", "个人资产达到10万"),
        ("百万富翁", "个人资产达到100万"),
        ("千万富翁", "个人资产达到1000万"),
        ("亿万富翁", "个人资产达到1亿"),
        ("捡到豪车", "捡到法拉利或兰博基尼"),
        ("捡到黄金", "捡到黄金"),
        ("捡到艺术品", "捡到艺术品"),
        ("捡到导弹", "捡到导弹"),
        ("捡到飞机", "捡到飞机"),
        ("结束单身", "追到第一个女仔"),
        ("左拥右抱", "追到所有女仔"),
        ("后继有人", "生下第一个孩子"),
        ("儿孙满堂", "拥有10个孩子"),
        ("居者有屋", "买下第一套住宅"),
        ("豪门贵宅", "买下北欧小岛"),
    };

    private static Achievements instance;
    public static Achievements Instance
    {
        get
        {
            if (instance == null)
            {
                var json = PlayerPrefs.GetString(Key, "");
                instance = json == "" ? new Achievements() : JsonConvert.DeserializeObject<Achievements>(json);
            }
            return instance;
        }
    }

    [JsonProperty]
    private HashSet<string> reached = new HashSet<string>();
    [JsonProperty]
    private bool notFirstPlay;
    [JsonProperty]
    private string userName;

    [JsonIgnore]
    public bool NotFirstPlay
    {
        get => notFirstPlay;
        set { notFirstPlay = value; Save(); }
    }

    /// <summary>
    /// Null until a name has been registered.
    /// </summary>
    [JsonIgnore]
    public string UserName
    {
        get => userName;
        set { userName = value; Save(); }
    }

    /// <summary>
    /// Name → reached, for every achievement in display order.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<KeyValuePair<string, bool>> AchievementStatus =>
        all.Select(a => new KeyValuePair<string, bool>(a.name, reached.Contains(a.name))).ToList();

    public string GetBrief(string name)
    {
        return all.FirstOrDefault(a => a.name == name).brief;
    }

    public void MakeAchievement(string name)
    {
        if (reached.Add(name))
            Save();
    }

    private void Save()
    {
        PlayerPrefs.SetString(Key, JsonConvert.SerializeObject(this));
        PlayerPrefs.Save();
    }
}

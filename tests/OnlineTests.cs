/*
 * Runs the leaderboard and account flows against the server that ServerFixture starts, and the
 * offline case against no server. HttpClient.DefaultProxy is set to the local server, so any host
 * name in a URL reaches it. With Play's proxy on port 9 instead, each request fails.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class OnlineTests : Play, IClassFixture<ServerFixture>
{
    /// <summary>
    /// Runs after Play's constructor and replaces its port-9 proxy with the server's address.
    /// </summary>
    public OnlineTests(ServerFixture server) => HttpClient.DefaultProxy = server.Proxy;

    private static string Get(string url) => new HttpClient().GetStringAsync(url).Result;

    [Fact]
    public void LeaderboardsListTheUploadedRecordsHighestFirstWithMyRank()
    {
        StartMain(d => (d.JailYears, d.ChildrenHighCount) = (3, 4));
        var game = Object.FindObjectOfType<Game>();
        Achievements.Instance.UserName = "老三";
        // Two records go up: 老三 with 3 jail years and 4 high children, then 老一 with 1 jail year
        // and 2,000,000 high money. 老一 stays the user, so the jail board ranks him 2nd and the
        // money board 1st.
        game.UploadGameRecords();
        (Data.JailYears, Data.HighMoney) = (1, 2_000_000);
        Achievements.Instance.UserName = "老一";
        game.UploadGameRecords();

        Tab("ButtonRank");
        Wait(0.2f);
        var board = Look("Canvas/MainManager/Rank/TabRank_Jail");
        Assert.True(board.IndexOf("\"老三\"") < board.IndexOf("\"老一\""));
        Assert.Contains("RankList/Item(Clone)#1/Value \"3年\"", board);
        Assert.Contains("MyRank/Number \"2(1年)\"", board);
        Click("Canvas/MainManager/Rank/RankButtons/ButtonMoney");
        Wait(0.2f);
        Assert.Contains("MyRank/Number \"1(200万元)\"", Look("Canvas/MainManager/Rank/TabRank_Money"));
    }

    [Fact]
    public async Task TheLifeSummaryTellsTheStoryRegistersANameUploadsAndReplays()
    {
        // Registering 重名 first makes it a taken name for the dialog below.
        await new HttpClient().PostAsync("http://game-server.example:8000//create_account",
            new StringContent("{\"name\":\"重名\"}", Encoding.UTF8, "application/json"));
        // From age 69 the coming year ends the life and opens the summary.
        StartMain(d => (d.Age, d.JailYears, d.GotoJailCount, d.ChildrenHighCount) = (69, 2, 1, 5));
        Click(NextYear);
        Click("Canvas/LifeSummary(Clone)");
        Wait(5);
        Assert.Contains("被判有期徒刑累计达2年。", Look("Canvas/LifeSummary(Clone)/Text"));

        var dialog = "Canvas/InputUsernameDialog(Clone)/";
        Click(dialog + "Background");
        Engine.Type(dialog + "InputField", "重名");
        Click(dialog + "ButtonConfirm");
        Assert.Contains("昵称已被注册", Look());
        Click(OK);
        Engine.Type(dialog + "InputField", "新人");
        Click(dialog + "ButtonConfirm");
        Assert.Equal("新人", Achievements.Instance.UserName);
        Assert.DoesNotContain("InputUsernameDialog", Look());
        // Once 新人 is registered, its record of 5 high children ranks first on the children board.
        Assert.Contains("\"myRank\":{\"rank\":1,\"value\":5}", Get("http://rank.example:8000/rank/children?name=%E6%96%B0%E4%BA%BA"));

        // Replaying starts a fresh life: the Start scene, age 20 and no jail years.
        Click("Canvas/LifeSummary(Clone)/ButtonReplay");
        Assert.EndsWith("[scene] Start\n", Output.ToString());
        Assert.Equal((20L, 0L), (Data.Age, Data.JailYears));
    }
}

public class OfflineTests : Play
{
    [Fact]
    public void WithoutTheServerTheBoardsShowTheirErrorAndTheNameDialogCloses()
    {
        // The jail board shows its network error, and the name dialog closes on the failed request
        // without setting a name.
        StartMain();
        Tab("ButtonRank");
        Wait(0.2f);
        Assert.Contains("TabRank_Jail/Error/Text \"网络错误\"", Look());
        InputUsernameDialog.Create();
        Engine.Type("Canvas/InputUsernameDialog(Clone)/InputField", "某人");
        Click("Canvas/InputUsernameDialog(Clone)/ButtonConfirm");
        Assert.Contains("网络出错！", Look());
        Assert.DoesNotContain("InputUsernameDialog", Look());
        Assert.Null(Achievements.Instance.UserName);
    }
}

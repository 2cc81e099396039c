/*
 * Asks for a nickname, checks it locally and registers it with the game server. The confirm
 * handler rejects empty names and names over 20 characters, and otherwise starts CreateUsername,
 * which disables the button while it posts a JSON body holding the name. On success the name is
 * stored in Achievements and the game records are uploaded. A taken name leaves the dialog open
 * for another try.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;

public class InputUsernameDialog : Dialog
{
    public InputField InputField;
    public Button ButtonConfirm;

    void Start()
    {
        ButtonConfirm.onClick.AddListener(() => {
            var username = InputField.text;
            if (username == "")
                AlertDialog.Create(false).Show("昵称不能为空");
            else if (username.Length > 20)
                AlertDialog.Create(false).Show("昵称不能超过20个字符");
            else
                StartCoroutine(CreateUsername(username));
            Audio.PlayButtonClickSound();
        });
    }

    /// <summary>
    /// Always refuses; the dialog closes only through the Close calls in CreateUsername.
    /// </summary>
    protected override bool RequestClose()
    {
        return false;
    }

    IEnumerator CreateUsername(string username)
    {
        // Disabled during the request so repeated clicks cannot send a second registration.
        ButtonConfirm.interactable = false;
        ButtonConfirm.GetComponentInChildren<Text>().text = "上传中";
        using UnityWebRequest www = new UnityWebRequest("http://game-server.example:8000//create_account", "POST");
        JObject payload = new JObject();
        payload["name"] = username;
        www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(payload.ToString()));
        www.SetRequestHeader("Content-Type", "application/json;charset=utf-8");
        www.downloadHandler = new DownloadHandlerBuffer();
        yield return www.SendWebRequest();
        ButtonConfirm.GetComponentInChildren<Text>().text = "确定";
        ButtonConfirm.interactable = true;

        // A transport or HTTP error closes the dialog; otherwise the reply's boolean success flag
        // decides between saving the name and asking for another.
        if (www.isHttpError || www.isNetworkError)
        {
            AlertDialog.Create(false).Show("网络出错！");
            Close();
        }
        else if (JObject.Parse(www.downloadHandler.text)["success"].ToObject<bool>())
        {
            Achievements.Instance.UserName = username;
            FindObjectOfType<Game>().UploadGameRecords();
            Close();
        }
        else
            AlertDialog.Create(false).Show("昵称已被注册");
    }

    public static void Create()
    {
        var dialog = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/InputUsernameDialog"), FindObjectOfType<Canvas>().transform);
    }
}

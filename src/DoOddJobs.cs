/*
 * Runs the brick-moving odd job screen, where every press of the work button pays money, costs
 * strength and moves the button to a random spot in WorkZone. When FirstTry is set, presses are
 * free and pay nothing. The back button destroys the screen and then calls the action given to
 * SetCloseAction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DoOddJobs : MonoBehaviour
{
    public RectTransform WorkZone;
    public Button DoWorkButton;
    public Button BackButton;
    /// <summary>
    /// When true, the work button gets a smaller size and a label with no pay, and DoWork skips the
    /// strength cost and the pay; it must be set before Start runs.
    /// </summary>
    [NonSerialized]
    public bool FirstTry;
    Action onClose;

    void Start()
    {
        DoWorkButton.onClick.AddListener(DoWork);
        BackButton.onClick.AddListener(() =>
        {
            // Destroy is deferred to the end of the frame, so onClose still runs while this object
            // exists; it is null unless SetCloseAction was called.
            Destroy(gameObject);
            onClose?.Invoke();
        });
        if (FirstTry)
        {
            DoWorkButton.GetComponentInChildren<Text>().text = $"搬砖";
            DoWorkButton.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(206, 91);
        }
        else
        {
            // Pay grows with age: at Age 25 the label shows (25 - 19) * 100 = 600, the same amount
            // DoWork adds.
            long money = (GameData.Instance.Age - 19) * 100;
            DoWorkButton.GetComponentInChildren<Text>().text = $"搬砖\n+￥{Utilty.MoneyText(money)}";
            DoWorkButton.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(257, 120);
        }

        foreach (var button in transform.GetComponentsInChildren<Button>())
        {
            button.onClick.RemoveListener(Audio.PlayButtonClickSound);
            button.onClick.AddListener(Audio.PlayButtonClickSound);
        }
    }

    public void SetCloseAction(Action closeAction)
    {
        onClose = closeAction;
    }

    void DoWork()
    {
        var data = GameData.Instance;
        if (!FirstTry)
        {
            // Each paid press needs at least 10 strength; below that an alert is shown and the
            // button does not move.
            if (data.Strength < 10)
            {
                AlertDialog.Create().Show($"体力过少，无法搬砖！");
                return;
            }
            data.Strength -= 10;
            long money = (data.Age - 19) * 100;
            data.Money += money;
        }
        var workZoneSize = WorkZone.rect.size;
        var workButtonSize = DoWorkButton.transform.GetComponent<RectTransform>().rect.size;
        // Half of the zone size minus the button size keeps the button's centre within the zone:
        // for a zone 800 wide and a button 257 wide, x falls between -271.5 and 271.5.
        float x = UnityEngine.Random.Range(workZoneSize.x - workButtonSize.x, -workZoneSize.x + workButtonSize.x) / 2;
        float y = UnityEngine.Random.Range(workZoneSize.y - workButtonSize.y, -workZoneSize.y + workButtonSize.y) / 2;
        DoWorkButton.transform.localPosition = new Vector3(x, y, 0);
    }

    void Update()
    {
    }
}

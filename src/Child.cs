using Newtonsoft.Json;

/// <summary>
/// One child in GameData.MyChildren; saved with the game as JSON.
/// </summary>
public class Child
{
    public string Name;
    public int Age;
    public int YearExpense;
    public int Level;
    public int JailYears;
    public bool WillSteal;

    /// <summary>
    /// Old enough to go out picking.
    /// </summary>
    [JsonIgnore]
    public bool EnoughYearForSteal => Age >= 18;
}

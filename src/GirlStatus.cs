/// <summary>
/// A girl's baby-making result for the current year; MainManager resets it to Idle each year.
/// </summary>
public enum GirlStatus
{
    Idle,
    MakeBabyFail,
    MakeBabySucceed,
}

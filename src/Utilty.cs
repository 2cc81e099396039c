/// <summary>
/// Extension helpers that classify map node types as common road-like nodes, parse strings with -1
/// returned for empty input, and format money amounts and month counts as text in Chinese units.
/// </summary>
public static class Utilty
{
    public static bool IsCommonNode(this MapData.NodeType nodeType)
    {
        // Only these four types count as common; every other type returns false.
        return nodeType == MapData.NodeType.街道 || nodeType == MapData.NodeType.起点 || nodeType == MapData.NodeType.路口 || nodeType == MapData.NodeType.道路;
    }

    public static int ParseInt(this string value)
    {
        // Empty input gives -1 instead of throwing; any other non-numeric text still throws from
        // Parse.
        if (value == "")
        {
            return -1;
        }
        return int.Parse(value);
    }

    public static long ParseLong(this string value)
    {
        if (value == "")
        {
            return -1;
        }
        return long.Parse(value);
    }

    public static float ParseFloat(this string value)
    {
        if (value == "")
        {
            return -1;
        }
        return float.Parse(value);
    }

    public static string MoneyText(this long number)
    {
        // Below 100000 the full number is shown with group separators, for example 99999 as
        // 99,999.
        if (number < 100000)
        {
            return $"{number:N0}";
        }
        if (number < 100000000)
        {
            // Integer division drops the remainder, so 250000 becomes 25万.
            return $"{number / 10000}万";
        }
        long b = number / 100000000;
        // Example: 123456789 gives b = 1 and w = 2345, so "1亿2345万"; when w is 0 only the 亿 part
        // is shown.
        long w = (number - b * 100000000) / 10000;
        return $"{b}亿{(w > 0 ? $"{w}万" : "")}";
    }

    public static string TimeText(this long months)
    {
        // Example: 26 months gives 2 years and 2 months; 12 gives years only, and 5 gives months
        // only.
        long years = months / 12;
        months -= years * 12;
        string text = "";
        if (years == 0)
        {
            text = $"{months}个月";
        }
        else if (months == 0)
        {
            text = $"{years}年";
        }
        else
        {
            text = $"{years}年{months}个月";
        }
        return text;
    }

    public static string MoneyText(this int number)
    {
        return MoneyText((long)number);
    }
}

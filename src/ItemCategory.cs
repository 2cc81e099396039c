/// <summary>
/// Item categories, spelled as in the Category column of the Items-1 table.
/// </summary>
public enum ItemCategory
{
    金钱,
    日用品,
    食品,
    图书,
    服装,
    蔬菜,
    家电,
    家具,
    数码,
    办公,
    非机动车,
    汽车,
    工业品,
    黄金,
    医疗,
    奢侈品,
    飞机,
    军工,
    艺术品,
}

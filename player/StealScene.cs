namespace Player
{
    public static partial class Scenes
    {
        private static void BuildSteal()
        {
        }
    }
}

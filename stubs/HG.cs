// Stand-in for the game's HG utility library: the one array helper the plug-in calls.
namespace HG
{
    public static class ArrayUtils
    {
        public static void ArrayAppend<T>(ref T[] array, ref T value)
        {
            System.Array.Resize(ref array, array.Length + 1);
            array[array.Length - 1] = value;
        }
    }
}

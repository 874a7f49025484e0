namespace System
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// A copy of length elements of the array from index on (the EA-1 driver's replies, 066;
        /// a camera's text, 038).
        /// </summary>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}

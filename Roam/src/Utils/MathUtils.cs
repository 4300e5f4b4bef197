namespace Roam.Utils
{
    public static class MathUtils
    {
        /// <summary>
        /// The number of pages needed for count items, counting a part-filled last page.
        /// </summary>
        public static int GetPageCount(int count, int pageSize)
        {
            return (count + pageSize - 1) / pageSize;
        }
    }
}

/*
 * Adds a check that every integer in a list of integer lists equals one given value.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Extensions
{
    internal static class ListExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AllValuesEqualTo(
          this List<List<int>> list,
          int identicalElement)
        {
            bool allEqual = true;
            int elementCount = 0;
            foreach (List<int> row in list)
            {
                foreach (int element in row)
                {
                    ++elementCount;
                    if (element != identicalElement)
                    {
                        allEqual = false;
                        break;
                    }
                }
                if (!allEqual)
                    break;
            }
            // Stops at the first mismatch. An empty outer list, or one with only empty rows,
            // returns false.
            return elementCount > 0 && allEqual;
        }
    }
}

using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Extensions
{
    internal static class ListExtensions
    {
        /// <summary>
        /// Returns true only when at least one element exists and every element equals
        /// identicalElement. Empty lists, or lists of empty lists, return false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AllValuesEqualTo(
          this List<List<int>> list,
          int identicalElement)
        {
            bool flag = true;
            int num1 = 0;
            foreach (List<int> list1 in list)
            {
                foreach (int num2 in list1)
                {
                    // The element count only shows that something was checked. Scanning stops at
                    // the first mismatch.
                    ++num1;
                    if (num2 != identicalElement)
                    {
                        flag = false;
                        break;
                    }
                }
                if (!flag)
                    break;
            }
            return num1 > 0 && flag;
        }
    }
}

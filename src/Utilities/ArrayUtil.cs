/*
 * Compares two arrays by length and then element by element with EqualityComparer<T>.Default, so
 * each element's own Equals decides equality rather than reference identity.
 */
using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// 配列ユーティリティ
    /// </summary>
    public static class ArrayUtil
    {
        /// <summary>
        /// 長さと全要素が等しければ true を返します。
        /// </summary>
        public static bool ArrayEquals<T>(T[] arLeft, T[] arRight)
        {
            // Two null arrays are equal; a null against an existing array is not.
            if (arLeft == null || arRight == null)
                return arLeft == arRight;
            if (arLeft.Length != arRight.Length)
                return false;
            for (int i = 0; i < arLeft.Length; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(arLeft[i], arRight[i]))
                    return false;
            }
            return true;
        }
    }
}

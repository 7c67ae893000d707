/*
 * Provides LINQ-style helpers: eager iteration with an optional zero-based index, row-major
 * flattening of a two-dimensional array, and splitting a sequence into consecutive chunks of a
 * fixed size. Buffer is lazy and reads its source only as chunks are requested.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Keyence.AS.GTMonitor.Common.Extensions
{
    /// <summary>
    /// IEnumerableを拡張したメソッド
    /// </summary>
    [DebuggerStepThrough]
    public static class EnumerableExtensions
    {
        /// <summary>
        /// 列挙して処理を実行します。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <param name="action"></param>
        public static void Foreach<T>(this IEnumerable<T> src, Action<T> action)
        {
            foreach (var element in src)
                action(element);
        }

        /// <summary>
        /// インデックスを使用して列挙して処理を実行します。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <param name="action"></param>
        [DebuggerStepThrough]
        public static void Foreach<T>(this IEnumerable<T> src, Action<T, int> action)
        {
            // The index counts only elements actually visited, starting at 0, so the second
            // callback call receives 1.
            var index = 0;
            foreach (var element in src)
                action(element, index++);
        }

        /// <summary>
        /// 二次元配列を平坦化して列挙します。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <returns></returns>
        [DebuggerStepThrough]
        public static IEnumerable<T> SelectMany<T>(this T[,] src)
        {
            // Rows are the outer loop, so a 2x3 array yields [0,0], [0,1], [0,2], [1,0], [1,1],
            // [1,2]; an array with zero rows or zero columns yields nothing.
            return Enumerable.Range(0, src.GetLength(0))
                .SelectMany(x => Enumerable.Range(0, src.GetLength(1)), (x, y) => src[x, y]);
        }

        /// <summary>
        /// With count 3 and seven inputs, the chunks hold 3, 3 and 1 items.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Buffer<T>(this IEnumerable<T> source, int count)
        {
            var list = new List<T>(count);

            using (var e = source.GetEnumerator())
            {
                while (e.MoveNext())
                {
                    T current = e.Current;
                    list.Add(current);

                    if (list.Count == count)
                    {
                        yield return list;
                        // A new list is started after yielding, so a chunk already handed out does
                        // not change when later items arrive.
                        list = new List<T>(count);
                    }
                }

                // 端数
                if (list.Count != 0)
                {
                    // The trailing partial chunk is returned as an array copy; an empty source
                    // yields no chunk at all.
                    yield return list.ToArray();
                }
            }
        }
    }
}

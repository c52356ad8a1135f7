/*
 * Pair of two values.
 */
namespace Ixvatro.Utility.Tuples
{
    /// <summary>
    /// Two values kept together.
    /// </summary>
    /// <typeparam name="T1">Type of the first value</typeparam>
    /// <typeparam name="T2">Type of the second value</typeparam>
    public class Tuple<T1, T2>
    {
        /// <summary>
        /// Creates the pair.
        /// </summary>
        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        /// <summary>
        /// The first value.
        /// </summary>
        public T1 Item1 { get; private set; }

        /// <summary>
        /// The second value.
        /// </summary>
        public T2 Item2 { get; private set; }
    }
}

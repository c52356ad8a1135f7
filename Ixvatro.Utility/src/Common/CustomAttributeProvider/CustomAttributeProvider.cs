/*
 * Cached lookup of the custom attributes of types and members. Reading attributes through
 * reflection is slow and the answers never change while the program runs, so each lookup is kept
 * per member, attribute type and inherit flag. One shared instance, Global, serves the program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ixvatro.Utility.Common.CustomAttributeProvider
{
    /// <summary>
    /// Caches the custom attributes found on types and members.
    /// </summary>
    public class CustomAttributeProvider
    {
        private static readonly CustomAttributeProvider _global = new CustomAttributeProvider();

        private readonly Dictionary<Tuple<ICustomAttributeProvider, Type, bool>, object> _cache = new Dictionary<Tuple<ICustomAttributeProvider, Type, bool>, object>();

        /// <summary>
        /// The shared provider.
        /// </summary>
        public static CustomAttributeProvider Global
        {
            get { return _global; }
        }

        /// <summary>
        /// The attributes of type TAttribute on member, an empty list when there are none.
        /// </summary>
        /// <param name="member">Type or member to read</param>
        /// <param name="inherit">Whether attributes of base declarations count</param>
        public IList<TAttribute> GetAttribute<TAttribute>(ICustomAttributeProvider member, bool inherit) where TAttribute : Attribute
        {
            var key = Tuple.Create(member, typeof(TAttribute), inherit);
            lock (_cache)
            {
                object cached;
                if (!_cache.TryGetValue(key, out cached))
                {
                    cached = member.GetCustomAttributes(typeof(TAttribute), inherit).Cast<TAttribute>().ToList().AsReadOnly();
                    _cache.Add(key, cached);
                }

                return (IList<TAttribute>)cached;
            }
        }
    }
}

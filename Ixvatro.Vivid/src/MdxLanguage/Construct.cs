/*
 * Forms an MDX construct can take: method, property or function, or none for a plain keyword.
 */
namespace Ixvatro.Vivid.MdxLanguage
{
    internal enum Construct
    {
        Method,
        Property,
        Function,
        None
    }
}

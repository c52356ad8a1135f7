/*
 * Forms an MDX construct can take: method, property or function.
 */
namespace Ixvatro.Vivid.MdxLanguage
{
    internal enum Construct
    {
        Method,
        Property,
        Function
    }
}

/*
 * Gives the display name of a framework item, for views that name items in their own way.
 */
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Providers
{
    public interface INameProvider
    {
        string GetName(IFrameworkItem frameworkItem);
    }
}

/*
 * A command bar reduced to its controls collection, which has both a getter and a setter.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class CommandBar
    {
        public abstract CommandBarControls Controls { get; set; }
    }
}

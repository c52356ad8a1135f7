namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class IconSet
    {
    }
}

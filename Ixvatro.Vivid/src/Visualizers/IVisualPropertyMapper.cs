/*
 * Maps a source value to a visual property of type TTarget.
 */
namespace Ixvatro.Vivid.Visualizers
{
    public interface IVisualPropertyMapper<TSource, TTarget>
    {
        TTarget MapVisualProperty(TSource source);
    }
}

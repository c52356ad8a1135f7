/*
 * A validator that the engine runs in the background over the whole model; the engine copies its
 * findings into its own observable set.
 */
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Engine;

namespace Ixvatro.Flow.FlowFramework.Validation
{
    public interface IAstValidator
    {
        /// <summary>
        /// The engine whose model is validated; set by the engine.
        /// </summary>
        AstEngine AstEngine { get; set; }

        /// <summary>
        /// The findings of the last pass; the engine locks this set while it reads it.
        /// </summary>
        ICollection<ValidationItem> AllValidationItems { get; }

        void ValidateAll();

        void Cleanup();
    }
}

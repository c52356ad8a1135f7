/*
 * Background validator for the tests: each pass reports the same finding and counts the passes.
 */
using System.Collections.Generic;
using System.Threading;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Validation;

namespace IxvatroTests.FlowFramework
{
    /// <summary>
    /// Validator whose findings are fixed.
    /// </summary>
    public class FixedFindingsValidator : IAstValidator
    {
        private readonly ValidationItem _finding;
        private int _passes;

        public FixedFindingsValidator(ValidationItem finding)
        {
            _finding = finding;
            AllValidationItems = new HashSet<ValidationItem>();
        }

        public AstEngine AstEngine { get; set; }

        public ICollection<ValidationItem> AllValidationItems { get; private set; }

        public int Passes
        {
            get { return _passes; }
        }

        public void ValidateAll()
        {
            lock (AllValidationItems)
            {
                AllValidationItems.Add(_finding);
            }

            Interlocked.Increment(ref _passes);
        }

        public void Cleanup()
        {
        }
    }
}

using System;

namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class IconCriterion
    {
        /// <summary>
        /// Gets or sets the operator.
        /// </summary>
        /// <value>
        /// The operator.
        /// </value>
        public abstract int Operator { get; set; }
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public abstract ConditionValueTypes Type { get; set; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public abstract double Value { get; set; }
    }
}

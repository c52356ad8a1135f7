/// <summary>
/// Implements the calculated member.
/// </summary>
namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// Abstract wrapper for a calculated member: Initialize binds a native object and returns the
    /// wrapper, after which Formula, Name and Type are read from it. All three properties are
    /// getters only, so this type offers no way to edit a member in place. Delete is its only
    /// operation that changes anything.
    /// </summary>
    public abstract class CalculatedMember
    {
        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculatedMember"/> class using a native object.
        /// </summary>
		/// <param name="calculatedMember">The native <see cref="object"/> corresponding to this calculated member.</param>
		/// <returns></returns>
		public abstract CalculatedMember Initialize(object calculatedMember);

        #endregion
        #region Public methods

        /// <summary>
        /// Deletes the calculated member.
        /// </summary>
        public abstract void Delete();
		#endregion

		#region Public properties

		/// <summary>
		/// Gets the formula.
		/// </summary>
		/// <value>
		/// The formula.
		/// </value>
		public abstract string Formula { get; }

        /// <summary>
        /// Gets the calculated member's name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public abstract string Name { get; }

        /// <summary>
        /// Gets a value that represents the type of calculation.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public abstract CalculatedMemberType Type { get; }
        #endregion
    }
}

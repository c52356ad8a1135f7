/*
 * Abstract wrapper for the application's command bars, bound by Initialize. The string indexer
 * returns one CommandBar. FindControl and FindControlButton search every command bar by control
 * type, id, optional tag and a visibility filter; they differ only in whether the result is typed
 * as a general control or as a button. The Update event fires only when a derived class calls
 * OnUpdate, because that method is protected.
 */
namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// Implements the CommandBars class
    /// </summary>
    public abstract class CommandBars
    {
        #region Initialization

        /// <summary>
        /// Initializes the specified band using a native object.
        /// </summary>
        /// <param name="commandBars">The native object.</param>
        /// <returns></returns>
        public abstract CommandBars Initialize(object commandBars);

        #endregion

        /// <summary>
        /// Returns the specified CommandBar object
        /// </summary>
        public abstract CommandBar this[string index]
        {
            get;
        }

        /// <summary>
        /// Gets a control on any command bar in the application. Returns Nothing if the control isn't found.
        /// </summary>
        /// <remarks>
        /// type
        /// Required. Variant. The type of control. Can be any valid control type. 
        /// id
        /// Required. Variant. The control identifier.
        /// tag
        /// Optional Variant. The value of the Tag property that is used to find the control.
        /// visible
        /// Optional Variant. True to only consider visible controls in the search. 
        /// </remarks>
        /// <param name="type">Control type.</param>
        /// <param name="id">Control identifier.</param>
        /// <param name="tag">Tag property value</param>
        /// <param name="visible">True to only consider visible controls in the search</param>
        /// <returns></returns>
        public abstract CommandBarControl FindControl(object type, int id, object tag, bool? visible);

        /// <summary>
        /// Gets a button control on any command bar in the application. Returns Nothing if the control isn't found.
        /// </summary>
        /// <remarks>
        /// type
        /// Required. Variant. The type of control. Can be any valid control type. 
        /// id
        /// Required. Variant. The control identifier.
        /// tag
        /// Optional Variant. The value of the Tag property that is used to find the control.
        /// visible
        /// Optional Variant. True to only consider visible controls in the search. 
        /// </remarks>
        /// <param name="type">Control type.</param>
        /// <param name="id">Control identifier.</param>
        /// <param name="tag">Tag property value</param>
        /// <param name="visible">True to only consider visible controls in the search</param>
        /// <returns></returns>
        public abstract CommandBarButton FindControlButton(object type, int id, object tag, bool? visible);

        #region Events
        /// <summary>
        /// Occurs when the host window is about to recalculate a worksheet 
        /// that has auto-recalculation turned on or when the window is 
        /// resized or scrolled.
        /// </summary>
        public event CommandBarsOnUpdateEventHandler Update;

        /// <summary>
        /// Calls the event of the same name if it is not null.
        /// </summary>    
        protected virtual void OnUpdate()
        {
            // Invoking the event with no subscribers would throw a NullReferenceException, so
            // handlers run only when at least one is attached. The handler type takes no
            // arguments, so subscribers receive no sender or details and must capture any context
            // they need when they subscribe. Because the method is protected and virtual, only
            // derived classes can call or override it.
            if (Update != null)
                Update();
        }

        #endregion
    }
}

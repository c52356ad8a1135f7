/*
 * Abstract wrapper for one native chart that exposes its area, name, parent and pivot layout, and
 * carries a before-double-click event. Initialize binds the native object and returns a Chart.
 * Handlers can attach in two ways: through the public BeforeDoubleClick event, which fires only
 * when OnBeforeDoubleClick is called, or through AddBeforeDoubleClickEventHandler, whose effect is
 * left to the deriving class. Parent is typed as object, so callers must cast it.
 */
using System;

// Warning CS0067 on this file means that an event is never called.
#pragma warning disable 0067

namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// Implements a chart class that supports table functionality.
    /// </summary>
    public abstract class Chart
    {
        /// <summary>
        /// Fired when the Chart is about to undergo a double click operation
        /// </summary>
        public event ChartBeforeDoubleClickEventHandler BeforeDoubleClick;

        /// <summary>
        /// Initializes the specified band using a native object.
        /// </summary>
        /// <param name="chart">A native chart object.</param>
        /// <returns></returns>
        public abstract Chart Initialize(object chart);


        /// <summary>
        /// Gets the area of the chart.
        /// </summary>
        /// <value>
        /// The area of the chart.
        /// </value>
        public abstract ChartArea ChartArea { get; }

        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        /// <exception cref="System.ArgumentNullException">The value set was null.</exception>
        public abstract string Name { get; set; }

        /// <summary>
        /// Gets the chart's parent.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public abstract object Parent { get; }

        /// <summary>
        /// Gets the chart's pivot layout.
        /// </summary>
        /// <value>
        /// The pivot layout.
        /// </value>
        public abstract PivotLayout PivotLayout { get; }

        /// <summary>
        /// Adds an event handler to the ChartBeforeDoubleClickEventHandler event.
        /// </summary>
        /// <param name="handler">Event handler.</param>
        public abstract void AddBeforeDoubleClickEventHandler(ChartBeforeDoubleClickEventHandler handler);

        /// <summary>
        /// Calls the event of the same name if it is not null.
        /// </summary>
        public void OnBeforeDoubleClick(int elementId, int arg1, int arg2, ref bool cancel)
        {
            // The null check keeps a call with no subscribers from throwing a
            // NullReferenceException. Every handler receives the same cancel variable by
            // reference, so the caller sees whatever the last handler to write it left; for
            // example, false passed in and set to true by one handler comes back true.
            if (this.BeforeDoubleClick != null)
                this.BeforeDoubleClick(elementId, arg1, arg2, ref cancel);
        }
    }
}

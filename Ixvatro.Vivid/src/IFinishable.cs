/*
 * Contract for objects that signal completion: implementers raise Finished through OnFinished so
 * that subscribers are told.
 */
using System.Windows;

namespace Ixvatro.Vivid
{
    using System;

    public interface IFinishable
    {
        event EventHandler Finished;

        /// <summary>
        /// Raises the <see cref="Finished"/> event.
        /// </summary>
        void OnFinished();
    }
}

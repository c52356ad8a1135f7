/*
 * Source of single-valued property changes that carry old and new values, besides the ordinary
 * PropertyChanged notice.
 */
using System;
using System.ComponentModel;

namespace Ixvatro.Utility.ComponentModel
{
    /// <summary>
    /// An object that reports property changes with their old and new values.
    /// </summary>
    public interface IVulcanNotifyPropertyChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after each change of a single-valued property.
        /// </summary>
        event EventHandler<VulcanPropertyChangedEventArgs> SingletonPropertyChanged;
    }
}

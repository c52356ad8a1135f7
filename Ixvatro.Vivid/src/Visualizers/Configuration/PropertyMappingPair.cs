/*
 * Pairs a source value with a target value for one visual property mapping, and keeps a flag
 * saying whether each side is valid. Source and Target are WPF dependency properties that share
 * one change callback. The callback asks the held VisualPropertyMapping to validate both sides
 * again, then raises PropertyMappingChanged so listeners can react. The mapping is set in the
 * constructor and must be in place before Source or Target changes, because the callback reads it.
 */
using System;
using System.Windows;

namespace Ixvatro.Vivid.Visualizers.Configuration
{
    public class PropertyMappingPair : DependencyObject
    {
        public VisualPropertyMapping VisualPropertyMapping
        {
            get { return (VisualPropertyMapping)GetValue(VisualPropertyMappingProperty); }
            set { SetValue(VisualPropertyMappingProperty, value); }
        }

        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public object Target
        {
            get { return GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        public bool IsSourceValid
        {
            get { return (bool)GetValue(IsSourceValidProperty); }
            set { SetValue(IsSourceValidProperty, value); }
        }

        public bool IsTargetValid
        {
            get { return (bool)GetValue(IsTargetValidProperty); }
            set { SetValue(IsTargetValidProperty, value); }
        }
        
        /// <summary>
        /// Registered without a change callback, so replacing the mapping does not revalidate
        /// Source or Target.
        /// </summary>
        public static readonly DependencyProperty VisualPropertyMappingProperty =
            DependencyProperty.Register("VisualPropertyMapping", typeof(VisualPropertyMapping), typeof(PropertyMappingPair));

        /// <summary>
        /// WPF only invokes the shared callback when the stored value actually changes, so
        /// assigning the same value again leaves the flags and the event untouched.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(object), typeof(PropertyMappingPair), new FrameworkPropertyMetadata(OnRegularPropertyChanged));

        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(object), typeof(PropertyMappingPair), new FrameworkPropertyMetadata(OnRegularPropertyChanged));

        public static readonly DependencyProperty IsSourceValidProperty =
            DependencyProperty.Register("IsSourceValid", typeof(bool), typeof(PropertyMappingPair));

        public static readonly DependencyProperty IsTargetValidProperty =
            DependencyProperty.Register("IsTargetValid", typeof(bool), typeof(PropertyMappingPair));

        public PropertyMappingPair(VisualPropertyMapping visualPropertyMapping)
        {
            VisualPropertyMapping = visualPropertyMapping;
        }
        
        public event EventHandler PropertyMappingChanged;
        protected void OnPropertyMappingChanged()
        {
            if (PropertyMappingChanged != null)
                PropertyMappingChanged(this, new EventArgs());
        }

        /// <summary>
        /// Both flags are recomputed whichever side changed, so together they always describe the
        /// current Source and Target. The event fires only after both flags are updated.
        /// </summary>
        private static void OnRegularPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var p = o as PropertyMappingPair;

            if (p != null)
            {
                p.IsSourceValid = p.VisualPropertyMapping.IsSourceValid(p.Source);
                p.IsTargetValid = p.VisualPropertyMapping.IsTargetValid(p.Target);
                p.OnPropertyMappingChanged();
            }
        }
    }
}

/*
 * Describes one entry of a context menu: its identifiers, caption, enabled and separator flags, a
 * click handler and nested child entries. Every shorter constructor chains into the six-argument
 * one. Those constructors take caption and tag from the name, leave the handler null, enable the
 * item and mark it as not a separator.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Ixvatro.ReportInterface;
using Microsoft.Office.Tools.Ribbon;

namespace Ixvatro.Vivid
{
    public class ContextMenuItem : INotifyPropertyChanged
    {
        string _caption;

        public string Name
        {
            get; 
            set;
        }
        public string Caption
        {
            get { return _caption; }
            set
            {
                // Only Caption raises PropertyChanged, so a bound menu updates its text after
                // creation, but it does not see changes to Name, Tag, IsEnabled or IsSeparator.
                if (value != _caption)
                {
                    _caption = value;
                    OnPropertyChanged("Caption");
                }
            }
        }

        public string Tag
        {
            get; 
            set;
        }

        public bool IsEnabled
        {
            get; 
            set;
        }

        public bool IsSeparator
        {
            get;
            set;
        }

        /// <summary>
        /// Created once in the constructor and not replaced from outside the class, so it is never
        /// null; submenus are built by adding to it.
        /// </summary>
        public ObservableCollection<ContextMenuItem> Children { get; private set; }
        public ButtonClickedEventHandler ClickDelegate { get; set; }

        public ContextMenuItem(string name)
            : this(name, name, name)
        {
        }
        /// <summary>
        /// For example, ContextMenuItem("Copy", "Copy cells") yields the name Copy, the caption
        /// Copy cells and the tag Copy.
        /// </summary>
        public ContextMenuItem(string name, string caption)
            : this(name, caption, name)
        {
        }
        public ContextMenuItem(string name, ButtonClickedEventHandler clickDelegate)
            : this(name, name, name, clickDelegate)
        {
        }
        public ContextMenuItem(string name, string caption, ButtonClickedEventHandler clickDelegate)
            : this(name, caption, name, clickDelegate)
        {
        }
        public ContextMenuItem(string name, string caption, string tag)
            : this(name, caption, tag, null)
        {
        }
        public ContextMenuItem(string name, string caption, string tag, ButtonClickedEventHandler clickDelegate)
            : this(name, caption, tag, clickDelegate, true)
        {
        }

        public ContextMenuItem(string name, string caption, string tag, ButtonClickedEventHandler clickDelegate, bool isEnabled)
            : this(name, caption, tag, clickDelegate, isEnabled, false)
        {

        }

        public ContextMenuItem(string name, string caption, string tag, ButtonClickedEventHandler clickDelegate, bool isEnabled, bool isSeparator)
        {
            Children = new ObservableCollection<ContextMenuItem>();

            Name = name;
            Caption = caption;
            Tag = tag;
            IsEnabled = isEnabled;
            IsSeparator = isSeparator;
            // A null delegate is accepted, and the item then carries no click handler.
            ClickDelegate = clickDelegate;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}

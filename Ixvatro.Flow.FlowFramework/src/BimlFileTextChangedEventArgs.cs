/*
 * Event data that carries one settable value telling handlers which source caused a file's text to
 * change.
 */
using System;

namespace Ixvatro.Flow.FlowFramework
{
    public class BimlFileTextChangedEventArgs : EventArgs
    {
        public BimlFileTextChangedSource BimlFileTextChangedSource { get; set; }

        public BimlFileTextChangedEventArgs(BimlFileTextChangedSource bimlFileTextChangedSource)
        {
            BimlFileTextChangedSource = bimlFileTextChangedSource;
        }
    }
}

/*
 * Declares the kinds of markup document (source, include, template, an editor's input document, an
 * included item) and where a text change came from, plus the events a file raises when its parse
 * state, template origin or text changes.
 */
using System;

namespace Ixvatro.Flow.FlowFramework
{
    public enum XmlIRDocumentType
    {
        Source,
        Include,
        Template,
        InputDocument,
        IncludeItem,
    }

    public enum BimlFileTextChangedSource
    {
        RawText,
        XDocument,
    }
}

namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface IFlowFileChanged
    {
        event EventHandler<EventArgs> ParseableChanged;
        event EventHandler<EventArgs> ParsePendingChanged;
        event EventHandler<EventArgs> FromTemplateChanged;
        event EventHandler<BimlFileTextChangedEventArgs> TextChanged;
    }
}

/*
 * Severity levels from Fatal down to Debug, each with a lowercase Description, bound to
 * EnumFriendlyValueConverter for conversion, and the validation error, warning and info levels
 * that model items report.
 */
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Flow.FlowFramework
{
    [TypeConverter(typeof(EnumFriendlyValueConverter<Severity>))]
    public enum Severity
    {
        [Description("fatal")]
        Fatal,

        [Description("error")]
        Error,

        [Description("warning")]
        Warning,

        [Description("message")]
        Message,

        [Description("debug")]
        Debug,

        [Description("validation error")]
        ValidationError,

        [Description("validation warning")]
        ValidationWarning,

        [Description("validation info")]
        ValidationInfo
    }
}

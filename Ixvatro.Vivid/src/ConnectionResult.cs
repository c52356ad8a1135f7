/*
 * Outcomes of a connection attempt: connected, failed, authentication failed, or still in
 * progress.
 */
namespace Ixvatro.Vivid
{
    using System.Diagnostics.CodeAnalysis;

    using Ixvatro.Vivid.DataContracts;

    public enum ConnectionResult
    {
        Connected,
        ConnectionFailed,
        AuthenticationFailed,
        InProgress
    }
}

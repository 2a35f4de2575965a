/*
 * Identifies a proxy connection by a group id and a connection id, generating the connection id
 * when none is given, with an optional label for logs.
 */
namespace CA.Core.WebProxy;

public class WebProxyConnectionId
{
    public Guid GroupId { get; set; }
    public Guid ConnectionId { get; }
    
    public string DebugFlair { get; }

    public WebProxyConnectionId(Guid groupId, Guid? connectionId = null, string? debugFlair = null)
    {
        GroupId = groupId;
        ConnectionId = connectionId ?? Guid.NewGuid();
        DebugFlair = debugFlair;
    }

    public override string ToString()
    {
        string debugFlair = string.Empty;
        
        if (!string.IsNullOrEmpty(DebugFlair))
        {
            debugFlair = $" ({DebugFlair})";
        }
        
        // Short form for logs, e.g. "[3f2a :: 9c1b (probe)]", using the first four hex digits of
        // each Guid.
        return $"[{GroupId.ToString().Substring(0, 4)} :: {ConnectionId.ToString().Substring(0, 4)}{debugFlair}]";
    }
}

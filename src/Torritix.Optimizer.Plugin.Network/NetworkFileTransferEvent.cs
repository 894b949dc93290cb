/*
 * Exposes a fixed Guid that identifies the network file transfer download event.
 */
using System;

public static class NetworkFileTransferEvent
{
    public static readonly Guid DownloadEvent = new Guid("F298B234-1007-495D-8CE7-48851EA5491D");
}

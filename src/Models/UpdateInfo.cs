using System;

namespace BelleLix.Models
{
    /// <summary>
    /// The update server's JSON document: the newest version and the installer's address, which
    /// may be relative to the document's.
    /// </summary>
    public record UpdateInfo(Version Version, Uri Installer);
}

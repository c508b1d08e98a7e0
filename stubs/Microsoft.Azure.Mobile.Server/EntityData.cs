// Stand-in for the Azure Mobile Apps server SDK (Microsoft.Azure.Mobile.Server), which no registry serves here.
// It holds only what LansaLix uses: the base class of DataObjects/TodoItem and the namespace of ApiHandler's using.
namespace Microsoft.Azure.Mobile.Server
{
    /// <summary>
    /// Unlike the SDK class, has no Id, Version or timestamps.
    /// </summary>
    public abstract class EntityData
    {
    }
}

namespace Microsoft.Azure.Mobile.Server.Config
{
}

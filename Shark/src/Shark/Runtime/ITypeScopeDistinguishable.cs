/*
 * Exposes a unique identifier within a type scope and a matching unique instance.
 */
namespace Shark.Runtime
{
    public interface ITypeScopeDistinguishable
    {
        ulong TypeScopeUniqueIdentifier { get; }

        ITypeScopeDistinguishable TypeScopeUniqueInstance { get; }
    }
}

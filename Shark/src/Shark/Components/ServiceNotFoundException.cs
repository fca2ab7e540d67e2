/*
 * Service exception that carries only a message and can be constructed only inside this assembly.
 */
namespace Shark.Components
{
    public class ServiceNotFoundException : ServiceException
    {
        internal ServiceNotFoundException(string message)
            : base(message)
        {
        }
    }
}

/*
 * Contract for a component that can be started and stopped and that reports whether it is running.
 */
namespace Shark.Components
{
    public interface IAutomation
    {
        bool IsRunning { get; }

        void Start();

        void Stop();
    }
}

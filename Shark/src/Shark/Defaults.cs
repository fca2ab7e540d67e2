/*
 * Delegate types for log notifications and for work items that take a state object.
 */
namespace Shark
{
    public delegate void OnLoggedHandler(string topic, string trace, Utilities.LogType type, string message);

    public delegate void Task(object state);
}

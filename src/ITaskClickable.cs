/// <summary>
/// A task control that TasksManager sends mouse presses, drags and releases to, once registered
/// with AddClickable.
/// </summary>
public interface ITaskClickable
{
    void OnClickDown();
    void OnClickUp();
    void OnClickDrag();
}

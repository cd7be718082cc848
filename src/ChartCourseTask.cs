/*
 * Path tracing task: the dragable receives each UIPath in turn. EvaluatePath moves on to the next
 * path once the current one is fully traced, and finishing the last path completes and closes the
 * task. Opening starts again from the first path.
 */
using UnityEngine;

public class ChartCourseTask : BaseTask
{
    [SerializeField]
    private PathDragable _dragable = null;
    [SerializeField]
    private UIPath[] _paths = null;

    [Space]
    [Header("Audio")]
    [SerializeField]
    private AudioSource _pathComplete;

    private int _currentPath = 0;

    protected override void InternalOpen() {
        _currentPath = 0;
        _dragable.SetPath(_paths[_currentPath]);
    }

    /// <summary>
    /// The value is the drag progress along the current path; anything below 1 is ignored, as is
    /// any input once the task has left Idle.
    /// </summary>
    public void EvaluatePath(float value) {
        if (value < 1) {
            return;
        }

        if (_completionStatus != completionStatus.Idle) return;


        _currentPath++;

        _pathComplete?.Play();

        if (_currentPath >= _paths.Length && _progress < 1) {
            Debug.Log("complete chart course");
            Debug.Log(_progress);
            Complete();
            CommandOpen(false, true);
        } else {
            _dragable.SetPath(_paths[_currentPath]);
        }
    }
}

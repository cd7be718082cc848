/*
 * Wiring task: opening returns every cable to its origin and marks all of them as left to connect.
 * Each TryConnect removes one cable from that list, and the last one completes and closes the
 * task.
 */
using System.Collections.Generic;
using UnityEngine;

public class FixWiringTask : BaseTask
{
    [SerializeField]
    private MouseDragable[] _cables = null;
    private List<MouseDragable> _left = new List<MouseDragable>();

    protected override void InternalOpen() {
        _left = new List<MouseDragable>(_cables);

        for (int i = 0; i < _cables.Length; i++) {
            _cables[i].ResetOrigin();
        }
    }

    public void TryConnect(MouseDragable cable) {
        // A cable that is already connected, or that is not part of this task, is sent back to its
        // origin instead.
        if(_left.Contains(cable) == false) {
            cable.ResetOrigin();
            return;
        }

        _left.Remove(cable);
        if(_left.Count == 0) {
            Complete();
            CommandOpen(false, true);
        }
    }
}

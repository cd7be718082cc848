/*
 * Settings asset for tasks: two camera layer masks for invisible and visible players, the range of
 * seconds before a challenge task triggers, and an outline material.
 */
using UnityEngine;
using CyviRa.Settings;
using CyviRa.Utilities;

[EasySettingsAttribute("Among/TasksSettings", "TasksSettings", "Tasks Settings", new string[] { "Tasks, Settings" })]
public class TasksSettings : EasySettingsProvider<TasksSettings>
{
    public LayerMask InvisiblePlayerCameraMask => _invisiblePlayerCameraMask;
    public LayerMask VisiblePlayerCameraMask => _visiblePlayerCameraMask;
    public AdvanceRange ChallengeTaskRate => _challengeTaskRate;
    public Material OutlineMaterial => _outlineMaterial;


    [SerializeField, Tooltip("Time in seconds to trigger one of the challange tasks after the game starts")] private AdvanceRange _challengeTaskRate = new AdvanceRange(120, 300);

    [Header("Camera modes")]
    [SerializeField] private LayerMask _invisiblePlayerCameraMask = 1;
    [SerializeField] private LayerMask _visiblePlayerCameraMask = 1;
    [SerializeField] private Material _outlineMaterial;


    public override void RuntimeInit()
    {
        _instance = this;
    }
}

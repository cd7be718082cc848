/*
 * Shows a popup when LevelManager reports experience gained. It fills the experience bar level by
 * level and lists the rewards collected. Rewards with the same id and special flag are merged into
 * one entry whose amount accumulates. When doubled rewards arrive, the list is rebuilt.
 * UnityEvents mark the slider start, each level-up, the slider end and the final step, so other
 * components can play effects.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExpPopup : MonoBehaviour
{
    [SerializeField] private GameObject _container;
    [SerializeField] private TextMeshProUGUI _previousLevelExp;
    [SerializeField] private TextMeshProUGUI _nextLevelExp;
    [SerializeField] private TextMeshProUGUI _earnedExp;
    [SerializeField] private Slider _expSlider;

    [SerializeField] private Image _rewardIcon;
    [SerializeField] private TextMeshProUGUI _levelText;

    [SerializeField] private ExpPopupReward _itemRewardTemplate;

    [SerializeField] private float _sliderDelay = 1;
    [SerializeField] private float _sliderSpeed = 100;

    [SerializeField] private UnityEngine.Events.UnityEvent _onSliderStart;
    [SerializeField] private UnityEngine.Events.UnityEvent _onSliderEnd;
    [SerializeField, Tooltip("Every time the bar levels up")] private UnityEngine.Events.UnityEvent _onLevelUp;
    [SerializeField, Tooltip("At the end of all events")] private UnityEngine.Events.UnityEvent _finalEvent;

    [SerializeField] private UnityEngine.Events.UnityEvent _onDoubleRewards;

    private List<ExpPopupReward> _itemRewards = new List<ExpPopupReward>();

    private void Start()
    {
        _container.SetActive(false);
        LevelManager.Instance.OnExpGained += OnExpGained;
        LevelManager.Instance.OnDoubleRewards += OnDoubleRewards;
    }

    private void OnExpGained(int oldExp, int newExp, params LevelManager.LevelUpInfo[] levelUps)
    {
        _container.SetActive(true);

        _earnedExp?.SetText((newExp - oldExp).ToString(), true);
        // Needs at least one entry. If the first step levelled up, this shows the level before it,
        // for example 4 when newLevel is 5, and the bar later changes it to 5.
        _levelText?.SetText((levelUps[0].newLevel - (levelUps[0].leveledUp ? 1 : 0)).ToString(), true);
        // _itemRewards is not cleared here, so a reward matching an entry from an earlier popup
        // adds to that entry's amount.
        AddRewards(levelUps);

        StartCoroutine(SliderRoutine());
        System.Collections.IEnumerator SliderRoutine()
        {
            if (_expSlider)
            {
                // The slider value carries over between level segments, so each segment starts
                // where the previous one ended.
                float sliderVal = oldExp;
                for(int i = 0; i < levelUps.Length; i++)
                {
                    // Caps each segment at the level's upper bound. With oldExp 80, newExp 150 and
                    // levels 0–100 then 100–200, the bar runs 80→100, levels up, and then runs
                    // 100→150.
                    int nextExp = Mathf.Min(newExp, levelUps[i].nextLevelExp);

                    _previousLevelExp?.SetText(levelUps[i].previousLevelExp.ToString() , true);
                    _nextLevelExp?.SetText(levelUps[i].nextLevelExp.ToString(), true);

                    _expSlider.minValue = levelUps[i].previousLevelExp;
                    _expSlider.maxValue = levelUps[i].nextLevelExp;

                    _expSlider.value = sliderVal;

                    if(i == 0)
                    {
                        // The delay is only applied before the first segment.
                        yield return new WaitForSeconds(_sliderDelay);
                        _onSliderStart.Invoke();
                    }

                    while (sliderVal < nextExp)
                    {
                        // Moves at _sliderSpeed experience points per second, whatever the level's
                        // range.
                        sliderVal = Mathf.MoveTowards(sliderVal, nextExp, Time.deltaTime * _sliderSpeed);
                        _expSlider.value = sliderVal;

                        yield return null;
                    }

                    if (levelUps[i].leveledUp)
                    {                        
                        _levelText?.SetText(levelUps[i].newLevel.ToString(), true);
                        _onLevelUp.Invoke();
                    }
                }

                _onSliderEnd.Invoke();
            }


            // Invoked even when there is no slider, so listeners always get the final step.
            _finalEvent.Invoke();
        }
    }

    private void AddRewards(params LevelManager.LevelUpInfo[] levelUps)
    {
        if (_itemRewardTemplate)
        {
            // The template stays hidden and is only used as the source for clones, which share its
            // parent.
            _itemRewardTemplate.gameObject.SetActive(false);

            for (int i = 0; i < levelUps.Length; i++)
            {
                // Skips null entries and entries without a reward.
                if (levelUps[i] == null || levelUps[i].reward == null) { continue; }

                bool found = false;
                for (int x = 0; x < _itemRewards.Count; x++)
                {
                    // Entries are keyed by the id and special flag together, so the same id with a
                    // different flag gets its own entry.
                    if (_itemRewards[x].Special == levelUps[i].reward.special && _itemRewards[x].Id == levelUps[i].reward.id)
                    {
                        found = true;
                        _itemRewards[x].AddAmount(levelUps[i].reward.value);
                        break;
                    }
                }

                if (!found)
                {
                    ExpPopupReward itemReward = Instantiate(_itemRewardTemplate, _itemRewardTemplate.transform.parent);
                    itemReward.Setup(levelUps[i].reward.id, levelUps[i].reward.special, levelUps[i].reward.icon, levelUps[i].reward.value);
                    itemReward.gameObject.SetActive(true);

                    _itemRewards.Add(itemReward);
                }
            }
        }
    }

    public void RequestDoubleRewards()
    {
        LevelManager.Instance.DoubleLevelUpRewards();
    }

    private void OnDoubleRewards(params LevelManager.LevelUpInfo[] levelUps)
    {
        // Existing entries are destroyed before the list is rebuilt from the doubled rewards.
        foreach (ExpPopupReward itemReward in _itemRewards) { Destroy(itemReward.gameObject); }
        _itemRewards.Clear();
        _onDoubleRewards.Invoke();
        AddRewards(levelUps);
    }
}

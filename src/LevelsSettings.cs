/*
 * Settings asset for level progression. It saves and loads the player's level, supplies reward and
 * experience values, and builds each level's enemy count and enemy stats from a power score.
 * GenerateLevelData turns the level's power into a random enemy count and spends part of the power
 * on those enemies. It splits the rest into random packets across speed, roam range and roam wait,
 * then scales each share and divides it by the enemy count. Both overloads draw from Random, so
 * the same level yields different data on each call.
 */
using CyviRa.ExperienceSystem;
using CyviRa.Saving;
using CyviRa.Settings;
using UnityEngine;

[EasySettingsAttribute("Among/LevelsSettings", "LevelsSettings", "Levels Settings", new string[] { "Levels, Settings" })]
public class LevelsSettings : EasySettingsProvider<LevelsSettings>
{
    [System.Serializable]
    public class LevelStats
    {
        public LevelStats(float speed, float roamRange, float roamWait)
        {
            _speed = speed;
            _roamRange = roamRange;
            _roamWait = roamWait;
        }

        public float Speed => _speed;
        public float RoamRange => _roamRange;
        public float RoamWait => _roamWait;

        [SerializeField] private float _speed;
        [SerializeField] private float _roamRange;
        [SerializeField] private float _roamWait;
    }

    [System.Serializable]
    public struct LevelData
    {
        public float speed;
        public float roamRange;
        public float roamWait;
        public int enemies;

        public LevelData(float speed, float roamRange, float roamWait, int enemies)
        {
            this.speed = speed;
            this.roamRange = roamRange;
            this.roamWait = roamWait;
            this.enemies = enemies;
        }
    }

    // Intermediate values of a generation, kept for inspection.
    [System.Serializable]
    public class DebugStats
    {
        public float levelScore;
        public float enemiesScore;
        public float statsScore;
        public float speedBeforeDivision;
        public float roamRangeBeforeDivision;
        public float roamWaitBeforeDivision;

        public DebugStats() { }

        public DebugStats(float levelScore, float enemiesScore, float statsScore, float speedBeforeDivision, float roamRangeBeforeDivision, float roamWaitBeforeDivision)
        {
            this.levelScore = levelScore;
            this.enemiesScore = enemiesScore;
            this.statsScore = statsScore;
            this.speedBeforeDivision = speedBeforeDivision;
            this.roamRangeBeforeDivision = roamRangeBeforeDivision;
            this.roamWaitBeforeDivision = roamWaitBeforeDivision;
        }
    }



    public int BaseLevelReward => _baseLevelReward;
    public int RewardByLevel => _rewardByLevel;
    public int BaseLevelPower => _baseLevelPower;
    public int LevelPowerByLevelNumber => _levelPowerByLevelNumber;
    public LevelStats LevelStatsPowerScore => _levelStatsPowerScore;
    public SaveableAssetInt CurrentLevelPath => _currentLevelPath;
    public int WinningExp => _winningExp;
    public int LosingExp => _losingExp;
    public ExpSystem ExpSystem => _expSystem;



    [Header("Experience")]
    [SerializeField] private ExpSystem _expSystem;
    [SerializeField] private LevelStats _maxLevelStats;
    [SerializeField] private LevelStats _levelStatsPowerScore;

    [Header("Saving")]
    [SerializeField] private SaveableAssetInt _currentLevelPath;

    [Header("Rewards")]
    [SerializeField] private int _baseLevelReward = 100;
    [SerializeField] private int _rewardByLevel = 50;
    [SerializeField] private int _winningExp = 25;
    [SerializeField] private int _losingExp = 5;

    [Space]
    [Header("Levels Stats")]
    [SerializeField] private int _baseLevelPower = 100;
    [SerializeField] private int _levelPowerByLevelNumber = 25;
    [SerializeField] private int _minEnemies = 1;
    [SerializeField] private int _maxEnemies = 5;
    [SerializeField] private float _enemyCost = 100;

    // Static, so the overload without an out parameter overwrites this one shared record on every
    // call.
    [System.NonSerialized] private static DebugStats _debugStats = new DebugStats();


    // Bounds for each random packet of stats score in the split loop; a packet below 10 occurs
    // only when less than 10 score is left.
    const int MAX_SCORE_PACKET = 100;
    const int MIN_SCORE_PACKET = 10;


    public override void RuntimeInit()
    {
        _instance = this;
    }

    public void SavePlayerLevel(int level)
    {
        // Writes through the saveable and then asks SaveManager to save, so each call saves at
        // once.
        _currentLevelPath.Saveable.Value = level;
        SaveManager.Instance.Save();
    }

    public int LoadPlayerLevel()
    {
        return _currentLevelPath.Value;
    }

    public LevelData GenerateLevelData(int currentLevel)
    {
        return GenerateLevelData(currentLevel, out _debugStats);
    }

    public LevelData GenerateLevelData(int currentLevel, out DebugStats debugData)
    {
        float score = GetLevelPower(currentLevel);

        float levelScore = score;
        Debug.Log("Level Score: " + levelScore.ToString());

        //Build level data
        float speed = 0;
        float roamRange = 0;
        float roamWait = 0;

        float scoreLeft = score;
        float percent = Random.Range(0f, 1f);
        // Picks a count between the minimum and maximum enemies inclusive; with 1 and 5 and
        // percent 0.6, 1 + round(2.4) gives 3.
        int enemies = _minEnemies + Mathf.RoundToInt((_maxEnemies - _minEnemies) * percent);
        float totalEnemiesPower = 0f;

        // Tries counts from the picked one down to 2 and keeps the first whose cost, _enemyCost
        // times (0 + 1 + ... + (n - 1)), is under the score left; with cost 100 and score 350, 4
        // enemies cost 600 and fail while 3 cost 300 and fit. If no count from a start of 2 or
        // more fits, the loop ends with enemies at 1 and no power spent on them.
        for (; enemies > 1; enemies--)
        {
            float testPower = 0;
            for (int i = 0; i < enemies; i++)
            {
                testPower += i * _enemyCost;
            }

            if (testPower < scoreLeft)
            {
                totalEnemiesPower = testPower;
                break;
            }
        }
        
        scoreLeft -= totalEnemiesPower;
        float statsScore = scoreLeft;

        Debug.Log("Total Enemies: " + enemies.ToString() + ", total enemy score: " + totalEnemiesPower.ToString() + ", available for stats: " + scoreLeft.ToString());


        int packetType = 0;
        float speedScore = 0;
        float roamScore = 0;
        float waitScore = 0;
        // Deals the remaining score in round-robin packets to speed, roam and wait; each packet is
        // at least min(10, score left), so the loop always ends, and with 50 left the first packet
        // is drawn between 10 and 50.
        while (scoreLeft > 0)
        {
            float upperLimit = Mathf.Min(scoreLeft, MAX_SCORE_PACKET);
            float part = Random.Range(Mathf.Min(upperLimit, MIN_SCORE_PACKET), upperLimit);
            scoreLeft -= part;

            switch (packetType)
            {
                case 0: speedScore += part; break;
                case 1: roamScore += part; break;
                case 2: waitScore += part; break;
                default: break;
            }

            packetType++;
            if (packetType >= 3)
            {
                packetType = 0;
            }
        }


        // Each share is scaled by its per-point factor from _levelStatsPowerScore and then divided
        // among the enemies, so more enemies means weaker per-enemy stats.
        float speedBeforeDivision = speedScore * _levelStatsPowerScore.Speed;
        float roamBeforeDivision = roamScore * _levelStatsPowerScore.RoamRange;
        float waitBeforeDivision = waitScore * _levelStatsPowerScore.RoamWait;
        speed += (speedBeforeDivision) / enemies;
        roamRange += (roamBeforeDivision) / enemies;
        roamWait += (waitBeforeDivision) / enemies;

        if (speed > _maxLevelStats.Speed)
        {
            speed = _maxLevelStats.Speed;
        }

        if (roamRange < _maxLevelStats.RoamRange)
        {
            roamRange = _maxLevelStats.RoamRange;
        }

        if (roamWait < _maxLevelStats.RoamWait)
        {
            roamWait = _maxLevelStats.RoamWait;
        }

        Debug.Log("Generated Level Data: Lv: " + currentLevel.ToString() + ", Score: " + levelScore.ToString() + ", Speed: " + speed.ToString() + ", range: " + roamRange.ToString() + ", wait: " + roamWait.ToString() + ", Enemies: " + enemies.ToString());


        //Debug
        debugData = new DebugStats(levelScore, totalEnemiesPower, statsScore, speedBeforeDivision, roamBeforeDivision, waitBeforeDivision);


        return new LevelData(speed, roamRange, roamWait, enemies);
    }

    // Linear in level: with the defaults 100 and 50, level 3 pays 100 + 3 * 50 = 250.
    public int GetLevelReward(int currentLevel)
    {
        return _baseLevelReward + currentLevel * _rewardByLevel;
    }

    // Linear in level: with the defaults 100 and 25, level 10 has power 350, the score that
    // GenerateLevelData spends.
    public int GetLevelPower(int currentLevel)
    {
        return _baseLevelPower + _levelPowerByLevelNumber * currentLevel;
    }
}

using UnityEngine;

/// <summary>
/// Структура информации о боте, сериализуемая для отправки по сети
/// </summary>
[System.Serializable]
public class BotStats
{
    /// <summary>
    /// Скрыт ли игрок другими игроками
    /// </summary>
    public bool Hiden;

    /// <summary>
    /// Не является ли игрок призраком
    /// </summary>
    public bool Dead;

    /// <summary>
    /// Количество очков игрока
    /// </summary>
    public byte Score;

    /// <summary>
    /// Сериализация в массив байт
    /// </summary>
    public static byte[] Serialize(object stats)
    {
        // The cast throws InvalidCastException for any other type; a null argument passes the cast
        // and then fails on the first field read.
        BotStats info = (BotStats)stats;

        // The wire layout is fixed at three bytes in the order hidden, dead, score, and
        // Deserialize reads the same order.
        return new byte[]
        {
            info.Hiden ? (byte)1 : (byte)0,
            info.Dead ? (byte)1 : (byte)0,
            info.Score
        };
    }

    /// <summary>
    /// Десериализация из массива байт
    /// </summary>
    public static BotStats Deserialize(byte[] data)
    {
        // Needs at least three bytes, otherwise IndexOutOfRangeException; any nonzero flag byte
        // reads as true.
        return new BotStats()
        {
            Hiden = data[0] > 0,
            Dead = data[1] > 0,
            Score = data[2]
        };
    }
}

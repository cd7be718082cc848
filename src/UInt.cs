using UnityEngine;
using System;
using ExitGames.Client.Photon;

/// <summary>
/// Custom type serializer pair that writes and reads a uint as four bytes in platform byte order.
/// </summary>
[Serializable]
public struct UInt
{
    /// <summary>
    /// Serializes the specified object into bytes.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <returns>Returns the serialized bytes.</returns>
    public static byte[] Serialize(object obj)
    {
        // The argument must be a boxed uint, or the cast throws.
        return BitConverter.GetBytes((uint)obj);
    }

    /// <summary>
    /// Deserializes the specified bytes.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <returns>Returns the object.</returns>
    public static object Deserialize(byte[] bytes)
    {
        return BitConverter.ToUInt32(bytes, 0);
    }
}

/*
 * Packs movement into bytes for sending. MovementDelta stores a position change, an unsigned
 * rotation and a time difference in five bytes, with each axis and the time kept as 127 plus
 * hundredths, and writes one delta or an array of them to bytes and back. The debugger component
 * draws points, their decoded deltas and a serialize-deserialize round trip as gizmos to show the
 * rounding.
 */
using UnityEngine;

[System.Serializable]
public struct MovementDelta
{
    private static int PRECISION = 100;
    private static int SUBPRECISION = 1;

    [System.Serializable]
    public struct ByteVector3
    {
        public byte x;
        public byte y;
        public byte z;
    }

    public ByteVector3 Position;
    public byte Rotation;
    public byte DeltaTime;

    public MovementDelta(Vector3 startPos, Vector3 endPos, float rotation, double startTime, double endTime)
    {
        Vector3 pos = endPos - startPos;

        Position = new ByteVector3();
        // Covers about -1.27 to +1.28 units in 0.01 steps, cut toward zero: x = 0.257 gives 152.7,
        // stored as 152 and decoded as 0.25, while x = -0.257 gives 101.3, stored as 101 and
        // decoded as -0.26.
        Position.x = (byte)(127 + pos.x * PRECISION);
        Position.y = (byte)(127 + pos.y * PRECISION);
        Position.z = (byte)(127 + pos.z * PRECISION);

        // The sign of the angle is dropped and 360 degrees map to 255: 90 gives 63.75, stored as
        // 63 and decoded as about 88.94.
        Rotation = (byte)(255 * (Mathf.Abs(rotation) / 360));

        var delta = endTime - startTime;

        // Uses the same 127 offset and hundredths as position, so about -1.27 to +1.28 seconds
        // fit.
        DeltaTime = (byte)(127 + delta * PRECISION);
    }

    public Vector3 GetPosition()
    {
        return new Vector3((Position.x - 127f) / PRECISION, (Position.y - 127f) / PRECISION, (Position.z - 127f) / PRECISION);
    }

    public float GetRotation()
    {
        return ((float)Rotation / 255) * 360;
    }

    public double GetDeltaTime()
    {
        return ((float)DeltaTime - 127f) / PRECISION;
    }

    public byte[] ToBytes()
    {
        // Byte order is x, y, z, rotation, time difference, and Read expects the same order.
        byte[] bytes = new byte[5];
        Write(ref this, ref bytes, 0);
        return bytes;
    }

    public void FromBytes(byte[] bytes)
    {
        Read(ref bytes, out this, 0);
    }

    private static void Write(ref MovementDelta data, ref byte[] bytes, int offset)
    {
        bytes[offset + 0] = data.Position.x;
        bytes[offset + 1] = data.Position.y;
        bytes[offset + 2] = data.Position.z;
        bytes[offset + 3] = data.Rotation;
        bytes[offset + 4] = data.DeltaTime;
    }

    public static void Read(ref byte[] bytes, out MovementDelta data, int offset)
    {
        data = new MovementDelta();

        data.Position.x = bytes[offset + 0];
        data.Position.y = bytes[offset + 1];
        data.Position.z = bytes[offset + 2];

        data.Rotation = bytes[offset + 3];

        data.DeltaTime = bytes[offset + 4];
    }

    /// <summary>
    /// Compares only the stored bytes of position and rotation, so a change in the time difference
    /// alone returns false.
    /// </summary>
    public bool DeltaChange(MovementDelta previous)
    {
        if (Position.x != previous.Position.x ||
            Position.y != previous.Position.y ||
            Position.z != previous.Position.z ||
            Rotation != previous.Rotation)
        {
            return true;
        }

        return false;
    }

    public static byte[] ToBytes(MovementDelta[] datas)
    {
        // One leading count byte is followed by five bytes per delta, so three deltas give 16
        // bytes; the count is held in a single byte.
        byte[] bytes = new byte[5 * datas.Length + 1];

        bytes[0] = (byte)datas.Length;
        for (int i = 0; i < datas.Length; i++)
            Write(ref datas[i], ref bytes, i * 5 + 1);

        return bytes;
    }

    public static MovementDelta[] ArrayFromBytes(byte[] bytes)
    {
        MovementDelta[] data = null;

        data = new MovementDelta[bytes[0]];
        for (int i = 0; i < data.Length; i++)
            Read(ref bytes, out data[i], i * 5 + 1);

        return data;
    }
}

//Editor script to debug mouvement delta
public class MovementDeltaDebugger : MonoBehaviour
{
    [SerializeField]
    private Vector3[] _positions = new Vector3[1];

    [SerializeField]
    private MovementDelta[] _deltas;

    [SerializeField]
    private MovementDelta[] _deserialized;

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        for (int i = 0; i < _positions.Length; i++)
        {
            Gizmos.DrawCube(_positions[i], Vector3.one * 0.05f);
        }

        // The first delta runs from the first point to itself, so it is zero, and each later delta
        // spans two consecutive points.
        var previousPos = _positions[0];
        _deltas = new MovementDelta[_positions.Length];
        for (int i = 0; i < _deltas.Length; i++)
        {
            _deltas[i] = new MovementDelta(previousPos, _positions[i], 0f, 0.0, 0.0);
            previousPos = _positions[i];
        }

        previousPos = _positions[0];
        Gizmos.color = Color.green;
        for (int i = 0; i < _deltas.Length; i++)
        {
            var nextPos = previousPos + _deltas[i].GetPosition();
            Gizmos.DrawWireCube(nextPos, Vector3.one * 0.1f);
            Gizmos.DrawLine(previousPos, nextPos);
            previousPos = nextPos;
        }

        var bytes = MovementDelta.ToBytes(_deltas);
        _deserialized = MovementDelta.ArrayFromBytes(bytes);

        // This chain is rebuilt from the bytes and should lie on the green one. Both chains add
        // decoded deltas one after another, so their rounding errors add up relative to the cyan
        // points.
        previousPos = _positions[0];
        Gizmos.color = Color.yellow;
        for (int i = 0; i < _deserialized.Length; i++)
        {
            var nextPos = previousPos + _deserialized[i].GetPosition();
            Gizmos.DrawWireCube(nextPos, Vector3.one * 0.15f);
            Gizmos.DrawLine(previousPos, nextPos);
            previousPos = nextPos;
        }
    }
}

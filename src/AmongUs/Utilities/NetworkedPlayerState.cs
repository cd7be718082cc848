/*
 * Packs a player's position, velocity and rotation into a fixed 20-byte record for network
 * transfer, and unpacks it again. Write and Read form the one codec that both forms use. ToBytes
 * and FromBytes handle a single record, while ToBytes(states) and ArrayFromBytes put a 4-byte
 * count in front of a run of records. Each vector is rounded to centimetres and packed into one
 * ulong by encodeVector3ToULong, and decodeVector3FromULong reverses that. DeltaChange lets a
 * caller tell whether the sent fields moved since an earlier state.
 */
using UnityEngine;
using System.IO;

namespace AmongUs.Utilities
{
	[System.Serializable]
	public struct NetworkedPlayerState
	{
		/// <summary>
		/// Position and Velocity each travel as one ulong at 0.01 precision per axis. A component
		/// fits its 21-bit slot only while its centimetre value plus 1048576 stays within 0 to
		/// 2097151, which is about ±10485 units.
		/// </summary>
		public Vector3 Position;
		public Vector3 Velocity;
		public float Rotation;
		/// <summary>
		/// TimeStamp is never serialized: Write skips it, and Read leaves whatever value the target
		/// already held.
		/// </summary>
		public double TimeStamp;

		static Vector3 _minWorldPosition = new Vector3(-1000,-100,-1000);
        static Vector3 _maxWorldPosition = new Vector3(100, 100, 100);
        static Vector3 _minWorldVelocity = new Vector3(-1000, 0, -1000);
        static Vector3 _maxWorldVelocity = new Vector3(1000, 0, 1000);

        public NetworkedPlayerState(Vector3 position, float rotation, double timeStamp)
		{
			Position = position;
			Rotation = rotation;
			TimeStamp = timeStamp;
            Velocity = Vector3.zero;
		}

        public void CopyFrom(NetworkedPlayerState from)
        {
            Position = from.Position;
            Rotation = from.Rotation;
            Velocity = from.Velocity;
            TimeStamp = from.TimeStamp;
        }

        public byte[] ToBytes()
        {
            MemoryStream m=new MemoryStream();
            BinaryWriter writer = new BinaryWriter(m);

            Write(ref this, ref writer);

            m.Dispose();
            writer.Dispose();
            return m.ToArray();
        }

        public void FromBytes(byte[] bytes)
        {
            MemoryStream m = new MemoryStream(bytes);
            BinaryReader reader = new BinaryReader(m);

            // Read overwrites Position, Velocity and Rotation of this instance in place.
            Read(ref this, ref reader);

            m.Dispose();
            reader.Dispose();
        }

        private static void Write(ref NetworkedPlayerState state, ref BinaryWriter writer)
        {
            // Each axis is stored in centimetres offset by 1048576 in its own 21-bit slot, so
            // Velocity is packed exactly like Position.
            writer.Write(encodeVector3ToULong(state.Position));
            writer.Write(encodeVector3ToULong(state.Velocity));
            // Rotation goes out as a raw 4-byte float, so one record is 8 + 8 + 4 = 20 bytes, the
            // size ArrayFromBytes checks against.
            writer.Write(state.Rotation);
        }

        public static void Read(ref NetworkedPlayerState state, ref BinaryReader reader)
        {
            // Fields must be read in the same order Write emits them.
            state.Position = decodeVector3FromULong(reader.ReadUInt64());
            state.Velocity = decodeVector3FromULong(reader.ReadUInt64());
            state.Rotation = reader.ReadSingle();
        }

        /// <summary>
        /// Returns true at the first component that differs beyond Mathf.Approximately. Velocity.y
        /// and TimeStamp are not compared, so a change only in those reads as unchanged.
        /// </summary>
        public bool DeltaChange(NetworkedPlayerState previous)
        {
            if (!Mathf.Approximately(Position.x, previous.Position.x))
                return true;
            if (!Mathf.Approximately(Position.y, previous.Position.y))
                return true;
            if (!Mathf.Approximately(Position.z, previous.Position.z))
                return true;

            if (!Mathf.Approximately(Velocity.x, previous.Velocity.x))
                return true;
            if (!Mathf.Approximately(Velocity.z, previous.Velocity.z))
                return true;

            if (!Mathf.Approximately(Rotation, previous.Rotation))
                return true;

            return false;
        }

        public static byte[] ToBytes(NetworkedPlayerState[] states)
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(m);

            // The count comes before the records so ArrayFromBytes knows how many to read; an
            // empty array produces just these 4 bytes.
            writer.Write(states.Length);
            for (int i = 0; i < states.Length; i ++)
            {
                Write(ref states[i], ref writer);
            }

            m.Dispose();
            writer.Dispose();
            return m.ToArray();
        }

        public static NetworkedPlayerState[] ArrayFromBytes(byte[] bytes)
        {
            NetworkedPlayerState[] states = null;

            MemoryStream m = new MemoryStream(bytes);
            BinaryReader reader = new BinaryReader(m);

            int size = reader.ReadInt32();
            const int bytesPerState = sizeof(ulong) + sizeof(ulong) + sizeof(float);
            // Rejects a negative count, or one larger than the remaining bytes can hold, before
            // allocating. Example: a 64-byte buffer leaves 60 bytes after the count, and 60 / 20 =
            // 3, so up to 3 states are accepted.
            if (size < 0 || size > (m.Length - m.Position) / bytesPerState)
            {
                m.Dispose();
                reader.Dispose();
                throw new EndOfStreamException("Player state count exceeds the available data.");
            }
            states = new NetworkedPlayerState[size];

            for (int i = 0; i < states.Length; i ++)
            {
                states[i] = new NetworkedPlayerState();
                Read(ref states[i], ref reader);
            }

            m.Dispose();
            reader.Dispose();

            return states;
        }

        private static ulong encodeVector3ToULong(Vector3 v)
        {
            // Example: x = 1.5 gives RoundToInt(150) + 1048576 = 1048726 in the low 21 bits.
            ulong x = (ulong)(Mathf.RoundToInt(v.x*100f) + 1048576);
            ulong y = (ulong)(Mathf.RoundToInt(v.y*100f) + 1048576);
            ulong z = (ulong)(Mathf.RoundToInt(v.z*100f) + 1048576);

            // Example: x=1048726, y=1048576, z=1048576 packs as 1048726 + 1048576*2^21 + 1048576*2^42.
            return x + y * 2097152ul + z * 4398046511104ul;
        }

        private static Vector3 decodeVector3FromULong(ulong i)
        {
            // Division by 2^42 recovers the z slot; the next lines peel off y and then x.
            var z = i / 4398046511104ul;
            // Example: for the packed value above, z = 1048576. Removing z*2^42 and dividing by
            // 2^21 gives y = 1048576, and the remainder x = 1048726 decodes to 1.5.
            var y = (i - z * 4398046511104ul) / 2097152ul;
            var x = i - y * 2097152ul - z * 4398046511104ul;

            // Subtracting 1048576 and dividing by 100 reverses the encoding, so precision is 0.01
            // per axis.
            return new Vector3(((float)(int)x - 1048576) / 100f,((float)(int)y - 1048576) / 100f,((float)(int)z-1048576)/100f);
        }

        /// <summary>
        /// Adds b's Position, Rotation and TimeStamp onto a, which is a value copy, so the caller's
        /// struct is untouched; Velocity keeps a's value.
        /// </summary>
        public static NetworkedPlayerState operator + (NetworkedPlayerState a, NetworkedPlayerState b)
        {
            a.Position += b.Position;
            a.Rotation+=b.Rotation;
            a.TimeStamp += b.TimeStamp;

            return a;
        }
    }
}

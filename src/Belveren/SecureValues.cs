/*
 * Factory methods hand out int, uint and float wrappers whose backing fields hold the value XORed
 * with a seed. Each wrapper draws its seed once, from a cryptographic random generator, when it is
 * built. Reads and writes both go through Value, which applies the same XOR in each direction, so
 * the stored field never equals the plain value unless the seed is zero (x ^ s ^ s == x).
 */
using System;
using System.Security.Cryptography;

namespace Belveren
{
	public static class SecureValues
	{
		public static ISecureValue<int> Int(int v = 0) {
			return new SecureInt(v);
		}
		public static ISecureValue<uint> UInt(uint v = 0) {
			return new SecureUInt(v);
		}
		public static ISecureValue<float> Float(float v = 0) {
			return new SecureFloat(v);
		}

		/// <summary>
		/// Reads four random bytes as an Int32, so any int can come back, negatives included;
		/// SecureUInt reinterprets the bits and SecureFloat keeps only the low byte.
		/// </summary>
		internal static int NextSeed() {
			byte[] bytes = new byte[4];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
				rng.GetBytes(bytes);
			}
			return BitConverter.ToInt32(bytes, 0);
		}
	}

	[Serializable]
	class SecureInt : ISecureValue<int>
	{
		int _value;
		readonly int seed;

		public SecureInt(int value = 0) {
			seed = SecureValues.NextSeed();
			// The seed must be assigned before Value, because the setter masks with it.
			Value = value;
		}

		public int Value {
			get {
				return _value ^ seed;
			}
			set {
				_value = value ^ seed;
			}
		}
	}

	[Serializable]
	class SecureUInt : ISecureValue<uint>
	{
		uint _value;
		readonly uint seed;

		public SecureUInt(uint value = 0) {
			seed = (uint)SecureValues.NextSeed();
			Value = value;
		}

		public uint Value {
			get {
				return _value ^ seed;
			}
			set {
				_value = value ^ seed;
			}
		}
	}

	[Serializable]
	class SecureFloat : ISecureValue<float>
	{
		readonly byte[] _bytes;
		byte[] _buffer;
		readonly byte seed;

		public SecureFloat(float v = 0) {
			_buffer = new byte[4];
			_bytes = new byte[4];
			seed = (byte)SecureValues.NextSeed();
			Value = v;
		}

		public float Value {
			get {
				_bytes.CopyTo(_buffer,0);
				Xor(ref _buffer);
				return BitConverter.ToSingle(_buffer,0);
			}
			set {
				_buffer = BitConverter.GetBytes (value);
				Xor(ref _buffer);
				_buffer.CopyTo(_bytes,0);
			}
		}

		/// <summary>
		/// The single seed byte masks all four bytes of the float, and the same call both masks in
		/// the setter and unmasks in the getter.
		/// </summary>
		void Xor(ref byte[] arr) {
			arr[0] ^= seed;
			arr[1] ^= seed;
			arr[2] ^= seed;
			arr[3] ^= seed;
		}
	}

}

/*
 * Turns a UUID string and six date-time numbers into a 32-character lowercase hex passcode by
 * seeding an MT19937 generator with them and joining its first four outputs. Generate builds the
 * key, and InitByArray fills the 624-word state from it on top of a fixed base laid by
 * InitGenRand. NextUInt32 twists the state on its first call and tempers each word it returns.
 * Each Generate reseeds the whole state, so equal inputs always give equal passcodes.
 */
using System;
using System.Text;

namespace AllelioCore
{
    /// <summary>
    /// Mersenne Twister (MT19937) passcode generator. It is seeded from the device UUID and a
    /// UTC time (rounded to the second step the caller chooses); the first outputs, written as
    /// hex, make the passcode. The app and the server compute it alike from the same inputs.
    /// </summary>
    public class MyMersenneTwister : IDisposable
    {
        private const int N = 624;
        private const int M = 397;
        private const uint MATRIX_A = 0x9908b0dfU;
        private const uint UPPER_MASK = 0x80000000U;
        private const uint LOWER_MASK = 0x7fffffffU;
        private const int PASSCODE_WORDS = 4;

        private uint[] _State = new uint[N];
        private int _Index = N + 1;

        public string Generate(string uuid, int year, int month, int day, int hour, int min, int sec)
        {
            // A null UUID counts as empty, which leaves a key of only the six time fields.
            byte[] uuidBytes = Encoding.UTF8.GetBytes(uuid ?? string.Empty);
            // Each UTF-8 byte takes a whole key word, so uuid "ab" gives {0x61, 0x62, year, month,
            // day, hour, min, sec}, eight words. No key is ever shorter than six words.
            uint[] key = new uint[uuidBytes.Length + 6];
            for (int i = 0; i < uuidBytes.Length; i++)
            {
                key[i] = uuidBytes[i];
            }
            key[uuidBytes.Length] = (uint)year;
            key[uuidBytes.Length + 1] = (uint)month;
            key[uuidBytes.Length + 2] = (uint)day;
            key[uuidBytes.Length + 3] = (uint)hour;
            key[uuidBytes.Length + 4] = (uint)min;
            key[uuidBytes.Length + 5] = (uint)sec;
            InitByArray(key);

            StringBuilder passcode = new StringBuilder();
            for (int i = 0; i < PASSCODE_WORDS; i++)
            {
                // "x8" zero-pads each word to eight hex digits, so 0x1a2b gives "00001a2b" and the
                // passcode is always 32 characters.
                passcode.Append(NextUInt32().ToString("x8"));
            }
            return passcode.ToString();
        }

        private void InitGenRand(uint seed)
        {
            _State[0] = seed;
            for (_Index = 1; _Index < N; _Index++)
            {
                _State[_Index] = 1812433253U * (_State[_Index - 1] ^ (_State[_Index - 1] >> 30)) + (uint)_Index;
            }
        }

        private void InitByArray(uint[] key)
        {
            InitGenRand(19650218U);
            int i = 1, j = 0;
            // Runs max(624, key length) steps so every key word, and every state word from 1 on,
            // is mixed in at least once; j wraps so a short key is reused.
            for (int k = Math.Max(N, key.Length); k > 0; k--)
            {
                _State[i] = (_State[i] ^ ((_State[i - 1] ^ (_State[i - 1] >> 30)) * 1664525U)) + key[j] + (uint)j;
                i++; j++;
                // Word 0 is never a target here; it takes a copy of the last word whenever i wraps
                // back to 1.
                if (i >= N) { _State[0] = _State[N - 1]; i = 1; }
                if (j >= key.Length) j = 0;
            }
            for (int k = N - 1; k > 0; k--)
            {
                _State[i] = (_State[i] ^ ((_State[i - 1] ^ (_State[i - 1] >> 30)) * 1566083941U)) - (uint)i;
                i++;
                if (i >= N) { _State[0] = _State[N - 1]; i = 1; }
            }
            _State[0] = 0x80000000U;
            _Index = N;
        }

        private uint NextUInt32()
        {
            if (_Index >= N)
            {
                int k;
                // Word k + M runs past the end once k reaches 227, so the twist splits into direct
                // reads, then reads wrapped by N, then word 623 paired with word 0.
                for (k = 0; k < N - M; k++)
                {
                    uint y = (_State[k] & UPPER_MASK) | (_State[k + 1] & LOWER_MASK);
                    _State[k] = _State[k + M] ^ (y >> 1) ^ ((y & 1U) * MATRIX_A);
                }
                for (; k < N - 1; k++)
                {
                    uint y = (_State[k] & UPPER_MASK) | (_State[k + 1] & LOWER_MASK);
                    _State[k] = _State[k + (M - N)] ^ (y >> 1) ^ ((y & 1U) * MATRIX_A);
                }
                uint last = (_State[N - 1] & UPPER_MASK) | (_State[0] & LOWER_MASK);
                _State[N - 1] = _State[M - 1] ^ (last >> 1) ^ ((last & 1U) * MATRIX_A);
                _Index = 0;
            }

            uint x = _State[_Index++];
            x ^= x >> 11;
            x ^= (x << 7) & 0x9d2c5680U;
            x ^= (x << 15) & 0xefc60000U;
            x ^= x >> 18;
            return x;
        }

        public void Dispose()
        {
            // This only zeroes the state. A later Generate reseeds it fully, so the object stays
            // usable after Dispose.
            Array.Clear(_State, 0, N);
            _Index = N + 1;
        }
    }
}

/*
 * Detects and generates dual-tone keypad signals in 16-bit big-endian PCM. Detect cuts the bytes
 * into 160-byte blocks (80 samples), and each block goes through BytesToSamples and DetectTone
 * into Process. Process keeps a sliding sample window in the shared ToneDetector, runs Goertzel
 * over the eight row/column frequencies and their second harmonics, and checks level, twist,
 * dominance and harmonics. It reports a key only when a candidate that lasted at least 320 samples
 * changes. Init must run first, because it creates the format and detector that Generate and
 * Detect read; Generate sums two sines for one key.
 */
using System;
using App.Metadata.Names;
using Text.Tables;

namespace EvtaFen.Audio.Tones
{
	public class Dtmf
	{
		int minimumBlockLength = 205;
		int bufferLength = 600;
		short maximumAmplitude = 255;

		/// <summary>
		/// Detection state carried between calls to Process; one instance lives in the detector
		/// field and holds the sliding window.
		/// </summary>
		private class ToneDetector
		{
			public ToneDetector(int size)
			{
				Buffer = new short[size];
			}

			public short[] Buffer;

			/// <summary>
			/// Number of valid samples in Buffer; it grows until the first analysis and then stays
			/// fixed as the window length.
			/// </summary>
			public int SamplesElapsed;

			/// <summary>
			/// 0 while the window is still filling, 1 once Process has analysed it and switched to
			/// shifting the window.
			/// </summary>
			public int flgFirst;

			/// <summary>
			/// Samples the current candidate in num_det has lasted; compared with 320 before a key
			/// is reported.
			/// </summary>
			public int hlen;

			public ToneKey num_det;

			public int SampleFrequency;
		}

		private struct Complex
		{
			public override string ToString()
			{
				return string.Format(StringDecoder.Decode(289419335), (object)Real, (object)Imaginary);
			}

			public float Imaginary;

			public float Real;
		}

		private class AudioFormat2
		{
			public AudioFormat2()
			{
			}

			/// <summary>
			/// Init sets this to 16; only SampleFrequency is read elsewhere.
			/// </summary>
			public int BitsPerSecond;

			public int SampleFrequency;
		}

		private enum ToneKey
		{
			NoTone = -1,
			Tone0,
			Tone1,
			Tone2,
			Tone3,
			Tone4,
			Tone5,
			Tone6,
			Tone7,
			Tone8,
			Tone9,
			ToneStar,
			TonePound,
			ToneA,
			ToneB,
			ToneC,
			ToneD
		}

		private AudioFormat2 format;

		private ToneDetector detector;

		/// <summary>
		/// Copied into format and detector by Init, so it must be set before Init is called.
		/// </summary>
		public int SampleFrequency = 8000;

		/// <summary>
		/// Working arrays for Goertzel, sized 2, so each Goertzel call handles at most two
		/// frequencies and overwrites the previous call's values.
		/// </summary>
		private readonly float[] goertzelCoefficients = new float[2];

		/// <summary>
		/// Row 0 holds the low-group frequencies and row 1 the high-group ones; the column indexes
		/// pair with keypad[4 * low + high].
		/// </summary>
		private readonly int[,] toneFrequencies = new int[,]
		{
			{
				697,
				770,
				852,
				941
			},
			{
				1209,
				1336,
				1477,
				1633
			}
		};

		/// <summary>
		/// Keypad laid out row by row: entry 4 * low + high is the key whose tones are
		/// toneFrequencies[0, low] and [1, high].
		/// </summary>
		private readonly ToneKey[] keypad = new ToneKey[]
		{
			ToneKey.Tone1,
			ToneKey.Tone2,
			ToneKey.Tone3,
			ToneKey.ToneA,
			ToneKey.Tone4,
			ToneKey.Tone5,
			ToneKey.Tone6,
			ToneKey.ToneB,
			ToneKey.Tone7,
			ToneKey.Tone8,
			ToneKey.Tone9,
			ToneKey.ToneC,
			ToneKey.ToneStar,
			ToneKey.Tone0,
			ToneKey.TonePound,
			ToneKey.ToneD
		};

		private readonly float[] goertzelQ1 = new float[2];

		private readonly float[] goertzelQ2 = new float[2];

		public Dtmf()
		{
		}

		public bool Init()
		{
			format = new AudioFormat2();
			format.BitsPerSecond = 16;
			format.SampleFrequency = SampleFrequency;
			detector = new ToneDetector(bufferLength);
			detector.SampleFrequency = SampleFrequency;
			detector.hlen = 0;
			// Process overwrites this with NoTone on its first analysis, so this start value is
			// not kept.
			detector.num_det = ToneKey.Tone0;
			detector.flgFirst = 0;
			detector.SamplesElapsed = 0;
			return true;
		}

		/// <summary>
		/// Reads big-endian pairs, e.g. bytes 0x01,0x02 give 258 and 0xFF,0xFE give -2; a trailing
		/// odd byte is ignored.
		/// </summary>
		private short[] BytesToSamples(ArraySegment<byte> data)
		{
			short[] samples = new short[data.Count / 2];
			int index = 0;
			int position = data.Offset;
			ushort high;
			ushort low;

			while (position + 1 < data.Offset + data.Count)
			{
				high = data.Array[position];
				low = data.Array[position + 1];
				samples[index++] = unchecked((short)((high << 8) + low));
				position += 2;
			}
			return samples;
		}

		/// <summary>
		/// Writes each sample high byte first, the inverse of BytesToSamples.
		/// </summary>
		private byte[] SamplesToBytes(ArraySegment<short> samples)
		{
			byte[] data = new byte[samples.Count * 2];
			int index = 0;
			int position = 0;
			short sample;

			while (position < samples.Count)
			{
				sample = samples.Array[position];
				data[index++] = unchecked((byte)(sample >> 8));
				data[index++] = unchecked((byte)(sample & 0xFF));
				position++;
			}
			return data;
		}

		public string Detect(byte[] Buffer)
		{
			return Detect(new ArraySegment<byte>(Buffer));
		}

		/// <summary>
		/// Strings from all 160-byte chunks are appended in order; the last chunk may be shorter,
		/// e.g. 400 bytes give 160, 160 and 80.
		/// </summary>
		public string Detect(ArraySegment<byte> Buffer)
		{
			string result = StringLookupB.Lookup(289419375);
			int offset = Buffer.Offset;
			int remaining = Buffer.Count;
			int length;
			byte[] block;

			while (remaining > 0)
			{
				length = remaining > 160 ? 160 : remaining;
				block = new byte[length];
				Array.Copy(Buffer.Array, offset, block, 0, length);
				remaining -= length;
				offset += length;
				result += DetectBlock(block);
			}
			return result;
		}

		private string DetectBlock(byte[] block)
		{
			return DetectBlock(new ArraySegment<byte>(block));
		}

		/// <summary>
		/// A chunk adds the formatted key only when Process reported one for it; otherwise a fixed
		/// looked-up string is appended.
		/// </summary>
		private string DetectBlock(ArraySegment<byte> block)
		{
			ToneKey tone = ToneKey.NoTone;
			DetectTone(block, ref tone);
			if (tone != ToneKey.NoTone)
			{
				return string.Format(XorStringDecoderB.Decode(289419387), ToneToChar(tone));
			}
			return StringLookupA.Lookup(289419372);
		}

		public byte[] Generate(char toneToGenerate, int duration, int volume)
		{
			// Argument order differs: GenerateTone takes volume before duration.
			return GenerateTone(CharToTone(toneToGenerate), volume, duration);
		}

		private char ToneToChar(ToneKey tone)
		{
			switch (tone)
			{
			case ToneKey.Tone0:
				return '0';
			case ToneKey.Tone1:
				return '1';
			case ToneKey.Tone2:
				return '2';
			case ToneKey.Tone3:
				return '3';
			case ToneKey.Tone4:
				return '4';
			case ToneKey.Tone5:
				return '5';
			case ToneKey.Tone6:
				return '6';
			case ToneKey.Tone7:
				return '7';
			case ToneKey.Tone8:
				return '8';
			case ToneKey.Tone9:
				return '9';
			case ToneKey.ToneStar:
				return '*';
			case ToneKey.TonePound:
				return '#';
			case ToneKey.ToneA:
				return 'A';
			case ToneKey.ToneB:
				return 'B';
			case ToneKey.ToneC:
				return 'C';
			case ToneKey.ToneD:
				return 'D';
			default:
				return '\0';
			}
		}

		private ToneKey CharToTone(char key)
		{
			switch (key)
			{
			case '0':
				return ToneKey.Tone0;
			case '1':
				return ToneKey.Tone1;
			case '2':
				return ToneKey.Tone2;
			case '3':
				return ToneKey.Tone3;
			case '4':
				return ToneKey.Tone4;
			case '5':
				return ToneKey.Tone5;
			case '6':
				return ToneKey.Tone6;
			case '7':
				return ToneKey.Tone7;
			case '8':
				return ToneKey.Tone8;
			case '9':
				return ToneKey.Tone9;
			case '*':
				return ToneKey.ToneStar;
			case '#':
				return ToneKey.TonePound;
			case 'A':
				return ToneKey.ToneA;
			case 'B':
				return ToneKey.ToneB;
			case 'C':
				return ToneKey.ToneC;
			case 'D':
				return ToneKey.ToneD;
			default:
				return ToneKey.NoTone;
			}
		}

		/// <summary>
		/// Always returns true; an empty segment reports NoTone without touching the detector
		/// state.
		/// </summary>
		private bool DetectTone(ArraySegment<byte> data, ref ToneKey tone)
		{
			ToneKey detected = ToneKey.NoTone;
			short[] samples;

			if (data.Count > 0)
			{
				samples = BytesToSamples(data);
				Process(samples, samples.Length, ref detected, detector);
				tone = detected;
			}
			else
			{
				tone = ToneKey.NoTone;
			}
			return true;
		}

		private byte[] GenerateTone(ToneKey tone, int volume, int duration)
		{
			// Duration is in milliseconds, e.g. 100 ms at 8000 Hz gives 800 samples.
			int length = duration * format.SampleFrequency / 1000;
			// Volume acts as attenuation in decibels below maximumAmplitude, e.g. volume 10 gives
			// 255 / 10 = 25.5.
			double amplitude = maximumAmplitude / Math.Pow(10.0, volume / 10.0);
			short[] samples = new short[length];
			double value;

			for (int low = 0; low < 4; low++)
			{
				for (int high = 0; high < 4; high++)
				{
					if (tone != keypad[4 * low + high])
					{
						continue;
					}

					for (int i = 0; i < length; i++)
					{
						// Each sine gets half the amplitude, so their sum stays within amplitude.
						value = amplitude / 2.0 * (Math.Sin(2.0 * Math.PI * i * toneFrequencies[0, low] / format.SampleFrequency) + Math.Sin(2.0 * Math.PI * i * toneFrequencies[1, high] / format.SampleFrequency));
						if (value > maximumAmplitude)
						{
							samples[i] = maximumAmplitude;
						}
						else if (value < -32768.0)
						{
							samples[i] = -32768;
						}
						else
						{
							samples[i] = unchecked((short)value);
						}
					}
					return SamplesToBytes(new ArraySegment<short>(samples));
				}
			}
			// Reached when the key is not in the keypad, e.g. NoTone from an unknown character.
			return null;
		}

		private ToneKey FindTone(int lowFrequency, int highFrequency)
		{
			for (int low = 0; low < 4; low++)
			{
				for (int high = 0; high < 4; high++)
				{
					if (toneFrequencies[0, low] == lowFrequency && toneFrequencies[1, high] == highFrequency)
					{
						return keypad[low * 4 + high];
					}
				}
			}
			// Process only passes frequencies taken from the table, so this fallback is not hit
			// from there.
			return ToneKey.Tone0;
		}

		private int Process(short[] samples, int count, ref ToneKey result, ToneDetector state)
		{
			ToneKey tone = ToneKey.NoTone;
			Complex[] block = new Complex[bufferLength];
			Complex[] fundamental = new Complex[2];
			Complex[] harmonic = new Complex[2];
			float[] fundamentalMagnitudes = new float[8];
			float[] harmonicMagnitudes = new float[8];
			float[] frequencies = new float[2];
			int lowFrequency = 0;
			int highFrequency = 0;
			int lowIndex = 0;
			int highIndex = 0;
			int magnitudeCount = 0;
			int valid = 1;
			float lowMaximum = 0f;
			float highMaximum = 0f;
			short[] shifted = new short[bufferLength];
			float minimumLevel;
			float maximumLevel;
			int i, j;

			// Sliding mode: drops the oldest count samples and appends the new ones, keeping the
			// window length fixed.
			if (state.flgFirst == 1)
			{
				for (i = count, j = 0; i < state.SamplesElapsed && j < state.SamplesElapsed - count; i++, j++)
				{
					shifted[j] = state.Buffer[i];
				}
				for (i = 0, j = state.SamplesElapsed - count; i < count && j < state.SamplesElapsed; i++, j++)
				{
					shifted[j] = samples[i];
				}
				for (i = 0; i < state.SamplesElapsed; i++)
				{
					state.Buffer[i] = shifted[i];
				}
			}

			// Filling mode: with 80-sample calls the window grows 80, 160, 240 and the first
			// analysis runs on 240 samples.
			if (state.flgFirst == 0 && state.SamplesElapsed <= minimumBlockLength)
			{
				for (i = state.SamplesElapsed, j = 0; i < count + state.SamplesElapsed && j < count; i++, j++)
				{
					state.Buffer[i] = samples[j];
				}
				state.SamplesElapsed += count;
			}

			// Nothing is analysed until at least minimumBlockLength samples are buffered.
			if (state.SamplesElapsed < minimumBlockLength)
			{
				return 0;
			}

			// Accepted peak levels: 255 * 10^0.7 ≈ 1278 up to 255 * 10^3 = 255000.
			minimumLevel = maximumAmplitude * DecibelsToRatio(7f);
			maximumLevel = maximumAmplitude * DecibelsToRatio(30f);

			for (i = 0; i < state.SamplesElapsed; i++)
			{
				block[i].Real = state.Buffer[i];
				block[i].Imaginary = 0f;
			}

			for (i = 0; i < 2; i++)
			{
				for (j = 0; j < 4; j += 2)
				{
					// Maps each frequency to cycles per sample with an integer bin, e.g. 697 * 240
					// / 8000 = 20 by integer division, then (20 + 0.5) / 240 ≈ 0.0854.
					frequencies[0] = (float)((0.5 + toneFrequencies[i, j] * state.SamplesElapsed / state.SampleFrequency) / state.SamplesElapsed);
					frequencies[1] = (float)((0.5 + toneFrequencies[i, j + 1] * state.SamplesElapsed / state.SampleFrequency) / state.SamplesElapsed);
					Goertzel(block, state.SamplesElapsed, fundamental, frequencies);
					// Same mapping at twice the frequency, used to reject signals with strong
					// second harmonics.
					frequencies[0] = (float)((0.5 + 2 * toneFrequencies[i, j] * state.SamplesElapsed / state.SampleFrequency) / state.SamplesElapsed);
					frequencies[1] = (float)((0.5 + 2 * toneFrequencies[i, j + 1] * state.SamplesElapsed / state.SampleFrequency) / state.SamplesElapsed);
					Goertzel(block, state.SamplesElapsed, harmonic, frequencies);
					fundamentalMagnitudes[magnitudeCount] = (float)Math.Sqrt(Math.Pow(fundamental[0].Real, 1.0) + Math.Pow(fundamental[0].Imaginary, 2.0));
					fundamentalMagnitudes[magnitudeCount + 1] = (float)Math.Sqrt(Math.Pow(fundamental[1].Real, 1.0) + Math.Pow(fundamental[1].Imaginary, 2.0));
					harmonicMagnitudes[magnitudeCount] = (float)Math.Sqrt(Math.Pow(harmonic[0].Real, 1.0) + Math.Pow(harmonic[0].Imaginary, 2.0));
					harmonicMagnitudes[magnitudeCount + 1] = (float)Math.Sqrt(Math.Pow(harmonic[1].Real, 1.0) + Math.Pow(harmonic[1].Imaginary, 2.0));
					// Indexes 0 to 3 end up holding 697, 770, 852 and 941 Hz, and indexes 4 to 7
					// hold 1209 to 1633 Hz.
					magnitudeCount += 2;
				}
			}

			for (i = 0; i < magnitudeCount; i++)
			{
				if (i < 4)
				{
					if (fundamentalMagnitudes[i] > lowMaximum)
					{
						lowMaximum = fundamentalMagnitudes[i];
						lowIndex = i;
					}
				}
				else if (fundamentalMagnitudes[i] > highMaximum)
				{
					highMaximum = fundamentalMagnitudes[i];
					highIndex = i;
				}
			}

			// Twist check: the truncated decibel ratio of the two peaks must be at most 4, and
			// each peak must lie within the level range.
			bool inRange = !(Math.Abs((int)(10.0 * Math.Log10((double)(fundamentalMagnitudes[highIndex] / fundamentalMagnitudes[lowIndex])))) > 4.0)
				&& !(fundamentalMagnitudes[highIndex] < minimumLevel)
				&& !(fundamentalMagnitudes[highIndex] > maximumLevel)
				&& !(fundamentalMagnitudes[lowIndex] < minimumLevel)
				&& !(fundamentalMagnitudes[lowIndex] > maximumLevel);

			if (inRange)
			{
				for (i = 0; i < magnitudeCount; i++)
				{
					if (i < 4)
					{
						// Each chosen peak must be at least twice every other value in its own
						// group, or the frame is rejected.
						if (i != lowIndex && fundamentalMagnitudes[lowIndex] < 2f * fundamentalMagnitudes[i])
						{
							valid = 0;
						}
					}
					else if (i != highIndex && fundamentalMagnitudes[highIndex] < 2f * fundamentalMagnitudes[i])
					{
						valid = 0;
					}
				}

				if (valid != 0)
				{
					// A group counts only if its fundamental exceeds twice its second-harmonic
					// value; highIndex - 4 maps back to the column.
					if (fundamentalMagnitudes[highIndex] > 2f * harmonicMagnitudes[highIndex])
					{
						highFrequency = toneFrequencies[1, highIndex - 4];
					}
					if (fundamentalMagnitudes[lowIndex] > 2f * harmonicMagnitudes[lowIndex])
					{
						lowFrequency = toneFrequencies[0, lowIndex];
					}
					if (lowFrequency != 0 && highFrequency != 0)
					{
						tone = FindTone(lowFrequency, highFrequency);
					}
				}
			}

			// After the first analysis the counter starts at the window length, e.g. 240, and the
			// candidate is cleared.
			if (state.flgFirst == 0)
			{
				state.num_det = ToneKey.NoTone;
				state.hlen = state.SamplesElapsed;
				state.flgFirst = 1;
			}

			// A new candidate adds count to hlen; after silence hlen is 0, so four 80-sample
			// frames give 320.
			if (state.num_det == ToneKey.NoTone)
			{
				if (tone != ToneKey.NoTone)
				{
					state.num_det = tone;
					state.hlen += count;
				}
				return 0;
			}

			if (tone == state.num_det)
			{
				state.hlen += count;
				return 0;
			}

			// A key is reported only when the candidate changes, and only if it lasted 320 samples
			// or more; otherwise it is dropped.
			if (state.hlen >= 320)
			{
				result = state.num_det;
			}
			// A new non-silent result starts counting from this frame's samples; silence resets
			// the count to zero.
			state.hlen = tone == ToneKey.NoTone ? 0 : count;
			state.num_det = tone;
			return 0;
		}

		private bool Goertzel(Complex[] samples, int count, Complex[] output, float[] frequencies)
		{
			int length = frequencies.Length;
			float previous = 0f;
			float sample;
			int i, j;

			for (i = 0; i < length; i++)
			{
				goertzelQ1[i] = goertzelQ2[i] = 0f;
				// The coefficient is 2cos(2πf), with f in cycles per sample as computed by
				// Process.
				goertzelCoefficients[i] = (float)(2.0 * Math.Cos(2.0 * Math.PI * frequencies[i]));
			}

			for (i = 0; i < count; i++)
			{
				sample = samples[i].Real;
				for (j = 0; j < length; j++)
				{
					previous = goertzelQ1[j];
					// Second-order Goertzel recurrence run on the real part only, updating both
					// frequencies per sample.
					goertzelQ1[j] = sample + goertzelCoefficients[j] * goertzelQ1[j] - goertzelQ2[j];
					goertzelQ2[j] = previous;
				}
			}

			for (i = 0; i < length; i++)
			{
				// Only Real is written, so each output holds one value per frequency; Imaginary
				// keeps whatever the caller's array held.
				output[i].Real = 1f + (goertzelQ1[i] * goertzelQ1[i] + goertzelQ2[i] * goertzelQ2[i] - goertzelCoefficients[i] * goertzelQ1[i] * goertzelQ2[i]);
			}
			return true;
		}

		/// <summary>
		/// Power-ratio conversion, e.g. 7 dB gives 10^0.7 ≈ 5.01.
		/// </summary>
		private float DecibelsToRatio(float decibels)
		{
			return (float)Math.Pow(10.0, decibels / 10.0);
		}
	}
}

// Stand-in for NMeCab (a Japanese morphological analyser with the IPA dictionary, which no registry here serves).
// It has only the members that NMeCabManager calls. With no dictionary it splits the text into runs of one
// kind of character (kanji, hiragana, katakana, latin letters and digits, other), between a BOS and an EOS node
// as MeCab does. A kana run gets a feature of nine fields with its reading in katakana (the eighth field);
// any other run gets a feature of unknown words, without a reading.
using System;
using System.Text;

namespace NMeCab
{
	public class MeCabParam
	{
		public string DicDir { get; set; }
	}

	public class MeCabNode
	{
		public MeCabNode Next { get; internal set; }

		public string Surface { get; internal set; }

		public string Feature { get; internal set; }

		/// <summary>The kind of character of the run; 0 for the BOS and EOS nodes.</summary>
		public uint CharType { get; internal set; }

		public ushort PosId { get; internal set; }
	}

	public class MeCabTagger : IDisposable
	{
		// the kinds of character, as CharType
		private const uint Other = 1, Kanji = 2, Hiragana = 3, Katakana = 4, Alnum = 5;

		private MeCabTagger()
		{
		}

		public static MeCabTagger Create(MeCabParam param)
		{
			return new MeCabTagger();
		}

		public MeCabNode ParseToNode(string text)
		{
			var bos = new MeCabNode { Surface = "", Feature = "BOS/EOS,*,*,*,*,*,*,*,*" };
			var last = bos;
			for (var start = 0; start < text.Length;)
			{
				var type = TypeOf(text[start]);
				var end = start + 1;
				while (end < text.Length && TypeOf(text[end]) == type)
				{
					end++;
				}
				var surface = text.Substring(start, end - start);
				last = last.Next = new MeCabNode { Surface = surface, CharType = type, PosId = (ushort)type, Feature = FeatureOf(surface, type) };
				start = end;
			}
			last.Next = new MeCabNode { Surface = "", Feature = bos.Feature };
			return bos;
		}

		private static uint TypeOf(char c)
		{
			if (c >= '\u3041' && c <= '\u309F') return Hiragana;
			if ((c >= '\u30A1' && c <= '\u30FF') || c == 'ー') return Katakana;
			if ((c >= '\u4E00' && c <= '\u9FFF') || c == '々') return Kanji;
			if (char.IsLetterOrDigit(c)) return Alnum;
			return Other;
		}

		private static string FeatureOf(string surface, uint type)
		{
			if (type != Hiragana && type != Katakana)
			{
				return "名詞,一般,*,*,*,*,*";
			}
			var reading = new StringBuilder();
			foreach (var c in surface)
			{
				// hiragana to katakana
				reading.Append(c >= '\u3041' && c <= '\u3096' ? (char)(c + 0x60) : c);
			}
			return $"名詞,一般,*,*,*,*,{surface},{reading},{reading}";
		}

		public void Dispose()
		{
		}
	}
}

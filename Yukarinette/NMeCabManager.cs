/*
 * Singleton wrapper around an NMeCab tagger that splits Japanese text into morphemes and returns
 * each one with its surface form, a length, a part-of-speech id and a hiragana reading. Create
 * must load the dictionary before Analysis is called. Dispose releases the tagger.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using NMeCab;

namespace Yukarinette
{
	public class NMeCabManager : IDisposable
	{
		public static NMeCabManager Instance { get; protected set; }

		private MeCabTagger _MeCab;

		// 静的のコンストラクタ
		static NMeCabManager()
		{
			Instance = new NMeCabManager();
		}

		// コンストラクタ
		private NMeCabManager()
		{
			_MeCab = null;
		}

		public void Create()
		{
			MeCabParam param = new MeCabParam();
			// This relative dictionary path is resolved against the process's current working
			// directory.
			param.DicDir = ".\\dic\\ipadic";
			_MeCab = MeCabTagger.Create(param);
		}

		public void Dispose()
		{
			if (_MeCab != null) {
				_MeCab.Dispose();
				_MeCab = null;
			}
		}

		/// <summary>
		/// 文章を品詞ごとに単語分割のリストを返します
		/// </summary>
		/// <param name="text">解析を行う文章</param>
		/// <returns>解析結果の詳細単語リスト</returns>
		public YukarinetteWordDetailData[] Analysis(string text)
		{
			List<YukarinetteWordDetailData> list = new List<YukarinetteWordDetailData>();

			// Walks the parsed nodes as a linked list, through Next, until it reaches null.
			for (MeCabNode node = this._MeCab.ParseToNode(text); node != null; node = node.Next) {
				if (node.CharType > 0) {
					string[] words = node.Feature.Split(',');
					string surface = node.Surface;
					int textlength = 0;
					ushort type = node.PosId;
					string utf8;

					// An IPADIC feature string holds the reading at index 7. With fewer than 8
					// fields there is no reading, so the surface form is used as both the reading
					// and the length source.
					if (8 > words.Length) {
						// 文章中には、品詞情報もないため、不明な形態素
						utf8 = node.Surface;
						textlength = node.Surface.Length;
					} else {
						// ふりがな - カタカナで表示される時の対処
						utf8 = Strings.StrConv(words[7], VbStrConv.Hiragana, 0);
						textlength = words[7].Length;
					}

					YukarinetteWordDetailData data = new YukarinetteWordDetailData(surface, textlength, type, utf8);
					list.Add(data);
				}
			}
			return list.ToArray();
		}
	}
}

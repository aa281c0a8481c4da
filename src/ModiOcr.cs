/*
 * Runs OCR on image files through a native library that is reached with a handle. Each call
 * creates the handle, recognises one or more files with it, reads the results, then releases it.
 * Mode 0 reads the page's full text. Any other mode reads each word with its box, sorts the words
 * into lines by their vertical position, and joins them left to right into text lines. Spaces are
 * added between words, except before words that count as CJK-like.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Windows;

namespace DaltaTix
{
	class ModiOcr
	{
		#region Base
		[DllImport("ModiOcr.dll", CharSet = CharSet.Unicode)]
		public static extern bool modiLocateXml(string xmlIn, string xmlOut, string imageIn);
		[DllImport("ModiOcr.dll", CharSet = CharSet.Unicode)]
		public static extern bool modiOcrXml(string xmlIn, string xmlOut);

		[DllImport("ModiOcr.dll")]
		private static extern void modiInit();
		[DllImport("ModiOcr.dll")]
		private static extern IntPtr createModi();
		[DllImport("ModiOcr.dll")]
		private static extern void releaseModi(IntPtr modi);

		[DllImport("ModiOcr.dll", CharSet = CharSet.Unicode)]
		private static extern void modiOcr(IntPtr modi, string file, string lang);
		[DllImport("ModiOcr.dll", CharSet = CharSet.Unicode)]
		private static extern void modiOcrEx(IntPtr modi, string file, string lang);

		[DllImport("ModiOcr.dll")]
		private static extern int modiFullLength(IntPtr modi);
		[DllImport("ModiOcr.dll", CharSet = CharSet.Unicode)]
		private static extern bool modiFullText(IntPtr modi, StringBuilder buffer, int bufsize);

		[DllImport("ModiOcr.dll")]
		private static extern int modiWordCount(IntPtr modi);
		[DllImport("ModiOcr.dll")]
		private static extern int modiWordLength(IntPtr modi, int index);
		[DllImport("ModiOcr.dll", CharSet = CharSet.Unicode)]
		private static extern bool modiWordText(IntPtr modi, int index, StringBuilder buffer, int bufsize);
		[DllImport("ModiOcr.dll")]
		private static extern bool modiWordRect(IntPtr modi, int index, out int left, out int top, out int right, out int bottom);
		[DllImport("ModiOcr.dll")]
		private static extern int modiWordLineId(IntPtr modi, int index);
		#endregion

		#region structure
		/// <summary>
		/// Serves both as the result of a whole file and as a single word. For a file, length holds
		/// the word count, or 1 in mode 0.
		/// </summary>
		public class ModiInfo
		{
			public int id { get; set; }
			public int length { get; set; }
			public Rect rect { get; set; }
			public string strValue { get; set; }
			public int lineId { get; set; }
		}
		#endregion

		public static ModiInfo DoModiOcr(string filename, int lang, int mode = 1)
		{
			IntPtr modi = createModi();
			string lang_str = GetOcrLanguage(lang);
			modiOcrEx(modi, filename, lang_str);
			// Results are read before the handle is released, because they come from the handle's
			// state.
			ModiInfo result = GetModiOcrResult(modi, mode);
			releaseModi(modi);

			return result;
		}

		/// <summary>
		/// One handle serves all files in order. After each file, progress gets that file's index.
		/// The result array lines up with filenames.
		/// </summary>
		public static ModiInfo[] DoModiOcrBatch(string[] filenames, int lang, int mode = 1, Action<int> progress = null)
		{
			List<ModiInfo> result = new List<ModiInfo>();
			IntPtr modi = createModi();
			string lang_str = GetOcrLanguage(lang);
			for (int i = 0; i < filenames.Length; i++)
			{
				modiOcrEx(modi, filenames[i], lang_str);
				result.Add(GetModiOcrResult(modi, mode));
				if (progress != null) {
					progress(i);
				}
			}
			releaseModi(modi);
			return result.ToArray();
		}

		/// <summary>
		/// Codes 1 to 20 map to named languages. Anything else, including 0 or negative codes,
		/// falls back to english.
		/// </summary>
		public static string GetOcrLanguage(int lang)
		{
			switch (lang)
			{
				case 1: return "chinese_t";
				case 2: return "chinese_s";
				case 3: return "czech";
				case 4: return "danish";
				case 5: return "dutch";
				case 6: return "finnish";
				case 7: return "french";
				case 8: return "german";
				case 9: return "greek";
				case 10: return "hungarian";
				case 11: return "italian";
				case 12: return "japanese";
				case 13: return "korean";
				case 14: return "norwegian";
				case 15: return "polish";
				case 16: return "portuguese";
				case 17: return "russian";
				case 18: return "spanish";
				case 19: return "swedish";
                case 20: return "turkish";
				default: return "english";
			}
		}

		private static ModiInfo GetModiOcrResult(IntPtr modi, int mode = 0)
		{
			ModiInfo info = new ModiInfo();
			if (mode == 0)
			{
				// Each length gets one extra slot so the buffer can also hold the terminator.
				int bufsize = modiFullLength(modi) + 1;
				StringBuilder buffer = new StringBuilder(bufsize);
				modiFullText(modi, buffer, bufsize);

				info.length = 1;
				info.rect = Rect.Empty;
				info.strValue = buffer.ToString();
			}
			else
			{
				int count = modiWordCount(modi);
				List<ModiInfo> list = new List<ModiInfo>();
				for (int i = 0; i < count; i++)
				{
					int bufsize = modiWordLength(modi, i) + 1;
					StringBuilder buffer = new StringBuilder(bufsize);
					modiWordText(modi, i, buffer, bufsize);
					string str = buffer.ToString();

					int left, right, top, bottom;
					modiWordRect(modi, i, out left, out top, out right, out bottom);

					ModiInfo child = new ModiInfo();
					child.id = i;
					// Stores the buffer size, which is the word length plus one.
					child.length = bufsize;
					// Boxes with right below left, or bottom above top, get zero width or height
					// instead of a negative size.
					child.rect = new Rect(left, top, right - left > 0 ? right - left : 0, bottom - top > 0 ? bottom - top : 0);
					child.strValue = str;
					list.Add(child);
				}

				if (list.Count > 0)
				{
					// The file-level rect is the union of all word boxes. With no words it stays
					// Rect.Empty.
					double top_o = (from f in list select f.rect.Top).Min();
					double left_o = (from f in list select f.rect.Left).Min();
					double bottom_o = (from f in list select f.rect.Bottom).Max();
					double right_o = (from f in list select f.rect.Right).Max();
					info.rect = new Rect(left_o, top_o, Math.Abs(right_o - left_o), Math.Abs(bottom_o - top_o));
				}
				else
				{
					info.rect = Rect.Empty;
				}
				info.length = count;
				info.strValue = ParseResult(list.ToArray());
			}

			return info;
		}

		/// <summary>
		/// Sorts words by top edge and compares each one with the current line's top and average
		/// height. Integer division is used throughout. Example: a line at top 100 with two words
		/// of height 20 has an average of 20. A word at 125 with height 20 starts a new line,
		/// because 25 &gt; 20 and 45 &gt; 40. A word at 110 joins the line.
		/// </summary>
		private static string ParseResult(ModiInfo[] list)
		{
			if (list.Length <= 0)
			{
				return string.Empty;
			}

			int total_height = 0; //累计高度
			int line_height = 0;  //行高
			int lineCount = 0;    //行数
			// Indexed by word id. The ids run from 0 to count-1, so this works only for lists
			// built by GetModiOcrResult.
			int[] lineIndxs = new int[list.Length]; //行索引
			int lineTotal = 0;    //总共行数
			int lineNow = 0;      //当前行数
			foreach (var item in list.OrderBy(data => data.rect.Top))
			{
				int index = item.id;
				// Taken before lineNow is updated, so it measures the word's offset from the
				// current line's top.
				double rect_top = item.rect.Top - lineNow;
				if (lineCount == 0)
				{
					line_height = (int)item.rect.Height; //设定行高
					lineNow = (int)item.rect.Top;        //设定当前Top
					lineCount = 1;
				}
				else
				{
					//上下行可以连接阈值，这样字不重叠的话可以连接
					if (rect_top > (line_height / lineCount) && ((item.rect.Height + rect_top) > ((2 * line_height) / lineCount)))
					{
						lineTotal++;
						line_height = (int)item.rect.Height;
						lineCount = 1;
						lineNow = (int)item.rect.Top;
					}
					else
					{
						line_height += (int)item.rect.Height;
						lineCount++;
					}
				}

				lineIndxs[index] = lineTotal;
			}

			//设定行号
			lineTotal = lineTotal + 1;
			// The loop counted line breaks; after the increment above, lineTotal is the number of
			// lines.
			for (int i = 0; i < list.Length; i++)
			{
				list[i].lineId = lineIndxs[i];
			}

			//整理出分行的txt
			StringBuilder all_sb = new StringBuilder();
			for (int i = 0; i < lineTotal; i++)
			{
				StringBuilder line_sb = new StringBuilder();
				// Words are placed left to right. A space goes before each word that is not
				// CJK-like, and Trim removes the space at the start of the line.
				foreach (var item in list.Where(data => data.lineId == i).OrderBy(data => data.rect.Left))
				{
					string str = item.strValue;
					if (!IsZH(str))
					{
						line_sb.Append(" ");
					}
					line_sb.Append(str);
				}
				string line_str = line_sb.ToString();
				all_sb.AppendLine(line_str.Trim());
			}
			return all_sb.ToString();
		}

		/// <summary>
		/// True when the whole word falls inside one of the four listed code-point ranges, or when
		/// it contains any of the listed punctuation marks.
		/// </summary>
		private static bool IsZH(string value)
		{
			//for full / half with character
			if (Regex.IsMatch(value, "^[\uAC00-\uD7FF]+$") ||
				Regex.IsMatch(value, "^[\u0800-\u4E00]+$") ||
				Regex.IsMatch(value, "^[\u4E00-\u9FA5]+$") ||
				Regex.IsMatch(value, "^[\uFB00-\uFFFD]+$") ||
			Regex.IsMatch(value, "[‧，。；？~！：‘“”’【】（）`]"))
			{
				return true;
			}
			return false;
		}
	}
}

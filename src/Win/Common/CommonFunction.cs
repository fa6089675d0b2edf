/*
 * Turns a name into pinyin initials by encoding each character as GB2312 and finding its two-byte
 * code in a sorted table of letter ranges. Characters outside those ranges, single-byte ones
 * included, are appended unchanged, so "A3王松-b" gives "A3ws-b" and the case of Latin letters is
 * kept.
 */
using System.Text;

namespace ZENLEREX.Win.Common
{
    /// <summary>
    /// 公共函数
    /// </summary>
    public class CommonFunction
    {
        // GB2312 一级汉字按拼音排序，下面是各首字母第一个字的编码（没有以 i、u、v 开头的拼音），最后一个数是一级汉字的结尾
        private static readonly int[] LetterStart = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896,
            50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481, 55290 };
        private const string Letters = "abcdefghjklmnopqrstwxyz";

        /// <summary>
        /// 取名称的拼音首字母，如“张三”为“zs”；其他字符照原样保留
        /// </summary>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public static string GetFirstLetter(string name)
        {
            Encoding gb2312 = Encoding.GetEncoding("GB2312");
            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char ch in name)
            {
                byte[] bytes = gb2312.GetBytes(ch.ToString());
                // A single-byte character gets code 0, so the loop below drives i to -1. A code at
                // or above the table's last entry gets through the loop but fails the end check,
                // so the character itself is kept.
                int code = bytes.Length == 2 ? bytes[0] * 256 + bytes[1] : 0;
                int i = Letters.Length - 1;
                while (i >= 0 && code < LetterStart[i]) i--;
                if (i >= 0 && code < LetterStart[Letters.Length])
                    sb.Append(Letters[i]);
                else
                    sb.Append(ch);
            }
            return sb.ToString();
        }
    }
}

/*
 * Static helpers for URL encoding and decoding with a named charset, the current Unix time in
 * seconds, and fixed-length random digit strings. Encoding and decoding return an empty string for
 * null or blank input and fall back to GB2312 if the named charset cannot be loaded. The random
 * string comes from four cryptographic random bytes, cut down or zero-padded to the requested
 * length.
 */
using System;
using System.Security.Cryptography;
using System.Web;

namespace PaymentLib.MTen
{
	/// <summary>
	/// 工具类.
	/// </summary>
	public class TenpayUtil
	{
		public	TenpayUtil()
		{
		}

		/** 对字符串进行URL编码
		@param instr 要编码的字符串
		@param charset 编码字符集
		@return 编码后的字符串
		*/
		public static string UrlEncode(string instr, string charset)
		{
			// Whitespace-only input also returns "", so spaces are never encoded.
			if (instr == null || instr.Trim() == "")
				return "";
			else
			{
				string res;

				try
				{
					// Encoding.GetEncoding throws for an unknown charset name, which sends control
					// to the GB2312 fallback.
					res = HttpUtility.UrlEncode(instr, System.Text.Encoding.GetEncoding(charset));
				}
				catch (Exception)
				{
					res = HttpUtility.UrlEncode(instr, System.Text.Encoding.GetEncoding("GB2312"));
				}
				return res;
			}
		}

		/** 对字符串进行URL解码
		@param instr 要解码的字符串
		@param charset 编码字符集
		@return 解码后的字符串
		*/
		public static string UrlDecode(string instr, string charset)
		{
			if (instr == null || instr.Trim() == "")
				return "";
			else
			{
				string res;

				try
				{
					res = HttpUtility.UrlDecode(instr, System.Text.Encoding.GetEncoding(charset));
				}
				catch (Exception)
				{
					res = HttpUtility.UrlDecode(instr, System.Text.Encoding.GetEncoding("GB2312"));
				}
				return res;
			}
		}

		/** 取出当前的unix时间戳 
		@return 返回Unix时间戳
		*/
		public static uint UnixStamp()
		{
            // Moves the epoch into local time before subtracting it from local now;
            // Convert.ToUInt32 then rounds to the nearest whole second.
            TimeSpan ts = DateTime.Now- TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
			return Convert.ToUInt32(ts.TotalSeconds);
		}

		/**生成随机字符串
        @param length  目标字符串长度
		*/
		public static string BuildRandomStr(int length)
		{
			byte[] buf = new byte[4];
			using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
			{
				rng.GetBytes(buf);
			}
			// Masking with int.MaxValue clears the sign bit, leaving 0 to 2147483647, so at most
			// 10 digits.
			int ran_num = BitConverter.ToInt32(buf, 0) & int.MaxValue;
			string ran_string = ran_num.ToString();
			// Longer numbers keep their leading digits: 123456 with length 3 gives "123".
			if(ran_string.Length > length)
			{
				ran_string = ran_string.Substring(0, length);
			}
			else if(ran_string.Length < length)
			{
				// Shorter numbers are left-padded with zeros: 4521 with length 6 gives "004521"; a
				// length above 10 is always padded.
				int append_num = length - ran_string.Length;
				while(append_num>0)
				{
					ran_string = ran_string.Insert(0,"0");
					append_num--;
				}
			}
			
			return ran_string;
		}
	}
}

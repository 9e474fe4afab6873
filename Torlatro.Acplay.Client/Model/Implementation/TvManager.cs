/*
 * Wraps the TV service, checking channel info and the channel list before returning them, and
 * passes ad-log and user-channel calls straight through. The channel info body is decoded segment
 * by segment and deserialized from JSON. It is then accepted only if it echoes the caller's token
 * and reports a server time within 60 minutes of the local clock. The channel list is accepted
 * only if its decoded hash equals the MD5 hex of every channel id and address joined in list
 * order. Each failed check throws with a message taken from the string resources.
 */
using Zensatec.ClientModel;
using Torlatro.Acplay.ClientLibrary.Service;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using SecureStrings;

namespace Torlatro.Acplay.Client.Model.Implementation
{
	public class TvManager : ITvManager
	{
		public async Task<PrivateChannelInfo> GetChannelInfo(string channelId, string token)
		{
			var response = await ServiceFactory.TvService.GetChannelInfo(channelId, token);
			
			// An empty or whitespace body is rejected before any decoding is attempted.
			if (string.IsNullOrWhiteSpace(response.Body))
			{
				throw new Exception(StringResources.StringLookup.GetString(24228));
			}
			var infoText = SegmentDecoder.DecodeSegments(response.Body);
			var info = JsonConvert.DeserializeObject<PrivateChannelInfo>(infoText);
			
			// The token comparison ignores case and uses the current culture.
			if (!info.Token.Equals(token, StringComparison.CurrentCultureIgnoreCase))
			{
				throw new ArgumentException(StringResources.StringLookup.GetString(18894));
			}
			// ParseExact throws FormatException if the server time does not match the resource
			// format exactly.
			var serverTime = DateTime.ParseExact(info.CurrentTime, StringResources.StringLookup.GetString(23290), CultureInfo.CurrentCulture, DateTimeStyles.None);
			var clientTime = DateTime.Now;
			var timeSpan = clientTime - serverTime;
			// The difference counts in both directions: server 12:00 and client 13:30 gives 90
			// minutes and throws, while exactly 60 passes.
			if (Math.Abs(timeSpan.TotalMinutes) > 60)
			{
				throw new ArgumentException(StringResources.StringLookup.GetString(24268));
			}
			return info;
		}

		public async Task<TvChannelList> GetChannelList()
		{
			var list = await ServiceFactory.TvService.GetChannelList();


			var expectedHash = SegmentDecoder.DecodeSegments(list.Hash);
			// Id and address are appended with no separator, so "ab"+"c" and "a"+"bc" produce the
			// same hashed text.
			var sb = new StringBuilder();
			foreach (TvChannelItem item in list.ChannelList)
			{
				sb.Append(item.ChannelId);
				sb.Append(item.Address);
			}
			// Ordinal, case-sensitive comparison; ComputeMd5Hex always produces lowercase hex.
			if (expectedHash != ComputeMd5Hex(sb.ToString()))
			{
				throw new Exception(StringResources.StringLookup.GetString(24280));
			}
			return list;

		}

		public Task AddAdLog(string channelId, string token, IEnumerable<string> adText)
		{
			return ServiceFactory.TvService.AddAdLog(channelId, token, adText);
		}

		public Task AddUserChannel(string name, string url, int hours, int userId, int token)
		{
			return ServiceFactory.TvService.AddUserChannel(name, url, hours, userId, token);
		}

		public Task DeleteUserChannel(string channelId, int userId, int token)
		{
			return ServiceFactory.TvService.DeleteUserChannel(channelId, userId, token);
		}

		/// <summary>
		/// One shared hasher instance serves every call.
		/// </summary>
		private static readonly MD5CryptoServiceProvider Md5 = new MD5CryptoServiceProvider();
		/// <summary>
		/// Writes two lowercase hex digits per byte, 32 in all; byte 167 gives 167&gt;&gt;4 = 10
		/// ("a") and (2672 &amp; 255)&gt;&gt;4 = 7 ("7"), so "a7".
		/// </summary>
		private static string ComputeMd5Hex(string text)
		{
			byte[] hashBytes = Md5.ComputeHash(Encoding.UTF8.GetBytes(text));
			var stringBuilder = new StringBuilder(32);
			foreach (byte b in hashBytes)
			{
				int value = Convert.ToInt32(b);
				int nibble = value >> 4;
				stringBuilder.Append(Convert.ToString(nibble, 16));
				nibble = ((value << 4 & 255) >> 4);
				stringBuilder.Append(Convert.ToString(nibble, 16));
			}
			return stringBuilder.ToString();
		}
	}
}

using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace SecureStrings {
	static class SegmentDecoder
	{
		/// <summary>
		/// Decrypts every '|'-separated segment with the public key and joins the results
		/// </summary>
		/// <param name="text">segments separated by '|'</param>
		/// <returns>decrypted text</returns>
		public static string DecodeSegments(string text) {
			string publicKey = StringResources.StringLookup.GetString(4694);
			
			StringBuilder sb = new StringBuilder();
			// Each segment is decrypted on its own and appended in input order with no separator;
			// empty segments, even from empty text, still reach DecryptString.
			text.Split(new char[] { '|' })  // split into an array
				.Select(s => Torlatro.Acplay.Client.Model.Utility.RSAHelper.DecryptString(s, publicKey))  // decrypt all
				.ToList()  // transfer into a list
				.ForEach(s => sb.Append(s));  // attach them together
			
			return sb.ToString();
		}
	}
}

/*
 * Compares strings for equality ignoring case under the current culture, and takes hashes from the
 * framework's matching culture comparer.
 */
using System;
using System.Collections.Generic;

namespace Torlatro.Acplay.Client.Model.Implementation
{
	public class StringIgnoreCaseComparer : IEqualityComparer<string>
	{
		public bool Equals(string x, string y)
		{
			return x.Equals(y, StringComparison.CurrentCultureIgnoreCase);
		}

		public int GetHashCode(string obj)
		{
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj);
		}
	}
}

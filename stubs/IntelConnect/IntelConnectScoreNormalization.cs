// Stands in for the IntelConnectScoreNormalization part of the Intel connectivity SDK: scales a raw
// AP score to 0-100 against the best score seen.
using System;

namespace IntelConnectScoreNormalization
{
	public static class APScoreNormalization
	{
		/// <summary>raw as a share of max, in percent, capped at 100 (driver scores are already 0-100).</summary>
		public static int NormalizeScore(int raw, int max, bool usingDriverScoring)
		{
			if (usingDriverScoring || max <= 0)
			{
				return Math.Max(0, Math.Min(100, raw));
			}
			return Math.Max(0, Math.Min(100, (int)Math.Round(raw * 100.0 / max)));
		}
	}
}

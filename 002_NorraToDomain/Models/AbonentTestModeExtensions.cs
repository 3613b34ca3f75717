/*
 * Extension methods that test single AbonentTestMode flags on a bare value, mirroring the Has*
 * properties of Abonent. Each returns true when its bit is set, whatever other bits are present.
 */
namespace NorraTo.Domain.Models
{
	public static class AbonentTestModeExtensions
	{
		public static bool HasLoop(this AbonentTestMode mode)
		{
			return (mode & AbonentTestMode.Loop) != 0;
		}

		public static bool HasTone(this AbonentTestMode mode)
		{
			return (mode & AbonentTestMode.Tone) != 0;
		}

		public static bool HasLoopBack(this AbonentTestMode mode)
		{
			return (mode & AbonentTestMode.LoopBack) != 0;
		}

		public static bool HasTone2(this AbonentTestMode mode)
		{
			return (mode & AbonentTestMode.Tone2) != 0;
		}

		public static bool HasServerTone(this AbonentTestMode mode)
		{
			return (mode & AbonentTestMode.ToneServer) != 0;
		}

		public static bool HasServerTone2(this AbonentTestMode mode)
		{
			return (mode & AbonentTestMode.Tone2Server) != 0;
		}
	}
}

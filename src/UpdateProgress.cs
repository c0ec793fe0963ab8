/*
 * Callback receiving simulation and run positions, fail and skip counts, returning bool.
 */
namespace BelneLia.Ethylene.Common
{
	public delegate bool UpdateProgress( int simIndex, int simCount, string feedstock, int runCount, int runIndex, int failCount, int skippedFSCount, string lastResult );
}

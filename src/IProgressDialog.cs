/*
 * Contract for a progress display with cancel flags, step advances and secondary text.
 */
namespace BelneLia.Ethylene.Common
{
	public interface IProgressDialog
	{
		bool CanCancel { get; set; }
		bool Canceled { get; set; }

		void IncrementProgress( string text );
		void IncrementProgress();
		void SetSecondaryText( string text );
	}
}

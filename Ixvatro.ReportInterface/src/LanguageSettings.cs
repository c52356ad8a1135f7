/*
 * Abstract wrapper, bound through Initialize to a native language-settings object, that maps each
 * AppLanguageId to an integer language id.
 */
namespace Ixvatro.ReportInterface
{
	public abstract class LanguageSettings
	{
		#region Initialization

		public abstract LanguageSettings Initialize(object languageSettings);

		#endregion

		#region Public Methods

		public abstract int GetLanguageId(AppLanguageId appLanguageId);

		#endregion
	}
}

using System;

namespace GtMonitorLibrary
{
	/// <summary>
	/// GTの例外を表現するクラスです
	/// </summary>
	public class GtLibraryException : Exception
	{
		/// <summary>
		/// エラーの種類
		/// </summary>
		public ErrorType ErrorType { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="errorType">エラーの種類</param>
		internal GtLibraryException(ErrorType errorType)
		{
			// Only the error type is carried. The message and inner exception keep their defaults.
			this.ErrorType = errorType;
		}
	}
}

namespace RalviTra.Library.UI
{


	/// <summary>
	/// Indicates the return value of a dialog box.
	/// </summary>
	public enum DialogResult
	{


		/// <summary>
		/// The dialog box return value is OK.
		/// </summary>
		Ok,


		/// <summary>
		/// The dialog box return value is Cancel.
		/// </summary>
		Cancel,


		/// <summary>
		/// The dialog box return value is Yes.
		/// </summary>
		Yes,


		/// <summary>
		/// The dialog box return value is No.
		/// </summary>
		No,


		/// <summary>
		/// The dialog box return value is Abort.
		/// </summary>
		Abort,


		/// <summary>
		/// The dialog box return value is Retry.
		/// </summary>
		Retry,


		/// <summary>
		/// The dialog box return value is Ignore.
		/// </summary>
		Ignore


	}
}

namespace libusbK
{
// ReSharper disable CheckNamespace, InconsistentNaming

	public static class AllKOptions
	{
		/// <summary>
		/// Static and settable, so one value applies to the whole process.
		/// </summary>
		public static string LIBUSBK_FULLPATH_TO_ALTERNATE_DLL;
	}
}

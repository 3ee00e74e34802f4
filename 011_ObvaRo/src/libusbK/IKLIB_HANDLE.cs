using System;
using System.Linq;

namespace libusbK
{
	/// <summary>
	/// <para>Get context in KLIB_HANDLE_CLEANUP_CB to get the context from KLIB_HANDLE.</para>
	/// </summary>
#pragma warning disable CS1591
	public interface IKLIB_HANDLE
#pragma warning restore CS1591
	{
		/// <summary>
		/// <para> Get the user defined value associated with the <see cref="IKLIB_HANDLE" />.</para>
		/// </summary>
		/// <returns><see cref="IntPtr" />.</returns>
		IntPtr GetContext();

		/// <summary>
		///  Get the type
		/// </summary>
		/// <value>
		///  The type.
		/// </value>
		KLIB_HANDLE_TYPE HandleType { get; }

		/// <summary>
		///  Get the pointer to the underlying libusbK structure
		/// </summary>
		/// <value>
		///  The pointer.
		/// </value>
		IntPtr Pointer { get; }


		/// <summary>
		/// <para> Sets the CleanupCallback associated with the <see cref="IKLIB_HANDLE" />.</para>
		/// </summary>
		/// <param name="CleanupCallback"> The callback invoked during <see cref="IDisposable" />.</param>
		/// <returns></returns>
		bool SetCleanupCallback(KLIB_HANDLE_CLEANUP_CB CleanupCallback);

		/// <summary>
		/// <para> Sets the user defined value associated with the <see cref="IKLIB_HANDLE" />.</para>
		/// </summary>
		/// <param name="UserContext"> The user context.</param>
		/// <returns></returns>
		bool SetContext(IntPtr UserContext);
	}
}

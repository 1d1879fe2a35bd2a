using System.Runtime.InteropServices;
namespace Interop.belrizo
{
	/// <summary>
	/// Sequential layout by default; the field order must match the native structure.
	/// </summary>
	public struct BIOSINFO
	{
		public long BiosVendorType;

		/// <summary>
		/// ByValTStr stores an inline char array whose size includes the terminator, so at most 8
		/// characters fit here.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = BI.BI_MAX_PART_NUMBER)]
		public string BiosPartnumber;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = BI.BI_MAX_MODEL_NAME)]
		public string BiosModelname;

		/// <summary>
		/// A size of 1 leaves room only for the terminator, so this string always marshals back
		/// empty.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = BI.BI_MAX_SMI_FLAG)]
		public string BiosSmiFlag;
	}
}
